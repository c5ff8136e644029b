/*
 * Wraps the shared gallery carousel in a close header for this app's routes. The route values pass
 * straight through: the header gets the four it needs to find the way back, and the carousel gets
 * the article and the image to open at.
 */
using Microsoft.AspNetCore.Components;
using TalsaFen.Client.Pages.Components;

namespace ClientApp.Pages;

/// <summary>
/// An article's images: the close header returns to the bookmark carousel when IsBookmarkCarousal
/// is "True", else to the article in its issue; ImageId, when given, is the image to open at.
/// </summary>
[
    Route("/Gallery-Carousel/{ArticleId}"),
    Route("/Gallery-Carousel/{IsBookmarkCarousal}/{ArticleId}/{ParentId}/{SectionId}"),
    Route("/Gallery-Carousel/{IsBookmarkCarousal}/{ArticleId}/{ParentId}/{SectionId}/{ImageId}"),
]
public class GalleryCarouselPage : ComponentBase
{
    /// <summary>
    /// On the one-segment route only ArticleId is bound, so this, ParentId, SectionId and ImageId
    /// stay null there.
    /// </summary>
    [Parameter] public string IsBookmarkCarousal { get; set; }
    [Parameter] public string ArticleId { get; set; }
    [Parameter] public string ParentId { get; set; }
    [Parameter] public string SectionId { get; set; }
    [Parameter] public string ImageId { get; set; }
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // Sequence numbers 0 to 9 identify each frame for the renderer's diff, so each must stay
        // tied to its own call.
        builder.OpenComponent<CloseHeader>(0);
        builder.AddComponentParameter(1, "previousNavigationPage", "Gallery-Carousel");
        // TypeCheck passes each value through unchanged, fixed to string.
        builder.AddComponentParameter(2, "IsBookmarkCarousal", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(IsBookmarkCarousal));
        builder.AddComponentParameter(3, "ArticleId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(ArticleId));
        builder.AddComponentParameter(4, "ParentId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(ParentId));
        builder.AddComponentParameter(5, "SectionId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(SectionId));
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\r\n");
        // ImageId goes only to the carousel, never to the header, and a null ImageId reaches it as
        // is.
        builder.OpenComponent<TalsaFen.Client.Pages.GalleryCarouselPage>(7);
        builder.AddComponentParameter(8, "ArticleId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(ArticleId));
        builder.AddComponentParameter(9, "ImageId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(ImageId));
        builder.CloseComponent();
    }
}

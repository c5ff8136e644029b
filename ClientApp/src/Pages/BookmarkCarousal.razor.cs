using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using TalsaFen.Client.Pages.Components;

namespace ClientApp.Pages;

/// <summary>
/// Without a segment the carousel opens at the first bookmark. The shared carousel's own policy is
/// repeated here, because the router only checks the routed page.
/// </summary>
[
    Route("/bookmarkcarousal"),
    Route("/bookmarkcarousal/{ArticleId}"),
    Authorize(Policy = TalsaFen.Core.Services.Constants.SubscriptionPolicy),
]
public class BookmarkCarousal : ComponentBase
{
    [Parameter] public string ArticleId { get; set; }
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // Closing goes back to the bookmark list.
        builder.OpenComponent<CloseHeader>(0);
        builder.AddComponentParameter(1, "previousNavigationPage", "bookmarkcarousal");
        builder.CloseComponent();
        builder.AddMarkupContent(2, "\r\n");
        builder.OpenComponent<TalsaFen.Client.Pages.BookmarkCarousal>(3);
        builder.AddComponentParameter(4, "ArtileId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(ArticleId));
        builder.CloseComponent();
    }
}

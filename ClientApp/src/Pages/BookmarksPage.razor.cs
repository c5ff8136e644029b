using Microsoft.AspNetCore.Components;
using TalsaFen.Client.Pages.Components;

namespace ClientApp.Pages;

/// <summary>
/// The bookmark list; the close header's "Bookmarks" page name gives it the bookmark header.
/// </summary>
[Route("/bookmarks")]
public class BookmarksPage : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<CloseHeader>(0);
        builder.AddComponentParameter(1, "previousNavigationPage", "Bookmarks");
        builder.CloseComponent();
        builder.AddMarkupContent(2, "\r\n");
        builder.OpenComponent<TalsaFen.Client.Shared.BookmarksPage>(3);
        builder.CloseComponent();
    }
}

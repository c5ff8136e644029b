using Microsoft.AspNetCore.Components;
using TalsaFen.Client.Shared;

namespace ClientApp.Pages;

/// <summary>
/// The router's fallback for an address no page routes.
/// </summary>
[
    Route("/not-found"),
    Layout(typeof(MainLayout)),
]
public class NotFoundPage : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<p role=\"alert\">Sorry, there's nothing at this address.</p>");
    }
}

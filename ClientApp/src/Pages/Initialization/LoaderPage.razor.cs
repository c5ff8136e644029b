/*
 * Serves the app root "/" inside the MainLayoutBlank layout and renders the shared TalsaFen
 * LoaderPage component with no parameters.
 */
using Microsoft.AspNetCore.Components;
using TalsaFen.Client.Shared;

namespace ClientApp.Pages.Initialization;

[
    Route("/"),
    Layout(typeof(MainLayoutBlank)),
]
public class LoaderPage:ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<TalsaFen.Client.Pages.Initialization.LoaderPage>(0);
       builder.CloseComponent();
    }
}

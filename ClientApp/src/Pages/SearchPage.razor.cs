using Microsoft.AspNetCore.Components;

namespace ClientApp.Pages;

/// <summary>
/// The thumb nav's search entry; the shared page draws its own close header when configured.
/// </summary>
[Route("/search2")]
public class SearchPage : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<TalsaFen.Client.Pages.SearchPage>(0);
        builder.CloseComponent();
    }
}

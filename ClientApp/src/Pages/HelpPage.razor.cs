using Microsoft.AspNetCore.Components;

namespace ClientApp.Pages;

/// <summary>
/// The shared page draws its own close header when the app config asks for one.
/// </summary>
[Route("/help")]
public class HelpPage : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<TalsaFen.Client.Pages.HelpPage>(0);
        builder.CloseComponent();
    }
}

using Microsoft.AspNetCore.Components;

namespace ClientApp.Pages;

/// <summary>
/// The shared page draws its own close header when the app config asks for one.
/// </summary>
[Route("/settings")]
public class SettingsPage : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<TalsaFen.Client.Pages.SettingsPage>(0);
        builder.CloseComponent();
    }
}

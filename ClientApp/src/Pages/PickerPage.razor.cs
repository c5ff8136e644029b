using Microsoft.AspNetCore.Components;

namespace ClientApp.Pages;

/// <summary>
/// The topic picker that the thumb nav with topics links to.
/// </summary>
[Route("/picker")]
public class PickerPage : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<TalsaFen.Client.Pages.PickerPage>(0);
        builder.CloseComponent();
    }
}

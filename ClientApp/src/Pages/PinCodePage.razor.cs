using Microsoft.AspNetCore.Components;

namespace ClientApp.Pages;

/// <summary>
/// The PIN entry that settings opens after "Changing Content" is confirmed.
/// </summary>
[Route("/settings/pincode")]
public class PinCodePage : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<TalsaFen.Client.Pages.PinCodePage>(0);
        builder.CloseComponent();
    }
}

using Microsoft.AspNetCore.Components;

namespace ClientApp.Pages;

/// <summary>
/// Opened from help and settings; IsFromHelpPage keeps its default, and Skip returns to the page stored in PreviousUri.
/// </summary>
[Route("/Onboarding")]
public class OnboardingPage : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<TalsaFen.Client.Pages.Components.Onboarding>(0);
        builder.CloseComponent();
    }
}

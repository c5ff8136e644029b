/*
 * Serves /privacypolicy/{IsPolicy} by rendering a CloseHeader keyed "privacypolicy" and then the
 * shared PrivacyPolicyPage. IsPolicy arrives as raw route text, not a bool, and is forwarded
 * unchanged as a string.
 */
using Microsoft.AspNetCore.Components;
using TalsaFen.Client.Pages.Components;

namespace ClientApp.Pages;

[Route("/privacypolicy/{IsPolicy}")]
public class PrivacyPolicyPage : ComponentBase
{
    [Parameter] public string IsPolicy { get; set; }
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<CloseHeader>(0);
        builder.AddComponentParameter(1, "previousNavigationPage", "privacypolicy");
        builder.CloseComponent();
        builder.AddMarkupContent(2, "\r\n");
        builder.OpenComponent<TalsaFen.Client.Pages.PrivacyPolicyPage>(3);
        builder.AddComponentParameter(4, "IsPolicy", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(IsPolicy));
        builder.CloseComponent();
    }
}

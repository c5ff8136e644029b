using Microsoft.AspNetCore.Components;

namespace WebReader.Pages;

/// <summary>
/// The privacy policy ("True"), terms ("Terms") and the footer's contact page ("ContactSupport") in a frame.
/// </summary>
[
    Route("/privacypolicy/{IsPolicy}"),
    Route("/contact-us"),
]
public class PolicyPage : ComponentBase
{
    [Parameter] public string IsPolicy { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<TalsaFen.Client.Pages.WebPrivacyPolicyPage>(0);
        builder.AddComponentParameter(1, "IsPolicy", IsPolicy ?? "ContactSupport");
        builder.SetKey(IsPolicy);
        builder.CloseComponent();
    }
}

/*
 * Shows the shared download list under a close header whose caption is the localized
 * "Lbl_ManageDownloads" text, the same key the Settings button uses.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using TalsaFen.Client.Pages.Components;
using TalsaFen.Core.Languages;

namespace ClientApp.Pages;

/// <summary>
/// The downloads that Settings links to; the close header's "managedownload" page name returns there.
/// </summary>
[Route("/managedownload")]
public class ManageDownloadPage : ComponentBase
{
    [Inject] IStringLocalizer<Language> _myResource { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<CloseHeader>(0);
        builder.AddComponentParameter(1, "previousNavigationPage", "managedownload");
        // Read on every render, so the caption follows the current localizer culture.
        builder.AddComponentParameter(2, "HeaderDesc", _myResource["Lbl_ManageDownloads"].Value);
        builder.CloseComponent();
        builder.OpenComponent<TalsaFen.Client.Pages.ManageDownloadPage>(3);
        builder.CloseComponent();
    }
}

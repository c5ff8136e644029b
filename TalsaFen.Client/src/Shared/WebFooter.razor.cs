using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Client.Shared;

public class WebFooter: ComponentBase, IDisposable
{
    [Inject] IAppConfig _appConfig { get; set; }     
    [Inject] IContentRepository _contentRepository { get; set; }     
    [Inject] IRefreshFlyoutMenuService _refreshService { get; set; }

    bool _visible = true;

    [Parameter]
    public bool _profileIconvisible { get; set; }

    private string footerLogo;
    private string facebookUrl;
    private string linkedInUrl;
    private string igUrl;
    private string twitterUrl;
    private string settings;
    private int year;
    /// <summary>
    /// Keeps the exact delegate that was subscribed, so Dispose can remove it; a new lambda would
    /// be a different instance and would not unsubscribe.
    /// </summary>
    private Action _refreshHandler;
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Until this block finishes, the first render shows a null logo source and a year of 0.
        if (firstRender)
        {
            footerLogo = _appConfig.GetConfigurationValue<string>("FooterLogo");
            facebookUrl = _appConfig.GetConfigurationValue<string>("FacebookUrl");
            linkedInUrl = _appConfig.GetConfigurationValue<string>("LinkedInUrl");
            igUrl = _appConfig.GetConfigurationValue<string>("IgUrl");
            twitterUrl = _appConfig.GetConfigurationValue<string>("TwitterUrl");
            settings = await _contentRepository.GetSettingsForKeyAsync("LoginPage");
            year = DateTime.Now.Year;
            // Without this call the loaded values would not show until something else triggered a
            // render.
            await InvokeAsync(StateHasChanged);
            _refreshHandler = async () => await Refresh();
            _refreshService.RefreshRequested += _refreshHandler;
        }
    }
    protected override async Task OnInitializedAsync()
    {
       // This runs after the first parameters are set, so the configuration value replaces the one
       // passed in.
       _profileIconvisible = _appConfig.GetProfileIconState;
    }

    private async Task Refresh()
    {
        // Each refresh event flips the flag, so two events return it to its starting value.
        _visible = !_visible;
        await InvokeAsync(StateHasChanged);
    }
    private async void CloseFlyoutMenu()
    {
        _visible = !_visible;
        await InvokeAsync(StateHasChanged);
    }
    public void Dispose()
    {
        // If the first render never completed, the handler is null, and removing null from an
        // event does nothing.
        _refreshService.RefreshRequested -= _refreshHandler;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers are fixed constants that Blazor uses to match elements between
        // renders.
        builder.OpenElement(0, "footer");
        builder.AddAttribute(1, "class", "footer");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "footer-content");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "footer-links-wrapper");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "footer-logo");
        builder.OpenElement(8, "img");
        builder.AddAttribute(9, "src", footerLogo);
        builder.AddAttribute(10, "alt", "EXAMPLE");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(11, "\r\n            ");
        builder.AddMarkupContent(12, "<div class=\"footer-links\"><a href=\"contact-us\">Contact Us</a> |\r\n                <a href=\"faqs\">FAQs</a> |\r\n            </div>");
        builder.CloseElement();

        builder.AddMarkupContent(13, "\r\n        ");
        builder.OpenElement(14, "span");
        builder.AddMarkupContent(15, "Copyright © ");
        builder.AddContent(16, year);
        builder.AddContent(17, " Example Publishing Ltd. All Rights Reserved");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}

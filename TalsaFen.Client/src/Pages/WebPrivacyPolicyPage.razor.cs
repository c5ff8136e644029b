/*
 * Shows an external page in an iframe. The address comes from a one-shot override in the shared
 * GlobalModel or, depending on the IsPolicy parameter, from privacy, terms or support settings
 * stored as JSON. A loader is shown until the address is resolved and a fixed one-second wait has
 * passed. Then the override is cleared so it covers only one visit. The thumbnail navigation is
 * hidden while the page is open and requested again on dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using TalsaFen.Core.Models.AppStructure;
using TalsaFen.Core.Models.Help;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;
using System.Text.Json;

namespace TalsaFen.Client.Pages
{
    public class WebPrivacyPolicyPage : ComponentBase, IDisposable
    {
        [Inject]
        private IRefreshWebHeaderService _refreshWebHeaderService { get; set; }
        [Inject]
        private GlobalModel _global { get; set; }
        [Inject]
        private IContentRepository _contentRepository { get; set; }

        /// <summary>
        /// Stays empty when no branch supplies an address, and the iframe then gets an empty src.
        /// </summary>
        public string PrivacyPolicyUrl { get; set; } = string.Empty;
        [Parameter]
        public string IsPolicy { get; set; }
        public bool showLoader = true;



        protected override async Task OnInitializedAsync()
        {
            showLoader = true;
            await InvokeAsync(StateHasChanged);
            _refreshWebHeaderService.CallRefreshThumbNavRequested(false);

            // SpecialUri takes priority over IsPolicy. The IsPolicy branches compare lowercased
            // strings, so "terms" and "TERMS" both select the terms address, and any other value
            // selects nothing.
            if (!string.IsNullOrEmpty(_global.SpecialUri))
            {
                PrivacyPolicyUrl = _global.SpecialUri;
                await InvokeAsync(StateHasChanged);
            }
            else if (IsPolicy.ToLower() == "True".ToLower())
            {
                // The privacy and terms branches read the same "Policys" setting but use different
                // properties of it.
                var settingValue = await _contentRepository.GetSettingsForKeyAsync("Policys");

                if (!string.IsNullOrEmpty(settingValue))
                {
                    // System.Text.Json matches property names case-sensitively by default, so the
                    // stored JSON keys must match the casing of Policy's properties.
                    var policyObj = JsonSerializer.Deserialize<Policy>((settingValue));
                    if (policyObj is not null)
                    {
                        PrivacyPolicyUrl = policyObj.PrivacyPolicyUrl;
                        await InvokeAsync(StateHasChanged);
                    }
                }
            }
            else if (IsPolicy.ToLower() == "ContactSupport".ToLower())
            {
                var settingValue = await _contentRepository.GetSettingsForKeyAsync("SupportDetails");
                if (!string.IsNullOrEmpty(settingValue))
                {
                    var supportDetails = JsonSerializer.Deserialize<SupportDetails>(settingValue);

                    if (supportDetails is not null)
                    {
                        PrivacyPolicyUrl = supportDetails.ContactUsURL;
                        await InvokeAsync(StateHasChanged);
                    }
                }
            }
            else if (IsPolicy.ToLower() == "Terms".ToLower())
            {
                var settingValue = await _contentRepository.GetSettingsForKeyAsync("Policys");
                if (!string.IsNullOrEmpty(settingValue))
                {
                    var policyObj = JsonSerializer.Deserialize<Policy>((settingValue));
                    if (policyObj is not null)
                    {
                        PrivacyPolicyUrl = policyObj.TsCsUrl;
                        await InvokeAsync(StateHasChanged);
                    }
                }
            }

            // Keeps the loader up for a second after the address is known. The final render comes
            // from Blazor when OnInitializedAsync completes, not from an explicit StateHasChanged
            // call.
            await Task.Delay(1000);
            // Cleared whichever branch ran, so a later visit falls back to IsPolicy.
            _global.SpecialUri = null;
            showLoader = false;
        }

        public void Dispose()
        {
            _refreshWebHeaderService.CallRefreshThumbNavRequested(true);
        }

        /// <summary>
        /// Only the spinner renders while loading, and the iframe is created only after showLoader
        /// is cleared. The iframe therefore loads just the final address.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (showLoader)
            {
                builder.AddMarkupContent(0, "<div class=\"loading-content-plane\"><div class=\"blueRoundLoader\"></div></div>");
                return;
            }

            builder.OpenElement(1, "iframe");
            builder.AddAttribute(2, "src", PrivacyPolicyUrl);
            builder.AddAttribute(3, "title", "privacy policy");
            builder.CloseElement();
        }
    }
}

/*
 * Shows an external page inside an iframe and picks its address before the first full render. A
 * non-empty shared SpecialUri on the injected global model wins. Otherwise the IsPolicy route
 * value, compared case-insensitively, selects a settings entry from the content repository: "true"
 * and "terms" read the privacy and terms links from the same JSON entry, and "contactsupport"
 * reads the contact link. A loader is drawn until initialization finishes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using TalsaFen.Core.Models.AppStructure;
using TalsaFen.Core.Models.Help;
using TalsaFen.Core.Services.Interfaces;
using System.Threading.Tasks;
using System.Text.Json;
using System;

namespace TalsaFen.Client.Pages
{
    public class PrivacyPolicyPage : ComponentBase
    {
        [Inject]
        private GlobalModel _global { get; set; }
        [Inject]
        private IContentRepository _contentRepository { get; set; }

        [Parameter]
        public string IsPolicy { get; set; }
        public string PrivacyPolicyUrl { get; set; } = string.Empty;
        public bool showLoader = true;
        /// <summary>
        /// If nothing matches, or the settings string is empty or deserializes to null, the URL
        /// stays empty and the iframe gets an empty src.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            showLoader = true;
            await InvokeAsync(StateHasChanged);

            if (!string.IsNullOrEmpty(_global.SpecialUri))
            {
                PrivacyPolicyUrl = _global.SpecialUri;
                await InvokeAsync(StateHasChanged);
            }
            else if (IsPolicy.ToLower() == "true")
            {
                string settingsJson = await _contentRepository.GetSettingsForKeyAsync("Policys");
                if(!string.IsNullOrEmpty(settingsJson))
                {
                    var policy = JsonSerializer.Deserialize<Policy>(settingsJson);
                    if(policy != null)
                    {
                        PrivacyPolicyUrl = policy.PrivacyPolicyUrl;
                        await InvokeAsync(StateHasChanged);
                    }
                }
            }
            else if(IsPolicy.ToLower() == "contactsupport")
            {
                string settingsJson = await _contentRepository.GetSettingsForKeyAsync("SupportDetails");
                if (!string.IsNullOrEmpty(settingsJson))
                {
                    var supportDetails = JsonSerializer.Deserialize<SupportDetails>(settingsJson);
                    if (supportDetails != null)
                    {
                        PrivacyPolicyUrl = supportDetails.ContactUsURL;
                        await InvokeAsync(StateHasChanged);
                    }
                }
            }
            else if(IsPolicy.ToLower() == "terms")
            {
                string settingsJson = await _contentRepository.GetSettingsForKeyAsync("Policys");
                if (!string.IsNullOrEmpty(settingsJson))
                {
                    var policy = JsonSerializer.Deserialize<Policy>(settingsJson);
                    if (policy != null)
                    {
                        PrivacyPolicyUrl = policy.TsCsUrl;
                        await InvokeAsync(StateHasChanged);
                    }
                }

            }
            // The loader stays up for at least one extra second after the URL is chosen. Blazor
            // re-renders once this method completes, which swaps the loader for the iframe.
            await Task.Delay(1000);

            // SpecialUri is cleared so it is used only once. A later visit to this page then falls
            // back to IsPolicy.
            _global.SpecialUri = null;
            showLoader = false;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (showLoader)
            {
                // Returning here keeps the loader and the iframe from being drawn together.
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

/*
 * Shows the help page: a localized title, a list of help entries read from JSON, and an optional
 * block with support, feature-overview and privacy buttons. OnInitializedAsync loads the entries,
 * the support email and the policy JSON from the content repository, and copies display flags from
 * the app config. BuildRenderTree reads these fields, and Blazor renders again when initialization
 * completes, so entries can appear after a first pass that shows none. The buttons route through
 * the helper service for email and the external browser, or through the navigation manager for
 * onboarding.
 */
using HtmlAgilityPack;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using MudBlazor.Extensions;
using System.Text.Json;
using TalsaFen.Core.Constants;
using TalsaFen.Core.Languages;
using TalsaFen.Core.Models.AppStructure;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Models.Help;
using TalsaFen.Core.Services;
using TalsaFen.Core.Services.Interfaces;
using System.ComponentModel.DataAnnotations;
using static MudBlazor.Colors;
using TalsaFen.Client.Pages.Components;
using Microsoft.Extensions.Configuration;
using TalsaFen.Core.Models.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TalsaFen.Client.Pages
{
    public class HelpPage : ComponentBase
    {
        [Inject]
        private IAptabaseAnalyticsService _aptabaseAnalyticsService { get; set; }

        [Inject]
        private IStringLocalizer<Language> _myResource { get; set; }

        [Inject]
        private GlobalModel _global { get; set; }

        [Inject]
        private ISnackbar _snackbar { get; set; }

        [Inject]
        private IHelper _iHelper { get; set; }

        [Inject]
        private IAppConfig _appConfig { get; set; }

        [Inject]
        private IConfiguration _configuration { get; set; }

        [Inject]
        private IJSRuntime _jsRuntime { get; set; }

        [Inject]
        private NavigationManager _navigationManager { get; set; }

        [Inject]
        private IContentRepository _contentRepository { get; set; }

        public string content;
        /// <summary>
        /// Starts as an empty list, so a render that happens before the data arrives shows no
        /// entries.
        /// </summary>
        public List<HelpText> helpTexts = new();
        public string email;
        RenderFragment helptextFragment;
        /// <summary>
        /// Raw JSON from the "Policys" setting; it is parsed only when the privacy button is
        /// clicked.
        /// </summary>
        public string policyDetails;
        private const string appName = "Elvanor";
        public string contactSuportUrl;
        /// <summary>
        /// When true, a CloseHeader pointing back to settings is drawn and the header JavaScript
        /// call is skipped.
        /// </summary>
        public bool showCloseHeader;
        public bool showPrivacyButton;
        /// <summary>
        /// When true, the support and overview buttons are left off this page.
        /// </summary>
        public bool isContactSupportDetailsOnSettingsPage;

        protected override async Task OnInitializedAsync()
        {
            // Null or empty text leaves helpTexts as the empty list, while the JSON literal "null"
            // sets it to null, which BuildRenderTree checks for.
            content = await _contentRepository.GetHelpText();
            if (!String.IsNullOrEmpty(content))
            {
                helpTexts = JsonSerializer.Deserialize<List<HelpText>>(content);
            }
            email = await _contentRepository.GetEmail();
            policyDetails = await _contentRepository.GetSettingsForKeyAsync("Policys");
            showCloseHeader = _appConfig.ShowCloseHeader;
            isContactSupportDetailsOnSettingsPage = _appConfig.IsContactSupportDetailsOnSettingsPage;
            // Decides whether the privacy button is drawn inside the button block.
            showPrivacyButton = _appConfig.GetConfigurationValue<bool>("HasPrivacyPolicy");
            if (!showCloseHeader)
            {
                // Runs only when this page draws no CloseHeader, and goes through the
                // error-handling interop extension.
                await _jsRuntime.InvokeVoidAsyncWithErrorHandling("showHeaderIfMissing");
            }
            TrackEvent("opened_page", "opened_page_help");
        }

        /// <summary>
        /// Passes the loaded email, the navigation manager and the snackbar to the helper, which
        /// performs the redirect.
        /// </summary>
        private async Task ContactSupportClicked()
        {
            _iHelper.RedirectToEmail(email, _navigationManager, _snackbar);
        }

        /// <summary>
        /// Opens the privacy policy URL taken from the stored policy JSON. An empty setting, a null
        /// parse result or an empty PrivacyPolicyUrl does nothing. Any exception, such as one from
        /// malformed JSON, is swallowed, so the click has no effect.
        /// </summary>
        private async void RedirectToBrowser()
        {
            try
            {
                if (!string.IsNullOrEmpty(policyDetails))
                {
                    var policyJson = JsonSerializer.Deserialize<Policy>(policyDetails);
                    if (policyJson != null)
                    {
                        if (!string.IsNullOrEmpty(policyJson.PrivacyPolicyUrl))
                        {
                            _iHelper.RedirectToExternalBrowser(policyJson.PrivacyPolicyUrl);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void RedirectToOnboarding()
        {
            // Records "help" in the shared GlobalModel before navigating to /Onboarding.
            _global.PreviousUri = "help";
            _navigationManager.NavigateTo("/Onboarding");
        }

        /// <summary>
        /// Hands key and value to the analytics service without awaiting anything;
        /// OnInitializedAsync does not await it.
        /// </summary>
        private async void TrackEvent(string key, string value)
        {
            _aptabaseAnalyticsService.TrackEventObject(key, value);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Drawn before, and outside, the main container.
            if (showCloseHeader)
            {
                builder.OpenComponent<CloseHeader>(0);
                builder.AddComponentParameter(1, "previousNavigationPage", "settings");
                builder.CloseComponent();
            }
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "settings-col-container theme-font-color theme-bg-color");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "settings-header-div");
            builder.OpenElement(6, "h2");
            builder.AddAttribute(7, "class", "settings-header");
            builder.AddContent(8, _myResource["HelpPageTitle"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(9, "\r\n    ");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "y-scrollable theme-bg-color");
            // Each entry becomes a block with a bold title line and its text below. Both are added
            // as text content, so markup inside them is shown rather than rendered.
            if (helpTexts != null && helpTexts.Count > 0)
            {
                foreach (var helpText in helpTexts)
                {
                    builder.OpenElement(12, "div");
                    builder.AddAttribute(13, "class", "setting-col-container setting-content fit-content theme-bg-color");
                    builder.OpenElement(14, "div");
                    builder.AddAttribute(15, "class", "boldtext theme-bg-color theme-primary-color");
                    builder.AddContent(16, helpText.Title);
                    builder.CloseElement();
                    builder.AddMarkupContent(17, "\r\n                    ");
                    builder.OpenElement(18, "div");
                    builder.AddContent(19, helpText.Text);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            // The whole button block is omitted when the contact details are shown on the settings
            // page instead.
            if (!isContactSupportDetailsOnSettingsPage)
            {
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "stickybtndiv theme-bg-color");
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "d-flex innerstickydiv");
                builder.OpenElement(24, "button");
                builder.AddAttribute(25, "class", "primary contect-button contactSupportText settingspage-font");
                // Created with this component as the receiver, so Blazor re-renders the page after
                // the handler finishes.
                builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ContactSupportClicked));
                builder.AddContent(27, _myResource["Lbl_Support"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(28, "\r\n                ");
                builder.OpenElement(29, "button");
                builder.AddAttribute(30, "class", "btn primary contect-button center-align settingspage-font");
                builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RedirectToOnboarding));
                builder.AddContent(32, _myResource["Lbl_FeatureaOverview"].Value);
                builder.CloseElement();
                builder.CloseElement();
                // The privacy button sits inside the sticky block but outside the flex row that
                // holds the other two buttons.
                if (showPrivacyButton)
                {
                    builder.OpenElement(33, "button");
                    builder.AddAttribute(34, "class", "center-align privacytext primary-font-color settingspage-font");
                    builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RedirectToBrowser));
                    builder.AddContent(36, _myResource["Lbl_PrivacyStatement"].Value);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}

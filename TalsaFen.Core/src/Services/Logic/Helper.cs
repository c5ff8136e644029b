/*
 * Provides UI helpers for the app. It opens support contact from JSON support details, either by
 * composing an email or by opening an external link, and pushes theme colours and sizes into CSS
 * custom properties on the document body by evaluating JavaScript. It also checks whether a folder
 * is downloaded and opens links in the system browser while recording an analytics event.
 * SetGlobalStyle applies home-screen colours from the stored settings first and then writes
 * configuration values. Several properties are set in both passes, so the later writes win. Most
 * scripts are built by SetCssPropertyScript, which JSON-encodes both the name and the value.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using MudBlazor;
using TalsaFen.Core.Models.Help;
using TalsaFen.Core.Services.Interfaces;
using System.Text.Json;

namespace TalsaFen.Core.Services.Logic
{
    public class Helper(
        ISnackbar _snackbar,
        IContentRepository _contentRepository,
        IJSRuntime _jsRuntime,
        IAppConfig _appConfig,
        IAptabaseAnalyticsService _aptabaseAnalyticsService
    ) : IHelper
    {
        /// <summary>
        /// The methods work through these fields, which copy the primary-constructor parameters.
        /// </summary>
        IContentRepository contentRepository = _contentRepository;
        ISnackbar snackbar = _snackbar;
        readonly IJSRuntime jsRuntime = _jsRuntime;
        readonly IAppConfig appConfig = _appConfig;
        readonly IAptabaseAnalyticsService aptabaseAnalyticsService = _aptabaseAnalyticsService;

        /// <summary>
        /// Redirects to email
        /// </summary>
        public async Task RedirectToEmail(string email, NavigationManager _navigationManager, ISnackbar _snackbar)
        {
            // Null or empty input ends the call with no action and no message.
            if (string.IsNullOrEmpty(email))
            {
                return;
            }

            // The string is parsed as JSON for SupportDetails, not used as an address. Malformed
            // JSON throws JsonException out of this method, and the JSON literal null yields null,
            // which ends the call.
            var supportDetails = JsonSerializer.Deserialize<SupportDetails>(email);

            if (supportDetails == null)
            {
                return;
            }

            // When HasInAppSupport is true, an email is always composed, even if ContactUsURL is
            // set. Otherwise a non-empty ContactUsURL is preferred and email is only the fallback.
            if (appConfig.GetConfigurationValue<bool>("HasInAppSupport"))
            {
                await ComposeEmail(supportDetails);
            }
            else
            {
                if (!string.IsNullOrEmpty(supportDetails.ContactUsURL))
                {
                    // RedirectToExternalBrowser is async void, so this returns before the browser
                    // launch finishes, and its failures do not reach this caller.
                    RedirectToExternalBrowser(supportDetails.ContactUsURL);
                    return;
                }
                else
                {
                    await ComposeEmail(supportDetails);
                }
            }
        }

        /// <summary>
        /// Compose email
        /// </summary>
        public async Task ComposeEmail(SupportDetails supportDetails)
        {
            try
            {
                // On devices without compose support, the user gets a warning instead of an
                // exception.
                if (Microsoft.Maui.ApplicationModel.Communication.Email.Default.IsComposeSupported)
                {
                    string[] recepients = [];
                    recepients = new string[] { supportDetails.Email };
                    // Only the recipient and plain-text format are set, so the mail client opens
                    // with no subject or body.
                    var message = new Microsoft.Maui.ApplicationModel.Communication.EmailMessage
                    {
                        BodyFormat = Microsoft.Maui.ApplicationModel.Communication.EmailBodyFormat.PlainText,
                        To = new List<string>(recepients)
                    };
                    await Microsoft.Maui.ApplicationModel.Communication.Email.Default.ComposeAsync(message);
                }
                else
                {
                    snackbar.Add("Compossing an email is not supported in your device.", Severity.Warning);
                }
            }
            catch (Exception)
            {
                // Any failure, including one from ComposeAsync, is reported as a warning and not
                // rethrown.
                snackbar.Add("Error occurred while composing an email.", Severity.Warning);
            }
        }

        /// <summary>
        /// Set global style
        /// </summary>
        public async Task SetGlobalStyle()
        {
            // An empty or missing "Settings" value skips the home-screen pass entirely, and only
            // the configuration values below are applied.
            string appDesignString = await contentRepository.GetSettingsForKeyAsync("Settings");
            if (!string.IsNullOrEmpty(appDesignString))
            {
                // Invalid JSON here throws JsonException to the caller before any CSS is written.
                var appDesign = JsonSerializer.Deserialize<Models.AppStructure.Root>(appDesignString);
                if (appDesign != null
                    && appDesign.appDesign != null
                    && appDesign.appDesign.screens != null
                    && appDesign.appDesign.screens.Count() > 0)
                {
                    // Only the first screen whose type is "app-home-screen" is used, and later
                    // matches are ignored.
                    var screen = appDesign.appDesign.screens.FirstOrDefault(x => x.type == "app-home-screen");
                    if (screen != null)
                    {
                        // The empty defaults turn null style values into empty strings.
                        string backgroundPrimaryColor = string.Empty;
                        string fontPrimaryColor = string.Empty;
                        string backgroundSecondaryColor = string.Empty;
                        string fontSecondaryColor = string.Empty;
                        string BorderPrimaryColor = string.Empty;
                        string borderSecondaryColor = string.Empty;

                        backgroundPrimaryColor = screen.settings.styles.backgroundPrimaryColor ?? backgroundPrimaryColor;
                        fontPrimaryColor = screen.settings.styles.fontPrimaryColor ?? fontPrimaryColor;
                        backgroundSecondaryColor = screen.settings.styles.backgroundSecondaryColor ?? backgroundSecondaryColor;
                        fontSecondaryColor = screen.settings.styles.fontSecondaryColor ?? fontSecondaryColor;
                        BorderPrimaryColor = screen.settings.styles.borderPrimaryColor ?? BorderPrimaryColor;
                        borderSecondaryColor = screen.settings.styles.borderSecondaryColor ?? borderSecondaryColor;

                        // The mapping as coded is: --app-primary-color takes the secondary
                        // background and --app-secondary-color takes the primary font colour.
                        // --app-theme-color, --app-theme-font-color, --app-border-bottom-color and
                        // --app-progress-bg-color are written again further down, so the values
                        // set here for those four do not last past this method.
                        await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--app-primary-color", backgroundSecondaryColor));
                        await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--app-secondary-color", fontPrimaryColor));
                        await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--app-theme-color", backgroundPrimaryColor));
                        await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--app-theme-font-color", fontPrimaryColor));
                        await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--app-border-bottom-color", BorderPrimaryColor));
                        await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--app-progress-bg-color", backgroundPrimaryColor));
                    }
                }
            }
            // These reads run whether or not the home-screen pass ran.
            var buttonFontColor = appConfig.GetConfigurationValue<string>("ButtonFontColor");
            var buttonBgColor = appConfig.GetConfigurationValue<string>("ButtonBgColor");
            var buttonBorderColor = appConfig.GetConfigurationValue<string>("ButtonBorderColor");
            var headerBgColor = appConfig.GetConfigurationValue<string>("HeaderBgColor");
            var headerFontColor = appConfig.GetConfigurationValue<string>("HeaderFontColor");
            var loginHeaderBgColor = appConfig.GetConfigurationValue<string>("LoginHeaderBgColor");
            var loginHeaderFontColor = appConfig.GetConfigurationValue<string>("LoginHeaderFontColor");
            var appThemeColor = appConfig.GetConfigurationValue<string>("AppThemeColor");
            var appThemePrimaryColor = appConfig.GetConfigurationValue<string>("AppPrimaryColor");
            var appThemeFontColor = appConfig.GetConfigurationValue<string>("AppThemeFontColor");
            var flyoutMenuFontColor = appConfig.GetConfigurationValue<string>("FlyoutMenuFontColor");
            var flyoutMenuBgColor = appConfig.GetConfigurationValue<string>("FlyoutMenuBgColor");
            var thumbNavBgColor = appConfig.GetConfigurationValue<string>("ThumbNavBgColor");
            var flyoutBarColor = appConfig.GetConfigurationValue<string>("FlyoutBookmarkBarColor");
            var hasBookmark = appConfig.GetConfigurationValue<bool>("HasBookmark");
            var flyoutIssueBarColor = appConfig.GetConfigurationValue<string>("FlyoutIssueBarColor");
            var flyoutPagesHeaderColor = appConfig.GetConfigurationValue<string>("FlyoutPagesHeaderBgColor");
            var flyoutMenuLogoHeight = appConfig.GetConfigurationValue<string>("FlyoutMenuLogoHeight");
            var articleIndicatorColor = appConfig.GetConfigurationValue<string>("ArticleIndicatorColor");
            var flyoutMenuBodyBottomMargin = appConfig.GetConfigurationValue<string>("FlyoutMenuBodyBottomMargin");
            var widgetBorderColor = appConfig.GetConfigurationValue<string>("WidgetBorderColor");
            var systemFont = appConfig.GetConfigurationValue<string>("SystemFont");
            var twoColumnWidgetWidth = appConfig.GetConfigurationValue<string>("TwoColumnWidgetWidth");
            var overrideTowColumnWidgetMargin = appConfig.GetConfigurationValue<bool>("OverrideTowColumnWidgetMargin");
            var appThemeHelperColor = appConfig.GetConfigurationValue<string>("AppThemeHelperColor");
            var borderPrimaryColor = appConfig.GetConfigurationValue<string>("AppBorderColor");

            // Each value is written even when missing. A null becomes an empty string, and
            // setProperty with an empty value removes the inline property. For example, if
            // AppThemeColor is absent, the --app-theme-color written from the home screen is
            // removed at the later write.
            await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--app-button-font-color", buttonFontColor));
            await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--app-button-bg-color", buttonBgColor));
            await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--app-button-border-color", buttonBorderColor));
            await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--app-header-bg-color", headerBgColor));
            await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--app-header-font-color", headerFontColor));
            await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--app-login-header-bg-color", loginHeaderBgColor));
            await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--app-login-header-font-color", loginHeaderFontColor));
            await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--app-theme-color", appThemeColor));
            await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--app-theme-primary-color", appThemePrimaryColor));
            await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--app-theme-font-color", appThemeFontColor));
            await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--app-flyout-bar-color", flyoutBarColor));
            // The fixed lightgrey replaces any home-screen value. In dark theme it is replaced
            // again by grey below, so this line must stay before that check.
            await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", "document.body.style.setProperty('--app-progress-bg-color', '" + "lightgrey" + "');");
            await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--system-font", systemFont));
            await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--app-border-widget-color", widgetBorderColor));
            await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--app-flyoutmenu-font-color", flyoutMenuFontColor));
            await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--app-flyoutmenu-bg-color", flyoutMenuBgColor));
            await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--app-thumbnav-bg-color", thumbNavBgColor));
            await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--app-flyout-issue-bar-color", flyoutIssueBarColor));
            await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--app-flyout-pages-header-color", flyoutPagesHeaderColor));
            await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--app-article-indicator-color", articleIndicatorColor));
            await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--app-flyoutmenubody-bottom-margin", flyoutMenuBodyBottomMargin));
            await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--two-column-widget-width", twoColumnWidgetWidth));
            await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--app-theme-secondary-color", appThemeHelperColor));
            await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--app-border-bottom-color", borderPrimaryColor));

            // Unlike the writes above, an empty height is skipped, so the stylesheet's own value
            // stays in effect.
            if (!string.IsNullOrEmpty(flyoutMenuLogoHeight))
            {
                await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--app-flyoutmenu-logo-height", flyoutMenuLogoHeight));
            }

            // When the flag is set, the two-column widget margin and the carousel padding are both
            // set to zero.
            if (overrideTowColumnWidgetMargin)
            {
                await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", "document.body.style.setProperty('--two-column-widget-margin', '" + "0px" + "');");
                await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", "document.body.style.setProperty('--template-carousel-padding', '" + "0px" + "');");
            }

            if (hasBookmark)
            {
                // With bookmarks enabled, the flyout gets a fixed 167px bottom margin.
                await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", "document.body.style.setProperty('--flyout-margin-bottom', '" + "167px" + "');");
            }

            if (appConfig.IsDarkTheme)
            {
                // This runs after the lightgrey default, so dark theme ends with grey.
                await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", "document.body.style.setProperty('--app-progress-bg-color', '" + "grey" + "');");
            }

            if (appConfig.IsThumbNavOnHomeScreen)
            {
                // A thumb navigation bar on the home screen gets a 6rem bottom margin.
                await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", "document.body.style.setProperty('--elvanor-app-margin-bottom', '" + "6rem" + "');");
            }

            var primaryColor = appConfig.GetConfigurationValue<string>("PrimaryColor");
            var loginAccentColor = appConfig.GetConfigurationValue<string>("LoginAccentColor");

            // These two accents are set only when configured. They use plain InvokeVoidAsync, not
            // the error-handling variant used above.
            if (!string.IsNullOrEmpty(primaryColor))
            {
                await jsRuntime.InvokeVoidAsync("eval", SetCssPropertyScript("--theme-home-accent-color", primaryColor));
            }

            if (!string.IsNullOrEmpty(loginAccentColor))
            {
                await jsRuntime.InvokeVoidAsync("eval", SetCssPropertyScript("--theme-authentication-login-accent-color", loginAccentColor));
            }
        }

        public async Task SetLoaderStyle()
        {
            // The loader colour uses the same AppPrimaryColor key as --app-theme-primary-color.
            await jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", SetCssPropertyScript("--app-loader-color", appConfig.GetConfigurationValue<string>("AppPrimaryColor")));
        }

        /// <summary>
        /// JSON-encoding turns both arguments into quoted JavaScript string literals, so quotes or
        /// backslashes in a value are escaped rather than ending the literal. For example, ("--x",
        /// "red") gives document.body.style.setProperty("--x", "red"); and a null value gives "".
        /// </summary>
        private static string SetCssPropertyScript(string name, string value)
        {
            return "document.body.style.setProperty(" + JsonSerializer.Serialize(name) + ", " + JsonSerializer.Serialize(value ?? string.Empty) + ");";
        }

        /// <summary>
        /// Returns false both when the folder is not found and when it is found but not downloaded.
        /// </summary>
        public async Task<bool> CheckOfflineBehaviour(string folderId)
        {
            var folder = await contentRepository.CheckFolderAvailableAsync(folderId);
            return folder != null && folder.IsDownloaded;
        }


        /// <summary>
        /// Being async void, callers cannot await this or catch its exceptions. If OpenAsync
        /// throws, no analytics event is recorded.
        /// </summary>
        public async void RedirectToExternalBrowser(string url)
        {
            await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(url);
            PushEvent(url);
        }

        private async void PushEvent(string url)
        {
            // Records an "open_link" event that carries the opened URL.
            aptabaseAnalyticsService.TrackEventObject("open_link", url);
        }
    }
}

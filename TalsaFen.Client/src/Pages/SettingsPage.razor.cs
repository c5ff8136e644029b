/*
 * Builds the settings screen by hand in BuildRenderTree and holds its handlers: font size, content
 * refresh, manage downloads, PIN content change, login and logout, store restore, app reset,
 * support mail, feature overview and privacy link. OnInitializedAsync reads the stored settings
 * and configuration flags that decide which sections are built, and the handlers change fields
 * that the next render reads. Text size and publisher text live in the content repository's
 * key-value settings, while login state lives in its user records and in local storage. One
 * confirmation modal and one error popup are shared, their text set by whichever handler opens
 * them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Maui.ApplicationModel;
using MudBlazor;
using Newtonsoft.Json;
using Plugin.InAppBilling;
using TalsaFen.Client.Pages.Components;
using TalsaFen.Client.Shared.Components;
using TalsaFen.Core.Languages;
using TalsaFen.Core.Models;
using TalsaFen.Core.Models.AppStructure;
using TalsaFen.Core.Models.Auth;
using TalsaFen.Core.Models.Content;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Models.Help;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services;
using TalsaFen.Core.Services.Interfaces;
using System.Text.Json;
using Microsoft.JSInterop;

namespace TalsaFen.Client.Pages
{
    public class SettingsPage : ComponentBase
    {
        [Inject]
        private IAptabaseAnalyticsService _aptabaseAnalyticsService { get; set; }
        [Inject]
        private IInAppPurchaseService _inAppPurchaseService { get; set; }
        [Inject]
        private IHelper _helper { get; set; }
        [Inject]
        private GlobalModel _global { get; set; }
        [Inject]
        private IAppConfig _appConfig { get; set; }
        [Inject]
        private IStringLocalizer<Language> _myResource { get; set; }
        [Inject]
        private IConfiguration _configuration { get; set; }
        [Inject]
        IJSRuntime _jsRuntime { get; set; }
        [Inject]
        private IRefreshCustomWidgetsService _refreshCustomWidgetService { get; set; }
        [Inject]
        private IRefreshInstallProgressService _refreshService { get; set; }
        [Inject]
        private IRefreshProfileService _refreshProfileService { get; set; }


        [Inject]
        private IContentRepository _contentRepository { get; set; }

        [Inject]
        private IContentService _contentService { get; set; }

        [Inject]
        private IHelper _iHelper { get; set; }

        [Inject]
        private ISnackbar _snackbar { get; set; }

        [Inject]
        private IHttpService _httpService { get; set; }
        [Inject]
        private ILocalStorageService localStorage { get; set; }
        [Inject]
        private NavigationManager _navigationManager { get; set; }

        /// <summary>
        /// Set when an update pass ends; from then on the block showing UpdateContentText is built.
        /// </summary>
        private bool isUpdatingContentCompleted;
        /// <summary>
        /// True while UpdateContent walks the publications; the loader under the update button is
        /// built only while it holds.
        /// </summary>
        private bool UpdatingContent;
        private string loadingText = "Loading...";
        /// <summary>
        /// The current text-size factor; the four buttons set 0.875, 1.0, 1.125 or 1.25, and the
        /// one equal to it gets the activebutton class.
        /// </summary>
        private double activeZoomFactor = 1.0;
        /// <summary>
        /// Copied from the refresh service by Refresh and mapped to a loading text by GetLoadText.
        /// </summary>
        private double percentage = 0;
        private bool ShowConfirmationModal { get; set; }
        private bool IsAuthenticated { get; set; }

        /// <summary>
        /// Chooses what the modal's Yes does: false goes to the PIN page and true resets the app;
        /// ConfirmNewPin, which opens the modal, sets false.
        /// </summary>
        private bool isForResetConfirmation;
        private string ConfirmationTitle = string.Empty;
        private string ConfirmationMessage = string.Empty;
        private string ConfirmationYes = string.Empty;
        private string ConfirmationNo = string.Empty;
        /// <summary>
        /// Version and build joined by a dot, so "2.3" and "45" give "2.3.45".
        /// </summary>
        private readonly string version = AppInfo.Current.VersionString + "." + AppInfo.Current.BuildString;
        public string email;
        public string policyDetails;
        public string contactSuportUrl;
        public bool showManageDownload;
        public bool hasError = false;
        private string UpdateContentText;
        public string errorMessage;
        public string errorTitle;
        public string primaryActionTitle;
        public string primaryActionParameter;
        public string secondaryActionTitle;
        public string secondaryActionParameter;
        public bool hasPrimaryAction;
        public bool hasSecondaryAction;
        private bool showCloseHeader { get; set; }
        private bool isContactSupportDetailsOnSettingsPage { get; set; }
        /// <summary>
        /// While true, only a close bar and an iframe of link are built in place of the settings
        /// column; HandleClick turns it off.
        /// </summary>
        public bool shoeIframe;
        public string link;
        public string closeImg;
        public string headerTextColor;
        private bool loginRequire { get; set; }
        /// <summary>
        /// Reads everything the page shows; each flag read here decides whether a section is built.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await ValidateAuthentication();
            await GetFontSelection();

            PublisherInputText = await _contentRepository.GetSettingsForKeyAsync("PublisherText");

            // Determine whether the app includes a custom settings design
            string styleDesign = await _contentRepository.GetSettingsForKeyAsync("Settings");
            Styles? appSettingStyles = null;
            if (!string.IsNullOrEmpty(styleDesign))
            {
                // Example: a design whose screens include one of type "app-settings-screen" yields
                // that screen's styles; with no such screen, or no appDesign, the empty Styles
                // made below remains, and an empty stored value leaves appSettingStyles null.
                var settings = JsonConvert.DeserializeObject<Root>(styleDesign);
                appSettingStyles = new Styles();
                if (settings.appDesign?.screens.Any(x => x.type == "app-settings-screen") == true)
                {
                    //APP HAS CUSTOM APP DESIGN
                    appSettingStyles = settings.appDesign.screens.Where(x => x.type == "app-settings-screen").FirstOrDefault().settings.styles;
                }
            }

            showCloseHeader = _appConfig.ShowCloseHeader;
            isContactSupportDetailsOnSettingsPage = _appConfig.IsContactSupportDetailsOnSettingsPage;
            showRestoreSubscriptionOption = _appConfig.GetConfigurationValue<bool>("RestoreSubscriptionOnSettingsPage");

            showManageDownload = _appConfig.GetConfigurationValue<bool>("HasManagedownload");
            loginRequire = _appConfig.LoginRequire;
            closeImg = _appConfig.GetConfigurationValue<string>("LoginCloseIcon");
            headerTextColor = _appConfig.GetConfigurationValue<string>("LoginHeaderFontColor");
            // The page asks the web view to run showHeaderIfMissing only when it builds the close
            // header itself.
            if (showCloseHeader)
            {
                await _jsRuntime.InvokeVoidAsyncWithErrorHandling("showHeaderIfMissing");
            }
            // The support email and policy JSON are loaded only when the support block is built,
            // since only that block's buttons use them.
            if (isContactSupportDetailsOnSettingsPage)
            {
                email = await _contentRepository.GetEmail();
                policyDetails = await _contentRepository.GetSettingsForKeyAsync("Policys");
            }

            TrackEvent("opened_page", "opened_page_settings");
        }
        public bool _profileIconvisible { get; set; }
        public bool showRestoreSubscriptionOption { get; set; }
        /// <summary>
        /// Only an already active purchase is restored; no new purchase is started here. With none
        /// found, the error popup points the user to the login page, re-rendered through
        /// InvokeAsync since this runs after an await.
        /// </summary>
        private async void RestoreSubscription()
        {
            var inAppPurchase = await _inAppPurchaseService.WasItemPurchasedAndStillActive();
            if (inAppPurchase == null)
            {
                errorTitle = "Restore Subscription";
                errorMessage = "We could not find a subscription on your account. Please go to the login page to purchase a subscription.";
                hasError = true;
                await InvokeAsync(StateHasChanged);
            }
            else
            {
                RestoreUserPurchaseAndLogin(inAppPurchase);
            }
        }

        /// <summary>
        /// The same purchase token maps to the same stored user: a saved user found for the token
        /// lends its id to the new record.
        /// </summary>
        private async void RestoreUserPurchaseAndLogin(InAppBillingPurchase inAppPurchase)
        {
            var inAppPurchaseUser = CreateInAppPurchaseUser(inAppPurchase);
            var existingInAppPurchsaeUser = await _contentRepository.GetInAppPurchaseUser(inAppPurchase.PurchaseToken);
            if (existingInAppPurchsaeUser != null)
            {
                inAppPurchaseUser.UserId = existingInAppPurchsaeUser.Id;
            }
            SaveNewUserData(inAppPurchaseUser);
        }

        /// <summary>
        /// A fresh random id per call, kept only when no saved user has this purchase token.
        /// </summary>
        private AuthResponse CreateInAppPurchaseUser(InAppBillingPurchase inAppPurchase)
        {
            return new AuthResponse
            {
                UserId = $"inapp-purchase-user-{Guid.NewGuid()}",
                LoginType = "InAppPurchse",
                Name = $"InApp Purchase {inAppPurchase.ProductId}",
                UserToken = inAppPurchase.PurchaseToken,
                Status = (int)StatusCode.Success
            };
        }
        /// <summary>
        /// Saves the user as the current one, authorized when Status is Success; it writes no
        /// profile to local storage and does not navigate.
        /// </summary>
        private async void SaveNewUserData(AuthResponse result)
        {
            // An empty id fills the invalid-credentials popup, with its two optional actions read
            // from configuration.
            if (string.IsNullOrEmpty(result.UserId))
            {
                errorTitle = "Invalid Credentials";
                errorMessage = "We could not verify the credentials you have input. Please, try again.";
                hasPrimaryAction = _appConfig.GetConfigurationValue<bool>("HasPrimaryAction");
                hasSecondaryAction = _appConfig.GetConfigurationValue<bool>("HasSecondaryAction");
                if (hasPrimaryAction)
                {
                    primaryActionTitle = _appConfig.GetConfigurationValue<string>("PrimaryActionTitle");
                    primaryActionParameter = _appConfig.GetConfigurationValue<string>("PrimaryActionParameter");
                }
                if (hasSecondaryAction)
                {
                    secondaryActionTitle = _appConfig.GetConfigurationValue<string>("SecondaryActionTitle");
                    secondaryActionParameter = _appConfig.GetConfigurationValue<string>("SecondaryActionParameter");
                }
                hasError = true;
                await InvokeAsync(StateHasChanged);
            }
            else
            {
                var users = new List<AppUser>();
                AppUser user = new AppUser
                {
                    Id = result.UserId,
                    IsAuthorized = result.Status == (int)StatusCode.Success,
                    IsCurrentUser = true,
                    LastAuth = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fffffff"),
                    LoginType = result.Email,
                    UserToken = result.UserToken
                };
                users.Add(user);
                await _contentRepository.SaveUserInfo(users);
            }
        }
        private async Task GetFontSelection()
        {
            var fontSize = await _contentRepository.GetSettingsForKeyAsync("TextSize");
            if (!string.IsNullOrWhiteSpace(fontSize))
            {
                // Only a plain decimal parses, for example "1.125" in the invariant culture; a
                // failed parse sets activeZoomFactor to 0, since TryParse writes its out argument
                // even on failure, so no size button is marked.
                double.TryParse(fontSize, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out activeZoomFactor);
            }
        }
        /// <summary>
        /// For each active publication that is downloaded or installing, refreshes its cache,
        /// removes its articles and updates its major cache, in that order. It then starts content
        /// instantiation and a progress refresh without awaiting them. A failure in one publication
        /// is written to the console, and the loop moves on to the next.
        /// </summary>
        private async Task UpdateContent()
        {
            UpdatingContent = true;
            // Re-rendered before the first service call so the loader shows while the calls run.
            await InvokeAsync(StateHasChanged);
            // The loop walks its own list, filled from GetActivePublications, not the collection
            // that call returned.
            var downs = new List<MergedPublications>();

            var baseDowns = _appConfig.GetActivePublications();
            foreach (var item in baseDowns)
            {
                downs.Add(item);
            }

            foreach (MergedPublications item in downs)
            {
                try
                {
                    if (item.Status == ContentStatus.Downloaded || item.Status == ContentStatus.Installing)
                    {
                        await _contentService.RefreshCacheBasedOnPublication(item.PublicationId.ToString());
                        await _contentService.RemoveArticleBasedOnPublication(item.PublicationId.ToString());
                        await _contentService.UpdateMajorCacheBasedOnPublication(item.PublicationId.ToString());

                        // Both tasks are discarded, so the loop moves to the next publication at
                        // once while instantiation may still run.
                        _ = _contentService.InstantiateContentAsync(true);
                        _ = Refresh();
                    }
                }
                catch (Exception e)
                {
                    _ = Refresh();
                    Console.WriteLine(e);
                }
            }

            // Reached once every publication's three awaited steps are done; instantiation started
            // above may still be running.
            UpdatingContent = false;
            isUpdatingContentCompleted = true;
            _ = Refresh();
        }

        /// <summary>
        /// Takes the refresh service's current percentage, maps it to a loading text and re-renders
        /// through InvokeAsync, since it runs from tasks that are not awaited.
        /// </summary>
        private async Task Refresh()
        {
            percentage = _refreshService.Percentage;
            GetLoadText();
            await InvokeAsync(StateHasChanged);
        }
        /// <summary>
        /// The modal's Yes: with isForResetConfirmation false it goes to the PIN page; with true it
        /// clears all data, closes the modal, shows a snackbar, marks the user signed out and goes
        /// to the root page.
        /// </summary>
        private async Task RedirectToPinCode()
        {
            if (isForResetConfirmation == false)
            {
                _navigationManager.NavigateTo("/settings/pincode", false, false);
            }
            else
            {
                await _contentRepository.CleaDataAsyncForReset();
                ShowConfirmationModal = false;
                _snackbar.Add("Reset done successfully...", Severity.Success);
                IsAuthenticated = false;
                _navigationManager.NavigateTo("/", false, false);
            }
        }

        private async Task RedirectToLogin()
        {
            _navigationManager.NavigateTo("/ClientLogin", false, false);
        }
        /// <summary>
        /// A native alert guards the reset, and CANCEL returns false, so nothing changes; RESET APP
        /// runs the same steps as the reset branch of RedirectToPinCode.
        /// </summary>
        private async void ResetConfirmationAlert()
        {
            var isAccepted = await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Warning!", "This will clear all the content on your app and restore the app to initial state.", "RESET APP", "CANCEL");
            if (isAccepted)
            {
                await _contentRepository.CleaDataAsyncForReset();
                ShowConfirmationModal = false;
                _snackbar.Add("Reset done successfully...", Severity.Success);
                IsAuthenticated = false;
                _navigationManager.NavigateTo("/", false, false);
            }
        }

        /// <summary>
        /// Marks the saved current user neither authorized nor current, removes the login keys from
        /// local storage and tells the profile listeners. It then re-reads IsAuthenticated so the
        /// Login button replaces Logout, and navigates home. With no current user, only the
        /// storage, refresh and re-read steps run.
        /// </summary>
        private async Task Logout()
        {
            var user = await _contentRepository.GetCurrentUser();
            if (user != null)
            {
                user.IsAuthorized = false;
                user.IsCurrentUser = false;
                var users = new List<AppUser>();
                users.Add(user);
                await _contentRepository.SaveUserInfo(users);
            }
            await RemoveLoginLocalStorage();
            _refreshProfileService.CallRequestRefresh();
            await ValidateAuthentication();
            _snackbar.Add("Logged out successfully", Severity.Success);
            await InvokeAsync(StateHasChanged);
            _navigationManager.NavigateTo("/", false, false);
            TrackEvent("logout", "successful_logout");
        }

        /// <summary>
        /// Profile is the key ClientLogin writes the user's name under.
        /// </summary>
        private async Task RemoveLoginLocalStorage()
        {
            await localStorage.RemoveItemAsync("AuthToken");
            await localStorage.RemoveItemAsync("ClientAuthToken");
            await localStorage.RemoveItemAsync("Profile");
            await localStorage.RemoveItemAsync("SubmenuId");
        }
        private async Task ClientLogin()
        {
            _navigationManager.NavigateTo("/ClientLogin", false, false);
        }

        /// <summary>
        /// Fills the shared modal with the content-change text and sets it to the PIN branch;
        /// ToggleModal then flips the modal from closed to open.
        /// </summary>
        private async Task ConfirmNewPin()
        {
            ConfirmationTitle = "Changing Content";
            ConfirmationMessage = "You are about to change your content. Are you sure?";
            ConfirmationYes = "Yes";
            ConfirmationNo = "No";
            isForResetConfirmation = false;
            ToggleModal();
        }

        private void ToggleModal()
        {
            ShowConfirmationModal = !ShowConfirmationModal;
        }

        private async Task ValidateAuthentication()
        {
            IsAuthenticated = await _contentRepository.ValidateAuthentication();
        }

        /// <summary>
        /// Every threshold is strict except the top one: 0.75 gives "Nearly done...", 0.76 gives
        /// "Finalizing...", only exactly 1.0 gives "Finished...", and 0.25 or less, 0 included,
        /// gives "Loading...".
        /// </summary>
        private void GetLoadText()
        {
            if (percentage == 1.0)
            {
                loadingText = "Finished...";
            }
            else if (percentage > 0.75)
            {
                loadingText = "Finalizing...";
            }
            else if (percentage > 0.5)
            {
                loadingText = "Nearly done...";
            }
            else if (percentage > 0.25)
            {
                loadingText = "Fetching content..";
            }
            else
            {
                loadingText = "Loading...";
            }
        }
        /// <summary>
        /// Empties the publisher text on the page only; the stored value changes when AddText runs.
        /// </summary>
        public async void Clear()
        {
            PublisherInputText = string.Empty;
            await InvokeAsync(StateHasChanged);
        }
        private async Task AddText()
        {
            await _contentRepository.SetSettingsForKeyAsync("PublisherText", PublisherInputText);
        }
        /// <summary>
        /// Stores the factor as invariant-culture text, the form GetFontSelection parses back:
        /// 1.125 is stored as "1.125", and 1.0 is stored as "1" and reads back as 1.0.
        /// </summary>
        public async void UpdateFontSize(double fontSize)
        {
            await _contentRepository.SetSettingsForKeyAsync("TextSize", fontSize.ToString(CultureInfo.InvariantCulture));
            activeZoomFactor = fontSize;
            await InvokeAsync(StateHasChanged);
        }
        public string PublisherInputText { get; set; }
        /// <summary>
        /// Exact comparison holds because the four factors are exact binary fractions and survive
        /// the text round trip unchanged.
        /// </summary>
        private string GetButtonClass(double selectedZoomFactor)
        {
            return selectedZoomFactor != activeZoomFactor ? "" : "activebutton";
        }

        /// <summary>
        /// Uses the email loaded at start, which is loaded only when the support block, the one
        /// place this button appears, is built.
        /// </summary>
        private async Task ContactSupportClicked()
        {
            _iHelper.RedirectToEmail(email, _navigationManager, _snackbar);
        }
        /// <summary>
        /// Opens the policy's PrivacyPolicyUrl in the external browser. Missing JSON, a null policy
        /// or an empty url does nothing, and any exception, such as one from malformed JSON, is
        /// swallowed.
        /// </summary>
        private async void RedirectToBrowser()
        {
            try
            {
                if (!string.IsNullOrEmpty(policyDetails))
                {
                    var policy = JsonConvert.DeserializeObject<Policy>(policyDetails);
                    if (policy != null && !string.IsNullOrEmpty(policy.PrivacyPolicyUrl))
                    {
                        _iHelper.RedirectToExternalBrowser(policy.PrivacyPolicyUrl);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        private void RedirectToOnboarding()
        {
            _global.PreviousUri = "settings";
            _navigationManager.NavigateTo("/Onboarding", false, false);
        }
        private async Task EventTriggeredOne()
        {
            DoAction(primaryActionParameter);
        }

        private async Task EventTriggeredTwo()
        {
            DoAction(secondaryActionParameter);
        }

        /// <summary>
        /// A url holding "mailto" becomes a mail draft with that prefix removed, and any other
        /// non-empty url opens in the browser. An empty url returns before hasError is cleared, so
        /// the popup stays open.
        /// </summary>
        private void DoAction(string url) {
            if(url.Contains("mailto"))
            {
                SupportDetails supportDetails = new SupportDetails();
                supportDetails.Email = url.Replace("mailto:", "");
                _iHelper.ComposeEmail(supportDetails);
            } else {
                if (string.IsNullOrEmpty(url)) {return;}
                _iHelper.RedirectToExternalBrowser(url);
            }
            hasError = false;
        }

        private async Task ClosePopupEventTriggered()
        {
            hasError = false;
        }

        private async void HandleClick() {
            shoeIframe = false;
        }
        private async void TrackEvent(string key, string value)
        {
            _aptabaseAnalyticsService.TrackEventObject(key, value);
        }

        /// <summary>
        /// Builds either the iframe view or the settings column; the confirmation modal and the
        /// error popup are added after either one. Each sequence number is tied to one call and
        /// must not be reused for another.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (shoeIframe)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "login-header-style");
                builder.OpenElement(2, "button");
                builder.AddAttribute(3, "class", "close-section");
                builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
                builder.OpenElement(5, "img");
                builder.AddAttribute(6, "class", "close-header-icon");
                builder.AddAttribute(7, "src", closeImg);
                builder.CloseElement();
                builder.OpenElement(8, "span");
                builder.AddAttribute(9, "class", "close-text");
                builder.AddAttribute(10, "style", "color: " + headerTextColor);
                builder.AddContent(11, "close");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(12, "iframe");
                builder.AddAttribute(13, "src", link);
                builder.AddAttribute(14, "title", "privacy policy");
                builder.CloseElement();
            }
            else
            {
                if (showCloseHeader)
                {
                    builder.OpenComponent<CloseHeader>(15);
                    builder.AddComponentParameter(16, "previousNavigationPage", "settings");
                    builder.CloseComponent();
                }
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "settings-col-container fontsizecontent settingspage-container y-scrollable");

                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "settings-header-div");
                builder.OpenElement(21, "h2");
                builder.AddAttribute(22, "class", "settings-header theme-font-color");
                builder.AddContent(23, _myResource["SettingsPageTitle"].Value);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "font-selection-div");
                builder.OpenElement(26, "h3");
                builder.AddAttribute(27, "class", "bold fontsizecontent setting-div-gap fontsizecontent  theme-font-color");
                builder.AddContent(28, _myResource["SettingsFontSizeTitle"].Value);
                builder.CloseElement();
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "row-container  ");
                builder.AddAttribute(31, "style", "display:flex; justify-content:space-around");

                builder.OpenElement(32, "button");
                // Each size button passes its own factor, and GetButtonClass marks the one equal
                // to activeZoomFactor; after choosing 1.125, the third button gets activebutton.
                builder.AddAttribute(33, "class", GetButtonClass(0.875) + " fontsizebuttons primary size1");
                builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UpdateFontSize(0.875)));
                builder.AddContent(35, "A");
                builder.CloseElement();

                builder.OpenElement(36, "button");
                builder.AddAttribute(37, "class", GetButtonClass(1.0) + " fontsizebuttons primary size2");
                builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UpdateFontSize(1.0)));
                builder.AddContent(39, "A");
                builder.CloseElement();

                builder.OpenElement(40, "button");
                builder.AddAttribute(41, "class", GetButtonClass(1.125) + " fontsizebuttons primary size3");
                builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UpdateFontSize(1.125)));
                builder.AddContent(43, "A");
                builder.CloseElement();

                builder.OpenElement(44, "button");
                builder.AddAttribute(45, "class", GetButtonClass(1.25) + " fontsizebuttons primary size4");
                builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UpdateFontSize(1.25)));
                builder.AddContent(47, "A");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(48, "<hr class=\"settings-border\">");

                builder.OpenElement(49, "div");
                builder.AddAttribute(50, "class", "settings-border setting-div-gap d-flex flex-column align-items-center ");
                builder.OpenElement(51, "button");
                builder.AddAttribute(52, "class", "primary settings-button setting-div-gap fontsizecontent loading-button settingspage-font");
                // Runs UpdateContent; the loader and the completion text below depend on its two
                // flags.
                builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateContent));
                builder.AddContent(54, _myResource["CheckForNewContentButton"].Value);
                builder.CloseElement();
                if (UpdatingContent)
                {
                    builder.AddMarkupContent(55, "<div class=\"update-content-loader\"></div>");
                }
                if (isUpdatingContentCompleted)
                {
                    builder.OpenElement(56, "div");
                    builder.AddAttribute(57, "class", "updated-content-confirmation theme-font-color");
                    builder.AddContent(58, UpdateContentText);
                    builder.CloseElement();
                }
                if (showManageDownload)
                {
                    // A plain link to /managedownload wraps the button, so the button itself has
                    // no handler.
                    builder.OpenElement(59, "a");
                    builder.AddAttribute(60, "href", "/managedownload");
                    builder.AddAttribute(61, "class", "d-flex flex-column align-items-center");
                    builder.OpenElement(62, "button");
                    builder.AddAttribute(63, "class", "primary settings-button setting-div-gap fontsizecontent settingspage-font");
                    builder.AddContent(64, _myResource["Lbl_ManageDownloads"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(65, "div");
                builder.AddAttribute(66, "class", "settings-border setting-div-gap center-align ");
                builder.OpenElement(67, "div");
                builder.AddAttribute(68, "class", "version-text fontsizecontent theme-font-color");
                builder.AddContent(69, _myResource["VersionLabel"].Value);
                builder.AddContent(70, " ");
                builder.AddContent(71, version);
                builder.CloseElement();
                builder.CloseElement();

                // PIN apps get the change-content button, which opens the confirmation modal
                // through ConfirmNewPin.
                if (_appConfig.IsPinApp)
                {
                    builder.OpenElement(139, "div");
                    builder.AddAttribute(140, "class", "settings-border setting-div-gap d-flex flex-column align-items-center ");
                    builder.OpenElement(141, "button");
                    builder.AddAttribute(142, "class", "primary settings-button setting-div-gap fontsizecontent settingspage-font");
                    builder.AddAttribute(143, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmNewPin));
                    builder.AddContent(144, _myResource["ChangeContentPinButtonText"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // With login required, Logout is built when IsAuthenticated holds and Login
                // otherwise; IsAuthenticated is re-read at start and after logout.
                if (loginRequire)
                {
                    if (IsAuthenticated)
                    {
                        builder.OpenElement(72, "div");
                        builder.AddAttribute(73, "class", "settings-border setting-div-gap d-flex flex-column align-items-center ");
                        builder.OpenElement(74, "button");
                        builder.AddAttribute(75, "class", "primary settings-button setting-div-gap fontsizecontent settingspage-font");
                        builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Logout));
                        builder.AddContent(77, _myResource["LogoutButton"].Value);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(78, "div");
                        builder.AddAttribute(79, "class", "settings-border setting-div-gap d-flex flex-column align-items-center ");
                        builder.OpenElement(80, "button");
                        builder.AddAttribute(81, "class", "primary settings-button setting-div-gap fontsizecontent settingspage-font");
                        builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClientLogin));
                        builder.AddAttribute(83, "FontAutoScalingEnabled", "False");
                        builder.AddContent(84, _myResource["LoginButton"].Value);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }

                // Built only when configuration turns on the restore option; RestoreSubscription
                // never starts a new purchase.
                if (showRestoreSubscriptionOption)
                {
                    builder.OpenElement(85, "div");
                    builder.AddAttribute(86, "class", "settings-border setting-div-gap d-flex flex-column align-items-center ");
                    builder.OpenElement(87, "button");
                    builder.AddAttribute(88, "class", "primary settings-button setting-div-gap fontsizecontent settingspage-font");
                    builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RestoreSubscription));
                    builder.AddContent(90, "Restore subscription");
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // The reset description and button are built only when login is required.
                if (loginRequire)
                {
                    builder.OpenElement(91, "div");
                    builder.AddAttribute(92, "class", "settings-border setting-div-gap d-flex reset-description-container flex-column boldtext theme-font-color");
                    builder.OpenElement(93, "p");
                    builder.AddAttribute(94, "class", "center-align reset-description");
                    builder.AddContent(95, _myResource["Reset_Desc"].Value);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(96, "div");
                    builder.AddAttribute(97, "class", "setting-div-gap d-flex flex-column align-items-center ");
                    builder.OpenElement(98, "button");
                    builder.AddAttribute(99, "class", "primary reset-button text-danger setting-div-gap fontsizecontent reset-btn-margin");
                    builder.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetConfirmationAlert));
                    builder.AddContent(101, _myResource["Lbl_ResetApp"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // The support, feature overview and privacy buttons need the email and policy JSON
                // that OnInitializedAsync loads under this same flag.
                if (isContactSupportDetailsOnSettingsPage)
                {
                    builder.OpenElement(102, "div");
                    builder.AddAttribute(103, "class", "setting-help-block theme-bg-color");
                    builder.OpenElement(104, "div");
                    builder.AddAttribute(105, "class", "d-flex innerstickydiv");
                    builder.OpenElement(106, "button");
                    builder.AddAttribute(107, "class", "primary contect-button contactSupportText settingspage-font");
                    builder.AddAttribute(108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ContactSupportClicked));
                    builder.AddContent(109, _myResource["Lbl_Support"].Value);
                    builder.CloseElement();
                    builder.OpenElement(110, "button");
                    builder.AddAttribute(111, "class", "btn primary contect-button center-align settingspage-font");
                    builder.AddAttribute(112, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RedirectToOnboarding));
                    builder.AddContent(113, _myResource["Lbl_FeatureaOverview"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(114, "button");
                    builder.AddAttribute(115, "class", "center-align privacytext primary-font-color settingspage-font");
                    builder.AddAttribute(116, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RedirectToBrowser));
                    builder.AddContent(117, _myResource["Lbl_PrivacyStatement"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            // ConfirmationTask is RedirectToPinCode, so isForResetConfirmation decides what Yes
            // does; Toggle is ToggleModal.
            if (ShowConfirmationModal)
            {
                builder.OpenElement(118, "div");
                builder.AddAttribute(119, "class", "changeContent-modal");
                builder.OpenComponent<Common.ConfirmationModal>(120);
                builder.AddComponentParameter(121, "ConfirmationTitle", ConfirmationTitle);
                builder.AddComponentParameter(122, "ConfirmationMessage", ConfirmationMessage);
                builder.AddComponentParameter(123, "ConfirmationYes", ConfirmationYes);
                builder.AddComponentParameter(124, "ConfirmationNo", ConfirmationNo);
                builder.AddComponentParameter(125, "ConfirmationTask", EventCallback.Factory.Create(this, RedirectToPinCode));
                builder.AddComponentParameter(126, "Toggle", EventCallback.Factory.Create(this, ToggleModal));
                builder.CloseComponent();
                builder.CloseElement();
            }

            // The action callbacks send the same stored targets that are passed as parameters to
            // DoAction; Close only clears hasError.
            if (hasError)
            {
                builder.OpenComponent<GenericInfo>(127);
                builder.AddComponentParameter(128, "Title", errorTitle);
                builder.AddComponentParameter(129, "Message", errorMessage);
                builder.AddComponentParameter(130, "ActionTriggerOne", EventCallback.Factory.Create(this, EventTriggeredOne));
                builder.AddComponentParameter(131, "ActionTriggerTwo", EventCallback.Factory.Create(this, EventTriggeredTwo));
                builder.AddComponentParameter(132, "hasPrimaryAction", hasPrimaryAction);
                builder.AddComponentParameter(133, "primaryActionTitle", primaryActionTitle);
                builder.AddComponentParameter(134, "primaryActionParameter", primaryActionParameter);
                builder.AddComponentParameter(135, "hasSecondaryAction", hasSecondaryAction);
                builder.AddComponentParameter(136, "secondaryActionTitle", secondaryActionTitle);
                builder.AddComponentParameter(137, "secondaryActionParameter", secondaryActionParameter);
                builder.AddComponentParameter(138, "Close", EventCallback.Factory.Create(this, ClosePopupEventTriggered));
                builder.CloseComponent();
            }
        }
    }
}

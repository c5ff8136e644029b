/*
 * Drives the login page. LoginUser checks connectivity and input, Authenticate signs in through
 * IAuthService and fetches permissions, and SaveNewUserData either fills the error popup or stores
 * the user, saves the profile name, refreshes profile listeners, logs analytics and navigates on.
 * Subscribe takes the store path instead, building a user from the active or newly made purchase.
 * The permission list sits in a field between Authenticate and SaveNewUserData, so those two must
 * run in that order. The popup's two optional actions open a mail draft or a browser through
 * IHelper.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Plugin.InAppBilling;
using TalsaFen.Core.Languages;
using TalsaFen.Core.Models.Account;
using TalsaFen.Core.Models.AppStructure;
using TalsaFen.Core.Models.Auth;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Models.Enums;
using TalsaFen.Core.Models.Help;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Client.Pages.Account
{
    /// <summary>
    /// Sign-in of a subscriber (or restore of a store subscription). On success the user is stored
    /// as the current, authorised user and the app goes on to the article or page that asked for
    /// the login.
    /// </summary>
    public partial class ClientLogin
    {
        [Inject] private IAuthService _authService { get; set; }
        [Inject] private IInAppPurchaseService _inAppPurchaseService { get; set; }
        [Inject] private IContentRepository _contentRepository { get; set; }
        [Inject] private IContentService _contentService { get; set; }
        [Inject] private IAppConfig _appConfig { get; set; }
        [Inject] private IHelper _iHelper { get; set; }
        [Inject] private GlobalModel _global { get; set; }
        [Inject] private IAptabaseAnalyticsService _aptabaseAnalyticsService { get; set; }
        [Inject] private IStringLocalizer<Language> _myResource { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }
        [Inject] private ILocalStorageService _localStorage { get; set; }
        [Inject] private IRefreshProfileService _refreshProfileService { get; set; }

        [Parameter] public string ArticleId { get; set; }
        [Parameter] public string WidgetId { get; set; }

        /// <summary>
        /// Bound to the two input fields; both must be non-blank before any call goes out.
        /// </summary>
        private string credentialOne;
        private string credentialTwo;
        private bool loading;
        /// <summary>
        /// Set by Authenticate and written onto the saved user by SaveNewUserData; Subscribe does
        /// not set it.
        /// </summary>
        private string permissionList;
        private bool supportInAppPurchases;
        /// <summary>
        /// Error popup state: ShowError clears both actions, and only the invalid-credentials
        /// branch turns them on again from configuration.
        /// </summary>
        public bool hasError;
        public string errorTitle;
        public string errorMessage;
        public bool hasPrimaryAction;
        public string primaryActionTitle;
        public string primaryActionParameter;
        public bool hasSecondaryAction;
        public string secondaryActionTitle;
        public string secondaryActionParameter;

        protected override void OnInitialized()
        {
            supportInAppPurchases = _appConfig.GetConfigurationValue<bool>("SupportInAppPurchases");
        }

        private async Task LoginUser()
        {
            // Checked first, so an offline device gets the offline message even with an empty
            // form.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                ShowError("Offline", "You appear to be offline, please connect to the internet to login");
                return;
            }
            if (string.IsNullOrWhiteSpace(credentialOne) || string.IsNullOrWhiteSpace(credentialTwo))
            {
                ShowError("Login", "Please enter your username and password.");
                return;
            }
            // Any exception from either step shows the generic loading error; loading is reset
            // after the try in both cases.
            loading = true;
            try
            {
                await SaveNewUserData(await Authenticate());
            }
            catch (Exception)
            {
                ShowError("Login", _myResource["GenericLoadingError"].Value);
            }
            loading = false;
        }

        /// <summary>
        /// Signs in over SOAP when "UseSOAPAuthentication" is set, else over REST with the user's
        /// status checked; the permission list is then fetched for the user.
        /// </summary>
        private async Task<AuthResponse> Authenticate()
        {
            AuthResponse result;
            if (_appConfig.GetConfigurationValue<bool>("UseSOAPAuthentication"))
            {
                var soap = await _authService.AuthenticateAndAuthorizeSOAPUser(credentialOne, credentialTwo);
                // A SOAP reply carries no display name, so the typed username becomes Name; no
                // token is set on this path.
                result = soap == null ? null : new AuthResponse { UserId = soap.UserId, Status = soap.Status, Name = credentialOne, LoginType = "SOAP" };
            }
            else
            {
                result = await _authService.AuthenticateAndAuthorizeUser(credentialOne, credentialTwo);
                // Example: the sign-in returns a user id but CheckUserStatus returns null; Status
                // becomes Failed, and the user is still saved, with IsAuthorized false.
                if (!string.IsNullOrEmpty(result?.UserId))
                    result.Status = (await _authService.CheckUserStatus(result.UserId, result.UserToken))?.Status ?? (int)StatusCode.Failed;
            }
            // Permissions are fetched on both paths, only when a user id came back; otherwise
            // permissionList is left as it was.
            if (!string.IsNullOrEmpty(result?.UserId))
                permissionList = (await _authService.GetUserPermissions(result.UserId))?.PermissionList;
            return result;
        }

        /// <summary>
        /// Signs in with the store subscription, if the store reports one.
        /// </summary>
        private async Task Subscribe()
        {
            loading = true;
            // An active purchase is reused, and a new purchase is started only when none is found;
            // loading is cleared after whichever call ran.
            var purchase = await _inAppPurchaseService.WasItemPurchasedAndStillActive() ?? await _inAppPurchaseService.MakePurchase();
            loading = false;
            if (purchase == null)
            {
                ShowError("Subscription", "We could not find a subscription on your account.");
                return;
            }
            // A fresh id is made on every store sign-in; the lookup below swaps in the id already
            // saved for the same purchase token, so one purchase maps to one stored user.
            var user = new AuthResponse
            {
                UserId = $"inapp-purchase-user-{Guid.NewGuid()}",
                LoginType = "InAppPurchse",
                Name = $"InApp Purchase {purchase.ProductId}",
                UserToken = purchase.PurchaseToken,
                Status = (int)StatusCode.Success
            };
            var existing = await _contentRepository.GetInAppPurchaseUser(purchase.PurchaseToken);
            if (existing != null)
            {
                user.UserId = existing.Id;
            }
            await SaveNewUserData(user);
        }

        private async Task SaveNewUserData(AuthResponse result)
        {
            // A null result or a missing user id is the failure case; a user with an id but a
            // non-success status is still saved, as unauthorized.
            if (string.IsNullOrEmpty(result?.UserId))
            {
                ShowError("Invalid Credentials", "We could not verify the credentials you have input. Please, try again.");
                // ShowError above cleared both actions; each is turned back on only when
                // configuration asks, with its title and target read from it too.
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
                return;
            }

            // Saved as the current user; LastAuth is UTC text with seven fractional-second digits.
            await _contentRepository.SaveUserInfo(
            [
                new AppUser
                {
                    Id = result.UserId,
                    IsAuthorized = result.Status == (int)StatusCode.Success,
                    IsCurrentUser = true,
                    LastAuth = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fffffff"),
                    LoginType = result.LoginType,
                    UserToken = result.UserToken,
                    PermissionList = permissionList
                }
            ]);
            // Name splits at the first space only: "A B C" gives FirstName "A" and LastName "B C",
            // a one-word name leaves LastName null, and a null Name gives FirstName "".
            var names = (result.Name ?? "").Split(' ', 2);
            await _localStorage.SetItemAsync("Profile", new ProfileModel { FirstName = names[0], LastName = names.ElementAtOrDefault(1) });
            // The profile service is scoped per web view, so this refresh reaches the listening
            // components of the current view.
            _refreshProfileService.CallRequestRefresh();
            _aptabaseAnalyticsService.TrackEventObject("login", "successful_login");
            // The next page is worked out before CurrentUri is cleared, because GetNextPage reads
            // CurrentUri.
            _navigationManager.NavigateTo(await GetNextPage(), false, false);
            _global.CurrentUri = null;
        }

        /// <summary>
        /// The item that asked for the login opens the way the widgets open it, once the user's
        /// permission for its folder's parent holds (else the No Permission alert); an item that is
        /// no folder skips the check, as in the widgets. Otherwise the page stored in CurrentUri, or home.
        /// </summary>
        private async Task<string> GetNextPage()
        {
            // Example: ArticleId names a folder whose parent the user may not open; the alert
            // shows and the code falls through to CurrentUri or home.
            var folder = string.IsNullOrEmpty(ArticleId) ? null : await _contentRepository.GetFolderAsync(ArticleId);
            if (folder != null && !await _contentService.ValidatePermission(folder.ParentId))
                await Microsoft.Maui.Controls.Application.Current!.MainPage!.DisplayAlert(TalsaFen.Core.Services.Constants.NoPermissionTitle, TalsaFen.Core.Services.Constants.NoPermissionMessage, "Close");
            else if (!string.IsNullOrEmpty(ArticleId))
            {
                // Stream-based apps open the item in the widget's content carousel when a WidgetId
                // came with it; without one, or for other content types, the selection details
                // page opens.
                return _appConfig.GetContentType == ContentTypes.StreamBased && !string.IsNullOrEmpty(WidgetId)
                    ? $"content-carousel/StreamBased/{WidgetId}/{ArticleId}"
                    : $"SelectionDetails/{ArticleId}";
            }
            // A null or empty CurrentUri sends the user to "home".
            return string.IsNullOrEmpty(_global.CurrentUri) ? "home" : _global.CurrentUri;
        }

        private void ShowError(string title, string message)
        {
            errorTitle = title;
            errorMessage = message;
            hasPrimaryAction = hasSecondaryAction = false;
            hasError = true;
        }

        private Task EventTriggeredOne() => DoAction(primaryActionParameter);

        private Task EventTriggeredTwo() => DoAction(secondaryActionParameter);

        /// <summary>
        /// A url holding "mailto" opens a mail draft with that prefix removed, any other non-empty
        /// url opens in the external browser, and in every case, an empty url included, the popup
        /// closes.
        /// </summary>
        private Task DoAction(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                if (url.Contains("mailto"))
                    _iHelper.ComposeEmail(new SupportDetails { Email = url.Replace("mailto:", "") });
                else
                    _iHelper.RedirectToExternalBrowser(url);
            }
            hasError = false;
            return Task.CompletedTask;
        }

        private void ClosePopupEventTriggered() => hasError = false;
    }
}

/*
 * Signs a user in with the two entered credentials through the auth service. On success it stores
 * an AppUser record in browser storage under "LoggedInUser", asks the header to check
 * authentication again, and then navigates. On failure it only sets hasError, and nothing is
 * stored.
 */
using Microsoft.AspNetCore.Components;
using TalsaFen.Core.Models.Auth;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;
using TalsaFen.Core.Services.Logic;

namespace TalsaFen.Client.Pages
{
    /// <summary>
    /// Sign-in of the browser front end: the user is kept in the browser ("LoggedInUser"), where
    /// WebValidateAuthentication reads it; then the issue that asked for the login opens, or home.
    /// </summary>
    public partial class WebClientLogin
    {
        [Inject] private IAuthService _authService { get; set; }
        [Inject] private WebLocalStorageService _webStorage { get; set; }
        [Inject] private IRefreshWebHeaderService _refreshWebHeaderService { get; set; }
        [Inject] private NavigationManager _navigation { get; set; }

        [Parameter] public string ArticleId { get; set; }

        private string credentialOne, credentialTwo;
        private bool hasError;

        private async Task LoginUser()
        {
            var result = await _authService.AuthenticateAndAuthorizeUser(credentialOne, credentialTwo);
            // The assignment sets hasError for a null result as well as for an empty UserId, so
            // either case returns before anything is saved.
            if (hasError = string.IsNullOrEmpty(result?.UserId))
                return;
            await _webStorage.SaveDataAsync("LoggedInUser", new AppUser
            {
                Id = result.UserId,
                IsAuthorized = result.Status == (int)StatusCode.Success,
                IsCurrentUser = true,
                LoginType = result.LoginType,
                UserToken = result.UserToken
            });
            // The save is awaited first, so the header's new check reads the user just stored.
            _refreshWebHeaderService.CallRefreshAuthValidationRequested();
            // With ArticleId "42" the target is "SelectionDetails/42". With an empty ArticleId the
            // target is "home".
            _navigation.NavigateTo(string.IsNullOrEmpty(ArticleId) ? "home" : $"SelectionDetails/{ArticleId}");
        }
    }
}

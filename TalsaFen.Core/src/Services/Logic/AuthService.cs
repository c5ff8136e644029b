using TalsaFen.Core.Models.Auth;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Core.Services.Logic
{
    /// <summary>
    /// The primary-constructor parameters are copied into fields, yet the methods below mix the
    /// parameters and the fields; both refer to the same instances.
    /// </summary>
    public class AuthService(IContentRepository _contentRepository, IAppConfig _appConfig, IContentService _contentService) : IAuthService
    {
        private IContentRepository contentRepository = _contentRepository;
        private IAppConfig appConfig = _appConfig;
        private IContentService contentService = _contentService;

        /// <summary>
        /// Provides functionality to authenticate a user by validating provided credentials.
        /// </summary>
        /// <param name="credentialOne">The first credential value used for user authentication. This could be a username or an email address.</param>
        /// <param name="credentialTwo">The second credential value used for user authentication.This could be a user password or PIN code.</param>
        /// <returns>Returns an <see cref="AuthResponse"/> instance indicating the authentication status after validating the
        /// provided credentials.</returns>
        public async Task<AuthResponse> AuthenticateAndAuthorizeUser(string credentialOne, string credentialTwo)
        {
            // Both AppId and DeviceId are filled from the same "AuthId" key.
            AuthRequest authRequest = new AuthRequest
            {
                CredentialOne = credentialOne,
                CredentialTwo = credentialTwo,
                AppId = _appConfig.GetConfigurationValue<string>("AuthId")!,
                DeviceId = _appConfig.GetConfigurationValue<string>("AuthId")!,
                Version = (await _contentRepository.GetCurrentDBVersion()).ToString(),
            };
            // The endpoint key is spelled "AutiApiURL" and must match the settings file exactly; a
            // missing key passes null as the URL.
            return await contentService.AuthUser(_appConfig.GetConfigurationValue<string>("AutiApiURL")!, authRequest);
        }

        /// <summary>
        /// Authenticates and authorizes a user against the SOAP service using the provided credentials.
        /// </summary>
        /// <param name="credentialOne">The username or primary credential to authenticate with the SOAP service.</param>
        /// <param name="credentialTwo">The password or secondary credential to authenticate with the SOAP service.</param>
        /// <returns>An AuthSOAPResponse containing the result of the authentication and authorization attempt.</returns>
        public async Task<AuthSOAPResponse> AuthenticateAndAuthorizeSOAPUser(string credentialOne, string credentialTwo)
        {
            // The field names "UserLoginName" and "Password" are sent as given and must match what
            // the SOAP service expects.
            KeyValuePair<string, string>[] keyValuePairs = [new KeyValuePair<string, string>("UserLoginName", credentialOne),
                    new KeyValuePair<string, string>("Password", credentialTwo)];
            // Uses the same "AutiApiURL" endpoint as AuthenticateAndAuthorizeUser.
            return await contentService.AuthSOAPUser(_appConfig.GetConfigurationValue<string>("AutiApiURL")!, keyValuePairs);
        }

        /// <summary>
        /// Checks whether the user has the necessary permissions to access a specific resource or perform certain
        /// actions.
        /// </summary>
        /// <remarks>Use this method to enforce access control by determining whether the authenticated
        /// user has specific permissions.</remarks>
        /// <param name="id">The unique identifier of the user for whom to check permissions.</param>
        /// <returns>An AccessPermissionResponse containing details about the user's permissions.</returns>
        public async Task<AccessPermissionResponse> GetUserPermissions(string id)
        {
            KeyValuePair<string, string>[] keyValuePairs = [new KeyValuePair<string, string>("UserID", id)];
            // A missing "PermissionApiURL" key passes null as the endpoint.
            return await contentService.GetUserPermissions(_appConfig.GetConfigurationValue<string>("PermissionApiURL")!, keyValuePairs);
        }

        /// <summary>
        /// Retrieves the current status of a user account using the specified user identifier and authentication token.
        /// </summary>
        /// <remarks>Use this method to determine whether a user's account is active before performing
        /// actions that require authentication.</remarks>
        /// <param name="id">The unique identifier of the user whose status is to be checked.</param>
        /// <param name="userToken">The authentication token for the user.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains a UserStatusResponse indicating
        /// the user's current status.</returns>
        public async Task<UserStatusResponse> CheckUserStatus(string id, string userToken)
        {
            UserStatusRequest statusRequest = new UserStatusRequest();
            statusRequest.UserId = id;
            statusRequest.UserToken = userToken;
            statusRequest.AppId = appConfig.GetConfigurationValue<string>("AuthId")!;
            // Version is assigned directly here, while AuthenticateAndAuthorizeUser converts it to
            // a string, so the two request models type it differently.
            statusRequest.Version = await _contentRepository.GetCurrentDBVersion();
            return await contentService.CheckUserStatus(_appConfig.GetConfigurationValue<string>("AuthUserStatusURL")!, statusRequest);
        }
    }
}

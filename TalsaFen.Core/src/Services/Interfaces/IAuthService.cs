/*
 * Authentication contract: two credential strings go to a plain or a SOAP variant, each with its
 * own response type, while status checks add a user token to the id.
 */
using TalsaFen.Core.Models.Auth;

namespace TalsaFen.Core.Services.Interfaces;

public interface IAuthService
{
    Task<AuthResponse> AuthenticateAndAuthorizeUser(string credentialOne, string credentialTwo);
    Task<AuthSOAPResponse> AuthenticateAndAuthorizeSOAPUser(string credentialOne, string credentialTwo);
    Task<UserStatusResponse> CheckUserStatus(string id, string userToken);
    Task<AccessPermissionResponse> GetUserPermissions(string id);
}

/*
 * Asks for a user's status by user id, token, app id and a numeric version.
 */
namespace TalsaFen.Core.Models.Auth;

public class UserStatusRequest
{
    public string UserId { get; set; }
    public string UserToken { get; set; }
    public string AppId { get; set; }
    public int Version { get; set; }
}

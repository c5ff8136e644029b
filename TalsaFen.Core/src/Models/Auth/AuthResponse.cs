/*
 * Login result: user id, name, email, login type, user token and an integer status.
 */
namespace TalsaFen.Core.Models.Auth;

public class AuthResponse
{
    public string UserId { get; set; }
    public string Name { get; set; }
    public string Email { get; set; }
    public string LoginType { get; set; }
    public string UserToken { get; set; }
    public int Status { get; set; }
}

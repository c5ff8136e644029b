/*
 * Holds the access_token value returned when authenticating.
 */
namespace TalsaFen.Core.Models.Account;

public class AuthenticationModel
{
    public string access_token { get; set; }
}

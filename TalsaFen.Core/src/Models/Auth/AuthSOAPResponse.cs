/*
 * Result of the SOAP login: a user id and an integer status.
 */
namespace TalsaFen.Core.Models.Auth;

public class AuthSOAPResponse
{
    public string UserId { get; set; }
    public int Status { get; set; }
}

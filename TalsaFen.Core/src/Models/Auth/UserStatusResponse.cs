/*
 * Carries a user's status as an integer code.
 */
namespace TalsaFen.Core.Models.Auth;

public class UserStatusResponse
{
    public int Status { get; set; }
}

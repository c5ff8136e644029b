/*
 * Carries a user's permission list as one string.
 */
namespace TalsaFen.Core.Models.Auth;

public class AccessPermissionResponse
{
    public string PermissionList { get; set; }
}

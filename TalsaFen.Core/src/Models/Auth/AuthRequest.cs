/*
 * Login request: two credentials plus the app id, device id and app version.
 */
namespace TalsaFen.Core.Models.Auth;

public class AuthRequest
{
    public string CredentialOne { get; set; }
    public string CredentialTwo { get; set; }
    public string AppId { get; set; }
    public string DeviceId { get; set; }
    public string Version { get; set; }
}

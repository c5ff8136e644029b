namespace TalsaFen.Core.Models.Auth;

/// <summary>The Status of the sign-in service's answers.</summary>
public enum StatusCode
{
    Failed = 0,
    Success = 1
}

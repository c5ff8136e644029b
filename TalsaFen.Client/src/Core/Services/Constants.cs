/*
 * Shared names and messages: the home page name, the No Permission alert text that ClientLogin
 * shows, and the subscription policy name registered at startup.
 */
namespace TalsaFen.Core.Services;

public static class Constants
{
    public const string Home = "Home";
    public const string NoPermissionTitle = "No Permission";
    public const string NoPermissionMessage = "You do not have permission to view this article, please purchase subscription.";
    /// <summary>Authorization policy of the subscriber-only pages.</summary>
    public const string SubscriptionPolicy = "Subscription";
}

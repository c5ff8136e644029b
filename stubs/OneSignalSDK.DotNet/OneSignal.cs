// Stands in for OneSignalSDK.DotNet's OneSignal: keeps the app id it was started with and the
// notification permission asked for (granted: a desktop has no permission prompt).
namespace OneSignalSDK.DotNet;

public static class OneSignal
{
    public static string AppId { get; private set; }

    public static OneSignalNotifications Notifications { get; } = new();

    public static void Initialize(string appId) => AppId = appId;
}

public class OneSignalNotifications
{
    public bool Permission { get; private set; }

    public int PermissionRequests { get; private set; }

    public Task<bool> RequestPermissionAsync(bool fallbackToSettings)
    {
        PermissionRequests++;
        Permission = true;
        return Task.FromResult(Permission);
    }
}

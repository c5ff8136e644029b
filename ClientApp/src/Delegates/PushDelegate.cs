/*
 * Turns incoming push messages into local notifications. Shiny calls OnReceived for a received
 * push, and the delegate forwards that push's data, title and message to the injected notification
 * manager.
 */
using Shiny.Notifications;
using Shiny.Push;

namespace ClientApp.Delegates;

public class PushDelegate:IPushDelegate
{
    private readonly Shiny.Notifications.INotificationManager _notificationManager;

    public PushDelegate(
        Shiny.Notifications.INotificationManager notificationManager)
    {
        _notificationManager = notificationManager;
    }
    public async Task OnEntry(PushNotification notification)
    {

    }

    public async Task OnReceived(PushNotification notification)
    {
        // The push's notification part is nullable, so a missing title or message becomes an empty
        // string, while Data goes through as the payload.
        await _notificationManager.Send(new Notification()
        {
            Payload = notification.Data,
            Title = notification.Notification?.Title ?? string.Empty,
            Message = notification.Notification?.Message ?? string.Empty,
        });
    }

    public async Task OnNewToken(string token)
    {

    }

    public async Task OnUnRegistered(string token)
    {
     
    }
}

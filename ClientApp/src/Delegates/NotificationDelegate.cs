/*
 * Gives Shiny's notification system an INotificationDelegate handler to call when a user opens a
 * notification.
 */
using Microsoft.AspNetCore.Components;
using Shiny.Notifications;

namespace ClientApp.Delegates;

public class NotificationDelegate : INotificationDelegate
{

    public async Task OnEntry(NotificationResponse response)
    {

    }
}

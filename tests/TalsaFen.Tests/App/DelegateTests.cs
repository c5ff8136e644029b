/*
 * Builds the app's service container over a fresh temporary data folder, passes the push delegate
 * one push with content and one without, and expects two local notifications in that order, the
 * second with empty title and message.
 */
using ClientApp;
using Microsoft.Extensions.DependencyInjection;
using Shiny.Notifications;
using Shiny.Push;

namespace TalsaFen.Tests.App;

[Collection("app")]
public class DelegateTests
{
    [Fact]
    public async Task AReceivedPushIsSentOnAsALocalNotification()
    {
        MauiLinux.LinuxEssentials.Install(Path.Combine(Path.GetTempPath(), "talsafen-push-" + Guid.NewGuid()));
        var services = MauiProgram.CreateMauiApp().Services;

        var data = new Dictionary<string, string> { ["articleId"] = "a1" };
        await services.GetRequiredService<IPushDelegate>().OnReceived(new PushNotification(data, new PushNotificationContent("New issue", "Summer is out")));
        await services.GetRequiredService<IPushDelegate>().OnReceived(new PushNotification(data, null));

        // The cast holds only while the registered INotificationManager is the stub
        // NotificationManager, whose Sent keeps send order.
        var sent = ((NotificationManager)services.GetRequiredService<INotificationManager>()).Sent;
        Assert.Equal(("New issue", "Summer is out", "a1"), (sent[0].Title, sent[0].Message, sent[0].Payload["articleId"]));
        Assert.Equal(("", ""), (sent[1].Title, sent[1].Message));
    }
}

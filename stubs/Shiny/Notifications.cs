// Stands in for Shiny.Notifications: local notifications are recorded (Sent) and printed, not shown by an OS.
using Microsoft.Extensions.DependencyInjection;
using Shiny.Notifications;

namespace Shiny.Notifications
{
    public class Notification
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public IDictionary<string, string> Payload { get; set; }
    }

    public record NotificationResponse(Notification Notification, string ActionIdentifier = null, string Text = null);

    public interface INotificationDelegate
    {
        Task OnEntry(NotificationResponse response);
    }

    public interface INotificationManager
    {
        Task Send(Notification notification);
    }

    public class NotificationManager : INotificationManager
    {
        readonly List<Notification> sent = new();

        public IReadOnlyList<Notification> Sent { get { lock (sent) return sent.ToArray(); } }

        public Task Send(Notification notification)
        {
            lock (sent)
            {
                if (notification.Id == 0) notification.Id = sent.Count + 1;
                sent.Add(notification);
            }
            Console.WriteLine($"[Shiny] notification {notification.Id}: {notification.Title} - {notification.Message} {System.Text.Json.JsonSerializer.Serialize(notification.Payload)}");
            return Task.CompletedTask;
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class ShinyNotificationsExtensions
    {
        public static IServiceCollection AddNotifications<TDelegate>(this IServiceCollection services) where TDelegate : class, INotificationDelegate
        {
            services.AddSingleton<INotificationManager, NotificationManager>();
            return services.AddSingleton<INotificationDelegate, TDelegate>();
        }
    }
}

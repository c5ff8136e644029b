// Stands in for Shiny.Push: the push delegate and the message it is handed (no push service here).
using Microsoft.Extensions.DependencyInjection;
using Shiny.Push;

namespace Shiny.Push
{
    public record PushNotificationContent(string Title, string Message);

    public record PushNotification(IDictionary<string, string> Data, PushNotificationContent Notification);

    public interface IPushDelegate
    {
        Task OnEntry(PushNotification notification);
        Task OnReceived(PushNotification notification);
        Task OnNewToken(string token);
        Task OnUnRegistered(string token);
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class ShinyPushExtensions
    {
        public static IServiceCollection AddPush<TDelegate>(this IServiceCollection services) where TDelegate : class, IPushDelegate =>
            services.AddSingleton<IPushDelegate, TDelegate>();
    }
}

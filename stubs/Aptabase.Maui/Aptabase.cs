// Stands in for the Aptabase.Maui analytics package (not served): events are kept in memory, in the
// order they were sent, and printed, instead of going to an analytics server.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace Aptabase.Maui;

public record AptabaseEvent(string Name, IReadOnlyDictionary<string, object> Props);

public class AptabaseOptions
{
}

public interface IAptabaseClient
{
    void TrackEvent(string eventName, Dictionary<string, object> props = null);
}

public class AptabaseClient : IAptabaseClient
{
    private readonly List<AptabaseEvent> _events = [];

    public IReadOnlyList<AptabaseEvent> Events
    {
        get { lock (_events) return _events.ToList(); }
    }

    public void TrackEvent(string eventName, Dictionary<string, object> props = null)
    {
        lock (_events) _events.Add(new AptabaseEvent(eventName, new Dictionary<string, object>(props ?? [])));
        Console.WriteLine($"[Aptabase] {eventName} {System.Text.Json.JsonSerializer.Serialize(props)}");
    }
}

public static class AptabaseExtensions
{
    public static MauiAppBuilder UseAptabase(this MauiAppBuilder builder, string appKey, AptabaseOptions options = null)
    {
        builder.Services.AddSingleton<IAptabaseClient, AptabaseClient>();
        return builder;
    }
}

/*
 * Analytics contract with two TrackEventObject overloads, both taking string keys and values.
 */
namespace TalsaFen.Core.Services.Interfaces;

public interface IAptabaseAnalyticsService
{
    void TrackEventObject(string key, string value);
    void TrackEventObject(string key, string value1, string value2, bool condition);
}

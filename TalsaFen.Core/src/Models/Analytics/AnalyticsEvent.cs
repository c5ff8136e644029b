/*
 * One analytics event: a key, a value and named parameter values.
 */
namespace TalsaFen.Core.Models.Analytics;

public class AnalyticsEvent
{
    public string Key { get; set; }
    public string Value { get; set; }
    public Dictionary<string, object> EventParametersAndValues { get; set; }
}

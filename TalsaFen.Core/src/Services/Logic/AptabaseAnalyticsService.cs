using Aptabase.Maui;
using TalsaFen.Core.Models.Analytics;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Core.Services.Logic
{
    /// <summary>
    /// Sends analytics events to Aptabase.
    /// </summary>
    public class AptabaseAnalyticsService : IAptabaseAnalyticsService
    {
        /// <summary>
        /// Held as the single sink for every event sent from this service.
        /// </summary>
        private IAptabaseClient _aptabase;

        /// <summary>
        ///     Initializes a new instance of the AptabaseAnalyticsService class, enabling analytics tracking and integration.
        /// </summary>
        /// <param name="aptabaseClient">The Aptabase client used to report analytics events. Cannot be null.</param>
        public AptabaseAnalyticsService(IAptabaseClient aptabaseClient)
        {
            _aptabase = aptabaseClient;
        }

        /// <summary>
        ///     Tracks an analytics event and reports it to the configured analytics backend.
        /// </summary>
        /// <remarks>Events with a null or empty value, or without any parameters, are ignored and not
        /// reported.</remarks>
        /// <param name="analyticsEvent">The analytics event to track, including an event name and optional key-value parameters.</param>
        public void TrackEvent(AnalyticsEvent analyticsEvent)
        {
            // Both checks are needed: events without a parameter dictionary or with an empty Value
            // are dropped without any signal to the caller.
            if (analyticsEvent.EventParametersAndValues == null
                           || string.IsNullOrEmpty(analyticsEvent.Value))
            {
                return;
            }

            // Only Key and the parameter dictionary are sent; Value serves solely as the gate
            // above.
            _aptabase.TrackEvent(analyticsEvent.Key, analyticsEvent.EventParametersAndValues);
        }

        /// <summary>
        ///     Tracks an analytics event using the specified key and value, sending the data to the configured analytics
        ///     service.
        /// </summary>
        /// <remarks>No event is sent if the value is null or empty. This method can be used to
        /// record custom analytics events for monitoring and diagnostics.</remarks>
        /// <param name="key">The identifier of the analytics event to track.</param>
        /// <param name="value">The value associated with the event, such as a numeric or string measurement. Cannot be null or empty.</param>
        public void TrackEventObject(string key, string value)
        {
            // Checked here as well as in TrackEvent so an empty value returns before any event
            // object is allocated.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            // The key is used both as the event name and as the single property name, for example
            // key "Page", value "Home" sends event "Page" with {"Page": "Home"}.
            var analyticsEvent = new AnalyticsEvent
            {
                Key = key,
                Value = value,
                EventParametersAndValues = new Dictionary<string, object>
                {
                    { key, value }
                }
            };

            TrackEvent(analyticsEvent);
        }

        /// <summary>
        ///     Tracks a custom analytics event using the specified key and values, sending the event data to the configured
        ///     analytics backend if valid.
        /// </summary>
        /// <remarks>Events are only tracked if both value parameters are non-null and non-empty. This
        /// method is typically used to record custom telemetry or usage events for analytics purposes.</remarks>
        /// <param name="key">The identifier for the analytics event. This value is used as the property name in the event data.</param>
        /// <param name="value1">The value to track when the condition parameter is true. Cannot be null or empty.</param>
        /// <param name="value2">The value to track when the condition parameter is false. Cannot be null or empty.</param>
        /// <param name="condition">A Boolean value that determines which value parameter is tracked. If true, value1 is used; if false, value2
        /// is used.</param>
        public void TrackEventObject(string key, string value1, string value2, bool condition)
        {
            // Both candidates must be non-empty even though only one is sent, so an empty unused
            // value still suppresses the event.
            if (string.IsNullOrEmpty(value1) || string.IsNullOrEmpty(value2))
            {
                return;
            }

            // The condition picks the same value for Value and for the single property, keeping
            // the TrackEvent gate consistent with what is sent.
            var analyticsEvent = new AnalyticsEvent
            {
                Key = key,
                Value = condition ? value1 : value2,
                EventParametersAndValues = new Dictionary<string, object>
                {
                    { key, condition ? value1 : value2 }
                }
            };

            TrackEvent(analyticsEvent);
        }
    }
}

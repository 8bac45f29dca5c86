/*
 * Defines contracts for analytics: events expose their tracked type and category and accept shared
 * common properties, pending events are resolved later with one or two strings, and providers
 * flush batches of events asynchronously and close.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LansaLix.AnalyticsTracking
{
    public interface IAnalyticsEvent
    {
        AnalyticsEvent.TrackedEvent GetTrackedEventType();
        void SetCommonProperties(AnalyticsEvent.CommonProperties properties);
        AnalyticsEvent.EventCategory GetEventCategory();
    }

    public interface IAnalyticsPendingEvent : IAnalyticsEvent
    {
        bool IsResolved();
        void Resolve(string resolution1, string resolution2 = "");
    }

    public interface IAnalyticsProvider
    {
        Task Flush(List<IAnalyticsEvent> analyticsEvents);
        void Close();
    }
}

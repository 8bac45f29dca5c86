/*
 * Routes analytics events from game code to one backend, chosen once in the static constructor
 * from the client config: a do-nothing backend in Autoplay Mode, otherwise the local one. Track is
 * the gate every event passes through. Unresolved pending events are dropped, then the tracking
 * flag and the optional category allow-list are checked, and only then are the identity's common
 * properties stamped on and the event handed to the backend. Pending events are parked per
 * producer (client or server) by QueuePending and later pulled out by type with
 * TryGetQueuedPendingEventByType, which removes what it returns. All state is static and shared by
 * every caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LansaLix.AnalyticsTracking;

namespace LansaLix
{
    public static class Analytics
    {
        /// <summary>
        /// Assigned in Init, which the static constructor runs before any member of the class is
        /// first used, so every public method finds a backend.
        /// </summary>
        private static AnalyticsSystem analyticsSystem = null;
        private static bool trackingEnabled = true;

        /// <summary>
        /// Empty means no filter. Nothing in this class removes entries, so once
        /// AddEventCategoryFilters adds any, only the listed categories pass Track.
        /// </summary>
        private static List<string> allowedEventCategories = new List<string>();

        /// <summary>
        /// Only Client and Server have lists here; any producer type without a key makes the
        /// indexer in QueuePending and TryGetQueuedPendingEventByType throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<AnalyticsEvent.ProducerType, List<IAnalyticsPendingEvent>> pendingEvents =
            new Dictionary<AnalyticsEvent.ProducerType, List<IAnalyticsPendingEvent>>()
            {
                { AnalyticsEvent.ProducerType.Client, new List<IAnalyticsPendingEvent>() },
                { AnalyticsEvent.ProducerType.Server, new List<IAnalyticsPendingEvent>() }
            };

        static Analytics()
        {
            Init();
        }

        private static void Init()
        {
            // Replace backend system with a null-backend if the client is in Autoplay Mode
            if (IsAutoplay())
            {
                analyticsSystem = new NullAnalyticsSystem();
            }
            else
            {
                analyticsSystem = new LocalAnalyticsSystem();
            }

            analyticsSystem.Init();
            Log.Info(LogGroups.Analytics, "Analytics initialized");
        }

        public static void AddProvider(IAnalyticsProvider analyticsProvider)
        {
            analyticsSystem.AddProvider(analyticsProvider);
        }

        public static void AddEventCategoryFilters(List<string> eventCategories)
        {
            // Appends, duplicates included; entries are matched against the text
            // GetEventCategory().ToString() yields.
            allowedEventCategories.AddRange(eventCategories);
        }

        public static void EnableTracking(bool enable)
        {
            trackingEnabled = enable;
        }

        public static void Track(IAnalyticsEvent analyticsEvent, AnalyticsIdentity.IReadonly identity)
        {
            Log.Assert(LogGroups.Analytics, analyticsEvent.GetTrackedEventType() != AnalyticsEvent.TrackedEvent.Invalid,
                "Tracked event type not set on event");

            IAnalyticsPendingEvent pendingEvent = analyticsEvent as IAnalyticsPendingEvent;
            if (pendingEvent != null)
            {
                // An unresolved pending event is dropped here, before the tracking flag is read,
                // so this log line appears even with tracking off.
                if (!pendingEvent.IsResolved())
                {
                    Log.Info(LogGroups.Analytics,
                        $"Pending event {pendingEvent.GetTrackedEventType()} was not resolved.");
                    return;
                }
            }

            if (!trackingEnabled)
            {
                return;
            }

            if (allowedEventCategories.Count > 0)
            {
                if (!allowedEventCategories.Contains(analyticsEvent.GetEventCategory().ToString()))
                {
                    return;
                }
            }

            // Properties are stamped on only after every filter has passed, so events rejected
            // above are never modified.
            analyticsEvent.SetCommonProperties(identity.CommonProperties);
            analyticsSystem.Track(analyticsEvent);
            Log.Info(LogGroups.Analytics, $"Track analytics event {analyticsEvent.GetTrackedEventType()}");
        }

        public static void Track(IAnalyticsEvent analyticsEvent, AnalyticsIdentity.IReadonly identity, AnalyticsEvent.ProducerType checkProducerType)
        {
            // If the identity's producer type differs, the event is silently ignored, so the same
            // call made on both client and server is tracked only on the matching side.
            if (identity.CommonProperties.producerType == checkProducerType)
            {
                Track(analyticsEvent, identity);
            }
        }

        public static void QueuePending(IAnalyticsPendingEvent pendingEvent, AnalyticsIdentity.IReadonly identity, AnalyticsEvent.ProducerType checkProducerType)
        {
            if (identity.CommonProperties.producerType == checkProducerType)
            {
                // Remove any already queued event
                pendingEvents[checkProducerType].RemoveAll(e => e.GetTrackedEventType() == pendingEvent.GetTrackedEventType());
                // Together with the removal above, each producer list holds at most one event per
                // tracked type.
                pendingEvents[checkProducerType].Add(pendingEvent);
            }
        }

        public static bool TryGetQueuedPendingEventByType(AnalyticsEvent.TrackedEvent trackedEvent, AnalyticsIdentity.IReadonly identity, AnalyticsEvent.ProducerType checkProducerType, out IAnalyticsPendingEvent pendingEvent)
        {
            if (identity.CommonProperties.producerType == checkProducerType)
            {
                // This local shadows the static field, hence the class-qualified name on the
                // right.
                List<IAnalyticsPendingEvent> pendingEvents = Analytics.pendingEvents[checkProducerType];

                // Searches from the end and removes the match, so a queued event is handed out
                // once; a second call for the same type returns false until it is queued again.
                for (int i = pendingEvents.Count - 1; i >= 0; i--)
                {
                    if (pendingEvents[i].GetTrackedEventType() == trackedEvent)
                    {
                        pendingEvent = pendingEvents[i];
                        pendingEvents.RemoveAt(i);
                        return true;
                    }
                }
            }

            pendingEvent = null;
            return false;
        }

        public static Task Flush()
        {
            Task flushTask = analyticsSystem.Flush();
            // The flush is already started when the context is checked, so calling from another
            // synchronization context is logged, with its name, but not prevented.
            Log.Assert(LogGroups.Engine, System.Threading.SynchronizationContext.Current == ThreadUtil.ArtemisContext, ThreadUtil.GetCurrentSynchronizationContextName());
            return flushTask;
        }

        public static void Shutdown()
        {
            analyticsSystem.Shutdown();
        }

        private static bool IsAutoplay()
        {
            // Reads the client config file during static initialization, so the backend choice is
            // fixed for the life of the process.
            return ClientConfig.LoadFromFile(ClientConfig.GetConfigFilePath(), ClientConfig.GetDefaultFallback(), false).IsAutoplay();
        }
    }
}

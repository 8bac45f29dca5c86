/*
 * Routes events from the shared EventSystemState to per-type handlers for one SystemId, passing
 * four caller-chosen extra arguments through to every handler. Subscribe stores one type-erased
 * entry per exact event type and sets the subscriber bit on the EventSystemState; Unsubscribe
 * reverses both. HandleEvents first retries events held in a private EventDB, then fetches events
 * this subscriber has not yet handled and either runs their handler or queues a copy. A handler
 * that returns QueueEvent keeps its event for the next HandleEvents call, and DiscardEvents marks
 * pending events handled without running anything.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using LansaLix.Logging;
using UnityEngine.Rendering;

namespace LansaLix.EcsEventSystem {
    /// <summary>
    /// Simple utility for subscribing to events with an associated handler delegate
    /// and storing a queue of events which haven't been handled yet.
    ///
    /// This class does not poll the EventSystemState or event database for updates.
    /// Instead, QueueEvents should be called initially, and whenever we detect new events
    /// have been added (assuming we can't poll every update without checking for changes).
    /// </summary>
    public sealed class EventHandlers<
        TParam2, TParam3, TParam4, TParam5> {

        /// <summary>
        /// Per-type record: handler is the caller's delegate wrapped to accept the base Event type,
        /// and the flags steer queueing and logging for that type.
        /// </summary>
        private struct SubscribeEntry {
            public ConditionalHandlerDelegate<Event> handler;
            public bool queueable;
            /// <summary>
            /// Logging happens only when this is true and logLabel is non-null; logType picks the
            /// level passed to Log.LogAType.
            /// </summary>
            public bool loggable;
            public LogType logType;
        }

        /// <summary>
        /// Used for three things: the subscription bit on EventSystemState, the query for unhandled
        /// events, and SetHandledBy.
        /// </summary>
        private readonly SystemId subscriberId;

        /// <summary>
        /// Keyed by exact runtime type, so lookups through GetType() match only events whose type
        /// equals the subscribed TEvent; events of other types fall through without a handler.
        /// </summary>
        private readonly Dictionary<System.Type, SubscribeEntry> handlerDict =
            new Dictionary<System.Type, SubscribeEntry>();

        /// <summary>
        /// Private store of retry copies, separate from the shared EventDB; only HandleEvents with
        /// queueEvents false drains it.
        /// </summary>
        private readonly EventDB queuedEvents = new EventDB();

        // If true, we mark events as handled by this SystemId
        // The primary reason for setting this to false is if you have multiple
        // EventHandlers sharing their SystemId
        private readonly bool markHandled;

        // Optional logging context helpers
        // If logLabel is set, we'll log info about incoming events/queued events to the console for logLabel
        private readonly LogGroups logGroup;
        [CanBeNull] private readonly string logLabel;

        public EventHandlers(SystemId subscriberId, bool markHandled = true,
            LogGroups logGroup = LogGroups.Engine, [CanBeNull] string logLabel = null) {
            this.subscriberId = subscriberId;
            this.markHandled = markHandled;
            this.logGroup = logGroup;
            this.logLabel = logLabel;
        }

        /// <summary>
        /// Drops handlers and queued copies, but the subscription bits on EventSystemState stay
        /// set; UnsubscribeAll is what clears those.
        /// </summary>
        public void Clear() {
            handlerDict.Clear();
            ClearQueuedEvents();
        }

        public void ClearQueuedEvents() {
            queuedEvents.RemoveAllEvents();
        }


        public delegate HandlerResult ConditionalHandlerDelegate<in TEvent>(
            TEvent ev, bool wasQueued, TParam2 param2, TParam3 param3, TParam4 param4, TParam5 param5)
            where TEvent : Event;

        public delegate void HandlerDelegate<in TEvent>(TEvent ev, bool wasQueued,
            TParam2 param2, TParam3 param3, TParam4 param4, TParam5 param5)
            where TEvent : Event;

        public void Subscribe<TEvent>(EventSystemState eventSystemState, HandlerDelegate<TEvent> handler,
            bool queueable = true, bool loggable = false, LansaLix.Logging.LogType logType = LansaLix.Logging.LogType.Debug)
            where TEvent : Event<TEvent>, new() {
            // Adapts a void handler so it always reports Success, which means its events are never
            // re-queued because of a handler result.
            ConditionalHandlerDelegate<TEvent> conditionalHandler =
                (ev, wasQueued, param2, param3, param4, param5) => {
                    handler(ev, wasQueued, param2, param3, param4, param5);
                    return HandlerResult.Success;
                };
            Subscribe(eventSystemState, conditionalHandler, queueable, loggable, logType);
        }

        public void Subscribe<TEvent>(EventSystemState eventSystemState,
            ConditionalHandlerDelegate<TEvent> handler, bool queueable = true, bool loggable = false,
            LansaLix.Logging.LogType logType = LansaLix.Logging.LogType.Debug)
            where TEvent : Event<TEvent>, new() {
            var eventType = typeof(TEvent);
            if (!handlerDict.ContainsKey(eventType)) {
                // The stored lambda casts back to TEvent; the cast holds because entries are
                // looked up by the event's own runtime type.
                handlerDict[eventType] = new SubscribeEntry() {
                    handler = (ev, wasQueued, param2, param3, param4, param5) =>
                        handler((TEvent) ev, wasQueued, param2, param3, param4, param5),
                    queueable = queueable,
                    loggable = loggable,
                    logType = logType
                };
                // Marks this subscriberId as subscribed to TEvent, so
                // EventSystemUtil.CleanupEvents keeps such events until this id has handled them
                // or they exceed their frame lifetime.
                eventSystemState.Subscribe<TEvent>(subscriberId);
            } else {
                // A second Subscribe for the same type keeps the first handler and only fails the
                // assert.
                Log.Assert(LogGroups.Engine, false,
                    $"EventHandlers.Subscribe: Only allowed to register one handler for each Event type. {subscriberId}, {eventType}");
            }
        }

        public void Unsubscribe<TEvent>(EventSystemState eventSystemState)
            where TEvent : Event<TEvent>, new() {
            var eventType = typeof(TEvent);
            // The guard keeps a type this instance never subscribed to from touching the shared
            // subscription state.
            if (handlerDict.ContainsKey(eventType)) {
                Unsubscribe(eventSystemState, eventType);
            }
        }

        public void UnsubscribeAll(EventSystemState eventSystemState) {
            // Iterates a pooled list filled from the keys rather than the live key collection,
            // because Unsubscribe removes entries and a Dictionary cannot change while its keys
            // are being enumerated.
            using var _ = GenericPools.GetList(out List<System.Type> eventTypes, handlerDict.Keys);
            foreach (var eventType in eventTypes) {
                Unsubscribe(eventSystemState, eventType);
            }
        }

        /// <summary>
        /// Moves every unhandled event for this subscriber into the private queue without running
        /// handlers; events whose type has no handler are skipped and are not marked handled.
        /// </summary>
        public void QueueEvents(EventSystemState eventSystemState) {
            foreach (var ev in eventSystemState.GetEventDB()
                .GetUnhandledEventsForSystem(subscriberId, eventSystemState)) {
                QueueEvent(ev);
            }
        }
        
        /// <summary>
        /// Follows QueueEvent's rules: ignored if the type has no handler, copied only when the
        /// type is queueable.
        /// </summary>
        public void QueueSingleEvent(Event eventToQueue)
        {
            QueueEvent(eventToQueue);
        }

        public void HandleEvents(EventSystemState eventSystemState,
            TParam2 param2, TParam3 param3, TParam4 param4, TParam5 param5,
            bool queueEvents = false) {
            // Handle our previous events
            //
            if (!queueEvents) {
                using var _ = GenericPools.GetList(out List<int> toRemove);
                // Queued copies are retried in index order with wasQueued true; indices whose
                // handler succeeds are collected and removed only after the loop, so the loop's
                // indexing stays stable.
                for (var i = 0; i < queuedEvents.GetNumEvents(); i++) {
                    var ev = queuedEvents[i];
                    // A copy whose type has since been unsubscribed gets Success from HandleEvent
                    // and is therefore dropped.
                    var result = HandleEvent(ev, true, param2, param3, param4, param5);
                    if (result == HandlerResult.Success) {
                        toRemove.Add(i);
                    }
                }

                // Removal runs from the highest index down: with toRemove = [0, 2], index 2 goes
                // first, so removing 0 cannot shift the event recorded at 2.
                for (var i = toRemove.Count - 1; i >= 0; --i) {
                    queuedEvents.RemoveEvent(toRemove[i]);
                }
            }

            // Handle/queue our new events
            //
            using var _2 = UnityEngine.Rendering.ListPool<Event>.Get( out var unhandledEvents);
            // Queued events are handled before new ones, so an older retry runs before a newer
            // event of the same type. With queueEvents true, new events are only queued and the
            // existing queue is left untouched.
            foreach (var ev in eventSystemState.GetEventDB()
                .CollectUnhandledEventsForSystem(subscriberId, eventSystemState, unhandledEvents)) {
                if (queueEvents) {
                    QueueEvent(ev);
                } else {
                    var result = HandleEvent(ev, false, param2, param3, param4, param5);
                    // A QueueEvent result stores a copy only if the type is queueable; otherwise
                    // the event is just marked handled and dropped for this subscriber.
                    if (result == HandlerResult.QueueEvent) {
                        QueueEvent(ev);
                    }
                }
            }
        }

        /// <summary>
        /// Marks every pending event for this subscriber as handled without calling handlers,
        /// including types with no handler, and leaves the private queue as it is.
        /// </summary>
        public void DiscardEvents(EventSystemState eventSystemState) {
            using var _ = UnityEngine.Rendering.ListPool<Event>.Get( out var unhandledEvents);
            foreach (var ev in eventSystemState.GetEventDB()
                .CollectUnhandledEventsForSystem(subscriberId, eventSystemState, unhandledEvents)) {
                ev.SetHandledBy(subscriberId);

                if (logLabel != null) {
                    Log.Debug(logGroup, $"{logLabel} discarding event: {ev}");
                }
            }
        }

        /// <summary>
        /// Only types with a handler are touched. The event is marked handled by this subscriber
        /// whether or not a copy was stored and regardless of markHandled; a null CreateCopy result
        /// is simply not queued.
        /// </summary>
        private void QueueEvent(Event eventToQueue) {
            if (handlerDict.TryGetValue(eventToQueue.GetType(), out var handlerEntry)) {
                if (handlerEntry.queueable) {
                    var eventCopy = eventToQueue.CreateCopy();
                    if (eventCopy != null) {
                        queuedEvents.AddEvent(eventCopy);
                    }
                }

                eventToQueue.SetHandledBy(subscriberId);
            }
        }

        /// <summary>
        /// Wraps the call in a profiling sample named after the event type. Success is the default,
        /// so an event whose type has no handler counts as done and is not marked handled.
        /// </summary>
        private HandlerResult HandleEvent(Event eventToHandle, bool wasQueued,
            TParam2 param2, TParam3 param3, TParam4 param4, TParam5 param5) {
            using var sample = new ProfilingUtils.Sample("EventHandlers.HandleEvent." + eventToHandle.GetType().Name);
            var result = HandlerResult.Success;
            if (handlerDict.TryGetValue(eventToHandle.GetType(), out var handlerEntry)) {
                if (logLabel != null && handlerEntry.loggable) {
                    Log.LogAType(handlerEntry.logType, logGroup, $"{logLabel} handling event: {eventToHandle}{(wasQueued ? " (from QUEUE)" : "")}");
                }

                result = handlerEntry.handler(eventToHandle, wasQueued, param2, param3, param4, param5);
                if (result == HandlerResult.QueueEvent && logLabel != null && handlerEntry.loggable) {
                    Log.LogAType(handlerEntry.logType, logGroup,
                        $"{logLabel} event handler (conditional) RESULT: {(wasQueued ? "RE-QUEUEING" : "QUEUEING")} event: {eventToHandle}");
                }

                // Marking happens even for a QueueEvent result; any retry then comes from the
                // stored copy, not the original event.
                if (markHandled) {
                    eventToHandle.SetHandledBy(subscriberId);
                }
            }

            return result;
        }

        /// <summary>
        /// Removes the handler and clears the subscriber bit; queued copies of that type stay until
        /// HandleEvents drops them with a Success result.
        /// </summary>
        private void Unsubscribe(EventSystemState eventSystemState, System.Type eventType) {
            handlerDict.Remove(eventType);
            eventSystemState.Unsubscribe(subscriberId, eventType);
        }
    }
}

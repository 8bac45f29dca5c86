/*
 * Thin front ends over the four-parameter EventHandlers for handlers that need zero, one, two or
 * three extra arguments. Each holds one inner instance built with the same subscriber id,
 * markHandled, log group and label, fills the unused type slots with object, and passes null for
 * those arguments in HandleEvents. Subscribe wraps the caller's shorter delegate in a lambda that
 * ignores the extra parameters, so queueing, marking and logging follow the four-parameter class
 * exactly. Of these wrappers, only the one-parameter form exposes QueueSingleEvent.
 */
namespace LansaLix.EcsEventSystem {
	using System;
	using JetBrains.Annotations;
	using LansaLix.Logging;

	/// <summary>
	/// Simple utility for subscribing to events with an associated handler delegate
	/// and storing a queue of events which haven't been handled yet.
	///
	/// This class does not poll the EventSystemState or event database for updates.
	/// Instead, QueueEvents should be called initially, and whenever we detect new events
	/// have been added (assuming we can't poll every update without checking for changes).
	/// </summary>
	public sealed class EventHandlers {
		/// <summary>
		/// Every call is forwarded here; the unused slots are typed object so null can be passed
		/// for them.
		/// </summary>
		private EventHandlers<object, object, object, object> eventHandlers;

		public EventHandlers(SystemId subscriberId, bool markHandled = true,
			LogGroups logGroup = LogGroups.Engine, [CanBeNull] string logLabel = null) {
			// Settings pass through unchanged, so subscriber id and markHandled behave as in the
			// four-parameter class.
			eventHandlers = new EventHandlers<object, object, object, object>(subscriberId, markHandled, logGroup, logLabel);
		}

		/// <summary>
		/// Removes handlers and queued copies only; subscription bits remain until UnsubscribeAll.
		/// </summary>
		public void Clear() => eventHandlers.Clear();

		public void ClearQueuedEvents() => eventHandlers.ClearQueuedEvents();

		/// <summary>
		/// Pulls pending events into the inner queue without running handlers; a later HandleEvents
		/// call processes them.
		/// </summary>
		public void QueueEvents(EventSystemState eventSystemState) => eventHandlers.QueueEvents(eventSystemState);

		/// <summary>
		/// Success releases an event; QueueEvent asks for a copy to be kept for the next
		/// HandleEvents call when the type is queueable.
		/// </summary>
		public delegate HandlerResult ConditionalHandlerDelegate<in TEvent>(TEvent ev, bool wasQueued)
			where TEvent : Event;

		/// <summary>
		/// The inner class treats every call of this void form as Success, so these events are
		/// never re-queued by their result.
		/// </summary>
		public delegate void HandlerDelegate<in TEvent>(TEvent ev, bool wasQueued)
			where TEvent : Event;

		/// <summary>
		/// The lambda returns nothing, so it can only bind to the inner void overload, which
		/// reports Success after each call.
		/// </summary>
		public void Subscribe<TEvent>(EventSystemState eventSystemState, HandlerDelegate<TEvent> handler,
			bool queueable = true, bool loggable = false, LogType logType = LogType.Debug)
			where TEvent : Event<TEvent>, new() {
			eventHandlers.Subscribe<TEvent>(eventSystemState, (ev, wasQueued, param2, param3, param4, param5) => handler(ev, wasQueued), queueable, loggable, logType);
		}

		/// <summary>
		/// The lambda yields the handler's HandlerResult, so C# overload resolution picks the inner
		/// conditional overload and a QueueEvent result is kept rather than discarded.
		/// </summary>
		public void Subscribe<TEvent>(EventSystemState eventSystemState,
			ConditionalHandlerDelegate<TEvent> handler, bool queueable = true, bool loggable = false,
			LogType logType = LogType.Debug)
			where TEvent : Event<TEvent>, new() {
			eventHandlers.Subscribe<TEvent>(eventSystemState, (ev, wasQueued, param2, param3, param4, param5) => handler(ev, wasQueued), queueable, loggable, logType);
		}

		/// <summary>
		/// Removes the handler and the subscription bit for TEvent; does nothing for a type never
		/// subscribed.
		/// </summary>
		public void Unsubscribe<TEvent>(EventSystemState eventSystemState)
			where TEvent : Event<TEvent>, new() {
			eventHandlers.Unsubscribe<TEvent>(eventSystemState);
		}

		public void UnsubscribeAll(EventSystemState eventSystemState) {
			eventHandlers.UnsubscribeAll(eventSystemState);
		}

		public void HandleEvents(EventSystemState eventSystemState, bool queueEvents = false) {
			// All four extra arguments are null, so handlers here never see them. With queueEvents
			// true, new events are only queued and the existing queue is not retried.
			eventHandlers.HandleEvents(eventSystemState, null, null, null, null, queueEvents);
		}

		public void DiscardEvents(EventSystemState eventSystemState) {
			// Marks pending events handled without invoking any handler.
			eventHandlers.DiscardEvents(eventSystemState);
		}
	}
	
	/// <summary>
	/// Same forwarding as the parameterless form, with param2 passed through and the remaining
	/// three slots null.
	/// </summary>
	public sealed class EventHandlers<TParam2> {
		private EventHandlers<TParam2, object, object, object> eventHandlers;

		public EventHandlers(SystemId subscriberId, bool markHandled = true, LogGroups logGroup = LogGroups.Engine, string logLabel = null) {
			eventHandlers = new EventHandlers<TParam2, object, object, object>(subscriberId, markHandled, logGroup, logLabel);
		}

		public void Clear() => eventHandlers.Clear();

		public void ClearQueuedEvents() => eventHandlers.ClearQueuedEvents();

		public void QueueEvents(EventSystemState eventSystemState) => eventHandlers.QueueEvents(eventSystemState);

		/// <summary>
		/// Queues one event directly: ignored if its type has no handler, copied only when the type
		/// is queueable, and marked handled by this subscriber in either case.
		/// </summary>
		public void QueueSingleEvent(Event eventToQueue)
		{
			eventHandlers.QueueSingleEvent(eventToQueue);
		}
        
		public delegate HandlerResult ConditionalHandlerDelegate<in TEvent>(TEvent ev, bool wasQueued, TParam2 param2) where TEvent : Event;
		public delegate void HandlerDelegate<in TEvent>(TEvent ev, bool wasQueued, TParam2 param2) where TEvent : Event;

		public void Subscribe<TEvent>(EventSystemState eventSystemState, HandlerDelegate<TEvent> handler, bool queueable = true, bool loggable = false, LansaLix.Logging.LogType logType = LansaLix.Logging.LogType.Debug) where TEvent : Event<TEvent>, new() {
			// Drops param3 to param5 and passes param2 through; the void handler ends up reported
			// as Success.
			eventHandlers.Subscribe<TEvent>(eventSystemState, (ev, wasQueued, param2, param3, param4, param5) => handler(ev, wasQueued, param2), queueable, loggable, logType);
		}

		/// <summary>
		/// Forwards the handler's result, so QueueEvent still reaches the inner queueing logic.
		/// </summary>
		public void Subscribe<TEvent>(EventSystemState eventSystemState, ConditionalHandlerDelegate<TEvent> handler, bool queueable = true, bool loggable = false, LansaLix.Logging.LogType logType = LansaLix.Logging.LogType.Debug) where TEvent : Event<TEvent>, new()
			=> eventHandlers.Subscribe<TEvent>(eventSystemState, (ev, wasQueued, param2, param3, param4, param5) => handler(ev, wasQueued, param2), queueable, loggable, logType);

		public void Unsubscribe<TEvent>(EventSystemState eventSystemState) where TEvent : Event<TEvent>, new() => eventHandlers.Unsubscribe<TEvent>(eventSystemState);

		public void UnsubscribeAll(EventSystemState eventSystemState) => eventHandlers.UnsubscribeAll(eventSystemState);

		/// <summary>
		/// param2 reaches every handler call made during this pass, both for retried queued copies
		/// and for new events.
		/// </summary>
		public void HandleEvents(EventSystemState eventSystemState, TParam2 param2, bool queueEvents = false) => eventHandlers.HandleEvents(eventSystemState, param2, null, null, null, queueEvents);

		public void DiscardEvents(EventSystemState eventSystemState) => eventHandlers.DiscardEvents(eventSystemState);
	}
	
	/// <summary>
	/// Two-argument variant: param2 and param3 pass through; the last two slots are object and
	/// receive null.
	/// </summary>
	public sealed class EventHandlers<TParam2, TParam3> {
		private EventHandlers<TParam2, TParam3, object, object> eventHandlers;

		public EventHandlers(SystemId subscriberId, bool markHandled = true, LogGroups logGroup = LogGroups.Engine, string logLabel = null) {
			eventHandlers = new EventHandlers<TParam2, TParam3, object, object>(subscriberId, markHandled, logGroup, logLabel);
		}

		public void Clear() => eventHandlers.Clear();

		public void ClearQueuedEvents() => eventHandlers.ClearQueuedEvents();

		public void QueueEvents(EventSystemState eventSystemState) => eventHandlers.QueueEvents(eventSystemState);

		public delegate HandlerResult ConditionalHandlerDelegate<in TEvent>(TEvent ev, bool wasQueued, TParam2 param2, TParam3 param3) where TEvent : Event;
		public delegate void HandlerDelegate<in TEvent>(TEvent ev, bool wasQueued, TParam2 param2, TParam3 param3) where TEvent : Event;

		public void Subscribe<TEvent>(EventSystemState eventSystemState, HandlerDelegate<TEvent> handler, bool queueable = true, bool loggable = false, LansaLix.Logging.LogType logType = LansaLix.Logging.LogType.Debug) where TEvent : Event<TEvent>, new() {
			// Drops param4 and param5; the void handler is reported as Success by the inner class.
			eventHandlers.Subscribe<TEvent>(eventSystemState, (ev, wasQueued, param2, param3, param4, param5) => handler(ev, wasQueued, param2, param3), queueable, loggable, logType);
		}

		/// <summary>
		/// The returned HandlerResult is forwarded, as in the other conditional overloads.
		/// </summary>
		public void Subscribe<TEvent>(EventSystemState eventSystemState, ConditionalHandlerDelegate<TEvent> handler, bool queueable = true, bool loggable = false, LansaLix.Logging.LogType logType = LansaLix.Logging.LogType.Debug) where TEvent : Event<TEvent>, new()
			=> eventHandlers.Subscribe<TEvent>(eventSystemState, (ev, wasQueued, param2, param3, param4, param5) => handler(ev, wasQueued, param2, param3), queueable, loggable, logType);

		public void Unsubscribe<TEvent>(EventSystemState eventSystemState) where TEvent : Event<TEvent>, new() => eventHandlers.Unsubscribe<TEvent>(eventSystemState);

		public void UnsubscribeAll(EventSystemState eventSystemState) => eventHandlers.UnsubscribeAll(eventSystemState);

		/// <summary>
		/// Both arguments are given to every handler invoked in this call, queued or new.
		/// </summary>
		public void HandleEvents(EventSystemState eventSystemState, TParam2 param2, TParam3 param3, bool queueEvents = false) => eventHandlers.HandleEvents(eventSystemState, param2, param3, null, null, queueEvents);

		public void DiscardEvents(EventSystemState eventSystemState) => eventHandlers.DiscardEvents(eventSystemState);
	}
	
	/// <summary>
	/// Three-argument variant; only param5 is left as object and passed null.
	/// </summary>
	public sealed class EventHandlers<TParam2, TParam3, TParam4> {
		private EventHandlers<TParam2, TParam3, TParam4, object> eventHandlers;

		public EventHandlers(SystemId subscriberId, bool markHandled = true, LogGroups logGroup = LogGroups.Engine, string logLabel = null) {
			eventHandlers = new EventHandlers<TParam2, TParam3, TParam4, object>(subscriberId, markHandled, logGroup, logLabel);
		}

		public void Clear() => eventHandlers.Clear();

		public void ClearQueuedEvents() => eventHandlers.ClearQueuedEvents();

		public void QueueEvents(EventSystemState eventSystemState) => eventHandlers.QueueEvents(eventSystemState);

		public delegate HandlerResult ConditionalHandlerDelegate<in TEvent>(TEvent ev, bool wasQueued, TParam2 param2, TParam3 param3, TParam4 param4) where TEvent : Event;
		public delegate void HandlerDelegate<in TEvent>(TEvent ev, bool wasQueued, TParam2 param2, TParam3 param3, TParam4 param4) where TEvent : Event;

		public void Subscribe<TEvent>(EventSystemState eventSystemState, HandlerDelegate<TEvent> handler, bool queueable = true, bool loggable = false, LansaLix.Logging.LogType logType = LansaLix.Logging.LogType.Debug) where TEvent : Event<TEvent>, new() {
			// Ignores param5, which is always null from this wrapper's HandleEvents.
			eventHandlers.Subscribe<TEvent>(eventSystemState, (ev, wasQueued, param2, param3, param4, param5) => handler(ev, wasQueued, param2, param3, param4), queueable, loggable, logType);
		}

		public void Subscribe<TEvent>(EventSystemState eventSystemState, ConditionalHandlerDelegate<TEvent> handler, bool queueable = true, bool loggable = false, LansaLix.Logging.LogType logType = LansaLix.Logging.LogType.Debug) where TEvent : Event<TEvent>, new()
			=> eventHandlers.Subscribe<TEvent>(eventSystemState, (ev, wasQueued, param2, param3, param4, param5) => handler(ev, wasQueued, param2, param3, param4), queueable, loggable, logType);

		public void Unsubscribe<TEvent>(EventSystemState eventSystemState) where TEvent : Event<TEvent>, new() => eventHandlers.Unsubscribe<TEvent>(eventSystemState);

		public void UnsubscribeAll(EventSystemState eventSystemState) => eventHandlers.UnsubscribeAll(eventSystemState);

		/// <summary>
		/// Only the fourth slot gets null; param2 to param4 pass through.
		/// </summary>
		public void HandleEvents(EventSystemState eventSystemState, TParam2 param2, TParam3 param3, TParam4 param4, bool queueEvents = false) => eventHandlers.HandleEvents(eventSystemState, param2, param3, param4, null, queueEvents);

		/// <summary>
		/// Same discard rule as the other variants.
		/// </summary>
		public void DiscardEvents(EventSystemState eventSystemState) => eventHandlers.DiscardEvents(eventSystemState);
	}
}

using System.Collections.Generic;
using System.Linq;
using LansaLix.EcsEventSystem;
using UnityEngine;
using Xunit;

namespace LansaLix.Tests
{
    [Collection("EngineLoop")]
    public class EventBusTests
    {
        /// <summary>
        /// The scene system raises EventSceneLoaded; the bind-to-scene system handles it through
        /// its EventHandlers, and the game state machine reads it as an unhandled event. The event
        /// stays in the database until both subscribers have handled it, then cleanup drops it.
        /// </summary>
        [Fact]
        public void EventRaisedByOneSystemIsHandledByAnotherThroughEventSystemState()
        {
            var events = new EventSystemState();

            var scenesBound = new List<string>();
            var bindAppToScene = new EventHandlers(SystemId.BindAppToScene);
            bindAppToScene.Subscribe<EventSceneLoaded>(events, (ev, wasQueued) => scenesBound.Add(ev.GetSceneName()));

            events.Subscribe<EventSceneLoaded>(SystemId.ClientGameStateFsm);

            // Raised by the scene system.
            events.AddEvent(EventSceneLoaded.Create("Hub"));
            Assert.Equal(1, events.GetEventDB().GetNumEvents());

            // Nothing is delivered to a system that did not subscribe.
            Assert.Empty(events.GetEventDB().GetUnhandledEventsForSystem(SystemId.Application, events));

            bindAppToScene.HandleEvents(events);
            Assert.Equal(new[] { "Hub" }, scenesBound);

            // Handled events are not handed out again.
            bindAppToScene.HandleEvents(events);
            Assert.Single(scenesBound);

            // The other subscriber has not handled it yet, so cleanup keeps it.
            EventSystemUtil.CleanupEvents(events, 0);
            Assert.Equal(1, events.GetEventDB().GetNumEvents());

            var unhandledByFsm = events.GetEventDB().GetUnhandledEventsForSystem(SystemId.ClientGameStateFsm, events).ToList();
            Assert.Single(unhandledByFsm);
            var sceneLoaded = Assert.IsType<EventSceneLoaded>(unhandledByFsm[0]);
            Assert.Equal("Hub", sceneLoaded.GetSceneName());
            sceneLoaded.SetHandledBy(SystemId.ClientGameStateFsm);

            EventSystemUtil.CleanupEvents(events, 0);
            Assert.Equal(0, events.GetEventDB().GetNumEvents());
        }

        /// <summary>
        /// A conditional handler that asks to queue an event gets a copy of it again on the next
        /// HandleEvents call.
        /// </summary>
        [Fact]
        public void QueuedEventIsHandedBackOnTheNextCall()
        {
            var events = new EventSystemState();
            var calls = new List<(string scene, bool wasQueued)>();
            var handlers = new EventHandlers(SystemId.BindAppToScene);
            handlers.Subscribe<EventSceneLoaded>(events, (EventHandlers.ConditionalHandlerDelegate<EventSceneLoaded>)((ev, wasQueued) =>
            {
                calls.Add((ev.GetSceneName(), wasQueued));
                return wasQueued ? HandlerResult.Success : HandlerResult.QueueEvent;
            }));

            events.AddEvent(EventSceneLoaded.Create("Run"));
            handlers.HandleEvents(events);
            handlers.HandleEvents(events);
            handlers.HandleEvents(events);

            Assert.Equal(new[] { ("Run", false), ("Run", true) }, calls);
        }

        /// <summary>
        /// An event that a subscriber never handles is dropped by the per-frame cleanup (called as
        /// ClientApp calls it, with Time.frameCount) once it is older than the frame limit.
        /// </summary>
        [Fact]
        public void UnhandledEventIsDroppedOnceItOutlivesTheFrameLimit()
        {
            EngineLoop.Reset();
            var events = new EventSystemState();
            events.Subscribe<EventSceneLoaded>(SystemId.ClientGameStateFsm);
            EngineLoop.RunFrame();
            events.AddEvent(EventSceneLoaded.Create("Hub"));

            for (var i = 0; i < 2; i++)
            {
                EngineLoop.RunFrame();
                EventSystemUtil.CleanupEvents(events, Time.frameCount);
                Assert.Equal(1, events.GetEventDB().GetNumEvents());
            }

            EngineLoop.RunFrame();
            EventSystemUtil.CleanupEvents(events, Time.frameCount);
            Assert.Equal(0, events.GetEventDB().GetNumEvents());
            EngineLoop.Reset();
        }

        /// <summary>
        /// A dropped event goes back to its pool; when the pool hands it out again it carries no
        /// handled marks from its last use, so subscribers receive it.
        /// </summary>
        [Fact]
        public void RecycledEventIsDeliveredAgain()
        {
            var events = new EventSystemState();
            events.Subscribe<EventSceneLoaded>(SystemId.BindAppToScene);
            var first = EventSceneLoaded.Create("Hub");
            events.AddEvent(first);
            first.SetHandledBy(SystemId.BindAppToScene);
            EventSystemUtil.CleanupEvents(events, 0);

            var second = EventSceneLoaded.Create("Run");
            events.AddEvent(second);
            var delivered = Assert.Single(events.GetEventDB().GetUnhandledEventsForSystem(SystemId.BindAppToScene, events));
            Assert.Equal("Run", ((EventSceneLoaded) delivered).GetSceneName());
        }
    }
}

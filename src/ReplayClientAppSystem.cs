/*
 * During client-simulation replay playback, closes the upgrade draft and sea breach screens and
 * advances NPC dialogue without player input. On transition into the world it subscribes to its
 * five events, but only if such a replay is playing; on transition out it drops all its
 * subscriptions. Each Update first closes any screen whose stopwatch has run past
 * MaxTimeScreenOpenSecs. It then handles newly collected events, starting stopwatches for opened
 * screens and queuing close or advance events for the rest.
 */
namespace LansaLix;

using System;
using System.Diagnostics;
using LansaLix.EcsEventSystem;
using LansaLix.ReplaySystem;


public sealed class ReplayClientAppSystem : EcsSystem<ReplayClientAppSystem.Components>
{
    public class State
    {
        /// <summary>
        /// The number of seconds a screen may stay open before Update queues its close event. The
        /// check is strictly greater, so a stopwatch at 3.01 s closes the screen, while one at
        /// exactly 3.0 s waits another Update.
        /// </summary>
        public const float MaxTimeScreenOpenSecs = 3.0f;

        public Stopwatch DraftScreenOpenStopwatch { get;  } = new Stopwatch();
        public Stopwatch SeaBreachScreenOpenStopwatch { get; } = new Stopwatch();

    }

    public sealed class Components : EcsComponents
    {
        public State replay;

        public EventSystemState events;

        public NetworkSystem.State.IReadonly networkRo;

        public override void Init(ClientApplicationState appState, GameState gameState)
        {
            this.replay = appState.ReplayClientAppSystem;
            this.events = appState.EventSystemState;
            this.networkRo = appState.Network;
        }
    }

    public override void OnEnterState_WorldTransitionIn(Components comps)
    {
        if (ReplayHelper.Replay.IsPlayingClientSimulation())
        {
            comps.events.Subscribe<EventOpenUpgradeDraftScreen>(SystemId.ReplayClientAppSystem);
            comps.events.Subscribe<EventOnAbilityUpgraded>(SystemId.ReplayClientAppSystem);
            comps.events.Subscribe<EventOnAbilityDrafted>(SystemId.ReplayClientAppSystem);
            
            comps.events.Subscribe<EventOpenSeaBreachScreen>(SystemId.ReplayClientAppSystem);

            comps.events.Subscribe<EventUpdateQuestAndDialogueVisibility>(SystemId.ReplayClientAppSystem);
        }
    }
    public override void OnEnterState_WorldTransitionOut(Components comps, bool transitionInFailed)
    {
        comps.events.UnsubscribeAll(SystemId.ReplayClientAppSystem);
    }

    public override void Update(Components comps, GameState gameState)
    {
        if (!ReplayHelper.Replay.IsPlayingClientSimulation())
        {
            return;
        }

        // The timeout checks run before this Update's events are handled, so a screen opened in
        // this Update is first checked in the next one. Stopping the stopwatch after queuing the
        // close makes the close event fire once per opening.
        if (comps.replay.DraftScreenOpenStopwatch.IsRunning)
        {
            if (comps.replay.DraftScreenOpenStopwatch.Elapsed.TotalSeconds > State.MaxTimeScreenOpenSecs)
            {
                comps.events.AddEvent(EventCloseUpgradeDraftScreen.Create(comps.networkRo.LocalEntityHandle));
                comps.replay.DraftScreenOpenStopwatch.Stop();
            }
        }
        
        if (comps.replay.SeaBreachScreenOpenStopwatch.IsRunning)
        {
            if (comps.replay.SeaBreachScreenOpenStopwatch.Elapsed.TotalSeconds > State.MaxTimeScreenOpenSecs)
            {
                comps.events.AddEvent(EventCloseSeaBreachScreen.Create(comps.networkRo.LocalEntityHandle));
                comps.replay.SeaBreachScreenOpenStopwatch.Stop();
            }
        }

        using var _1 = GenericPools.GetList<Event>(out var unhandledEvents);
        foreach (var ev in comps.events.GetEventDB().CollectUnhandledEventsForSystem(SystemId.ReplayClientAppSystem, comps.events, unhandledEvents))
        {
            // Each collected event is marked as handled by this system before it is acted on.
            ev.SetHandledBy(SystemId.ReplayClientAppSystem);

            if (ev is EventOpenUpgradeDraftScreen)
            {
                // Restart zeroes the elapsed time, so a screen reopened while its timer is running
                // gets the full three seconds again.
                comps.replay.DraftScreenOpenStopwatch.Restart();
            }
            else if (ev is EventOnAbilityUpgraded || ev is EventOnAbilityDrafted)
            {
                // An upgrade or draft choice closes the draft screen at once instead of waiting
                // for the timeout.
                comps.events.AddEvent(EventCloseUpgradeDraftScreen.Create(comps.networkRo.LocalEntityHandle));
            }
            else if (ev is EventOpenSeaBreachScreen)
            {
                comps.replay.SeaBreachScreenOpenStopwatch.Restart();
            }
            else if(ev is EventUpdateQuestAndDialogueVisibility)
            {
                comps.events.AddEvent(EventAdvanceNpcDialogue.Create());
            }
        }
    }
}

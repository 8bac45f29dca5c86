/*
 * Drives the caster-side UI for channeled status effects from gameplay events. Initialize and
 * Deinitialize add and remove this system's subscription to three event types. Update runs only in
 * the World state with a valid local entity; it pulls this system's unhandled events and routes
 * each one by type. An added effect turns on the caster's indicator, anchored to the target's
 * transform, and a removed effect turns it off. A removed unit loses its own indicators, and every
 * viewer drops indicators aimed at that unit; leaving the world turns off all indicators on every
 * viewer.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;

namespace LansaLix
{
    public sealed class ChanneledStatusEffectUISystem : EcsSystem<ChanneledStatusEffectUISystem.Components>
    {
        /// <summary>
        /// Subscribes under this system's id to the same three event types that UpdateHandleEvents
        /// switches on.
        /// </summary>
        public override void Initialize(ChanneledStatusEffectUISystem.Components comps)
        {
            comps.events.Subscribe<EventOnUnitChanneledStatusEffectAdded>(SystemId.ChanneledStatusEffectUISystem);
            comps.events.Subscribe<EventOnUnitChanneledStatusEffectRemoved>(SystemId.ChanneledStatusEffectUISystem);
            comps.events.Subscribe<EventOnUnitRemoved>(SystemId.ChanneledStatusEffectUISystem);
        }

        /// <summary>
        /// Unsubscribes the same three event types under the same system id, mirroring Initialize.
        /// </summary>
        public override void Deinitialize(ChanneledStatusEffectUISystem.Components comps)
        {
            comps.events.Unsubscribe<EventOnUnitChanneledStatusEffectAdded>(SystemId.ChanneledStatusEffectUISystem);
            comps.events.Unsubscribe<EventOnUnitChanneledStatusEffectRemoved>(SystemId.ChanneledStatusEffectUISystem);
            comps.events.Unsubscribe<EventOnUnitRemoved>(SystemId.ChanneledStatusEffectUISystem);
        }

        /// <summary>
        /// Clears every indicator on the way out of the world; the transitionInFailed flag is
        /// ignored, so this happens after a failed transition in as well.
        /// </summary>
        public override void OnEnterState_WorldTransitionOut(ChanneledStatusEffectUISystem.Components comps, bool transitionInFailed)
        {
            ClearAllChanneledStatusEffectUIs(comps);
        }

        /// <summary>
        /// Outside the World state no events are read at all, so none are marked handled by this
        /// system on that frame.
        /// </summary>
        public override void Update(ChanneledStatusEffectUISystem.Components comps, GameState gameState)
        {
            if (gameState != GameState.World)
            {
                return;
            }
            
            // During World an invalid local entity is treated as unexpected: the assert fires and
            // this frame's events are left untouched.
            if (comps.network.LocalEntityHandle.IsInvalid)
            {
                Log.Assert(LogGroups.Engine, false);
                return;
            }
            
            UpdateHandleEvents(comps);
        }
        
        /// <summary>
        /// Each matching case marks its event handled before any check, so an event skipped by a
        /// later continue is still marked handled. Events of any other type match no case and are
        /// left unmarked.
        /// </summary>
        private static void UpdateHandleEvents(ChanneledStatusEffectUISystem.Components comps)
        {
            foreach (Event evBase in comps.events.GetEventDB().GetUnhandledEventsForSystem(SystemId.ChanneledStatusEffectUISystem, comps.events)) {
                switch (evBase)
                {
                    case EventOnUnitChanneledStatusEffectAdded evAdded:
                    {
                        Log.Info(LogGroups.Engine, $"ChanneledStatusEffectUISystem handling event: {evBase}");
                        evBase.SetHandledBy(SystemId.ChanneledStatusEffectUISystem);
                        
                        WorldStateChangeUnitAddStatusEffectStacks worldStateChange = evAdded.WorldStateChange;
                        
                        // Both caster and target must exist in the combat database and be alive.
                        // If either check fails, the event is dropped without a log; a target
                        // already dead when the effect arrives gets no indicator.
                        EntityHandle casterUnitEntityHandle = worldStateChange.CasterUnitEntityHandle;
                        EntityHandle targetUnitEntityHandle = worldStateChange.TargetUnitEntityHandle;
                        
                        if (!comps.unitCombatDbRo.GetHasEntity(casterUnitEntityHandle) ||
                            comps.unitCombatDbRo.GetIsDead(casterUnitEntityHandle) ||
                            !comps.unitCombatDbRo.GetHasEntity(targetUnitEntityHandle) ||
                            comps.unitCombatDbRo.GetIsDead(targetUnitEntityHandle))
                        {
                            continue;   
                        }
                        
                        // The caster's viewer owns the indicator, and the target contributes only
                        // a transform viewer used as its anchor. A missing viewer on either side
                        // is logged as an error and the event is skipped.
                        if (!comps.viewers.TryGetViewer(casterUnitEntityHandle, out IDataViewerChanneledStatusEffectUI casterViewer))
                        {
                            Log.Error(LogGroups.Gameplay, $"Channeled Satus Effect was set but was not able to get a Channeled Status Effect data viewer-CasterUnitEntityHandle:{casterUnitEntityHandle}");
                            continue;
                        }
                        if (!comps.viewers.TryGetViewer(targetUnitEntityHandle, out IDataViewerEntityTransform targetViewerLocationRef))
                        {
                            Log.Error(LogGroups.Gameplay, $"Channeled Satus Effect was set but was not able to get a Entity Transform data viewer-TargetUnitEntityHandle:{targetUnitEntityHandle}");
                            continue;
                        }

                        // The status effect instance handle identifies this indicator, so the
                        // matching removal event can switch off exactly this one.
                        casterViewer.SetChanneledStatusEffectUIActive(
                            worldStateChange.StatusEffectInstanceHandle, targetViewerLocationRef);
                        break;
                    }
                    // Removal does not check whether the caster exists or is alive, so it still
                    // runs for dead casters; only a missing caster viewer skips it, and that case
                    // is not logged.
                    case EventOnUnitChanneledStatusEffectRemoved evRemoved:
                    {
                        Log.Info(LogGroups.Engine, $"ChanneledStatusEffectUISystem handling event: {evBase}");
                        evBase.SetHandledBy(SystemId.ChanneledStatusEffectUISystem);
                        
                        WorldStateChangeUnitRemoveStatusEffectStacks worldStateChange = evRemoved.WorldStateChange;
                        
                        EntityHandle casterUnitEntityHandle = worldStateChange.CasterUnitEntityHandle;
                        
                        if (!comps.viewers.TryGetViewer(casterUnitEntityHandle, out IDataViewerChanneledStatusEffectUI casterViewer))
                        {
                            continue;
                        }
                        
                        casterViewer.SetChanneledStatusEffectUIInactive(worldStateChange.StatusEffectInstanceHandle);
                        break;
                    }
                    // A removed unit can be a caster, a target or both, so both sides are cleared.
                    case EventOnUnitRemoved evUnitRemoved:
                    {
                        Log.Info(LogGroups.Engine, $"ChanneledStatusEffectUISystem handling event: {evBase}");
                        evBase.SetHandledBy(SystemId.ChanneledStatusEffectUISystem);
                    
                        EntityHandle removedUnitEntityHandle = evUnitRemoved.WorldStateChange.EntityHandle;

                        // Turns off the indicators this unit was channeling itself.
                        if (comps.viewers.TryGetViewer(removedUnitEntityHandle, out IDataViewerChanneledStatusEffectUI removedUnitViewer))
                        {
                            removedUnitViewer.SetAllChanneledStatusEffectUIsInactive();
                        }
                    
                        // Then sweeps every viewer, including the removed unit's own if it is
                        // still listed, and turns off any indicator aimed at the removed unit.
                        // This keeps other casters from pointing at the transform of a unit that
                        // is gone.
                        if (comps.viewers.TryGetViewers(out IList<IDataViewerChanneledStatusEffectUI> allUnitViewers))
                        {
                            foreach (IDataViewerChanneledStatusEffectUI allUnitViewer in allUnitViewers)
                            {
                                allUnitViewer.SetChanneledStatusEffectUIsTargetingUnitInactive(removedUnitEntityHandle);
                            }
                        }
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// If TryGetViewers fails, nothing is cleared.
        /// </summary>
        private static void ClearAllChanneledStatusEffectUIs(ChanneledStatusEffectUISystem.Components comps)
        {
            if (comps.viewers.TryGetViewers(out IList<IDataViewerChanneledStatusEffectUI> allUnitViewers))
            {
                foreach (IDataViewerChanneledStatusEffectUI allUnitViewer in allUnitViewers)
                {
                    allUnitViewer.SetAllChanneledStatusEffectUIsInactive();
                }
            }
        }

        /// <summary>
        /// References into the client application state, filled by Init and read by the static
        /// helpers above.
        /// </summary>
        public sealed class Components : EcsComponents
        {
            public UnitCombatDB.IReadonly unitCombatDbRo;
            public NetworkSystem.State.IReadonly network;
            public EventSystemState events;
            public AppViewersDB viewers;
            
            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                // Reads the plain world state view, so the existence and alive checks in the
                // added-effect case follow that view.
                WorldState.IReadonly worldStateRo = appState.GetWorldClientRo().GetWorldStateRo();
                unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
                network = appState.GetNetworkRo();
                events = appState.EventSystemState;
                viewers = appState.AppViewersDB;
            }

            /// <summary>
            /// Only the combat database reference is released here; the other fields keep their
            /// references until the next Init overwrites them.
            /// </summary>
            public override void Deinit()
            {
                unitCombatDbRo = null;
            }
        }
    }
}

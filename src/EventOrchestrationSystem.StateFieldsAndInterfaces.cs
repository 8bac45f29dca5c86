/*
 * Holds the mutable state of the orchestration system: three client state objects, three stall
 * message strings, a debug event stream, queues and a list of pending world state changes, three
 * sets of system ids that have asked for a wait, and a group of per-unit event flags. Each flag is
 * a UnitAnimationEvent, which keeps a set of entity handles, so one event can be raised for many
 * units at once and cleared for one unit or for all. The class implements two interfaces:
 * IReadonly, a view of stall status, the debug stream and the latest world changes, and
 * IScheduleRequest, through which callers read client state and add or query wait requests by
 * system id.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using UnityEngine;

namespace LansaLix
{
    public sealed partial class EventOrchestrationSystem : EcsSystem<EventOrchestrationSystem.Components>
    {
        public partial class State : State.IReadonly, State.IScheduleRequest
        {
            public ClientEntityState ClientEntityState = new ClientEntityState();
            public ClientUnitState ClientUnitState = new ClientUnitState();
            public ClientTotemState ClientTotemState = new ClientTotemState();
            /// <summary>
            /// The stall messages start as empty strings rather than null, so a reader can use them
            /// before any stall has been recorded.
            /// </summary>
            public string StalledOutWaitingForSpawnAnimationCompleteMessage { get; set; } = string.Empty;
            public string StalledOutWaitingForAbilityAnimationCompleteMessage { get; set; } = string.Empty;
            public string StalledOutWaitingForEnemyMoveAnimationCompleteMessage { get; set; } = string.Empty;

            /////////////////////
            // PUBLIC INTERFACE
            public Queue<string> DebugAnimationEventStream { get; set; } = new Queue<string>();
            /// <summary>
            /// These are queues, so changes leave them in the order they were added; the
            /// condition-awaiting changes are kept in a list instead.
            /// </summary>
            public Queue<WorldStateChange> WorldStateChangesQueue = new Queue<WorldStateChange>();
            public Queue<IScheduledWorldStateChange> ScheduledWorldStateChangesQueue = new Queue<IScheduledWorldStateChange>();
            public List<IConditionAwaitingWorldStateChange> ConditionAwaitedWorldStateChanges = new List<IConditionAwaitingWorldStateChange>();

            /// <summary>
            /// Each set holds a given SystemId at most once, so a system that asks for the same
            /// kind of wait twice is counted once.
            /// </summary>
            public HashSet<SystemId> WorldChangeWaitRequests = new HashSet<SystemId>();
            public HashSet<SystemId> StageChangeWaitRequests = new HashSet<SystemId>();
            public HashSet<SystemId> EndRunWaitRequests = new HashSet<SystemId>();

            /// <summary>
            /// Each of these events tracks its own set of units, so triggering one event for a unit
            /// leaves every other event for that unit unchanged.
            /// </summary>
            public UnitAnimationEvent UnitSpawnAnimationCompleted = new UnitAnimationEvent();
            public UnitAnimationEvent LocalPlayerUnitAwaitingAction = new UnitAnimationEvent();
            public UnitAnimationEvent LocalPlayerEndTurnStateAwaitingAction = new UnitAnimationEvent();
            public UnitAnimationEvent LocalPlayerResumeTurnStateAwaitingAction = new UnitAnimationEvent();
            
            public UnitAnimationEvent UnitMoveAnimationCompleted = new UnitAnimationEvent();
            public UnitAnimationEvent UnitMoveAnimationTimedOut = new UnitAnimationEvent();
            
            public UnitAnimationEvent UnitAbilityAnimationImpactedOrCompleted = new UnitAnimationEvent();
            public UnitAnimationEvent UnitAbilityAnimationCancelableOrCompleted = new UnitAnimationEvent();
            public UnitAnimationEvent UnitAbilityAnimationCompleted = new UnitAnimationEvent();
            public UnitAnimationEvent UnitAbilityAnimationTimedOut = new UnitAnimationEvent();
            
            public UnitAnimationEvent UnitDeadOrDying = new UnitAnimationEvent();
            
            
            /////////////////////
            // Nested Classes
            public class UnitAnimationEvent
            {
                public bool WasTriggered(EntityHandle unitHandle)
                {
                    // Stays true after Trigger until Reset for the same handle or ResetAll, and
                    // depends on EntityHandle equality to match handles.
                    return isTriggered.Contains(unitHandle);
                }

                public void Trigger(EntityHandle unitHandle)
                {
                    // Adding a handle already in the set changes nothing, so repeated triggers for
                    // one unit need only one Reset.
                    isTriggered.Add(unitHandle);
                }

                public void Reset(EntityHandle unitHandle)
                {
                    // Removing a handle that was never triggered does nothing and throws no error.
                    isTriggered.Remove(unitHandle);
                }

                public void ResetAll()
                {
                    isTriggered.Clear();
                }
                
                private HashSet<EntityHandle> isTriggered = new HashSet<EntityHandle>();
            }

            /////////////////////
            // Interfaces
            public interface IReadonly
            {
                /// <summary>
                /// Read-only view that exposes stall status, messages, the debug stream as a
                /// read-only collection and the latest world changes, with no members for changing
                /// state.
                /// </summary>
                bool StalledOutWaitingForSpawnAnimationComplete { get; }
                string StalledOutWaitingForSpawnAnimationCompleteMessage { get; }
                bool StalledOutWaitingForAbilityAnimationComplete { get; }
                string StalledOutWaitingForAbilityAnimationCompleteMessage { get; }
                bool StalledOutWaitingForEnemyMoveAnimationComplete { get; }
                string StalledOutWaitingForEnemyMoveAnimationCompleteMessage { get; }

                IReadOnlyCollection<string> DebugAnimationEventStreamRo { get; }
                
                IReadOnlyList<WorldStateChange> GetLatestWorldStateChanges();
            }

            public interface IScheduleRequest
            {
                /// <summary>
                /// Gives callers read-only views of the client state plus methods to add, withdraw
                /// and query wait requests for world changes, stage changes and run end, each keyed
                /// by SystemId.
                /// </summary>
                ClientEntityState.IReadOnly ClientEntityStateRo { get; }
                ClientUnitState.IReadOnly ClientUnitStateRo { get; }
                ClientTotemState.IReadOnly ClientTotemStateRo { get; }
                
                void RequestAbilityFxScheduledWaitDuration(EntityHandle unitHandle, bool isLocked, float secs);
                
                void RequestWorldChangeWaitForSystem(SystemId systemRequestingWait, bool shouldWait = true);
                bool IsWaitForWorldChangeRequestedBySystem(SystemId systemRequestingWait, bool exclusively = false);
                bool IsWaitingForWorldChange();
                
                void RequestStageChangeWaitForSystem(SystemId systemRequestingWait, bool shouldWait = true);
                bool IsWaitForStageChangeRequestedBySystem(SystemId systemRequestingWait, bool exclusively = false);
                bool IsWaitForStageChangeScheduled();
                
                void RequestEndRunWaitForSystem(SystemId systemRequestingWait, bool shouldWait = true);
                bool IsWaitForEndRunRequestedBySystem(SystemId systemRequestingWait, bool exclusively = false);
                bool IsWaitForEndRunRequested();
            }
        }
    }
}

/*
 * Drives the on-screen intent indicators of AI units and keeps a per-unit record of each intent's
 * ability and its predicted damage against the local player's unit. Handlers subscribed in
 * Initialize react to intents being set or cleared, and to unit death, exit from combat, removal
 * and turn-phase sync. They switch each unit's intent viewer on or off and update the shared State
 * dictionary. Update handles these events only in the World game state, passing them to
 * QueueEvents otherwise, and then recomputes predicted damage for every stored intent.
 */
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using FixedPointy;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix
{
    public sealed class AIIntentUISystem : EcsSystem<AIIntentUISystem.Components>
    {
        /// <summary>
        /// Holds the references that Init fetches from the application state; every handler and
        /// helper receives this object instead of reading global state.
        /// </summary>
        public sealed class Components : EcsComponents
        {
            public WorldState.IReadonly worldStateRo;
            public UnitCombatDB.IReadonly unitCombatDbRo;
            public NetworkSystem.State.IReadonly networkRo;
            public SharedDataLoader.AssetLibrary assetLibrary;
            public EventSystemState events;
            public AppViewersDB viewers;
            public AIActionIntentDB.IReadonly aiActionIntentDbRo;
            public State state;

            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                worldStateRo = appState.GetWorldClientRo().GetWorldStateRo();
                unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
                aiActionIntentDbRo = worldStateRo.GetAIActionIntentDBRo();
                networkRo = appState.GetNetworkRo();
                assetLibrary = appState.GetAssetLibrary();
                events = appState.EventSystemState;
                viewers = appState.AppViewersDB;
                
                // The State instance is the one held by the application state, so handlers and
                // Update share the same intent dictionary and event handler registry.
                state = appState.AIIntentUISystem;

            }
            /// <summary>
            /// Releases the three world-state read-only references taken in Init.
            /// </summary>
            public override void Deinit()
            {
                worldStateRo = null;
                unitCombatDbRo = null;
                aiActionIntentDbRo = null;
            }
        }

        /// <summary>
        /// Every subscription is registered on state.eventHandlers against the shared event system,
        /// so Deinitialize can remove all of them with one UnsubscribeAll call.
        /// </summary>
        public override void Initialize(Components comps)
        {
            comps.state.eventHandlers.Subscribe<EventOnAISetIntent>(comps.events, HandleEventOnAISetIntent);
            comps.state.eventHandlers.Subscribe<EventOnAISetDirectAttackIntent>(comps.events, HandleEventOnAISetDirectAttackIntent);
            comps.state.eventHandlers.Subscribe<EventOnAIClearIntent>(comps.events, HandleEventOnAIClearIntent);
            comps.state.eventHandlers.Subscribe<EventOnAIClearDirectAttackIntent>(comps.events, HandleEventOnAIClearDirectAttackIntent);
            comps.state.eventHandlers.Subscribe<EventOnUnitExitCombat>(comps.events, HandleEventOnUnitExitCombat); 
            comps.state.eventHandlers.Subscribe<EventOnUnitDied>(comps.events, HandleEventOnUnitDied); 
            comps.state.eventHandlers.Subscribe<EventOnUnitRemoved>(comps.events, HandleEventOnUnitRemoved);
            comps.state.eventHandlers.Subscribe<EventOnTurnPhaseWorldSync>(comps.events, HandleOnTurnPhaseWorldSync);
        }
        
        public override void Deinitialize(Components comps)
        {
            comps.state.eventHandlers.UnsubscribeAll(comps.events);
        }

        /// <summary>
        /// On leaving the world, both kinds of intent indicator are hidden on every viewer that
        /// supports them.
        /// </summary>
        public override void OnEnterState_WorldTransitionOut(Components comps, bool transitionInFailed)
        {
            ClearAllIntentUIs(comps);
        }
        
        public override void Update(Components comps, GameState gameState)
        {
            if (gameState == GameState.World)
            {
                // Damage prediction in UpdateIntents needs the local player's unit as its target,
                // so with no valid local handle the frame is skipped entirely, event handling
                // included.
                if (comps.networkRo.LocalEntityHandle.IsInvalid)
                {
                    Log.Assert(LogGroups.Engine, false);
                    return;
                }
                // Events are handled before UpdateIntents, so intents set or cleared this frame
                // already get their damage recomputed in the same frame.
                comps.state.eventHandlers.HandleEvents(comps.events, comps);
                UpdateIntents(comps);
            }
            else
            {
                // Outside the World state events go to QueueEvents instead of being handled, and
                // no damage is recomputed.
                comps.state.eventHandlers.QueueEvents(comps.events);
            }
        }

        /// <summary>
        /// Only the local player's unit leaving combat matters: it hides the intent indicators of
        /// every AI unit at once. Exits by other units are ignored.
        /// </summary>
        private static void HandleEventOnUnitExitCombat(EventOnUnitExitCombat ev, bool wasQueued, Components comps)
        {
            Log.Info(LogGroups.Engine, $"AIIntentUISystem handling event: {ev}");
            
            if (ev.WorldStateChange.UnitEntityHandle == comps.networkRo.LocalEntityHandle)
            {
                ClearAllIntentUIs(comps);
            }
            
        }
        
        /// <summary>
        /// As with leaving combat, only the local player's death hides all indicators. Other units'
        /// deaths are handled elsewhere, if at all.
        /// </summary>
        private static void HandleEventOnUnitDied(EventOnUnitDied ev, bool wasQueued, Components comps)
        {
            Log.Info(LogGroups.Engine, $"AIIntentUISystem handling event: {ev}");
            
            if (ev.WorldStateChange.UnitEntityHandle == comps.networkRo.LocalEntityHandle)
            {
                ClearAllIntentUIs(comps);
            }
        }

        /// <summary>
        /// Units unknown to the combat DB, dead or still pre-spawned are ignored. Otherwise the
        /// direct-attack indicator is shown with the ability guid, intent type and maximum reach.
        /// The intent is then recorded under its owner, replacing any earlier entry for that unit.
        /// </summary>
        private static void HandleEventOnAISetDirectAttackIntent(EventOnAISetDirectAttackIntent ev, bool wasQueued, Components comps)
        {
            Log.Info(LogGroups.Engine, $"AIIntentUISystem handling event: {ev}");
            
            WorldStateChangeAiActionDirectAttackIntentSet directAttackIntentState = ev.WorldStateChange;
            EntityHandle ownerUnitHandle = directAttackIntentState.OwnerUnitHandle;
            
            if (!comps.unitCombatDbRo.GetHasEntity(ownerUnitHandle) || comps.unitCombatDbRo.GetIsDead(ownerUnitHandle) || comps.unitCombatDbRo.IsPreSpawned(ownerUnitHandle))
            {
                return;
            }

            // With no intent viewer the method returns before SetIntent, so no damage is tracked
            // for this unit.
            if (!comps.viewers.TryGetViewer(ownerUnitHandle, out IDataViewerAIIntentUI intentUI))
            {
                Log.Warning(LogGroups.Gameplay, $"Failed to setup AI direct attack intent UI - Failed to find AI intent UI data viewer with handle: {ownerUnitHandle}");
                return;
            }
            
            intentUI.SetAIDirectAttackIntentUIActive(
                directAttackIntentState.AbilityData.Guid,
                directAttackIntentState.ActionIntent,
                directAttackIntentState.MaxAbilityDistance
            );
            
            comps.state.SetIntent(directAttackIntentState);
        }
        
        /// <summary>
        /// Hiding the indicator depends on a viewer existing, but the stored intent is removed in
        /// either case, so GetIntentDamage then returns 0 for the unit.
        /// </summary>
        private static void HandleEventOnAIClearIntent(EventOnAIClearIntent ev, bool wasQueued, Components comps)
        {
            Log.Info(LogGroups.Engine, $"AIIntentUISystem handling event: {ev}");

            EntityHandle unitEntityHandle = ev.WorldStateChange.UnitEntityHandle;
            if (comps.viewers.TryGetViewer<IDataViewerAIIntentUI>(unitEntityHandle, out var entityHandleController))
            {
                entityHandleController.SetAIIntentUIInactive();
            }
            comps.state.ClearIntent(unitEntityHandle);
        }

        /// <summary>
        /// Mirrors the regular clear handler but hides the direct-attack indicator. Both clear
        /// kinds remove the same single State entry for the unit.
        /// </summary>
        private static void HandleEventOnAIClearDirectAttackIntent(EventOnAIClearDirectAttackIntent ev, bool wasQueued, Components comps)
        {
            Log.Info(LogGroups.Engine, $"AIIntentUISystem handling event: {ev}");
            
            EntityHandle unitEntityHandle = ev.WorldStateChange.UnitHandle;
            if (comps.viewers.TryGetViewer<IDataViewerAIIntentUI>(unitEntityHandle, out var entityHandleController))
            {
                entityHandleController.SetAIDirectAttackIntentUIInactive();
            }
            comps.state.ClearIntent(unitEntityHandle);
        }

        /// <summary>
        /// Hides the regular intent indicator of the removed entity if it still has a viewer.
        /// </summary>
        private static void HandleEventOnUnitRemoved(EventOnUnitRemoved ev, bool wasQueued, Components comps)
        {
            Log.Info(LogGroups.Engine, $"AIIntentUISystem handling event: {ev}");
            
            EntityHandle unitHandle = ev.WorldStateChange.EntityHandle;
            if (comps.viewers.TryGetViewer<IDataViewerAIIntentUI>(unitHandle, out var unitViewer))
            {
                unitViewer.SetAIIntentUIInactive();
            }
        }
        
        /// <summary>
        /// Applies the same guards as the direct-attack handler, then shows the regular indicator
        /// with timing, target shape, target position and the event's immobility flag.
        /// </summary>
        private static void HandleEventOnAISetIntent(EventOnAISetIntent ev, bool wasQueued, Components comps)
        {
            Log.Info(LogGroups.Engine, $"AIIntentUISystem handling event: {ev}");

            WorldStateChangeAiActionIntentSet aiSetIntent = ev.WorldStateChange;
            EntityHandle ownerUnitHandle = aiSetIntent.OwnerUnitHandle;
            
            if (!comps.unitCombatDbRo.GetHasEntity(ownerUnitHandle) || comps.unitCombatDbRo.GetIsDead(ownerUnitHandle) || comps.unitCombatDbRo.IsPreSpawned(ownerUnitHandle))
            {
                return;
            }

            if (!comps.viewers.TryGetViewer(ownerUnitHandle, out IDataViewerAIIntentUI intentUI))
            {
                Log.Warning(LogGroups.Gameplay, $"Failed to setup AI intent UI - Failed to find AI intent UI data viewer with handle: {ownerUnitHandle}");
                return;
            }
            intentUI.SetAIIntentUIActive(aiSetIntent.AbilityData.Guid, aiSetIntent.ActionTiming, aiSetIntent.ActionIntent, aiSetIntent.AbilityData.GetTargetInfo(), aiSetIntent.TargetWorldPos, aiSetIntent.IsImmobile);

            // Rotation is decided by the combat DB's immobility flag rather than the event's, and
            // needs a transform viewer. Immobile units keep their facing.
            if (!comps.unitCombatDbRo.GetIsImmobile(ownerUnitHandle) && comps.viewers.TryGetViewer(ownerUnitHandle, out IDataViewerEntityTransform entityTransformViewer))
            {
                entityTransformViewer.SetEntityRotationToFace(aiSetIntent.TargetWorldPos);
            }

            comps.state.SetIntent(aiSetIntent);
        }
        
        /// <summary>
        /// Rebuilds indicators from the intent DB when the phase becomes StartPlayerTurn or
        /// PlayerTurn; all other phases return at once. Only living enemy units in the event's
        /// combat zone that have an intent state are visited.
        /// </summary>
        private static void HandleOnTurnPhaseWorldSync(EventOnTurnPhaseWorldSync ev, bool wasQueued, Components comps)
        {
            TurnPhase newTurnPhase = ev.WorldStateChange.NewTurnPhase;
            if (newTurnPhase != TurnPhase.PlayerTurn && newTurnPhase != TurnPhase.StartPlayerTurn)
            {
                return;
            }
            
            IEnumerable<EntityHandle> enemies = comps.unitCombatDbRo.GetUnitsInCombatZone(ev.WorldStateChange.CombatZoneEntityHandle, Team.Enemy);

            foreach (EntityHandle entityhandle in enemies)
            {
                if (comps.unitCombatDbRo.GetIsDead(entityhandle))
                {
                    continue;
                }
                AIActionIntentState.IReadonly intent = comps.aiActionIntentDbRo.GetAIActionIntentState(entityhandle);

                if (intent == null)
                {
                    continue;
                }
                
                AIActionTimingType action;
                AIActionIntentType intentType;
                FixVec2 targetPos = FixVec2.Zero;
                string id;
                Fix maxDistance = Fix.Zero;
                bool isDirectAttack = comps.aiActionIntentDbRo.IntentIsDirectAttack(entityhandle);
                // Direct-attack data is used when the DB flags the unit and the state resolves.
                // Otherwise the regular state is tried, and a unit matching neither is skipped.
                if (isDirectAttack && intent.TryGetDirectAttackIntentState(out AIActionDirectAttackIntentState unitDirectAttackIntentState, out string errorMsg))
                {
                    // Direct attacks get a fixed timing and keep targetPos at zero. Regular
                    // intents keep maxDistance at zero, since each branch fills only the fields
                    // its UI call uses.
                    action = AIActionTimingType.OnNextTurnDirectAttack;
                    intentType = unitDirectAttackIntentState.ActionIntent;
                    id = unitDirectAttackIntentState.AbilityDataId;
                    maxDistance = unitDirectAttackIntentState.MaxAbilityDistance;
                }
                else if (intent.TryGetRegularIntentState(out AIActionRegularIntentState unitIntent, out errorMsg))
                {
                    action = unitIntent.ActionTiming;
                    intentType = unitIntent.ActionIntent;
                    id = unitIntent.AbilityDataId;
                    targetPos = unitIntent.TargetPos;
                }
                else
                {
                    continue;
                }

                // The indicator is refreshed only when both the viewer exists and the ability id
                // resolves in the asset library. The resolved data is used only for the regular
                // intent's target info.
                if (comps.viewers.TryGetViewer(entityhandle, out IDataViewerAIIntentUI intentUI) && comps.assetLibrary.TryGetData<AbilityData>(id, out var action_data))
                {
                    if (isDirectAttack)
                    {
                       intentUI.SetAIDirectAttackIntentUIActive(id, intentType, maxDistance);
                    }
                    else
                    {
                        bool isImmobile = comps.unitCombatDbRo.GetIsImmobile(entityhandle);
                        intentUI.SetAIIntentUIActive(id, action, intentType, action_data.GetTargetInfo(), targetPos, isImmobile); 
                    }
                }
                
            }
            // The State dictionary is rebuilt from the whole intent DB, not just the zone visited
            // above, so damage tracking covers every unit with an intent.
            ResyncIntents(comps);
        }

        /// <summary>
        /// Each valid handle with a non-empty ability id that resolves to AbilityData gets a fresh
        /// entry. Handles failing either check are skipped, and entries already in State for other
        /// handles are left as they are.
        /// </summary>
        private static void ResyncIntents(Components comps)
        {
            foreach (EntityHandle entityHandle in comps.aiActionIntentDbRo.GetAIActionIntentEntityHandles())
            {
                if (entityHandle.IsInvalid)
                {
                    continue;
                }

                string abilityId = comps.aiActionIntentDbRo.GetIntentAbilityId(entityHandle);
                if (string.IsNullOrEmpty( abilityId ) == false && comps.assetLibrary.TryGetData(abilityId, out AbilityData abilityData))
                {
                    comps.state.SetIntent(entityHandle, abilityData);
                }
            }
        }
        
        /// <summary>
        /// Runs every World frame. For each stored intent it predicts damage from the owner to the
        /// local player's unit, using the ability's own data with an invalid ability-in-use handle,
        /// and keeps only the damage output.
        /// </summary>
        private static void UpdateIntents(Components comps)
        {
            EntityHandle localHandle = comps.networkRo.LocalEntityHandle;
            
            // SetDamage only changes AIIntent objects already in the dictionary and never adds or
            // removes keys, so enumerating Values here stays valid.
            foreach (State.AIIntent aIIntent in comps.state.Intents.Values)
            {
                EntityHandle intentOwnerHandle = aIIntent.EntityHandle;
                if (aIIntent.IsDirectAttack)
                {
                    AIIntentUISystemHelper.CalculatePredictedDamageFromAbility(intentOwnerHandle, localHandle, aIIntent.AbilityData, WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid, false, DamagePreviewType.AbilityData, comps.worldStateRo, comps.assetLibrary, out _, out int calculatedDamage, out _);
                        
                    comps.state.SetDamage(intentOwnerHandle, calculatedDamage);
                }
                else
                {
                    AIIntentUISystemHelper.CalculatePredictedDamageFromAbility(intentOwnerHandle, localHandle, aIIntent.AbilityData, WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid, false, DamagePreviewType.AbilityData, comps.worldStateRo, comps.assetLibrary, out _, out int calculatedDamage, out _);
                        
                    comps.state.SetDamage(intentOwnerHandle, calculatedDamage);
                }
            }
        }

        /// <summary>
        /// Hides both the regular and the direct-attack indicator on every registered intent
        /// viewer; if TryGetViewers finds none, nothing happens.
        /// </summary>
        private static void ClearAllIntentUIs(Components comps)
        {
            if (comps.viewers.TryGetViewers<IDataViewerAIIntentUI>(out var viewers))
            {
                foreach (IDataViewerAIIntentUI viewer in viewers)
                {
                    viewer.SetAIIntentUIInactive();
                    viewer.SetAIDirectAttackIntentUIInactive();
                }
            }
        }
    
        /// <summary>
        /// Per-unit intent records keyed by entity handle. Every SetIntent overload overwrites the
        /// key, so a unit has at most one entry.
        /// </summary>
        public class State : AIIntentUISystem.State.IReadonly
        {
            public interface IReadonly
            {
                int GetIntentDamage(EntityHandle handle);
                bool TryGetIntentIdAndName(EntityHandle handle, out string intentName);
            }

            /// <summary>
            /// Pairs a unit with the ability it intends to use and the last damage computed for it.
            /// IsDirectAttack is set to false by the constructor and has no setter.
            /// </summary>
            public class AIIntent
            {
                public AIIntent(EntityHandle entityHandle, AbilityData abilityData)
                {
                    EntityHandle = entityHandle;
                    AbilityData = abilityData;
                    IsDirectAttack = false;
                }

                public void SetDamage(int intentDamageValue)
                {
                    IntentDamage = intentDamageValue;
                }

                public bool IsDirectAttack { get; }
                public int IntentDamage { get; private set; }
                public AbilityData AbilityData { get; }
                public EntityHandle EntityHandle { get; }
            }

            public readonly EventHandlers<Components> eventHandlers = new EventHandlers<Components>(SystemId.AIIntentUISystem, true, LogGroups.Engine, nameof(MovementSystem)); 
            readonly Dictionary<EntityHandle, AIIntent> intents = new Dictionary<EntityHandle, AIIntent>();

            public IReadOnlyDictionary<EntityHandle, AIIntent> Intents => intents;

            /// <summary>
            /// When no entry exists, returns false with "N/A". For a stored ability with guid "g1"
            /// and name key "k1" the result is "Guid: g1 -IntentName: k1".
            /// </summary>
            public bool TryGetIntentIdAndName(EntityHandle handle, out string intentName)
            {
                intentName = "N/A";
                if (intents.TryGetValue(handle, out AIIntent value))
                {
                    intentName = "Guid: " + value.AbilityData.Guid + " -IntentName: " + value.AbilityData.NameKey;
                    return true;
                }

                return false;
            }
            
            /// <summary>
            /// Returns 0 for a unit without an intent, which callers cannot tell apart from an
            /// intent predicted to deal no damage.
            /// </summary>
            public int GetIntentDamage(EntityHandle handle)
            {
                if (intents.TryGetValue(handle, out AIIntent value))
                {
                    return value.IntentDamage;
                }

                return 0;
            }

            /// <summary>
            /// Handles without an entry are ignored, so damage is never stored for a unit that has
            /// no intent.
            /// </summary>
            public void SetDamage(EntityHandle handle, int intentDamage)
            {
                if (intents.TryGetValue(handle, out AIIntent value))
                {
                    value.SetDamage(intentDamage);
                }
            }
            
            /// <summary>
            /// Each overload builds a new AIIntent, so IntentDamage restarts at 0 until the next
            /// UpdateIntents fills it in.
            /// </summary>
            public void SetIntent(EntityHandle entityHandle, AbilityData abilityData)
            {
                intents[entityHandle] = new AIIntent(entityHandle, abilityData);
            }

            public void SetIntent(WorldStateChangeAiActionIntentSet aiSetIntent)
            {
                intents[aiSetIntent.OwnerUnitHandle] = new AIIntent(aiSetIntent.OwnerUnitHandle, aiSetIntent.AbilityData);
            }
            
            public void SetIntent(WorldStateChangeAiActionDirectAttackIntentSet aiSetIntent)
            {
                intents[aiSetIntent.OwnerUnitHandle] = new AIIntent(aiSetIntent.OwnerUnitHandle, aiSetIntent.AbilityData);
            }
        
            /// <summary>
            /// Removing a handle that has no entry does nothing, so repeated clear events are
            /// harmless.
            /// </summary>
            public void ClearIntent(EntityHandle handle)
            {
                intents.Remove(handle);
            }
        }
    }
}

/*
 * Runs data-defined tutorials as state machines, one for each TutorialStateMachineData in the
 * asset library, with each machine's current state name kept in State.runningStateMachines.
 * Initialize subscribes to game events, and Update drains them. Each handler maps its event to a
 * TutorialStateTransitionTrigger and passes it to TryTransitionBecauseOfTrigger, which moves a
 * matching machine, marks it as seen in the player record, and posts screen, highlight and
 * state-changed events. Only one tutorial may be mid-flight; triggers meant for another wait in a
 * queue and are replayed one at a time as tutorials finish. Update also tests the local player's
 * position against the current state's target zone and keeps a highlight effect there, and
 * State.IReadonly exposes end-turn and ability blocking derived from the current states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;
using UnityEngine;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix;

/// <summary>
/// Holds no fields of its own; all tutorial progress lives in Components.state, so the handlers and
/// static helpers below share it through the comps argument.
/// </summary>
public sealed class TutorialSystem : EcsSystem<TutorialSystem.Components>
{
	/// <summary>
	/// Holds the references the system reads each frame. Init caches the world-state databases
	/// once, and Deinit nulls only those world-state references, leaving network, state, events,
	/// asset library and world client in place.
	/// </summary>
	public sealed class Components : EcsComponents
	{
		public UnitCombatDB.IReadonly unitCombatDbRo;

		public NetworkSystem.State network;

		public WorldState.IReadonly worldStateRo;

		public State state;

		public EventSystemState events;

		public UnitResourceDB.IReadonly unitResourceDbRo;

		public WorldBoardDB.IReadonly worldBoardDbRo;

		public VisualEffectsSystem.State.IFxRequest visualEffectSystem;

		public AssetLibrary assetLibrary;

		public PickupDB.IReadonly pickupDbRo;

		public StatusEffectDB.IReadonly statusEffectDbRo;

		public WorldGenerationDB.IReadonly worldGenerationDbRo;

		public CombatZoneDB.IReadonly combatZoneDbRo;

		public LootDB.IReadonly lootDbRo;

		public WorldClient worldClient;

		public ScriptableObjectDB.IReadonly scriptableObjectDbRo;

		public EquipmentDB.IReadonly equipmentDbRo;

		public CombatPreviewSystem.State.IReadonly combatPreviewSystemStateRo;

		/// <summary>
		/// worldStateRo must be set first, because every database reference after it is fetched
		/// through it.
		/// </summary>
		public override void Init(ClientApplicationState appState, GameState gameState)
		{
			worldStateRo = appState.GetWorldClientRo().GetWorldStateRo();
			unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
			network = appState.Network;
			state = appState.TutorialState;
			events = appState.EventSystemState;
			unitResourceDbRo = worldStateRo.GetUnitResourceDBRo();
			worldBoardDbRo = worldStateRo.GetWorldBoardDBRo();
			visualEffectSystem = appState.VisualEffectsState;
			assetLibrary = appState.AssetLibrary;
			pickupDbRo = worldStateRo.GetPickupDBRo();
			statusEffectDbRo = worldStateRo.GetStatusEffectDBRo();
			worldGenerationDbRo = worldStateRo.GetWorldGenerationDBRo();
			combatZoneDbRo = worldStateRo.GetCombatZoneDBRo();
			lootDbRo = worldStateRo.GetLootDBRo();
			worldClient = appState.WorldClient;
			scriptableObjectDbRo = worldStateRo.GetScriptableObjectDBRo();
			equipmentDbRo = worldStateRo.GetEquipmentDBRo();
			combatPreviewSystemStateRo = appState.CombatPreviewState;
		}

		public override void Deinit()
		{
			worldStateRo = null;
			unitCombatDbRo = null;
			unitResourceDbRo = null;
			worldBoardDbRo = null;
			pickupDbRo = null;
			statusEffectDbRo = null;
			worldGenerationDbRo = null;
			combatZoneDbRo = null;
			lootDbRo = null;
			scriptableObjectDbRo = null;
			equipmentDbRo = null;
		}
	}

	/// <summary>
	/// Tutorial runtime state. A machine whose value is None has not started, and one at Finished
	/// is done; any other value counts as active for IsOtherTutorialActive.
	/// </summary>
	public class State : State.IReadonly
	{
		public interface IReadonly
		{
			int GetTutorialAbilityBlockMask(EntityHandle playerHandle, AbilityDB.IReadonly abilityDbRo);

			bool IsEndTurnBlocked();
		}

		/// <summary>
		/// Subscriptions made in Initialize live here and are drained by HandleEvents in Update.
		/// </summary>
		public EventHandlers<Components> eventHandlers = new EventHandlers<Components>(SystemId.TutorialScreen, markHandled: true, LogGroups.Engine);

		/// <summary>
		/// Invoked in Update only after the local player entity is known.
		/// </summary>
		public DeferredCallbacks<Components> deferredCallbacks = new DeferredCallbacks<Components>();

		/// <summary>
		/// Filled by InitializeTutorials with every tutorial asset set to None;
		/// TryTransitionBecauseOfTrigger overwrites values, and no key is ever removed.
		/// </summary>
		public Dictionary<TutorialStateMachineData, TutorialStateName> runningStateMachines = new Dictionary<TutorialStateMachineData, TutorialStateName>();

		/// <summary>
		/// Handle of the target-zone highlight effect; UpdatePositionBasedTutorialTriggers spawns
		/// it when a zone appears and despawns it when none remains.
		/// </summary>
		public FxHandle targetMovementZoneVisualHandle = FxHandle.Invalid;

		/// <summary>
		/// Last entity reported as highlighted, kept so UpdateDisplayForNewState can post on and
		/// off events only when the choice changes.
		/// </summary>
		public EntityHandle currentlyHighlightedEntity = EntityHandle.InvalidEntity;

		/// <summary>
		/// Triggers that arrived while another tutorial was active, with no duplicates, oldest
		/// first.
		/// </summary>
		public List<TutorialStateTransitionTrigger> queuedTriggers = new List<TutorialStateTransitionTrigger>();

		/// <summary>
		/// True as soon as any machine's current state resolves and has BlockEndTurn set; with no
		/// running machines it returns false.
		/// </summary>
		public bool IsEndTurnBlocked()
		{
			foreach (KeyValuePair<TutorialStateMachineData, TutorialStateName> runningStateMachine in runningStateMachines)
			{
				TutorialStateMachineData key = runningStateMachine.Key;
				TutorialStateName value = runningStateMachine.Value;
				if (key.TryGetStateWithName(value, out var state) && state.BlockEndTurn)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns a bit mask over ability slots in which a set bit blocks that slot; 0 blocks
		/// nothing. The first machine whose state sets any of the three flags decides the result.
		/// </summary>
		public int GetTutorialAbilityBlockMask(EntityHandle playerHandle, AbilityDB.IReadonly abilityDbRo)
		{
			if (playerHandle.IsInvalid)
			{
				return 0;
			}
			foreach (KeyValuePair<TutorialStateMachineData, TutorialStateName> runningStateMachine in runningStateMachines)
			{
				TutorialStateMachineData key = runningStateMachine.Key;
				TutorialStateName value = runningStateMachine.Value;
				if (key.TryGetStateWithName(value, out var state))
				{
					if (state.BlockAllAbilities)
					{
						// -1 has every bit set, so every slot is blocked.
						return -1;
					}
					if (state.BlockAllAbilitiesExceptFirst)
					{
						// -2 is all ones except bit 0, so only the first slot stays usable.
						return -2;
					}
					if (state.HighlightCritAbility)
					{
						int critAbilityLocationIndex = AbilityDBHelper.FindFirstAbilityInUseThatWillCritLocationIndex(playerHandle, abilityDbRo);
						if (critAbilityLocationIndex != -1)
						{
							// Leaves only the critting slot open; for index 2, ~(1 << 2) = ~4 =
							// -5, which clears bit 2 alone. If no ability will crit (-1), the loop
							// moves on to the other machines.
							return ~(1 << critAbilityLocationIndex);
						}
					}
				}
			}
			return 0;
		}

		public bool TryGetTargetMovementZone(Components comps, out FixVec2 targetMovementCenter)
		{
			foreach (KeyValuePair<TutorialStateMachineData, TutorialStateName> runningStateMachine in runningStateMachines)
			{
				TutorialStateMachineData key = runningStateMachine.Key;
				TutorialStateName value = runningStateMachine.Value;
				// Skips machines whose state does not ask for a move target.
				if (!(key.TryGetStateWithName(value, out var state) && state.HasTargetMovePosition))
				{
					continue;
				}
				// With no local player no position can be computed, so the loop continues and the
				// method ends up returning false.
				if (comps.network.LocalEntityHandleInWorld.IsValid)
				{
					FixVec2 combatZonePosition = comps.worldBoardDbRo.GetEntityPosition(comps.unitCombatDbRo.GetCombatZoneEntityHandle(comps.network.LocalEntityHandleInWorld));
					// The enemy-relative target is 1.5 units to the enemy's left on X: an enemy at
					// (4, 2) gives a zone centred at (2.5, 2).
					if (state.TargetMovePositionIsNextToEnemy)
					{
						EntityHandle entityHandle = TutorialHelper.FindEnemyWithoutInvulnerability(comps.unitCombatDbRo, comps.statusEffectDbRo);
						FixVec2 enemyPosition = comps.worldBoardDbRo.GetEntityPosition(entityHandle);
						targetMovementCenter = enemyPosition + new FixVec2(Fix.Ratio(-3, 2), Fix.Zero);
						return true;
					}
					// Otherwise the state's offset is applied to the position of the combat zone
					// entity that the local player belongs to.
					targetMovementCenter = combatZonePosition + state.TargetMovePositionRelativeToCombatOrigin;
					return true;
				}
			}
			targetMovementCenter = FixVec2.Zero;
			return false;
		}

		/// <summary>
		/// Returns the first highlight target found among the current states: an enemy without
		/// invulnerability, or an orb from the pickup database. It returns InvalidEntity when no
		/// state asks for one.
		/// </summary>
		public EntityHandle TryGetEntityToHighlight(Components comps)
		{
			foreach (KeyValuePair<TutorialStateMachineData, TutorialStateName> runningStateMachine in runningStateMachines)
			{
				TutorialStateMachineData key = runningStateMachine.Key;
				TutorialStateName value = runningStateMachine.Value;
				if (key.TryGetStateWithName(value, out var state))
				{
					if (state.HighlightEnemy)
					{
						return TutorialHelper.FindEnemyWithoutInvulnerability(comps.unitCombatDbRo, comps.statusEffectDbRo);
					}
					if (state.HighlightOrb)
					{
						return TutorialHelper.FindOrbToHighlight(comps.pickupDbRo);
					}
				}
			}
			return EntityHandle.InvalidEntity;
		}
	}

	private const string manaOrbPickupGuid = "LzTNf24V";

	private const string fishListGuid = "BhXuVmxK";

	private const string firstCombatTutorialStateMachineGuid = "DRxkVrf6";

	/// <summary>
	/// Subscribing routes each listed event type to its handler through eventHandlers, which Update
	/// drains.
	/// </summary>
	public override void Initialize(Components comps)
	{
		comps.state.eventHandlers.Subscribe<EventOnCombatStarted>(comps.events, HandleEventOnCombatStarted);
		comps.state.eventHandlers.Subscribe<EventEndCombatTurn>(comps.events, HandleEventEndCombatTurn);
		comps.state.eventHandlers.Subscribe<EventAbilityActivate>(comps.events, HandleEventAbilityActivate);
		comps.state.eventHandlers.Subscribe<EventAbilityDeactivate>(comps.events, HandleEventAbilityDeactivate);
		comps.state.eventHandlers.Subscribe<EventOnUnitResourceModified>(comps.events, HandleEventOnUnitResourceModified);
		comps.state.eventHandlers.Subscribe<EventOnTutorialModalDialogConfirmed>(comps.events, HandleEventOnTutorialModalDialogConfirmed);
		comps.state.eventHandlers.Subscribe<EventOnUnitPlayedAbility>(comps.events, HandleEventOnUnitPlayedAbility);
		comps.state.eventHandlers.Subscribe<EventOnTurnPhaseAdvanced>(comps.events, HandleEventOnTurnPhaseAdvanced);
		comps.state.eventHandlers.Subscribe<EventOnPickupActivated>(comps.events, HandleEventOnPickupActivated);
		comps.state.eventHandlers.Subscribe<EventOnLootAdded>(comps.events, HandleEventOnLootAdded);
		comps.state.eventHandlers.Subscribe<EventOnUnitDamaged>(comps.events, HandleEventOnUnitDamaged);
		comps.state.eventHandlers.Subscribe<EventOnPickUpLootCompleted>(comps.events, HandleEventOnPickUpLootCompleted);
		comps.state.eventHandlers.Subscribe<EventOnUnitRolledCritForAbility>(comps.events, HandleEventOnUnitRolledCritForAbility);
		comps.state.eventHandlers.Subscribe<EventDraftPassiveUpgrade>(comps.events, HandleEventDraftPassiveUpgrade);
		comps.state.eventHandlers.Subscribe<EventOnUnitStatModified>(comps.events, HandleEventOnUnitStatModified);
		comps.state.eventHandlers.Subscribe<EventOpenStatDetailsScreen>(comps.events, HandleEventOpenStatDetailsScreen);
		comps.state.eventHandlers.Subscribe<EventOpenRadialMenuScreen>(comps.events, HandleEventOpenRadialMenuScreen);
		comps.state.eventHandlers.Subscribe<EventLoadingFadeOutComplete>(comps.events, HandleEventLoadingFadeOutComplete);
		comps.state.eventHandlers.Subscribe<EventOpenPartyInviteScreen>(comps.events, HandleEventOpenPartyInviteScreen);
		comps.state.eventHandlers.Subscribe<EventOnItemDrafted>(comps.events, HandleEventOnItemDrafted);
		// Resets tutorial progress after subscribing, as entering World and WorldTransitionOut
		// also do.
		InitializeTutorials(comps);
	}

	public override void OnEnterState_World(Components comps)
	{
		InitializeTutorials(comps);
	}

	public override void OnEnterState_WorldTransitionOut(Components comps, bool transitionInFailed)
	{
		InitializeTutorials(comps);
	}

	/// <summary>
	/// Every tutorial asset restarts at None. Tutorials the player has already seen still cannot
	/// start again, because CanAdvanceTutorialState checks their SeenPlayerRecord.
	/// </summary>
	private void InitializeTutorials(Components comps)
	{
		comps.state.runningStateMachines.Clear();
		foreach (TutorialStateMachineData data in comps.assetLibrary.GetDataList<TutorialStateMachineData>())
		{
			comps.state.runningStateMachines.Add(data, TutorialStateName.None);
		}
	}

	public override void Update(Components comps, GameState gameState)
	{
		// Events are handled before the local-player check, so triggers that need no player entity
		// still run on frames where there is none.
		comps.state.eventHandlers.HandleEvents(comps.events, comps, queueEvents: false);
		if (comps.network.LocalEntityHandleInWorld.IsInvalid)
		{
			return;
		}
		// Runs every frame while a player exists, so the zone triggers fire repeatedly, not only
		// when the player crosses the zone edge.
		UpdatePositionBasedTutorialTriggers(comps);
		comps.state.deferredCallbacks.InvokeAll(comps);
	}

	private void HandleEventOnCombatStarted(EventOnCombatStarted ev, bool wasQueued, Components comps)
	{
		// Only the encounter that TutorialHelper identifies as tutorial encounter 1 starts the
		// first prologue combat tutorial.
		if (TutorialHelper.IsTutorialEncounter(1, comps.worldGenerationDbRo, comps.combatZoneDbRo, comps.assetLibrary, out var _))
		{
			TryTransitionBecauseOfTrigger(comps, TutorialStateTransitionTrigger.FirstPrologueCombatReady);
		}
	}

	private void HandleEventEndCombatTurn(EventEndCombatTurn ev, bool wasQueued, Components comps)
	{
		TryTransitionBecauseOfTrigger(comps, TutorialStateTransitionTrigger.TurnEnded);
	}

	private void HandleEventAbilityActivate(EventAbilityActivate ev, bool wasQueued, Components comps)
	{
		TryTransitionBecauseOfTrigger(comps, TutorialStateTransitionTrigger.SelectedAbility);
	}

	private void HandleEventAbilityDeactivate(EventAbilityDeactivate ev, bool wasQueued, Components comps)
	{
		// A deactivation caused by playing the ability is not a cancel; UsedAbility covers that
		// case through HandleEventOnUnitPlayedAbility.
		if (!ev.DeactivatedBecauseAbilityWasPlayed)
		{
			TryTransitionBecauseOfTrigger(comps, TutorialStateTransitionTrigger.CanceledAbility);
		}
	}

	private void HandleEventOnTutorialModalDialogConfirmed(EventOnTutorialModalDialogConfirmed ev, bool wasQueued, Components comps)
	{
		TryTransitionBecauseOfTrigger(comps, TutorialStateTransitionTrigger.TutorialModalDialogConfirmed);
	}

	private void HandleEventOnUnitPlayedAbility(EventOnUnitPlayedAbility ev, bool wasQueued, Components comps)
	{
		TryTransitionBecauseOfTrigger(comps, TutorialStateTransitionTrigger.UsedAbility);
	}

	/// <summary>
	/// EndEnemyTurn can fire two triggers in a row, so one phase change can move a machine two
	/// steps if both transitions exist.
	/// </summary>
	private void HandleEventOnTurnPhaseAdvanced(EventOnTurnPhaseAdvanced ev, bool wasQueued, Components comps)
	{
		if (ev.WorldStateChange.NewTurnPhase == TurnPhase.EndPlayerTurn)
		{
			// Same trigger as HandleEventEndCombatTurn, so either path can advance a state that
			// waits for TurnEnded.
			TryTransitionBecauseOfTrigger(comps, TutorialStateTransitionTrigger.TurnEnded);
		}
		else if (ev.WorldStateChange.NewTurnPhase == TurnPhase.EndEnemyTurn)
		{
			TryTransitionBecauseOfTrigger(comps, TutorialStateTransitionTrigger.EnemyTurnFinished);
			// The second-prologue trigger is sent after the general one, so a state reached
			// through EnemyTurnFinished can then take it.
			if (TutorialHelper.IsTutorialEncounter(2, comps.worldGenerationDbRo, comps.combatZoneDbRo, comps.assetLibrary, out var _))
			{
				TryTransitionBecauseOfTrigger(comps, TutorialStateTransitionTrigger.EnemyTurnFinishedOnSecondPrologueCombat);
			}
		}
		else if (ev.WorldStateChange.NewTurnPhase == TurnPhase.StartPlayerTurn && IsCritReady(comps))
		{
			// CritReady is also raised by HandleEventOnUnitRolledCritForAbility; here it fires
			// only at the start of the player's turn when IsCritReady finds an ability that will
			// crit.
			TryTransitionBecauseOfTrigger(comps, TutorialStateTransitionTrigger.CritReady);
		}
	}

	private void HandleEventOnUnitResourceModified(EventOnUnitResourceModified ev, bool wasQueued, Components comps)
	{
		// Any mana change is enough to check, but the count read is the local player's; the
		// trigger fires when that count is exactly 0.
		if (!comps.network.LocalEntityHandleInWorld.IsInvalid && ev.WorldStateChange.ResourceType == ResourceType.ManaPoints && comps.unitResourceDbRo.GetResourceCount(comps.network.LocalEntityHandleInWorld, ResourceType.ManaPoints) == 0)
		{
			TryTransitionBecauseOfTrigger(comps, TutorialStateTransitionTrigger.AllWillConsumed);
		}
	}

	private void HandleEventOnPickupActivated(EventOnPickupActivated ev, bool wasQueued, Components comps)
	{
		// Compared case-insensitively against the same value as manaOrbPickupGuid.
		if (ev.WorldStateChange.PickupData.Guid.Equals("LzTNf24V", StringComparison.OrdinalIgnoreCase))
		{
			TryTransitionBecauseOfTrigger(comps, TutorialStateTransitionTrigger.CollectedPowerOrb);
		}
	}

	private void HandleEventOnLootAdded(EventOnLootAdded ev, bool wasQueued, Components comps)
	{
	}

	private void HandleEventOnPickUpLootCompleted(EventOnPickUpLootCompleted ev, bool wasQueued, Components comps)
	{
		// Fires only for the local player, only when PredictionFlowType.IsRealAny() holds, and
		// only if the loot list stored under the same value as fishListGuid loads and contains the
		// picked item; if the list is missing, nothing fires.
		if (!(ev.WorldStateChange.PlayerEntHandle != comps.network.LocalEntityHandleInWorld) && comps.assetLibrary.TryGetData<LootListData>("BhXuVmxK", out var libraryData) && ev.PredictionFlowType.IsRealAny() && LootHelper.DoesLootListContainLoot(libraryData, ev.WorldStateChange.ItemDataId))
		{
			TryTransitionBecauseOfTrigger(comps, TutorialStateTransitionTrigger.FishDropped);
		}
	}

	private void HandleEventOnUnitRolledCritForAbility(EventOnUnitRolledCritForAbility ev, bool wasQueued, Components comps)
	{
		// Requires the local unit, a player turn according to the combat preview state, and a
		// valid combat zone for the unit in the combat database.
		if (ev.WorldStateChange.UnitHandle == comps.network.LocalEntityHandleInWorld && comps.combatPreviewSystemStateRo.IsPlayerTurn && comps.unitCombatDbRo.GetHasEntity(ev.WorldStateChange.UnitHandle) && comps.unitCombatDbRo.GetCombatZoneEntityHandle(ev.WorldStateChange.UnitHandle).IsValid)
		{
			TryTransitionBecauseOfTrigger(comps, TutorialStateTransitionTrigger.CritReady);
		}
	}

	private void HandleEventDraftPassiveUpgrade(EventDraftPassiveUpgrade ev, bool wasQueued, Components comps)
	{
		// Only drafts made by the local player count, and only while that player-record bool query
		// returns true.
		if (!(ev.SourceEntityHandle != comps.network.LocalEntityHandleInWorld) && PlayerRecordQuerySystem.MakeSimpleBoolVariableQuery(comps.network.LocalEntityHandleInWorld, "2cGFcrtV", comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary))
		{
			TryTransitionBecauseOfTrigger(comps, TutorialStateTransitionTrigger.StatBoosted);
		}
	}

	private void HandleEventOnUnitStatModified(EventOnUnitStatModified ev, bool wasQueued, Components comps)
	{
		EntityHandle localEntityHandleInWorld = comps.network.LocalEntityHandleInWorld;
		// The same StatBoosted trigger, here for a primary stat changed by equipping an item,
		// under the same player-record condition, and never while the current world is the hub.
		if (!localEntityHandleInWorld.IsInvalid && ev.WorldStateChange.StatChangeContext == GameplayChangeContext.EquippedItem && comps.assetLibrary.TryGetData<StatData>(ev.WorldStateChange.StatDataGuid, out var libraryData) && libraryData.IsPrimaryStat() && PlayerRecordQuerySystem.MakeSimpleBoolVariableQuery(comps.network.LocalEntityHandleInWorld, "2cGFcrtV", comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary) && !WorldGenerationHelper.IsCurrentWorldHub(comps.worldStateRo.GetWorldGenerationDBRo()))
		{
			TryTransitionBecauseOfTrigger(comps, TutorialStateTransitionTrigger.StatBoosted);
		}
	}

	private void HandleEventOpenStatDetailsScreen(EventOpenStatDetailsScreen ev, bool wasQueued, Components comps)
	{
		TryTransitionBecauseOfTrigger(comps, TutorialStateTransitionTrigger.StatScreenOpened);
	}

	private void HandleEventOpenRadialMenuScreen(EventOpenRadialMenuScreen ev, bool wasQueued, Components comps)
	{
		// Opening the radial menu counts as opening the stat screen, so either screen satisfies a
		// StatScreenOpened transition.
		TryTransitionBecauseOfTrigger(comps, TutorialStateTransitionTrigger.StatScreenOpened);
	}

	private void HandleEventLoadingFadeOutComplete(EventLoadingFadeOutComplete ev, bool wasQueued, Components comps)
	{
		// Ignores fade-outs that are not tagged as game state transitions.
		if (!ev.Tags.HasFlag(LoadingScreen.Tags.GameStateTransition))
		{
			return;
		}
		EntityHandle localEntityHandleInWorld = comps.network.LocalEntityHandleInWorld;
		if (!localEntityHandleInWorld.IsInvalid)
		{
			// The int record read here must be greater than 0 for the trigger below to fire.
			int @int = PlayerRecordQuerySystem.GetPlayerRecordVariableValue(localEntityHandleInWorld, "19qMMUtK", comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary).GetInt();
			// The party-screen tutorial starts only when the bool record is false, the player is
			// in the hub, and the party button anchor is active in the scene.
			if (!PlayerRecordQuerySystem.GetPlayerRecordVariableValue(localEntityHandleInWorld, "eJQghRLX", comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary).GetBool() && @int > 0 && WorldGenerationHelper.IsCurrentWorldHub(comps.worldGenerationDbRo) && PartyScreenButtonAnchorAvailable())
			{
				TryTransitionBecauseOfTrigger(comps, TutorialStateTransitionTrigger.HubEnteredAfterFirstRun_ForPartyScreenTutorial);
			}
		}
	}

	private void HandleEventOpenPartyInviteScreen(EventOpenPartyInviteScreen ev, bool wasQueued, Components comps)
	{
		TryTransitionBecauseOfTrigger(comps, TutorialStateTransitionTrigger.PartyInviteScreenOpened);
	}

	private void HandleEventOnItemDrafted(EventOnItemDrafted ev, bool wasQueued, Components comps)
	{
		TryTransitionBecauseOfTrigger(comps, TutorialStateTransitionTrigger.VestigeEquipped);
	}

	private bool PartyScreenButtonAnchorAvailable()
	{
		// Scans the scene's loaded objects on each call; FindObjectsOfType returns only active
		// objects, and isActiveAndEnabled also requires the component itself to be enabled.
		foreach (TutorialUIAnchor item in UnityEngine.Object.FindObjectsOfType<TutorialUIAnchor>())
		{
			if (item.AnchorType == TutorialUIAnchorType.PartyScreenButton && item.isActiveAndEnabled)
			{
				return true;
			}
		}
		return false;
	}

	private void HandleEventOnUnitDamaged(EventOnUnitDamaged ev, bool wasQueued, Components comps)
	{
		// The damage source is resolved from its entity handle to a GUID, then to UnitData; the
		// trigger fires only when that unit is ground gunk and the target is the local player.
		if (ev.WorldStateChange.TargetUnitHandle == comps.network.LocalEntityHandleInWorld && ev.WorldStateChange.SourceEntityHandle.IsValid && comps.scriptableObjectDbRo.TryGetGuid(ev.WorldStateChange.SourceEntityHandle, out var out_guid) && comps.assetLibrary.TryGetData<UnitData>(out_guid, out var libraryData) && libraryData.IsGroundGunk)
		{
			TryTransitionBecauseOfTrigger(comps, TutorialStateTransitionTrigger.GunkDealtDamage);
		}
	}

	/// <summary>
	/// True when any ability the local player has in use reports that it will crit; false when
	/// there is no player or no ability entry for it.
	/// </summary>
	private bool IsCritReady(Components comps)
	{
		EntityHandle localEntityHandleInWorld = comps.network.LocalEntityHandleInWorld;
		if (localEntityHandleInWorld.IsInvalid)
		{
			return false;
		}
		AbilityDB.IReadonly abilityDBRo = comps.worldStateRo.GetAbilityDBRo();
		if (!abilityDBRo.GetHasEntity(localEntityHandleInWorld))
		{
			return false;
		}
		foreach (WorldHandle.Handle<WorldHandle.AbilityInUse> item in abilityDBRo.GetAllAbilitiesInUse(localEntityHandleInWorld))
		{
			if (abilityDBRo.TryGetAbilityInUseWillCrit(localEntityHandleInWorld, item, out var out_willCrit) && out_willCrit)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Shows or removes the target-zone highlight for the current tutorial state and fires the zone
	/// entry or exit trigger each frame.
	/// </summary>
	private static void UpdatePositionBasedTutorialTriggers(Components comps)
	{
		if (comps.state.TryGetTargetMovementZone(comps, out var targetMovementCenter))
		{
			bool transitionedOnEntry = false;
			FixVec2 entityPosition = comps.worldBoardDbRo.GetEntityPosition(comps.network.LocalEntityHandleInWorld);
			// Compares squared distance with 1, which is the same as a radius of 1. A player
			// offset by (0.5, 0.5) gives 0.25 + 0.25 = 0.5 ≤ 1, so that player is inside.
			if ((entityPosition.X - targetMovementCenter.X) * (entityPosition.X - targetMovementCenter.X) + (entityPosition.Y - targetMovementCenter.Y) * (entityPosition.Y - targetMovementCenter.Y) <= Fix.One)
			{
				// transitionedOnEntry is true only when the entry trigger actually moved a
				// tutorial this frame, not simply because the player is inside.
				transitionedOnEntry = TryTransitionBecauseOfTrigger(comps, TutorialStateTransitionTrigger.EnteredTargetZone);
			}
			else
			{
				TryTransitionBecauseOfTrigger(comps, TutorialStateTransitionTrigger.ExitedTargetZone);
			}
			// Spawns the effect once and keeps the handle in state. The block below then runs in
			// the same frame with the now-valid handle.
			if (!comps.state.targetMovementZoneVisualHandle.IsValid() && comps.visualEffectSystem.TrySpawnFx<FxStateController>(FxAssetCategory.Common, FxAssetTag.TutorialPositionHighlight, FxDespawnMode.ManualRelease, PredictionId.Invalid, out comps.state.targetMovementZoneVisualHandle, out var instance))
			{
				Vector3 fxPosition = targetMovementCenter.ToFixVec3().ToVector3();
				instance.SetFxPosition(fxPosition);
			}
			if (comps.state.targetMovementZoneVisualHandle.IsValid() && comps.visualEffectSystem.TryGetSpawnedFxInstance<FxStateController>(comps.state.targetMovementZoneVisualHandle, out var highlightInstance))
			{
				Vector3 fxPosition = targetMovementCenter.ToFixVec3().ToVector3();
				highlightInstance.SetFxPosition(fxPosition);
				// The in-range look follows the transitionedOnEntry result from this frame.
				if (transitionedOnEntry)
				{
					highlightInstance.ActivateFxState(FxState.TargetInRange, PredictionId.Invalid, FxStateOption.ExclusiveActivation);
				}
				else
				{
					highlightInstance.DeactivateFxState(FxState.TargetInRange);
				}
			}
		}
		else if (comps.state.targetMovementZoneVisualHandle.IsValid())
		{
			// No state wants a zone any more, so the spawned effect is released and its handle
			// reset through the ref.
			comps.visualEffectSystem.DespawnFx(ref comps.state.targetMovementZoneVisualHandle);
		}
	}

	/// <summary>
	/// Advances every tutorial whose current state has a transition for this trigger and returns
	/// true once one moves. Only one tutorial may be between None and Finished at a time. If
	/// another is mid-flight, the trigger is parked in queuedTriggers and the search goes on, so
	/// the running tutorial can still take it; false only when no tutorial moved.
	/// The loop returns on the first match, so at most one state machine moves per trigger.
	/// </summary>
	private static bool TryTransitionBecauseOfTrigger(Components comps, TutorialStateTransitionTrigger trigger)
	{
		foreach (KeyValuePair<TutorialStateMachineData, TutorialStateName> runningStateMachine in comps.state.runningStateMachines)
		{
			TutorialStateMachineData key = runningStateMachine.Key;
			TutorialStateName value = runningStateMachine.Value;
			foreach (TutorialStateTransition transition in key.Transitions)
			{
				// CanAdvanceTutorialState decides whether the transition may be taken at all;
				// IsOtherTutorialActive then decides between applying it now and queueing it.
				if (value == transition.StateFrom && transition.TransitionTrigger == trigger && CanAdvanceTutorialState(comps, key, transition))
				{
					if (!IsOtherTutorialActive(comps, key))
					{
						// The method returns right after this write, so the loop never advances an
						// enumerator over the changed dictionary.
						comps.state.runningStateMachines[key] = transition.StateTo;
						Log.Info(LogGroups.Gameplay, $"Tutorial {key.name} is now in state {transition.StateTo}");
						UpdateDisplayForNewState(comps, key, transition);
						if (key.TryGetStateWithName(transition.StateTo, out var state))
						{
							comps.events.AddEvent(EventOnTutorialStateChanged.Create(key, state));
							SafeguardAbilityLocks(comps, state);
						}
						// Leaving None marks the tutorial as seen. Once that record reads true,
						// CanAdvanceTutorialState refuses to start the tutorial from None again.
						if (transition.StateFrom == TutorialStateName.None)
						{
							comps.worldClient.BufferWorldCommand(new WorldCommandSetPlayerRecord(comps.network.LocalEntityHandleInWorld, key.SeenPlayerRecord.Guid, true));
						}
						// Finishing frees the one-active-tutorial slot, so the oldest queued
						// trigger is replayed. That replay can finish another tutorial and replay
						// the next one.
						if (transition.StateTo == TutorialStateName.Finished)
						{
							TryProcessQueuedTriggers(comps);
						}
						return true;
					}
					// The duplicate check keeps one entry for each trigger kind, in order of first
					// arrival.
					if (!comps.state.queuedTriggers.Contains(trigger))
					{
						comps.state.queuedTriggers.Add(trigger);
					}
					break;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// For states that block abilities, show a modal dialog or block input, posts an ability
	/// deactivation and a UI unhover so that no selection or hover stays live behind them.
	/// </summary>
	private static void SafeguardAbilityLocks(Components comps, TutorialState tutorialState)
	{
		if (tutorialState.BlockAllAbilities || tutorialState.UseModalDialog || tutorialState.BlockInput)
		{
			comps.events.AddEvent(EventAbilityDeactivate.Create(false, false));
			comps.events.AddEvent(EventUnhoverUI.Create());
		}
	}

	/// <summary>
	/// Takes one trigger from the front; if nothing consumes it, it is dropped rather than
	/// re-queued, unless another tutorial is still active and it is queued again.
	/// </summary>
	private static void TryProcessQueuedTriggers(Components comps)
	{
		if (comps.state.queuedTriggers.Count > 0)
		{
			TutorialStateTransitionTrigger trigger = comps.state.queuedTriggers[0];
			comps.state.queuedTriggers.RemoveAt(0);
			TryTransitionBecauseOfTrigger(comps, trigger);
		}
	}

	/// <summary>
	/// Counts any other machine that is neither at None nor Finished. For example, tutorial A
	/// sitting at a middle state makes a start trigger for tutorial B get queued.
	/// </summary>
	private static bool IsOtherTutorialActive(Components comps, TutorialStateMachineData currentTutorial)
	{
		foreach (KeyValuePair<TutorialStateMachineData, TutorialStateName> runningStateMachine in comps.state.runningStateMachines)
		{
			TutorialStateMachineData key = runningStateMachine.Key;
			TutorialStateName value = runningStateMachine.Value;
			if (key != currentTutorial && value != TutorialStateName.None && value != TutorialStateName.Finished)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Nothing advances without a local player. Steps after the first are always allowed, and the
	/// first step is allowed only while the tutorial's SeenPlayerRecord is false, so each tutorial
	/// starts at most once for a player.
	/// </summary>
	private static bool CanAdvanceTutorialState(Components comps, TutorialStateMachineData stateMachineData, TutorialStateTransition transition)
	{
		if (comps.network.LocalEntityHandleInWorld.IsInvalid)
		{
			return false;
		}
		if (transition.StateFrom != TutorialStateName.None)
		{
			return true;
		}
		return !PlayerRecordQuerySystem.MakeSimpleBoolVariableQuery(comps.network.LocalEntityHandleInWorld, stateMachineData.SeenPlayerRecord, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
	}

	private static void UpdateDisplayForNewState(Components comps, TutorialStateMachineData stateMachine, TutorialStateTransition transition)
	{
		// A state with a title key opens the tutorial screen with that state. A null or empty key,
		// or that specific literal key, closes the tutorial screen instead.
		if (stateMachine.TryGetStateWithName(transition.StateTo, out var state) && !string.IsNullOrEmpty(state.TitleKey) && state.TitleKey != "EmptyString-00000000-00000000000000000000000000000000")
		{
			comps.events.AddEvent(EventOpenTutorialScreen.Create(state));
		}
		else
		{
			comps.events.AddEvent(EventScreenClose.Create(ScreenName.Tutorial));
		}
		// The highlight is recomputed from all current states, not just the machine that moved.
		EntityHandle currentlyHighlightedEntity = comps.state.currentlyHighlightedEntity;
		comps.state.currentlyHighlightedEntity = comps.state.TryGetEntityToHighlight(comps);
		// Posts a highlight-on event only for a new, valid target. Moving from enemy E to orb O
		// sends on for O here and off for E below, and an invalid new target sends only the off
		// event.
		if (comps.state.currentlyHighlightedEntity != currentlyHighlightedEntity && comps.state.currentlyHighlightedEntity.IsValid)
		{
			comps.events.AddEvent(EventTutorialHighlightDisplayUpdated.Create(comps.state.currentlyHighlightedEntity, true));
		}
		if (currentlyHighlightedEntity.IsValid && currentlyHighlightedEntity != comps.state.currentlyHighlightedEntity)
		{
			comps.events.AddEvent(EventTutorialHighlightDisplayUpdated.Create(currentlyHighlightedEntity, shouldBeHighlighted: false));
		}
	}
}

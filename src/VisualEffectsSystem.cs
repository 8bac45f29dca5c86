/*
 * Sets up and tears down the visual effects system's wiring to the game's event bus, and hands app
 * and world lifecycle states on to the matching setup and teardown steps. Initialize registers one
 * handler per event type on comps.events through the registry held in comps.vfxState, then
 * switches on every effect category. Deinitialize removes those same subscriptions through that
 * registry and then clears the shared vfxState. The four OnEnterState overrides are the entry
 * points for the state machine: two app-level steps around the main menu, one world-level step and
 * one shutdown step. All per-run data lives in comps.vfxState, apart from one static screen-shake
 * flag that belongs to the class and is not reset by Deinitialize.
 */
using System;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;

namespace LansaLix
{
	public partial class VisualEffectsSystem : EcsSystem<VisualEffectsSystem.Components>
	{
		/// <summary>
		/// Registers every event handler on comps.events and then sets the starting effect toggles,
		/// so this must run before any of these events are raised or they reach no handler. Each
		/// call below is built the same way: the event type, comps.events as the bus, a delegate
		/// bound to this instance's handler, and the flags true, false and LogType.Debug. To add an
		/// event, add one line of the same form and a handler whose signature matches the delegate
		/// type used on that line.
		/// </summary>
		public override void Initialize(VisualEffectsSystem.Components comps)
		{
			// Subscriptions go through vfxState.eventHandlers rather than straight onto the bus,
			// so Deinitialize can remove them all with one UnsubscribeAll call. A handler
			// subscribed any other way would stay on the bus after Deinitialize.
			comps.vfxState.eventHandlers.Subscribe<EventOnAccessibilitySettingsChanged>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnAccessibilitySettingsChanged>(this.HandleEventOnAccessibilitySettingsChanged), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnAbilityUnlocked>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnAbilityUnlocked>(this.HandleEventOnAbilityUnlocked), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnAbilityAscended>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnAbilityAscended>(this.HandleEventOnAbilityAscended), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnAbilityUpgraded>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnAbilityUpgraded>(this.HandleEventOnAbilityUpgraded), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnChunkPruned>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnChunkPruned>(this.HandleEventOnChunkPruned), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnRunCreationFailed>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnRunCreationFailed>(this.HandleEventOnRunCreationFailed), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventSetGameState>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventSetGameState>(this.HandleEventSetGameState), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnStageChangedDoneWaiting>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnStageChangedDoneWaiting>(this.HandleEventOnStageChangedDoneWaiting), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnStageObjectivesComplete>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnStageObjectivesComplete>(this.HandleEventOnStageObjectivesComplete), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnUnitAdded>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnUnitAdded>(this.HandleEventOnUnitAdded), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnUnitRemoved>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnUnitRemoved>(this.HandleEventOnUnitRemoved), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnPickupAdded>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnPickupAdded>(this.HandleEventOnPickupAdded), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnPickupRemoved>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnPickupRemoved>(this.HandleEventOnPickupRemoved), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnTotemAdded>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnTotemAdded>(this.HandleEventOnTotemAdded), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnTotemRemoved>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnTotemRemoved>(this.HandleEventOnTotemRemoved), true, false, LogType.Debug);
			// This line wraps its handler in ConditionalHandlerDelegate, not HandlerDelegate. Its
			// handler must keep the signature that delegate type requires, and the same is true
			// for the other events registered with ConditionalHandlerDelegate further down.
			comps.vfxState.eventHandlers.Subscribe<EventControllerFullyInitialized>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.ConditionalHandlerDelegate<EventControllerFullyInitialized>(this.HandleEventControllerFullyInitialized), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnUnitPreSpawningDone>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnUnitPreSpawningDone>(this.HandleEventOnUnitPreSpawningDone), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnUnitEnterCombat>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnUnitEnterCombat>(this.HandleEventOnUnitEnterCombat), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnUnitExitCombat>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnUnitExitCombat>(this.HandleEventOnUnitExitCombat), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnCombatEndSequenceStarted>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnCombatEndSequenceStarted>(this.HandleEventOnCombatEndSequenceStarted), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventAbilityActivate>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventAbilityActivate>(this.HandleEventAbilityActivate), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnUnitPlayedAbility>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnUnitPlayedAbility>(this.HandleEventOnUnitPlayedAbility), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventAbilityAnimationOnImpact>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventAbilityAnimationOnImpact>(this.HandleEventAbilityAnimationOnImpact), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnUnitTeleported>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnUnitTeleported>(this.HandleEventOnUnitTeleported), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnUnitChanneledStatusEffectAdded>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnUnitChanneledStatusEffectAdded>(this.HandleEventOnUnitChanneledStatusEffectAdded), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnUnitChanneledStatusEffectRemoved>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnUnitChanneledStatusEffectRemoved>(this.HandleEventOnUnitChanneledStatusEffectRemoved), true, false, LogType.Debug);
			// Damage events use ConditionalHandlerDelegate too, so changing
			// HandleEventOnUnitDamaged to the plain HandlerDelegate signature would stop this line
			// compiling unless the delegate type here is changed with it.
			comps.vfxState.eventHandlers.Subscribe<EventOnUnitDamaged>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.ConditionalHandlerDelegate<EventOnUnitDamaged>(this.HandleEventOnUnitDamaged), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnUnitDied>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnUnitDied>(this.HandleEventOnUnitDied), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnUnitRespawned>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnUnitRespawned>(this.HandleEventOnUnitRespawned), true, false, LogType.Debug);
			// Both status-effect stack events, added and removed, are registered as conditional
			// handlers. The channeled status-effect events just above them use the plain delegate.
			comps.vfxState.eventHandlers.Subscribe<EventOnUnitStatusEffectStacksAdded>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.ConditionalHandlerDelegate<EventOnUnitStatusEffectStacksAdded>(this.HandleEventOnUnitStatusEffectStacksAdded), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnUnitStatusEffectStacksRemoved>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.ConditionalHandlerDelegate<EventOnUnitStatusEffectStacksRemoved>(this.HandleEventOnUnitStatusEffectStacksRemoved), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnTurnPhaseAdvanced>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnTurnPhaseAdvanced>(this.HandleEventOnTurnPhaseAdvanced), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnTurnPhaseWorldSync>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnTurnPhaseWorldSync>(this.HandleEventOnTurnPhaseWorldSync), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventControllerQueuedForDestruction>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventControllerQueuedForDestruction>(this.HandleEventControllerQueuedForDestruction), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnCombatZoneHidden>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnCombatZoneHidden>(this.HandleEventOnCombatZoneHidden), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventCinematicPlaying>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventCinematicPlaying>(this.HandleEventCinematicPlaying), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventInputSelectWorldPosition>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventInputSelectWorldPosition>(this.HandleEventInputSelectWorldPosition), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventInputPingWorldPosition>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventInputPingWorldPosition>(this.HandleEventInputPingWorldPosition), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventInputPingTargetEntity>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventInputPingTargetEntity>(this.HandleEventInputPingTargetEntity), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventInputPingAbilityHotbar>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventInputPingAbilityHotbar>(this.HandleEventInputPingAbilityHotbar), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventInputPingInventoryHotbar>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventInputPingInventoryHotbar>(this.HandleEventInputPingInventoryHotbar), true, false, LogType.Debug);
			// The resource, stat and energy-shield events on this line and the next two all use
			// ConditionalHandlerDelegate.
			comps.vfxState.eventHandlers.Subscribe<EventOnUnitResourceModified>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.ConditionalHandlerDelegate<EventOnUnitResourceModified>(this.HandleEventOnUnitResourceModified), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnUnitStatModified>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.ConditionalHandlerDelegate<EventOnUnitStatModified>(this.HandleEventOnUnitStatModified), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnUnitGainedEnergyShield>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.ConditionalHandlerDelegate<EventOnUnitGainedEnergyShield>(this.HandleEventOnUnitGainedEnergyShield), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnLeveledUp>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnLeveledUp>(this.HandleEventOnLeveledUp), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnUnitHealed>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnUnitHealed>(this.HandleEventOnUnitHealed), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnUnitAbilityCooldownsModified>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnUnitAbilityCooldownsModified>(this.HandleEventOnUnitAbilityCooldownsModified), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnUnitRolledCritForAbility>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnUnitRolledCritForAbility>(this.HandleEventOnUnitRolledCritForAbility), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnUnitConsumedCritForAbility>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnUnitConsumedCritForAbility>(this.HandleEventOnUnitConsumedCritForAbility), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnPickUpLootCompleted>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnPickUpLootCompleted>(this.HandleEventOnPickUpLootCompleted), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnPickupActivated>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnPickupActivated>(this.HandleEventOnPickupActivated), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnLootRemoved>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnLootRemoved>(this.HandleEventOnLootRemoved), true, false, LogType.Debug);
			// Of the cosmetic events, only EventOnCosmeticChanged uses the conditional delegate.
			// Cancel, play-state change and vault reward use the plain one.
			comps.vfxState.eventHandlers.Subscribe<EventOnCosmeticChanged>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.ConditionalHandlerDelegate<EventOnCosmeticChanged>(this.HandleEventOnCosmeticChanged), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnCosmeticCancel>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnCosmeticCancel>(this.HandleEventOnCosmeticCancel), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnCosmeticPlayStateChanged>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnCosmeticPlayStateChanged>(this.HandleEventOnCosmeticPlayStateChanged), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventGrantCosmeticVaultReward>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventGrantCosmeticVaultReward>(this.HandleEventGrantCosmeticVaultReward), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnCharacterClassSet>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.ConditionalHandlerDelegate<EventOnCharacterClassSet>(this.HandleEventOnCharacterClassSet), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnPlayerRecordUpdated>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnPlayerRecordUpdated>(this.HandleEventOnPlayerRecordUpdated), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnActionPlayVfx>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnActionPlayVfx>(this.HandleEventOnActionPlayVfx), true, false, LogType.Debug);
			comps.vfxState.eventHandlers.Subscribe<EventOnResumeTurnSucceeded>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventOnResumeTurnSucceeded>(this.HandleEventOnResumeTurnSucceeded), true, false, LogType.Debug);
			// This is the last subscription. The toggles below are set only after every handler is
			// in place.
			comps.vfxState.eventHandlers.Subscribe<EventSetNarrativeStageMode>(comps.events, new EventHandlers<VisualEffectsSystem.Components>.HandlerDelegate<EventSetNarrativeStageMode>(this.HandleEventSetNarrativeStageMode), true, false, LogType.Debug);
			// Every subscription is made before these starting values are written. Each session
			// therefore begins with player and AI targeting effects on, whatever was stored in
			// vfxState before.
			comps.vfxState.SetAllPlayerTargetingFxEnabled(true);
			comps.vfxState.SetAllAiTargetingFxEnabled(true);
			// Unit movement and environmental effects are also switched on here. Together with the
			// two calls above, all four effect categories start enabled.
			comps.vfxState.IsUnitMovementFxEnabled = true;
			comps.vfxState.IsEnvironmentalFxEnabled = true;
		}

		/// <summary>
		/// Undoes Initialize in reverse order: subscriptions first, then state. Calling it without
		/// a matching Initialize still reaches UnsubscribeAll on the same bus, and what happens
		/// then depends on what the registry holds.
		/// </summary>
		public override void Deinitialize(VisualEffectsSystem.Components comps)
		{
			// Removes the subscriptions from the same bus they were added to. This runs before
			// Clear, so no handler can be called for an event while vfxState is being emptied.
			comps.vfxState.eventHandlers.UnsubscribeAll(comps.events);
			// Resets the per-session effect state held in vfxState. The static screenShakeDisabled
			// flag is not part of comps, so its value is kept across Deinitialize and Initialize.
			comps.vfxState.Clear();
		}

		/// <summary>
		/// Entering the main-menu transition starts the app-level effect setup. If the state
		/// machine enters this transition before MainMenu itself, app setup runs before the asset
		/// pools are prepared in the next override.
		/// </summary>
		public override void OnEnterState_MainMenuTransitionIn(VisualEffectsSystem.Components comps)
		{
			this.VfxSystemMode_OnInitializeAppBegin(comps);
		}

		/// <summary>
		/// Entering the main menu prepares the app-level asset pools. This is kept separate from
		/// the app-begin step, which runs on the transition into this state.
		/// </summary>
		public override void OnEnterState_MainMenu(VisualEffectsSystem.Components comps)
		{
			this.VfxSystemMode_OnInitializeAppAssetPools(comps);
		}

		/// <summary>
		/// Entering the world transition starts world-level effect setup. This is distinct from the
		/// app-level steps, which run around the main menu.
		/// </summary>
		public override void OnEnterState_WorldTransitionIn(VisualEffectsSystem.Components comps)
		{
			this.VfxSystemMode_OnInitializeWorldBegin(comps);
		}

		/// <summary>
		/// Entering the shutdown transition runs the app-level teardown. This is separate from
		/// Deinitialize, which only removes subscriptions and clears vfxState.
		/// </summary>
		public override void OnEnterState_ShutDownTransitionIn(VisualEffectsSystem.Components comps)
		{
			this.VfxSystemMode_OnDeinitializeApp(comps);
		}

		/// <summary>
		/// This flag is static, so one value is shared by every instance of the system and lasts
		/// for the life of the process. Neither Initialize nor Deinitialize touches it, and it
		/// starts as false, meaning screen shake is allowed.
		/// </summary>
		public static bool screenShakeDisabled = false;

		/// <summary>
		/// A compile-time uint constant of 50. Because it is const, its value is copied into any
		/// code that uses it at compile time, so changing it needs a rebuild of that code.
		/// </summary>
		private const uint DEFAULT_MAX_POOLSIZE = 50U;
	}
}

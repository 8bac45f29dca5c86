/*
 * Drives cosmetic FX and emotes on units for the character preview, and reacts to ECS world-state
 * events by spawning, updating or releasing FX. The preview helpers take a unit controller and an
 * IFxRequest, and walk that unit's active FX through typed enumerators. Attaching, detaching and
 * playing emotes go through two private VfxRequest_ helpers, which keep the unit controller's
 * registered cosmetic set in step with the spawned instances. The event handlers share one
 * Components object; several return QueueEvent while the intro villain cinematic is pending, while
 * the rest act at once. Stat, resource, cooldown and crit events all end in TrySpawnStatResourceFx
 * with different filters, while combat, turn and damage events notify coordinators and viewers or
 * release status-effect FX.
 */
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using UnityEngine;

namespace LansaLix
{
    public partial class VisualEffectsSystem : EcsSystem<VisualEffectsSystem.Components>
    {
        /// <summary>
        /// Attaches or detaches the FX for one cosmetic and reports success. Non-VFX slots return
        /// false with no instance. Attaching is idempotent: a cosmetic already registered on the
        /// unit returns true with a null out instance, so callers must null-check it. For non-emote
        /// slots, any active cosmetic FX in the same slot is unregistered and despawned before the
        /// new one is spawned and registered. Detaching despawns every instance matching the
        /// cosmetic and returns true even when none matched.
        /// </summary>
        private static bool VfxRequest_SetCosmeticFxIsAttached(bool isAttached, WorldUnitController unitController, CosmeticData cosmeticData,
            VisualEffectsSystem.State.IFxRequest vfxState, out FxStateCosmetic fxCosmeticInstance)
        {
            // The out instance stays null on every path except a successful spawn, including the
            // idempotent early return.
            fxCosmeticInstance = null;
            if (!CosmeticSlotTypeHelper.IsVfxSlot(cosmeticData.CosmeticSlotType))
                return false;

            // The handle is only filled by the spawn call and is never returned to the caller.
            var fxHandle = FxHandle.Invalid;
            if (isAttached)
            {
                //allow idempotent re-attach (players dont lose FX on rebuild)
                if (unitController.HasRegisteredCosmeticFx(cosmeticData))
                    return true;

                //Do not kill off the emote instance in case we are just updating the time window for when we can despawn it
                if (!CosmeticSlotTypeHelper.IsEmoteSlot(cosmeticData.CosmeticSlotType))
                {
                    // The using block disposes the enumerator, and MoveNext(unitController) limits
                    // the walk to FX owned by this unit.
                    using (var iter = vfxState.GetActiveFxInstancesEnumerator<FxStateCosmetic>())
                    {
                        while (iter.MoveNext(unitController))
                        {
                            // This matches by slot type, not by cosmetic, so equipping a different
                            // cosmetic into an occupied slot evicts the FX already there.
                            if (iter.Current.IsCosmeticSlotType(cosmeticData.CosmeticSlotType))
                            {
                                // Unregistering before despawning keeps HasRegisteredCosmeticFx in
                                // step, so a later attach of the evicted cosmetic spawns again
                                // instead of taking the idempotent early return.
                                unitController.UnregisterCosmeticFx(iter.Current.CosmeticData);
                                iter.Current.Despawn(true);
                            }
                        }
                    }
                }
                // Cosmetic spawns pass PredictionId.Invalid, so they are not tied to any predicted
                // action.
                if (vfxState.TrySpawnCosmeticFx(unitController, cosmeticData,
                        PredictionId.Invalid, out fxHandle, out fxCosmeticInstance))
                {
                    // Registration happens only after a successful spawn. A failed spawn leaves
                    // nothing registered and returns false, which the sync method counts as a
                    // missed spawn.
                    unitController.RegisterCosmeticFx(cosmeticData);
                    return true;
                }
                return false;
            }
            // detach path
            using (var iter = vfxState.GetActiveFxInstancesEnumerator<FxStateCosmetic>())
            {
                while (iter.MoveNext(unitController))
                {
                    // The detach path matches the given cosmetic rather than its slot, so other
                    // cosmetic FX in the same slot are left alone.
                    if (iter.Current.IsCosmeticType(cosmeticData))
                    {
                        unitController.UnregisterCosmeticFx(iter.Current.CosmeticData);
                        iter.Current.Despawn(true);
                    }
                }
            }
            // Detaching always reports success, whether or not any instance was found.
            return true;
        }

        /// <summary>
        /// Plays or stops the emote FX for one cosmetic on the unit and reports through
        /// setWeaponVisible whether the weapon should be shown. Non-emote slots return at once and
        /// leave the weapon visible. Starting an emote stops every other playing emote of the unit
        /// and hides the weapon. Stopping one keeps the weapon hidden while some other emote is
        /// still playing.
        /// </summary>
        private static void VfxRequest_SetCosmeticEmoteIsPlaying(bool startPlayingEmote, bool allowRestarts, WorldUnitController unitController,
            CosmeticData cosmeticData, VisualEffectsSystem.State.IFxRequest vfxState, out bool setWeaponVisible)
        {
            // The default of true means a non-emote cosmetic never hides the weapon.
            setWeaponVisible = true;
            if (!CosmeticSlotTypeHelper.IsEmoteSlot(cosmeticData.CosmeticSlotType))
                return;

            // Only FxStateCosmeticEmote instances are visited; if the unit has none, a start
            // request still hides the weapon below.
            using (var iter = vfxState.GetActiveFxInstancesEnumerator<FxStateCosmeticEmote>())
            {
                if (startPlayingEmote)
                {
                    while (iter.MoveNext(unitController))
                    {
                        if (iter.Current.IsCosmeticType(cosmeticData))
                        {
                            // If the matching emote is already playing and it is not an
                            // emoji-style emote, or restarts are not allowed, it keeps running
                            // untouched.
                            if (iter.Current.IsPlaying)
                            {
                                // Restart playing emote animation from start if it's already playing.
                                if (iter.Current.Style == FxStateCosmeticEmote.EmoteStyle.Emoji && allowRestarts)
                                {
                                    // StopImmediately followed by Play restarts the emoji emote
                                    // from its beginning; the preview caller in this file passes
                                    // allowRestarts false, so that path does not take this branch.
                                    iter.Current.StopImmediately();
                                    iter.Current.Play();
                                }
                            }
                            else
                            {
                                iter.Current.Play();
                            }
                        }
                        else if (iter.Current.IsPlaying)
                        {
                            // Any other emote that is still playing is stopped, so it does not run
                            // alongside the one being started.
                            iter.Current.Stop();
                        }
                    }
                    // The weapon is hidden whenever a start is requested, even if no matching
                    // emote instance was found.
                    setWeaponVisible = false;
                }
                else
                {
                    // Records whether some other emote keeps playing after the requested one is
                    // stopped.
                    var emoteIsPlaying = false;
                    while (iter.MoveNext(unitController))
                    {
                        if (iter.Current.IsCosmeticType(cosmeticData))
                        {
                            // Stop is called on the matching emote whether or not it is currently
                            // playing.
                            iter.Current.Stop();
                        }
                        else if (iter.Current.IsPlaying)
                        {
                            emoteIsPlaying = true;
                        }
                    }
                    // Example: stopping emote A while emote B still plays gives false, so the
                    // weapon stays hidden; with no other emote playing it gives true.
                    setWeaponVisible = !emoteIsPlaying;
                } //!playingEmote
            } //end using activeEmoteFx
        }

        /// <summary>
        /// Reconciles a unit's preview FX with a new cosmetic list. Registered cosmetics missing
        /// from the list are detached first. Each VFX-slot cosmetic in the list is then attached,
        /// and a newly spawned instance is made visible, has emotes set to preview mode, and is
        /// moved to the CharacterPreview layer. It returns false if any attach failed.
        /// attachedCosmeticsNew is enumerated twice, so it must give the same items both times.
        /// </summary>
        public static bool CharacterModelPreview_SyncAttachedCosmeticFxForUnit(WorldUnitController unitController,
            IEnumerable<CosmeticData> attachedCosmeticsNew, VisualEffectsSystem.State.IFxRequest vfxState)
        {
            // The registered set is copied into a pooled hash set, which the using block returns
            // to the pool, so the set must not be kept after this method returns.
            using (var pooledHashSet = GenericPools.GetHashSet(out var unitAttachedCosmeticFxDataOld, unitController.GetRegisteredFxCosmeticDatas()))
            {
                // Removing every cosmetic still wanted leaves only those to detach. Example: old
                // {A, B} and new {B, C} leaves {A}; then B re-attaches as a no-op and C spawns.
                unitAttachedCosmeticFxDataOld.ExceptWith(attachedCosmeticsNew);
                foreach (var unitAttachedCosmeticDataOld in unitAttachedCosmeticFxDataOld)
                {
                    // Detaching before attaching means slot evictions and registrations only see
                    // the cosmetics that remain.
                    VfxRequest_SetCosmeticFxIsAttached(false, unitController, unitAttachedCosmeticDataOld, vfxState, out _);
                }

                var allSpawned = true;
                foreach (var newUnitAttachedCosmeticFxData in attachedCosmeticsNew)
                {
                    // Non-VFX cosmetics are skipped here, since the helper returns false for them
                    // and that would wrongly clear allSpawned.
                    if (CosmeticSlotTypeHelper.IsVfxSlot(newUnitAttachedCosmeticFxData.CosmeticSlotType))
                    {
                        if (VfxRequest_SetCosmeticFxIsAttached(true, unitController, newUnitAttachedCosmeticFxData,
                                vfxState, out var fxCosmeticInstance))
                        {
                            // A null instance means the cosmetic was already registered, so its
                            // earlier visibility and layer setup are kept.
                            if (fxCosmeticInstance != null)
                            {
                                fxCosmeticInstance.SetVisible(true);
                                // Only emote instances get the preview-mode flag.
                                if (fxCosmeticInstance is FxStateCosmeticEmote e)
                                    e.IsPreviewMode = true;
                                if (fxCosmeticInstance != null)
                                    GameObjectUtil.SetLayer(fxCosmeticInstance.gameObject, LayerMask.NameToLayer("CharacterPreview"));
                            }
                        }
                        else
                        {
                            // One failure makes the result false, but the loop keeps attaching the
                            // remaining cosmetics.
                            allSpawned = false;
                        }
                    }
                }

                return allSpawned;
            }
        }

        /// <summary>
        /// Moves every Kwill-slot cosmetic FX of the unit to the given transform's position and
        /// rotation, after switching off that instance's update handlers, which nothing here turns
        /// back on. It is a one-time placement: if kwillLocation moves later, this must be called
        /// again.
        /// </summary>
        public static void CharacterModelPreview_SetKwillLocation(WorldUnitController unitController, Transform kwillLocation,
            VisualEffectsSystem.State.IFxRequest vfxState)
        {
            using (var iter = vfxState.GetActiveFxInstancesEnumerator<FxStateCosmetic>())
            {
                while (iter.MoveNext(unitController))
                {
                    var fxCosmeticInstance = iter.Current;
                    var fxCosmeticData = fxCosmeticInstance.CosmeticData;
                    // Instances without cosmetic data are skipped rather than dereferenced.
                    if (fxCosmeticData != null && fxCosmeticData.CosmeticSlotType == CosmeticSlotType.Kwill)
                    {
                        fxCosmeticInstance.DisableUpdateHandlers = true;
                        fxCosmeticInstance.transform.SetPositionAndRotation(kwillLocation.position, kwillLocation.rotation);
                    }
                }
            }
        }

        /// <summary>
        /// Plays or stops the preview emote with restarts disabled, then applies the resulting
        /// weapon visibility without interpolation. With a null viewer only the emote state
        /// changes.
        /// </summary>
        public static void CharacterModelPreview_ChangeEmotePlayState(bool isEmotePlaying, WorldUnitController unitController,
            IDataViewerEntityEquipment viewerEquipment, CosmeticData cosmeticData,
            VisualEffectsSystem.State.IFxRequest vfxState)
        {
            VfxRequest_SetCosmeticEmoteIsPlaying(
                startPlayingEmote: isEmotePlaying, allowRestarts: false, unitController: unitController,
                cosmeticData: cosmeticData,
                vfxState: vfxState, out var setWeaponVisible);
            if (viewerEquipment != null)
            {
                viewerEquipment.SetEquipmentVisible(EquipmentType.Weapon, setWeaponVisible, allowInterpolation: false);
            }
        }

        /// <summary>
        /// Returns whether the first emote instance on the unit that matches the cosmetic is
        /// playing, and false when no instance matches.
        /// </summary>
        public static bool CharacterModelPreview_IsEmotePlaying(WorldUnitController unitController,
            CosmeticData cosmeticData, VisualEffectsSystem.State.IFxRequest vfxState)
        {
            using (var iter = vfxState.GetActiveFxInstancesEnumerator<FxStateCosmeticEmote>())
            {
                while (iter.MoveNext(unitController))
                {
                    if (iter.Current.IsCosmeticType(cosmeticData))
                    {
                        // The first match decides the result; any later matching instance is not
                        // examined.
                        return iter.Current.IsPlaying;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Sums the blend weights of all the unit's emote instances, clamping the running total to
        /// 1 at each step. Example: weights 0.6 and 0.7 give 0.6, then min(1.3, 1) = 1. With no
        /// emotes the result is 0.
        /// </summary>
        public static float CharacterModelPreview_GetEmoteBlendWeight(WorldUnitController unitController,
            VisualEffectsSystem.State.IFxRequest vfxState)
        {
            using (var iter = vfxState.GetActiveFxInstancesEnumerator<FxStateCosmeticEmote>())
            {
                var result = 0f;
                while (iter.MoveNext(unitController))
                {
                    result = Mathf.Min(result + iter.Current.EmoteBlendWeight, 1f);
                }

                return result;
            }
        }

        /// <summary>
        /// Stops every emote-slot emote on the unit and, when a viewer is given, shows the weapon
        /// again without interpolation, undoing the hide done when an emote starts.
        /// </summary>
        public static void CharacterModelPreview_StopAllEmotes(WorldUnitController unitController,
            IDataViewerEntityEquipment viewerEquipment, VisualEffectsSystem.State.IFxRequest vfxState)
        {
            using (var iter = vfxState.GetActiveFxInstancesEnumerator<FxStateCosmeticEmote>())
            {
                while (iter.MoveNext(unitController))
                {
                    // Instances without cosmetic data, or outside an emote slot, keep running.
                    if (iter.Current.CosmeticData != null
                        && CosmeticSlotTypeHelper.IsEmoteSlot(iter.Current.CosmeticData.CosmeticSlotType))
                    {
                        iter.Current.Stop();
                    }
                }
                // With a null viewer the emotes are still stopped; only the weapon step is
                // skipped.
                if (viewerEquipment == null)
                    return;
                viewerEquipment.SetEquipmentVisible(EquipmentType.Weapon, true, allowInterpolation: false);
            }
        }

        #region EventHandlers_and_VisualStateUpdatersAndTheirHelpers
        // You should generally only be adding code in here regarding mutations to Visual FX state. If a mutation
        // does not leave permanent state change in the visual FX state, please consider if the change belongs in a
        // different system

        EcsEventSystem.HandlerResult HandleEventOnUnitResourceModified(EcsEventSystem.EventOnUnitResourceModified ev,
            bool wasQueued, VisualEffectsSystem.Components comps)
        {
            // Returning QueueEvent holds the event back while the intro villain cinematic is
            // pending, so no resource FX spawns during it.
            if (comps.vfxState.IsWaitingForVillainCinematicToFinish(FxState.CinematicIntro))
                return EcsEventSystem.HandlerResult.QueueEvent;

            var ws = ev.WorldStateChange;
            // The comparison is strict, so an unchanged value counts as Decreased. Example: 5 to 5
            // gives Decreased, and 5 to 7 gives Increased.
            var amountFilter = ws.NewValue > ws.PreviousValue ? FxStatResourceChange.AmountFilter.Increased : FxStatResourceChange.AmountFilter.Decreased;

            var gameplayChangeContext = ws.ResourceChangeContext;
            // Resource changes pass an empty stat guid together with the resource type; the stat
            // handler below passes the reverse.
            TrySpawnStatResourceFx(comps, ws.UnitEntityHandle, string.Empty,
                ws.ResourceType, amountFilter,
                gameplayChangeContext, EntityType.None, FxStatResourceChange.ContextFilter.NONE);

            return EcsEventSystem.HandlerResult.Success;
        }
        EcsEventSystem.HandlerResult HandleEventOnUnitStatModified(EcsEventSystem.EventOnUnitStatModified ev,
            bool wasQueued, VisualEffectsSystem.Components comps)
        {
            if (comps.vfxState.IsWaitingForVillainCinematicToFinish(FxState.CinematicIntro))
                return EcsEventSystem.HandlerResult.QueueEvent;

            var wsc = ev.WorldStateChange;
            var targetUnitHandle = wsc.UnitEntityHandle;

            // Unlike the resource handler, this compares the new value to zero, not to the
            // previous one. Example: 10 to 3 still counts as Increased, and any negative new value
            // counts as Decreased.
            var amountFilter =
                wsc.NewValue >= 0 ? FxStatResourceChange.AmountFilter.Increased : FxStatResourceChange.AmountFilter.Decreased;

            // Stat changes pass ResourceType.NONE together with the stat guid.
            TrySpawnStatResourceFx(comps, targetUnitHandle, wsc.StatDataGuid,
                ResourceType.NONE, amountFilter,
                wsc.StatChangeContext, EntityType.None, FxStatResourceChange.ContextFilter.NONE);

            return EcsEventSystem.HandlerResult.Success;
        }

        EcsEventSystem.HandlerResult HandleEventOnUnitGainedEnergyShield(EcsEventSystem.EventOnUnitGainedEnergyShield ev,
            bool wasQueued, VisualEffectsSystem.Components comps)
        {
            if (comps.vfxState.IsWaitingForVillainCinematicToFinish(FxState.CinematicIntro))
                return EcsEventSystem.HandlerResult.QueueEvent;

            var wsc = ev.WorldStateChange;
            // The "A3xbQ1as" key selects the branch of the trigger helper that reads the
            // energyShield amount.
            UpdateHandler_BaseStatChangeFxTrigger(comps, "A3xbQ1as", wsc);
            return EcsEventSystem.HandlerResult.Success;
        }

        /// <summary>
        /// Has no return value, so unlike the handlers above it never queues during the cinematic.
        /// Real and predicted heals spawn FX, and a misprediction rolls back FX tagged with the
        /// event's prediction id. RealAfterPrediction does nothing, since its Prediction event
        /// already spawned the FX.
        /// </summary>
        void HandleEventOnUnitHealed(EcsEventSystem.EventOnUnitHealed ev, bool wasQueued,
            VisualEffectsSystem.Components comps)
        {
            switch (ev.PredictionFlowType)
            {
                case PredictionFlowType.RealNotPredicted:
                case PredictionFlowType.Prediction:
                case PredictionFlowType.RealAfterMisprediction:
                {
                    var wsc = ev.WorldStateChange;
                    var targetUnitHandle = wsc.UnitEntityHandle;
                    // The "nJj1wHLS" key selects the hp branch of the helper, and the heal's
                    // source entity type is passed through.
                    UpdateHandler_BaseStatChangeFxTrigger(comps, "nJj1wHLS", wsc, wsc.SourceEntityType);
                    break;
                }
                case PredictionFlowType.Misprediction:
                {
                    var wsc = ev.WorldStateChange;
                    var targetUnitHandle = wsc.UnitEntityHandle;
                    // Rolls back the FX spawned on the target under this event's prediction id.
                    UpdateHandler_RollbackEntityFxWithPredictionId(targetUnitHandle, ev.PredictionId, comps);
                    break;
                }
                case PredictionFlowType.RealAfterPrediction:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A cooldown reduction always counts as Decreased with the CooldownsReduced filter, and
        /// passes no stat guid, resource or gameplay context.
        /// </summary>
        void HandleEventOnUnitAbilityCooldownsModified(EcsEventSystem.EventOnUnitAbilityCooldownsModified ev,
            bool wasQueued, VisualEffectsSystem.Components comps)
        {
            var wsc = ev.WorldStateChange;
            TrySpawnStatResourceFx(comps, wsc.UnitEntityHandle, string.Empty,
                ResourceType.NONE, FxStatResourceChange.AmountFilter.Decreased,
                GameplayChangeContext.NONE, EntityType.None, FxStatResourceChange.ContextFilter.CooldownsReduced);
        }

        /// <summary>
        /// A rolled crit counts as Increased with the AbilityCrit filter. The consumed-crit handler
        /// below uses the same filter with Decreased, so the pair tells gaining a crit from
        /// spending one.
        /// </summary>
        void HandleEventOnUnitRolledCritForAbility(EcsEventSystem.EventOnUnitRolledCritForAbility ev,
            bool wasQueued, VisualEffectsSystem.Components comps)
        {
            var wsc = ev.WorldStateChange;
            TrySpawnStatResourceFx(comps, wsc.UnitHandle, string.Empty,
                ResourceType.NONE, FxStatResourceChange.AmountFilter.Increased,
                GameplayChangeContext.NONE, EntityType.None, FxStatResourceChange.ContextFilter.AbilityCrit);
        }

        void HandleEventOnUnitConsumedCritForAbility(EcsEventSystem.EventOnUnitConsumedCritForAbility ev,
            bool wasQueued, VisualEffectsSystem.Components comps)
        {
            var wsc = ev.WorldStateChange;
            TrySpawnStatResourceFx(comps, wsc.UnitHandle, string.Empty,
                ResourceType.NONE, FxStatResourceChange.AmountFilter.Decreased,
                GameplayChangeContext.NONE, EntityType.None, FxStatResourceChange.ContextFilter.AbilityCrit);
        }

        /// <summary>
        /// Plays the level-up FX on the change's source entity and lets it release itself.
        /// </summary>
        void HandleEventOnLeveledUp(EcsEventSystem.EventOnLeveledUp ev, bool wasQueued,
            VisualEffectsSystem.Components comps)
        {
            var ws = ev.WorldStateChange;
            TryPlayFxOnUnit(comps, ws.SourceEntityHandle, FxAssetCategory.StatResourceChange, FxAssetTag.LevelUp, FxDespawnMode.AutoRelease);
        }

        /// <summary>
        /// Chooses the direction from the signed delta in HpEnergyShield according to the key:
        /// "nJj1wHLS" reads hp and "A3xbQ1as" reads energyShield, and any other key does nothing.
        /// Zero counts as Increased. Example: an hp delta of -12 gives Decreased.
        /// </summary>
        void UpdateHandler_BaseStatChangeFxTrigger(VisualEffectsSystem.Components comps, string statDataGuid,
            BaseWorldStateChangeUnitHpEnergyShieldUpdated wscStatModified, EntityType sourceEntityType = EntityType.None)
        {
            var targetUnitHandle = wscStatModified.UnitEntityHandle;

            switch (statDataGuid)
            {
                case "nJj1wHLS":
                {
                    var amountFilter = wscStatModified.HpEnergyShield.hp < 0
                        ? FxStatResourceChange.AmountFilter.Decreased
                        : FxStatResourceChange.AmountFilter.Increased;
                    TrySpawnStatResourceFx(comps, targetUnitHandle, "nJj1wHLS",
                        ResourceType.NONE, amountFilter,
                        wscStatModified.GameplayContext,
                        sourceEntityType, FxStatResourceChange.ContextFilter.NONE);
                    break;
                }
                case "A3xbQ1as":
                {
                    var amountFilter = wscStatModified.HpEnergyShield.energyShield < 0
                        ? FxStatResourceChange.AmountFilter.Decreased
                        : FxStatResourceChange.AmountFilter.Increased;
                    TrySpawnStatResourceFx(comps, targetUnitHandle, "A3xbQ1as",
                        ResourceType.NONE, amountFilter,
                        wscStatModified.GameplayContext,
                        sourceEntityType, FxStatResourceChange.ContextFilter.NONE);
                    break;
                }
            }
        }

        /// <summary>
        /// Forwards the event to every ability coordinator on the unit. The combat zone viewer is
        /// marked as in active combat only when the unit is the local player and the viewer is
        /// found.
        /// </summary>
        void HandleEventOnUnitEnterCombat(EcsEventSystem.EventOnUnitEnterCombat ev,
            bool wasQueued, VisualEffectsSystem.Components comps)
        {
            var target = ev.WorldStateChange.UnitEntityHandle;

            // Notify the ability coordinators on this unit
            using (var iter = comps.vfxState.GetActiveFxInstancesEnumerator<FxAbilityCoordinator>())
            {
                while (iter.MoveNext(target))
                {
                    iter.Current.NotifyEcsEvent(ev, comps.worldStateRo, comps.assetLibrary);
                }
            }

            // Viewers DB is used to access Environment Viewers
            if (target == comps.networkSystemRo.LocalEntityHandleInWorld
                && comps.viewersDb.TryGetViewer<IDataViewerCombatZone>(ev.WorldStateChange.CombatZoneEntityHandle, out var viewer))
            {
                viewer.SetCombatZoneActiveCombat(true);
            }
        }

        /// <summary>
        /// Notifies the unit's ability coordinators first, then releases all status-effect FX on
        /// that unit.
        /// </summary>
        void HandleEventOnUnitExitCombat(EcsEventSystem.EventOnUnitExitCombat ev, bool wasQueued,
            VisualEffectsSystem.Components comps)
        {
            var target = ev.WorldStateChange.UnitEntityHandle;

            using (var iter = comps.vfxState.GetActiveFxInstancesEnumerator<FxAbilityCoordinator>())
            {
                while (iter.MoveNext(target))
                {
                    iter.Current.NotifyEcsEvent(ev, comps.worldStateRo, comps.assetLibrary);
                }

                // remove the unit's statuses on combat end
                comps.vfxState.ReleaseAllActiveFx<FxStatusEffect>(target);
            }
        }

        /// <summary>
        /// Releases the status-effect FX of every unit, then stops the end-turn emote if needed.
        /// </summary>
        void HandleEventOnCombatEndSequenceStarted(EcsEventSystem.EventOnCombatEndSequenceStarted ev, bool wasQueued,
            VisualEffectsSystem.Components comps)
        {
            // dangling Status Chips (no combat at the end of it, so always clear all active ones)
            comps.vfxState.ReleaseAllActiveFx<FxStatusEffect>(true);

            UpdateHandler_StopEndTurnEmoteIfNecessary(comps);
        }

        /// <summary>
        /// Both world sync and advance go through SetTurnPhase, but only an advance into
        /// StartPlayerTurn also stops the end-turn emote.
        /// </summary>
        void HandleEventOnTurnPhaseWorldSync(EcsEventSystem.EventOnTurnPhaseWorldSync ev, bool wasQueued,
            VisualEffectsSystem.Components comps)
        {
            var wsc = ev.WorldStateChange;
            var turnPhase = wsc.NewTurnPhase;
            SetTurnPhase(comps, turnPhase);
        }

        void HandleEventOnTurnPhaseAdvanced(EcsEventSystem.EventOnTurnPhaseAdvanced ev, bool wasQueued,
            VisualEffectsSystem.Components comps)
        {
            var wsc = ev.WorldStateChange;
            var turnPhase = wsc.NewTurnPhase;
            SetTurnPhase(comps, turnPhase);

            if (turnPhase == TurnPhase.StartPlayerTurn)
                UpdateHandler_StopEndTurnEmoteIfNecessary(comps);
        }

        /// <summary>
        /// Stores the phase on the shared vfxState before notifying anyone, so listeners that read
        /// CurrentTurnPhase see the new value. The targeting controllers are enumerated with no
        /// unit filter, so every instance is told. Viewers are notified only when the database
        /// returns some.
        /// </summary>
        static void SetTurnPhase(VisualEffectsSystem.Components comps, TurnPhase newTurnPhase)
        {
            // Keep track of the current turn phase in case of interruption, so we can handle gracefully
            comps.vfxState.CurrentTurnPhase = newTurnPhase;

            // Notify Targeting Controller Enemy (if any)
            using (var iter = comps.vfxState.GetActiveFxInstancesEnumerator<FxTargetingControllerEnemy>())
            {
                while (iter.MoveNext())
                {
                    iter.Current.NotifyTurnPhaseAdvanced(newTurnPhase);
                }
            }
            // Notify any FxStateController viewers
            if (comps.viewersDb.TryGetViewers(out IList<IDataViewerFxStateController> viewers))
            {
                foreach (var viewer in viewers)
                {
                    viewer.NotifyTurnPhaseAdvanced(newTurnPhase, comps);
                }
            }
        }

        /// <summary>
        /// A missing victim controller drops the event as handled, then the cinematic check may
        /// queue it, and the unit's cosmetic emotes are stopped. Status-effect damage plays its
        /// action's FX on UnitEntityHandle. Otherwise a tracked ability for the source, target and
        /// ability plays the action's FX, and also its own damage FX when set to OnDamagedEvent.
        /// Finally a unit near death loses its status-effect FX.
        /// </summary>
        EcsEventSystem.HandlerResult HandleEventOnUnitDamaged(EcsEventSystem.EventOnUnitDamaged ev, bool wasQueued,
            VisualEffectsSystem.Components comps)
        {
            var wsc = ev.WorldStateChange;

            var victimUnitController = comps.entitiesSystem.GetWorldUnitController(wsc.TargetUnitHandle);
            // This check runs before the cinematic check, so an event that arrives before the
            // controller exists is neither queued nor shown.
            if (victimUnitController == null)
                return EcsEventSystem.HandlerResult.Success; // unit controller doesnt exist yet (probably loading)

            if (comps.vfxState.IsWaitingForVillainCinematicToFinish(FxState.CinematicIntro))
                return EcsEventSystem.HandlerResult.QueueEvent;

            // Emotes are stopped before any damage FX plays.
            UpdateHandler_StopAllCosmeticEmoteFxOnLocalPlayer(wsc.UnitEntityHandle, comps);

            // if this wsc event is related to a status effect it ignores other guid sources
            if (wsc.StatusEffectData != null && wsc.ActionData != null)
            {
                var assetGuidDamageFx = new Guid128Handle(wsc.ActionData.AssetAddressDamageFx);
                if (assetGuidDamageFx.IsValid)
                    OnUnitDamagedTriggerVfx(wsc.UnitEntityHandle, assetGuidDamageFx);
            }
            else if (comps.vfxState.TryGetTrackedAbility(wsc.SourceEntityHandle, wsc.TargetUnitHandle, wsc.AbilityData, out var fxAbilityInfo))
            {
                if (wsc.ActionData != null)
                {
                    var assetGuidDamageFx = new Guid128Handle(wsc.ActionData.AssetAddressDamageFx);
                    if (assetGuidDamageFx.IsValid)
                        OnUnitDamagedTriggerVfx(wsc.TargetUnitHandle, assetGuidDamageFx);
                }

                // Both the action FX and the ability's own damage FX can play for one damage
                // event.
                if (fxAbilityInfo.damageVictimFxTrigger == FxAbilityCast.FxVictimTriggerOptions.OnDamagedEvent)
                    OnUnitDamagedTriggerVfx(wsc.TargetUnitHandle, fxAbilityInfo.assetGuidDamageFx);
            }

            // GetHasEntity is checked first so GetIsNearDeath is only asked about units in the
            // combat database.
            if (comps.unitCombatDbRo.GetHasEntity(wsc.UnitEntityHandle) &&
                comps.unitCombatDbRo.GetIsNearDeath(wsc.UnitEntityHandle))
            {
                comps.vfxState.ReleaseAllActiveFx<FxStatusEffect>(wsc.UnitEntityHandle);
            }

            return EcsEventSystem.HandlerResult.Success;

            // Captures comps, wsc and victimUnitController, so every damage FX it spawns is bound
            // to the victim controller looked up at the start.
            void OnUnitDamagedTriggerVfx(EntityHandle targetUnitHandle, Guid128Handle assetGuidDamageFx)
            {
                // prevent duplicate damage fx from spawning on the same frame
                // This prevents VFX stuff from building up when we get "too" many events
                if (comps.vfxState.TryGetSpawnedFxInstance(wsc.TargetUnitHandle, assetGuidDamageFx, out FxDamageVictim spawnedDamageFx))
                {
                    // Example: three hits in server sim frame 120 with the same asset spawn one
                    // FX, and another hit in frame 121 spawns a new one.
                    if (spawnedDamageFx.SpawnSimFrame == comps.vfxState.simFrameServer)
                        return;
                }

                if (comps.vfxState.TrySpawnFx(type: FxAssetCategory.Damage,
                        assetGuidHandle: assetGuidDamageFx,
                        mode: FxDespawnMode.AutoRelease,
                        predictionId: PredictionId.Invalid,
                        out var handle, out FxDamageVictim fxController))
                {
                    // Binds the entity controller with its handle, then the camera, and only then
                    // plays.
                    fxController.BindEntityController(victimUnitController, handle);
                    fxController.BindCamera(comps.vfxState.unitVirtualCamera, null);
                    fxController.Play();
                }
            }
        }

        /// <summary>
        /// Looks up a spawned FxController for the caster and passes it the new stack count and the
        /// target's controller, which may be null.
        /// </summary>
        void HandleEventOnUnitChanneledStatusEffectAdded(EcsEventSystem.EventOnUnitChanneledStatusEffectAdded ev,
            bool wasQueued, VisualEffectsSystem.Components comps)
        {
            var wsc = ev.WorldStateChange;

            if (comps.vfxState.TryGetSpawnedFxInstance(wsc.CasterUnitEntityHandle, Guid128Handle.Invalid, out FxController fxChanneledStatusEffectController))
            {
                // At this point it doesn't matter if targets are dead or not
                var targetUnitController = comps.entitiesSystem.GetWorldUnitController(wsc.TargetUnitEntityHandle);
                fxChanneledStatusEffectController.OnChanneledStatusEffectChange(wsc.NewStacksValue, targetUnitController);
            }
        }

        /// <summary>
        /// Unlike the add handler, this notifies every active FxController of the caster; the
        /// target controller may be null.
        /// </summary>
        void HandleEventOnUnitChanneledStatusEffectRemoved(EcsEventSystem.EventOnUnitChanneledStatusEffectRemoved ev,
            bool wasQueued, VisualEffectsSystem.Components comps)
        {
            var wsc = ev.WorldStateChange;

            var targetUnitController = comps.entitiesSystem.GetWorldUnitController(wsc.TargetUnitEntityHandle);
            using (var iter = comps.vfxState.GetActiveFxInstancesEnumerator<FxController>())
            {
                while (iter.MoveNext(wsc.CasterUnitEntityHandle))
                {
                    iter.Current.OnChanneledStatusEffectChange(wsc.NewStacksValue, targetUnitController);
                }
            }
        }

        /// <summary>
        /// Drops the event as handled before any spawn when the status FX asset is invalid, the
        /// status is shown only to its source player and the player caster is not local, or the
        /// target is dead or pre-spawned. Only after these checks can the cinematic queue it. A
        /// matching existing instance gets the new stack count; otherwise a new instance is spawned
        /// and given it.
        /// </summary>
        EcsEventSystem.HandlerResult HandleEventOnUnitStatusEffectStacksAdded(
            EcsEventSystem.EventOnUnitStatusEffectStacksAdded ev, bool wasQueued,
            VisualEffectsSystem.Components comps)
        {
            var wsc = ev.WorldStateChange;

            // this needs to be checked before retrieving UnitView, since doing so can cause exceptions that prevent a
            // visual status description to appear

            var targetStatusEffectData = wsc.StatusEffectData;
            var casterUnitEntityHandle = wsc.CasterUnitEntityHandle;
            var targetUnitEntityHandle = wsc.TargetUnitEntityHandle;

            // Despite its name, this handle holds the status effect's own FX asset.
            var assetGuidDamageFx = new Guid128Handle(targetStatusEffectData.AssetAddressStatusEffectFx);
            if (!assetGuidDamageFx.IsValid)
                return EcsEventSystem.HandlerResult.Success;

            // Statuses shown only to their source player produce FX on the caster's own client
            // alone.
            if (UnitCombatDBHelper.GetUnitIsPlayer(comps.unitCombatDbRo, casterUnitEntityHandle)
                && targetStatusEffectData.GetVisualizeInUILocation() == VisualizeInUILocation.VisibleForSourcePlayerOnly)
            {
                // only allow the local player to generate status effect:player tags
                if (casterUnitEntityHandle != comps.networkSystemRo.LocalEntityHandleInWorld)
                    return EcsEventSystem.HandlerResult.Success;
            }

            //If the target unit is Dead, drop the Event
            var unitCombatDbReadonly = comps.worldClient.GetWorldStateRo().GetUnitCombatDBRo();
            // Units missing from the combat database skip the dead and pre-spawn checks and
            // continue.
            if (unitCombatDbReadonly.GetHasEntity(targetUnitEntityHandle))
            {
                if (unitCombatDbReadonly.GetIsDead(targetUnitEntityHandle))
                {
                    Log.Info(LogGroups.Gameplay,
                        $"[VfxSystem] Ignoring attempt to spawn StatusEffect on DEAD unit: {targetStatusEffectData.DebugName} on Unit {targetUnitEntityHandle}");
                    return EcsEventSystem.HandlerResult.Success;
                }

                if (comps.unitCombatDbRo.IsPreSpawned(targetUnitEntityHandle))
                {
                    return EcsEventSystem.HandlerResult.Success;
                }
            }

            if (comps.vfxState.IsWaitingForVillainCinematicToFinish(FxState.CinematicIntro))
                return EcsEventSystem.HandlerResult.QueueEvent;

            var targetUnitController = comps.entitiesSystem.GetWorldUnitController(targetUnitEntityHandle);
            // With no unit controller nothing spawns, and the event still counts as handled.
            if (targetUnitController != null)
            {
                using (var iter = comps.vfxState.GetActiveFxInstancesEnumerator<FxStatusEffect>())
                {
                    while (iter.MoveNext(targetUnitEntityHandle))
                    {
                        // Both the asset and Matches must agree; the same asset with different
                        // status data leads to a new instance instead.
                        if (iter.Current.AssetGuidHandle == assetGuidDamageFx
                            && iter.Current.Matches(targetStatusEffectData))
                        {
                            Log.Info(LogGroups.Gameplay,
                                $"[VfxSystem] => Set existing {targetStatusEffectData.DebugName} instance stack count to {wsc.NewStacksValue} on unit {targetUnitEntityHandle}");
                            iter.Current.OnStatusEffectStacksAdded(wsc.NewStacksValue);
                            return EcsEventSystem.HandlerResult.Success;
                        }
                    }

                    // The stack count is applied only when the spawn succeeds.
                    if (TrySpawnStatusEffectFx(comps, targetUnitEntityHandle, targetUnitController,
                            assetGuidDamageFx, targetStatusEffectData, PredictionId.Invalid, out var statusEffect))
                        statusEffect.OnStatusEffectStacksAdded(wsc.NewStacksValue);
                }
            }

            return EcsEventSystem.HandlerResult.Success;
        }
        #endregion
    }
}

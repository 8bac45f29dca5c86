#define LANSALIX_LOGGING_ENABLED

using System.Collections.Generic;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;

namespace LansaLix
{
    public partial class VisualEffectsSystem : EcsSystem<VisualEffectsSystem.Components>
    {
        void UpdateHandler_TriggerUnitIntroFxState (
            WorldUnitController unitController,
            Components components)
        {
            // Returns while the VFX system is still initializing, so no intro FX spawn during
            // warmup.
            if (components.vfxState.IsVfxSystemInitializing())
            {
                return; // Prevent FX system warmup at the beginning of every Gameflow state -- In particular, as we return to GameplayIdle after the very first one during MenuIdle
            }

            // No intro FX spawn while the loading screen is open and visible.
            if (components.screenSystem.IsScreenOpenAndVisible(ScreenName.Loading, out _))
            {
                return; // Early bail mid-loadtime mid-warmup to prevent expensive IntroFx spawning during loading screens
            }

            // ====================================================
            // Common Setup
            // ====================================================
            EntityHandle unitEntityHandle = unitController.EntityHandle;
            bool isUnitPlayer = unitController is IDataViewerUnitPlayer;
            bool isUnitAi = unitController is IDataViewerUnitAI;

            // Delay FxSystem buffer spawning while VF is required to be loaded first
            if (components.ctrlRequestSpawning.IsEntityControllerSpawningDelayed(unitEntityHandle))
            {
                // Another system still holds this unit, so the VisualEffects spawn hold is left
                // set and no FX are started.
                if (!components.ctrlRequestSpawning.IsEntityControllerSpawningDelayedBySystem(SystemId.VisualEffects, unitEntityHandle))
                {
                    if (isUnitPlayer)
                    {
                        Log.Info(LogGroups.Gameflow, $"[VfxSystem] PlayerUnit IntroFX - Waiting to trigger, DELAYED by another System: {unitEntityHandle} [{(unitController as WorldPlayerUnitController)?.DebugNetworkType}]");
                    }
                    return; // NOTE: Behaviour reliant on BufferState.Active; no retriggering or re-spawn of required FX instances
                }
                else if (components.vfxState.IsWaitingForVillainCinematicToFinish(FxState.CinematicIntro))
                {
                    // While the villain intro cinematic is pending, enemies without a registered
                    // villain cinematic stay held. Players and registered villains fall through
                    // and are released.
                    if (!isUnitPlayer)
                    {
                        bool hasRegisteredCinematic = components.vfxState.HasRegisteredCinematicForVillain(unitController, FxState.CinematicIntro);
                        if (!hasRegisteredCinematic)
                        {
                            return;  // All enemies (Villains + Minions) are currently DELAYED by VisualEffectsSystem
                        }
                    }
                }

                // Once here, Unit will be allowed to spawn its FX
                components.ctrlRequestSpawning.SetDelayEntityControllerSpawningForSystem(SystemId.VisualEffects, unitEntityHandle, false);
            }

            if (isUnitPlayer)
            {
                Log.Info(LogGroups.Gameflow, $"[VfxSystem] PlayerUnit IntroFX - Triggering Sequence: {unitEntityHandle} [{(unitController as WorldPlayerUnitController)?.DebugNetworkType}]");
            }

            // ====================================================
            // Common Logic (MUST BE PERFORMED BEFORE FX)
            // ====================================================
            unitController.SetEntityVisible(setVisible: true);

            WorldUnitFxStateController fxStateController = unitController.UnitFxStateController;
            if (fxStateController == null)
            {
                return; // Log message already handled by Object Validation
            }

            fxStateController.Spawn();

            bool isWaitingForCinematicToFinishOtherSpawning = components.vfxState.IsWaitingForVillainCinematicToFinish(FxState.CinematicIntro);

            // ====================================================
            // Player IntroFX
            // ====================================================
            if (isUnitPlayer)
            {
                // Persistent, cosmetic and voting FX attach before the cinematic check, so players
                // who enter a cinematic still carry them.
                UpdateHandler_TryAttachPersistentFxForPlayers(unitController, components);
                UpdateHandler_TryAttachCosmeticFxFromInventoryDb(unitController, components);
                UpdateHandler_TryAttachVotingInteractionFxFromPartySystem(components);

                // Handle LocalPlayer Cinematic with FXCam
                if (unitController.EntityHandle == components.networkSystemRo.LocalEntityHandleInWorld
                 && UpdateHandler_TryPlayCinematicFx(unitController, FxCinematicType.LocalPlayer, FxState.CinematicIntro, components))
                {
                    // A player that entered the cinematic skips the default intro.
                    return; // NOTE: Looping cinematic FX will continue to run until triggered outside as combat is over, EntityState changed to loot, etc
                }

                // ====================================================
                // Default PlayerUnit IntroFX (non-cinematic)
                // ====================================================
                // - If local player, we request a spawn fx, otherwise we only allow remote spawn once the local player spawns
                bool allowDefaultSpawn = false;
                if (unitController is IDataViewerUnitLocalPlayer)
                {
                    allowDefaultSpawn = true;

                    // On the first time ANY player loads in, allow remote-players to animate-in after its local-player has completed this step
                    if (components.vfxState.simFrameLocalPlayerFirstSpawn == 0)
                    {
                        components.vfxState.simFrameLocalPlayerFirstSpawn = components.vfxState.simFrameServer;
                    }
                }
                else if (unitController is IDataViewerUnitRemotePlayer)
                {
                    // Remote players play their default intro only on a server frame strictly
                    // after the local player's first spawn. A remote player spawning in that same
                    // frame, or before it, is skipped. So is one hidden for the local player's
                    // narrative stage.
                    if (components.vfxState.simFrameLocalPlayerFirstSpawn > 0
                     && components.vfxState.simFrameServer > components.vfxState.simFrameLocalPlayerFirstSpawn
                     && !unitController.HiddenBecauseLocalPlayerIsInNarrativeStage)
                    {
                        allowDefaultSpawn = true;
                    }
                    else
                    {
                        Log.Info(LogGroups.Gameflow, $"[VfxSystem] PlayerUnit IntroFx - Skipping playback for REMOTE Player: {unitController.EntityHandle}");
                    }
                }

                if (allowDefaultSpawn)
                {
                    // Do not let entities spawn (or trigger their fx) if they have already been destroyed this frame
                    bool hasEntityBeenDestroyedThisFrame = components.worldBoardDbRo.GetHasEntity(unitEntityHandle) == false;
                    if (hasEntityBeenDestroyedThisFrame)
                    {
                        return;
                    }

                    UpdateHandler_TryAttachDefaultPlayerIntroFx(unitController, components);
                }
            }
            // ====================================================
            // Default Enemy IntroFX
            // ====================================================
            else if (isUnitAi)
            {
                // Attach required + custom logic first, so that custom logic is triggered first
                UpdateHandler_TryAttachCustomMotionFx(fxStateController, components); // MUST be attached BEFORE cinematic so that it is not double-setup
                UpdateHandler_TryAttachCustomAbilityCoordinatorFx(unitController, components);

                if (UpdateHandler_TryPlayCinematicFx(unitController, FxCinematicType.Villain, FxState.CinematicIntro, components))
                {
                    return; // NOTE: Looping cinematic FX will continue to run until triggered outside as combat is over, EntityState changed to loot, etc
                }

                // Minions linked to a playing villain cinematic rely on it for their entrance and
                // spawn no unit-based fallback.
                if (UpdateHandler_TryBindMinionToPlayingCinematic(unitController, FxState.CinematicIntro, components))
                {
                    return; // Bound to relevant playing FxCinematicDecoration, skip spawning our own unit-based fallback visuals
                }


                // Custom IntroFX
                // - NOTE: Only units inside combat continue; we trigger combat-ready states to cancel out Passive animations from previous state, eg, "Died" while spawning at the same place
                bool isUnitInCombat = CombatEngineHelper.IsUnitInCombat(unitEntityHandle, components.unitCombatDbRo, components.combatZoneDbRo);
                // Units outside combat stop here with only Spawn active. Aggro is activated first,
                // so it replaces passive states left over from a previous state before any intro
                // plays.
                if (!isUnitInCombat)
                {
                    return;
                }
                fxStateController.ActivateFxState(FxState.Aggro, PredictionId.Invalid);
                if (UpdateHandler_TryAttachCustomIntroFx(fxStateController, components))
                {
                    return;
                }
                else if (fxStateController.HasFxState(FxState.Spawn))
                {
                    return; // IMMEDIATE RETURN -- Spawn state is dictating behaviour to play our spawn)
                }

                // Default IntroFX
                UpdateHandler_TryDefaultEnemyIntroFx(unitController, components);
            }
        }


        void UpdateHandler_TriggerInteractableIntroFxState (
            WorldInteractableController iactController,
            Components components)
        {
            if (!components.vfxState.IsVfxSystemInitialized())
            {
                return; // Prevent FX system warmup at the beginning of every scene
            }

            WorldInteractableFxStateController fxStateController = iactController.InteractableFxStateController;
            if (fxStateController == null)
            {
                 return; // Log message already handled by Object Validation
            }

            UpdateHandler_TryAttachCustomMotionFx(fxStateController, components);

            // Trigger Spawn state and let FX controller's state/FX setup handle the rest
            fxStateController.Spawn();
        }

        void UpdateHandler_TriggerPickupIntroFxState (
            WorldPickupController pickupController,
            Components components)
        {
            if (!components.vfxState.IsVfxSystemInitialized())
            {
                return; // Prevent FX system warmup at the beginning of every scene
            }

            // Delay FxSystem buffer spawning while VF is required to be loaded first
            EntityHandle pickupEntityHandle = pickupController.EntityHandle;
            // Pickups are held only while the villain intro cinematic is pending. In every other
            // case the VisualEffects hold is released here.
            if (components.ctrlRequestSpawning.IsEntityControllerSpawningDelayed(pickupEntityHandle))
            {
                if (components.vfxState.IsWaitingForVillainCinematicToFinish(FxState.CinematicIntro))
                {
                    return; // All enemies (Villains + Minions) are currently DELAYED by VisualEffectsSystem
                }

                // All Pickups are allowed to finish -- Especially loot drops after player issues
                components.ctrlRequestSpawning.SetDelayEntityControllerSpawningForSystem(SystemId.VisualEffects, pickupEntityHandle, false);
            }

            WorldPickupFxStateController fxStateController = pickupController.PickupFxStateController;
            if (fxStateController == null)
            {
                return; // Log message already handled by Object Validation
            }

            // Trigger Spawn state and let FX controller's state/FX setup handle the rest
            fxStateController.Spawn();
        }


        void UpdateHandler_TriggerTotemIntroFxState (
             WorldTotemController totemController,
             Components components)
        {
            if (!components.vfxState.IsVfxSystemInitialized())
            {
                return; // Prevent FX system warmup at the beginning of every scene
            }

            // Delay FxSystem buffer spawning while VF is required to be loaded first
            EntityHandle totemEntityHandle = totemController.EntityHandle;
            // Totems are never held back by VisualEffects. The hold is released before any check.
            components.ctrlRequestSpawning.SetDelayEntityControllerSpawningForSystem(SystemId.VisualEffects, totemEntityHandle, false);

            // Trigger Spawn state and let FX controller's state/FX setup handle the rest
            WorldTotemFxStateController fxStateController = totemController.TotemFxStateController;
            if (fxStateController != null)
            {
                fxStateController.Spawn();
                // A custom intro replaces the default totem intro; the default plays only when no
                // custom intro spawns.
                if(!UpdateHandler_TryAttachCustomIntroFx(fxStateController, components))
                {
                    UpdateHandler_TryAttachDefaultTotemIntroFx(totemController, components);
                }
            }

            // Without a creator unit there is no source for cosmetics or auras, so only the spawn
            // FX above apply.
            if (!components.totemDbRo.TryGetCreatorUnitHandle(totemEntityHandle, out EntityHandle creatorUnitEntityHandle))
            {
                return;
            }

            if (CosmeticsHelper.TryGetCosmeticInSlot(creatorUnitEntityHandle, CosmeticSlotType.TotemPrimary, components.inventoryDbRo, components.characterClassDbRo, components.assetLibrary, out CosmeticData cosmeticData))
            {
                SetTotemVisuals(creatorUnitEntityHandle, totemController, cosmeticData, components);
            }

            // totem aura fx (totem can only equip one at a time so there is no need to enumerate an array here)
            // No guarantee of order in which these loaded in
            if (components.totemDbRo.TryGetTotemDataGuid(totemEntityHandle, out string totemDataGuid)
                && components.assetLibrary.TryGetData(totemDataGuid, out TotemData totemData))
            {
                foreach (TotemAuraData auraData in totemData.Auras)
                {
                    // Auras the creator has not unlocked are skipped. Unlocked aura FX use
                    // ManualRelease, so they stay until released explicitly.
                    if (!TotemHelper.IsAuraUnlocked(components.statusEffectDbRo, creatorUnitEntityHandle, auraData))
                    {
                        continue;
                    }
                    Guid128Handle guid128Handle = new Guid128Handle(auraData.AssetAddressTotemAuraFx);
                    if (components.vfxState.TrySpawnFx(FxAssetCategory.Temporary, guid128Handle, FxDespawnMode.ManualRelease, PredictionId.Invalid, out FxHandle fxHandle, out FxTotemAura fxInstance))
                    {
                        fxInstance.BindEntityController(totemController, fxHandle);
                        fxInstance.Play();
                    }
                }

                // Only the first active clairvoyant coordinator on the creator tracks this totem.
                using State.FxControllerEnumerator<FxAbilityCoordinatorClairvoyant> coordinators = components.vfxState.GetActiveFxInstancesEnumerator<FxAbilityCoordinatorClairvoyant>();
                if (coordinators.MoveNext(creatorUnitEntityHandle))
                {
                    coordinators.Current.TrackTotemController(totemController);
                }
            }
        }


        bool UpdateHandler_TryAttachDefaultPlayerIntroFx (WorldUnitController unitController, Components components)
        {
            FxIntroUnitPlayer spawnFx = null;
            if (components.vfxState.TrySpawnFx(FxAssetCategory.Common, FxAssetTag.PlayerSpawn, FxDespawnMode.AutoRelease, PredictionId.Invalid, out FxHandle spawnFxHandle, out spawnFx))
            {
                // Placed at the unit's simulation board position converted to 3D, not at its
                // transform.
                FixVec2 spawnPositionInWorld2d = components.worldBoardDbRo.GetEntityPosition(unitController.EntityHandle);
                spawnFx.BindEntityController(unitController, spawnFxHandle);
                spawnFx.SetFxPosition(spawnPositionInWorld2d.FixVec2ToVector3());
                spawnFx.Play();
                return true;
            }
            return false;
        }


        /// <summary>
        /// The asset tag defaults to EnemySpawn. Callers can pass another tag to reuse this setup
        /// with a different common FX.
        /// </summary>
        bool UpdateHandler_TryDefaultEnemyIntroFx (WorldUnitController unitController, Components components, FxAssetTag assetTag = FxAssetTag.EnemySpawn)
        {
            FxIntroUnit spawnFx = null;
            if (components.vfxState.TrySpawnFx(FxAssetCategory.Common, assetTag, FxDespawnMode.AutoRelease, PredictionId.Invalid, out FxHandle spawnFxHandle, out spawnFx))
            {
                spawnFx.BindEntityController(unitController, spawnFxHandle);
                spawnFx.BindTargetingParams(unitController.WorldPositionInitial, unitController.transform.position);
                spawnFx.Play();
                return true;
            }
            return false;
        }


        bool UpdateHandler_TryAttachDefaultLootIntroFx (WorldLootController lootController, Components components)
        {
            WorldLootFxStateController fxStateController = lootController.LootFxStateController;
            if (fxStateController == null)
            {
                return false;
            }

            FxAssetTag assetTag = FxAssetTag.UNTAGGED;
            FxDespawnMode despawnMode = FxDespawnMode.AutoRelease;
            // Only ItemWithRarity uses ManualRelease. The other loot types auto-release. Any
            // FxType not listed keeps UNTAGGED and gets no intro FX.
            switch (fxStateController.FxType)
            {
                // Loot (expect lifespan of a few seconds with either VFX Graph or custom destroy timer elsewhere)
                case LootFxType.ItemWithRarity:   assetTag = FxAssetTag.LootSpawnItemWithRarity; despawnMode = FxDespawnMode.ManualRelease; break; // Default VFX: VFX_Loot_NewItem_Particle
                case LootFxType.ItemNoRarity:     assetTag = FxAssetTag.LootSpawnItem; break;           // Default VFX: VFX_Item_Appear
                case LootFxType.Currency:         assetTag = FxAssetTag.LootSpawnCurrency; break;       // Default VFX: VFX_Loot_Gold_Life_Spawn
                case LootFxType.RunCurrency:      assetTag = FxAssetTag.LootSpawnRunCurrency; break;    // Default VFX: VFX_Loot_Gold_Life_Spawn
            }
            if (assetTag == FxAssetTag.UNTAGGED)
            {
                return false;
            }

            if (components.vfxState.TrySpawnFx(FxAssetCategory.Common, assetTag, despawnMode, PredictionId.Invalid, out FxHandle fxHandle, out FxIntro fx))
            {
                fx.BindEntityController(lootController, fxHandle);
                fx.BindTargetingParams(lootController.WorldPositionInitial, lootController.transform.position);

                // Server frame of the last loot intro; this batches loot that spawns in the same
                // frame. The first loot of a frame resets the delay to 0 and plays at once. Each
                // further loot in that frame adds 0.05 plus a random 0.075–0.15 second step. For
                // example, the second loot waits about 0.125–0.2 s, and the third about 0.25–0.4
                // s.
                if (components.vfxState.simFrameLastLootSpawn == components.vfxState.simFrameServer)
                {
                    // If we've more than one loot this frame, we delay each new addition
                    components.vfxState.lootSpawnDelay += 0.05f + components.vfxState.rng.Range(0.075f, 0.15f);
                    fx.PlayDelayed(components.vfxState.lootSpawnDelay);
                }
                else
                {
                    components.vfxState.simFrameLastLootSpawn = components.vfxState.simFrameServer;
                    components.vfxState.lootSpawnDelay = 0f;
                    fx.Play();
                }
                return true;
            }
            Log.Warning(LogGroups.Gameplay, $"[VfxSystem] Failed to play IntroFX: {lootController.DebugName} (asset tag: {assetTag})");
            // Marks the intro complete so the loot still activates when its intro FX could not
            // spawn. This is reached only on a spawn failure; an unmapped FxType has already
            // returned false above.
            fxStateController.SetIntroStateCompleted(); // Ensure object activates since we could not play VFX (relying on controller states for fallback)
            // Any problems with rogue loot despawning, find call hierarchy usage in code: WorldLootController.FinishLootCollection
            return false;
        }

        bool UpdateHandler_TryAttachDefaultTotemIntroFx (WorldTotemController totemController, Components components)
        {
            if (components.vfxState.TrySpawnFx(FxAssetCategory.Common, FxAssetTag.TotemSpawn, FxDespawnMode.AutoRelease, PredictionId.Invalid, out FxHandle fxHandle, out FxIntroTotem fx))
            {
                fx.BindEntityController(totemController, fxHandle);
                fx.Play();
                return true;
            }
            return false;
        }


        /// <summary>
        /// Returns false when the controller has no custom intro GUID, or when the FX fails to
        /// spawn. The FX binds to the concrete entity controller when one exists; otherwise it
        /// binds to the FX state controller itself. Totems get no targeting params.
        /// </summary>
        bool UpdateHandler_TryAttachCustomIntroFx (IDataViewerFxStateController viewerFxStateController, Components components)
        {
            if (!string.IsNullOrEmpty(viewerFxStateController.AssetGuidIntroFx))
            {
                Guid128Handle customIntroFxGuid = new Guid128Handle(viewerFxStateController.AssetGuidIntroFx);
                if (components.vfxState.TrySpawnFx(FxAssetCategory.Temporary, customIntroFxGuid, FxDespawnMode.AutoRelease, PredictionId.Invalid, out FxHandle fxHandle, out FxIntro fx))
                {
                    switch (viewerFxStateController)
                    {
                        // The when clauses send a unit, loot or totem FX state controller with a
                        // null entity controller to the default branch.
                        case WorldUnitFxStateController viewerFxStateControllerUnit when viewerFxStateControllerUnit.UnitController != null:
                            fx.BindEntityController(viewerFxStateControllerUnit.UnitController, fxHandle);
                            fx.BindTargetingParams(viewerFxStateControllerUnit.UnitController.WorldPositionInitial, viewerFxStateControllerUnit.UnitController.transform.position);
                            break;
                        case WorldLootFxStateController viewerFxStateControllerUnit when viewerFxStateControllerUnit.LootController != null:
                            fx.BindEntityController(viewerFxStateControllerUnit.LootController, fxHandle);
                            fx.BindTargetingParams(viewerFxStateControllerUnit.LootController.WorldPositionInitial, viewerFxStateControllerUnit.LootController.transform.position);
                            break;
                        case WorldTotemFxStateController viewerFxStateControllerUnit when viewerFxStateControllerUnit.TotemController != null:
                            fx.BindEntityController(viewerFxStateControllerUnit.TotemController, fxHandle);
                            break;
                        default:
                            fx.BindEntityFxStateController(viewerFxStateController, fxHandle);
                            break;
                    }
                    fx.Play();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tries outros in a fixed order: custom outro FX, default enemy FX (AI units only),
        /// default totem FX, the caller's custom outro state, then Died, Outro and PickedUp states,
        /// and finally a direct Despawn. Every path that starts an outro sets the VisualEffects
        /// removal hold. Nothing happens when the entity has no FX state viewer.
        /// </summary>
        void UpdateHandler_TriggerEntityOutroFxState (EntityHandle entityHandle, PredictionId predictionId, Components components, FxState customOutroState = FxState.INVALID, bool isDeathOutro = true)
        {
            if (components.viewersDb.TryGetViewer(entityHandle, out IDataViewerEntityGeneral viewer))
            {
                if (viewer.IsNullOrDestroyed())
                {
                    Log.Warning(LogGroups.Gameplay, $"[VfxSystem] Cannot process OutroFxState for {entityHandle}, the underlying Unity object has been destroyed");
                    return;
                }

                // IntroFX never played => instant spawn clean up (easiest with all of VFX implemented with Fx.Play(PredictionId))
                if (!viewer.GetEntityVisible())
                {
                    return;
                }
            }

            if (components.viewersDb.TryGetViewer(entityHandle, out IDataViewerFxStateController viewerFxState))
            {
                if (viewerFxState.IsNullOrDestroyed())
                {
                    Log.Warning(LogGroups.Gameplay, $"[VfxSystem] Cannot trigger OutroFxState for {entityHandle}, the underlying Unity object has been destroyed");
                    return;
                }

                // Bail out if this controller is in the process of despawning as activating states at this point has no real purpose
                // For example, a minion xtracted from combat might activate the despawn outro while a player dies, triggering a kill reaction
                if (viewerFxState.IsOutroStateActive)
                {
                    return;
                }


                // A custom outro takes priority over every default outro and state fallback.
                if (UpdateHandler_TryAttachCustomOutroFx(viewerFxState, components, isDeathOutro))
                {
                    // Requiring VF to despawn the rest of this FX player whilst its Outro FX finishes playing
                    components.ctrlRequestRemoval.SetDelayEntityControllerRemovalForSystem(SystemId.VisualEffects, entityHandle, shouldDelay: true); // Will be removed, eventually, see handlers below
                    return;
                }


                if (viewerFxState.AllowDefaultFx)
                {
                    // Default outro FX for units apply only to AI units with a live
                    // WorldUnitController. Players use the player outro handlers instead.
                    if (components.viewersDb.TryGetViewer(entityHandle, out IDataViewerUnitGeneral viewerUnit)
                     && viewerUnit is IDataViewerUnitAI viewerUnitAI)
                    {
                        WorldUnitController unitController = components.entitiesSystem.GetWorldUnitController(entityHandle);
                        if (unitController != null)
                        {
                            // Attempt default enemy + boss outro; if we trigger it, block the rest of the system's requests and let VF handle this entity from here until despawn or otherwise
                            if (UpdateHandler_TryAttachDefaultEnemyOutroFx(unitController, predictionId, components, isDeathOutro))
                            {
                                components.ctrlRequestRemoval.SetDelayEntityControllerRemovalForSystem(SystemId.VisualEffects, entityHandle, shouldDelay: true); // Will be removed, eventually, see handlers below
                                return;
                            }
                        }
                    }

                    if (components.viewersDb.TryGetViewer(entityHandle, out IDataViewerTotem viewerTotem))
                    {
                        // Unlike the other branches, a successful totem outro does not return
                        // here. The state fallbacks below still run and may also activate an outro
                        // state on the same totem.
                        if (viewerTotem is WorldTotemController totemController && UpdateHandler_TryAttachDefaultTotemOutroFx(totemController, predictionId, components))
                        {
                            // Attempt default totem outro; if we trigger it, delay removal of this entity
                            components.ctrlRequestRemoval.SetDelayEntityControllerRemovalForSystem(SystemId.VisualEffects, entityHandle, shouldDelay: true); // Will be removed, eventually, see handlers below
                        }
                    }
                }

                // Backup: Outro state provided by SO asset (eg, FurryFriendMegaEmp cancels Spawn state by its OnDeath; all minions of violattor play Died state)
                if (customOutroState.IsOutroState() && viewerFxState.HasFxState(customOutroState))
                {
                    viewerFxState.ActivateFxState(customOutroState, predictionId, FxStateOption.ExclusiveActivation);
                    components.ctrlRequestRemoval.SetDelayEntityControllerRemovalForSystem(SystemId.VisualEffects, entityHandle, shouldDelay: true); // Will be removed, eventually, see handlers below
                    return;
                }

                // Default: Died state
                if (viewerFxState.HasFxState(FxState.Died))
                {
                    viewerFxState.ActivateFxState(FxState.Died, predictionId, FxStateOption.ExclusiveActivation);
                    components.ctrlRequestRemoval.SetDelayEntityControllerRemovalForSystem(SystemId.VisualEffects, entityHandle, shouldDelay: true); // Will be removed, eventually, see handlers below
                    return;
                }

                // Default: Outro state (on unit AND totem)
                if (viewerFxState.HasFxState(FxState.Outro))
                {
                    viewerFxState.ActivateFxState(FxState.Outro, predictionId, FxStateOption.ExclusiveActivation);
                    components.ctrlRequestRemoval.SetDelayEntityControllerRemovalForSystem(SystemId.VisualEffects, entityHandle, shouldDelay: true); // Will be removed, eventually, see handlers below
                    return;
                }

                // Default: PickedUp state (on interactables AND pickups)
                if (viewerFxState.HasFxState(FxState.PickedUp))
                {
                    viewerFxState.ActivateFxState(FxState.PickedUp, predictionId, FxStateOption.ExclusiveActivation);
                    components.ctrlRequestRemoval.SetDelayEntityControllerRemovalForSystem(SystemId.VisualEffects, entityHandle, shouldDelay: true); // Will be removed, eventually, see handlers below
                    return;
                }

                // If no other option succeeded, attempt to despawn the FxStateController directly, relying on ITF to destroy the host GameObject eventually
                viewerFxState.Despawn();
            }
        }

        void UpdateHandler_ProcessWorldEntityOutroFxState (IDataViewerFxStateController viewer, Components components)
        {
            // This method tracks an entity + waits for its controller (or any of its instanced FXs) to be in the process of despawning
            // NOTE: Any non-World-instanced entities MUST remove themselves from ctrlRequestRemoval once FULLY COMPLETE (no async behaviour at play)

            // IMPORTANT: This is done here to prevent stuff competing for calling Despawn at the same time
            if (!viewer.IsWaitingToActivateOutro && !viewer.IsOutroStateActive)
            {
                components.ctrlRequestRemoval.SetDelayEntityControllerRemovalForSystem(SystemId.VisualEffects, viewer.EntityHandle, shouldDelay: false);
                viewer.Despawn();
            }
        }

        /// <summary>
        /// Every player with a live controller gets an immediate, non-death outro: no prediction id
        /// and no play delay.
        /// </summary>
        public static void UpdateHandler_TriggerOutroFxStateAllPlayers(Components comps)
        {
            if (comps.viewersDb.TryGetViewers<IDataViewerUnitPlayer>(out IList<IDataViewerUnitPlayer> playerViewers))
            {
                foreach (var viewer in playerViewers)
                {
                    WorldUnitController unitController = comps.entitiesSystem.GetWorldUnitController(viewer.EntityHandle);
                    if (unitController != null)
                    {
                        UpdateHandler_TriggerPlayerOutroFxState(unitController, PredictionId.Invalid, 0, comps);
                    }
                }
            }
        }
        /// <summary>
        /// Returns true when an outro is already held or was just spawned.
        /// </summary>
        public static bool UpdateHandler_TriggerPlayerOutroFxState (WorldUnitController unitController, PredictionId predictionId, float playDelay, Components comps, bool isDeathOutro = false)
        {
            // Protects ExtractionSystem (async clean-up, eg, most plays out in a few seconds) from accidentally removing unit on combat outro
            if (comps.ctrlRequestRemoval.IsEntityControllerRemovalDelayedBySystem(SystemId.VisualEffects, unitController.EntityHandle))
            {
                return true; // Repeated calls block large sums of calls coming from our EntityOutroStateQueue (player has multitude of outro effects in that case: ChangeState, LocationChange + extraction-respected LocationId)
            }

            // Sets KeepWithoutOwner to false on all interaction FXs to allow them to be cleaned up by the buffer
            UpdateHandler_RemoveAllInteractionFx(unitController.EntityHandle, comps);

            // Requesting VF to pause despawn of entity controller (and its spawned FX) until the Player.Death is provided (then requested to be removed elsewhere)
            comps.ctrlRequestRemoval.SetDelayEntityControllerRemovalForSystem(SystemId.VisualEffects, unitController.EntityHandle, shouldDelay: true);

            if (UpdateHandler_TryAttachDefaultPlayerOutroFx(unitController, predictionId, playDelay, comps, isDeathOutro))
            {
                // triggered
                return true;
            }
            else
            {
                // failed to trigger
                return false;
            }
        }

        /// <summary>
        /// PlayDelayed(0) is used when the caller needs the outro to start at once.
        /// </summary>
        static bool UpdateHandler_TryAttachDefaultPlayerOutroFx (WorldUnitController unitController, PredictionId predictionId, float playDelay, Components components, bool isDeathOutro)
        {
            if (components.vfxState.TrySpawnFx(FxAssetCategory.Common, FxAssetTag.PlayerDespawn, FxDespawnMode.AutoRelease, predictionId, out FxHandle fxHandle, out FxOutroUnitPlayer outroFx))
            {
                outroFx.IsDeathOutro = isDeathOutro;
                outroFx.BindEntityController(unitController, fxHandle);
                outroFx.PlayDelayed(playDelay);

                return true;
            }
            return false;
        }


        bool UpdateHandler_TryAttachDefaultEnemyOutroFx (WorldUnitController unitController, PredictionId predictionId, Components components, bool isDeathOutro)
        {
            // Units that cannot trigger death animations get no death FX. The spawn attempt is
            // skipped entirely. The death FX uses ManualRelease.
            if (unitController.GetCanTriggerDeathAnimations()
             && components.vfxState.TrySpawnFx(FxAssetCategory.Common, FxAssetTag.EnemyDeath, FxDespawnMode.ManualRelease, predictionId, out FxHandle fxHandle, out FxOutroUnitEnemy outroFx))
            {
                outroFx.IsDeathOutro = isDeathOutro;
                outroFx.BindEntityController(unitController, fxHandle);
                outroFx.Play();

                return true;
            }
            return false;
        }


        bool UpdateHandler_TryAttachDefaultTotemOutroFx (WorldTotemController totemController, PredictionId predictionId, Components components)
        {
            if (components.vfxState.TrySpawnFx(FxAssetCategory.Common, FxAssetTag.TotemDespawn, FxDespawnMode.AutoRelease, predictionId, out FxHandle fxHandle, out FxOutroTotem outroFx))
            {
                outroFx.BindEntityController(totemController, fxHandle);
                outroFx.Play();
                return true;
            }
            return false;
        }


        /// <summary>
        /// Returns false on an empty GUID or a spawn failure. The death flag is set before binding
        /// and playing, and binding follows the same type rules as the custom intro.
        /// </summary>
        bool UpdateHandler_TryAttachCustomOutroFx (IDataViewerFxStateController viewerFxStateController, Components components, bool isDeathOutro)
        {
            if (!string.IsNullOrEmpty(viewerFxStateController.AssetGuidOutroFx))
            {
                Guid128Handle customOutroFxGuid = new Guid128Handle(viewerFxStateController.AssetGuidOutroFx);
                if (components.vfxState.TrySpawnFx(FxAssetCategory.Temporary, customOutroFxGuid, FxDespawnMode.AutoRelease, PredictionId.Invalid, out FxHandle fxHandle, out FxOutro fx))
                {
                    fx.IsDeathOutro = isDeathOutro;
                    switch (viewerFxStateController)
                    {
                        case WorldUnitFxStateController viewerFxStateControllerUnit when viewerFxStateControllerUnit.UnitController != null:
                            fx.BindEntityController(viewerFxStateControllerUnit.UnitController, fxHandle);
                            break;
                        case WorldLootFxStateController viewerFxStateControllerUnit when viewerFxStateControllerUnit.LootController != null:
                            fx.BindEntityController(viewerFxStateControllerUnit.LootController, fxHandle);
                            break;
                        case WorldTotemFxStateController viewerFxStateControllerUnit when viewerFxStateControllerUnit.TotemController != null:
                            fx.BindEntityController(viewerFxStateControllerUnit.TotemController, fxHandle);
                            break;
                        default:
                            fx.BindEntityFxStateController(viewerFxStateController, fxHandle);
                            break;
                    }
                    fx.Play();
                    return true;
                }
            }
            return false;
        }

        void HandleEventCinematicPlaying (EcsEventSystem.EventCinematicPlaying ev, bool wasQueued, Components components)
        {
            // Runs only when a cinematic ends. Status effect FX are reattached for visible units,
            // so terrain visuals match totem auras changed while the cinematic played.
            if (!ev.IsPlaying) // Cinematic over
            {
                // Ensure terrain visuals are current with ones defined by totem aura (in case player was in a cinematic when totem was deleted)
                foreach(var entry in components.entitiesSystem.WorldUnitControllers)
                {
                    WorldUnitController unitController = entry.Value;
                    if(unitController != null && unitController.GetEntityVisible())
                    {
                        UpdateHandler_TryAttachStatusEffectFxFromDb(components, unitController);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when a cinematic actually started. A caller that gets false falls back
        /// to the normal intro.
        /// </summary>
        bool UpdateHandler_TryPlayCinematicFx (WorldUnitController unitController, FxCinematicType cineType, FxState cineTrigger, Components components)
        {
            EntityHandle localEntity = components.networkSystemRo.LocalEntityHandleInWorld;
            UnitCombatDB.IReadonly unitCombatDb = components.unitCombatDbRo;

            switch(cineType)
            {
                // [VILLAIN CINEMATICS] -> Requested to play from state, only the relevant cinematic FX decoration can handle the request
                case FxCinematicType.Villain:
                {
                    IDataViewerCinematicDecoration cineDecoration = components.vfxState.registeredVillainCinematic;
                    EntityHandle woutObjectiveEnemy = EntityHandle.InvalidEntity;
                    // The objective enemy comes from the local player's combat zone. It stays
                    // invalid when the local player is in no zone.
                    EntityHandle combatZoneEntityHandle = CombatZoneDBHelper.GetCombatZoneHandle(localEntity, unitCombatDb);
                    if(combatZoneEntityHandle.IsValid)
                    {
                        WorldEngineHelper.TryGetObjectiveEnemy(combatZoneEntityHandle, unitCombatDb, out woutObjectiveEnemy);
                    }

                    //  NOTE: Player is reacting to Unit but has NOT voted
                    if (components.vfxState.simFrameLastCombatVote == 0)
                    {
                        // If this is the boss, let the game know we are done processing the cinematic
                        if (woutObjectiveEnemy.IsValid && woutObjectiveEnemy == unitController.EntityHandle)
                        {
                            components.events.AddEvent(EcsEventSystem.EventCinematicPlaying.Create(isPlaying: false, cineTrigger, FxCinematicPlayerManagement.None));
                        }
                        return false;
                    }

                    if (cineDecoration.IsNullOrDestroyed())
                    {
                        // If this is the boss, let the game know we are done processing the cinematic
                        if (woutObjectiveEnemy.IsValid && woutObjectiveEnemy == unitController.EntityHandle)
                        {
                            components.events.AddEvent(EcsEventSystem.EventCinematicPlaying.Create(isPlaying: false, cineTrigger, FxCinematicPlayerManagement.None));
                        }
                        return false;
                    }

                    if(!cineDecoration.HasCinematicForUnit(unitController, cineTrigger))
                    {
                        // If this is the boss, let the game know we are done processing the cinematic
                        if (woutObjectiveEnemy.IsValid && woutObjectiveEnemy == unitController.EntityHandle)
                        {
                            components.events.AddEvent(EcsEventSystem.EventCinematicPlaying.Create(isPlaying: false, cineTrigger, FxCinematicPlayerManagement.None));
                        }
                        return false;
                    }

                    // Once the villain cinematic plays, its minions are bound to it in the same
                    // step.
                    if (cineDecoration.PlayCinematicForUnit(unitController, cineTrigger, components.cameraRequest.CameraBrain, components.events, components.audioRequest))
                    {
                        // If the cinematic spawns, trigger all respective minions too
                        cineDecoration.TryBindMinionsToPlayingCinematic(cineTrigger, components.viewersDb);
                        return true;
                    }
                }
                    break;

                // [LOCAL PLAYER CINEMATICS] -> Requested to play from state, only the relevant cinematic FX decoration can handle the request
                case FxCinematicType.LocalPlayer:
                {
                    // A local player cinematic is found through the viewers, not the registered
                    // villain decoration.
                    if (components.vfxState.TryGetCinematicForLocalPlayer(cineTrigger, components.viewersDb, out IDataViewerCinematicDecoration cineDecoration))
                    {
                        if (cineDecoration.PlayCinematicForUnit(unitController, cineTrigger, components.cameraRequest.CameraBrain, components.events, components.audioRequest))
                        {
                            return true;
                        }
                    }
                }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Returns true only when a registered villain cinematic has an entry for this minion and
        /// the binding succeeds.
        /// </summary>
        bool UpdateHandler_TryBindMinionToPlayingCinematic (WorldUnitController unitControllerMinion, FxState type, Components components)
        {
            IDataViewerCinematicDecoration cineDecoration = components.vfxState.registeredVillainCinematic;
            if (cineDecoration.IsNullOrDestroyed())
            {
                return false;
            }
            if(!cineDecoration.HasCinematicForMinionUnit(unitControllerMinion, type))
            {
                return false;
            }
            if (cineDecoration.TryBindMinionToPlayingCinematic(unitControllerMinion, type, components.viewersDb))
            {
                return true;
            }

            return false;
        }
    }
}

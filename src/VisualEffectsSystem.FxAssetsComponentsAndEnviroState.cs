/*
 * Tears down and rebuilds the visual effects state around worlds and the app. It queues async
 * loads of pooled Fx assets: common pools, one biome-specific environmental pool, and cast Fx for
 * AI and player abilities. It also spawns Fx controllers and binds them to unit controllers, and
 * provides static helpers that bind, clear or mute PlayableDirector timeline tracks. Components
 * collects references from the app state in Init and drops the world databases in Deinit, while
 * State holds the shared pool roots, environmental spawn settings, timers and cinematic lookups.
 * Environmental loading depends on the biome stored in State, and ability loading depends on the
 * local player's current combat turn phase.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.ReplaySystem;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace LansaLix
{
    public partial class VisualEffectsSystem : EcsSystem<VisualEffectsSystem.Components>
    {
        /// <summary>
        /// Per-world teardown. Cosmetic Fx on unit controllers are killed before the state is
        /// cleared, then the update mode is parked at Idle. The transitionInFailed flag does not
        /// change this path. Persistent pools and their loaded addressables are kept, unlike in the
        /// app-level teardown below.
        /// </summary>
        private void VfxSystemMode_OnDeinitializeWorld(Components comps, bool transitionInFailed)
        {
            Log.Info(LogGroups.Gameflow, "[VfxSystem] Deinitializing world state");
            comps.vfxState.KillAllUnitControllerCosmeticFx();
            comps.vfxState.Clear();
            comps.vfxState.updateMode = State.UpdateMode.Idle;
        }
        
        /// <summary>
        /// App-level teardown. Besides clearing state, it empties the persistent Fx pools and
        /// releases their addressables, so the common pools must be generated again before
        /// persistent Fx can spawn. Unlike the world teardown, it does not kill unit controller
        /// cosmetic Fx first.
        /// </summary>
        private void VfxSystemMode_OnDeinitializeApp(Components comps)
        {       
            Log.Info(LogGroups.Gameflow, "[VfxSystem] Deinitializing all Loaded Assets");

            comps.vfxState.Clear();
            comps.vfxState.ClearPersistentFxPools();
            comps.vfxState.ReleaseLoadedPersistentFxAddressables();
            comps.vfxState.updateMode = State.UpdateMode.Idle;
        }

        private void GenerateVfxStateCommonAssetPools(Components comps)
        {
            // With no asset data resource assigned, nothing is queued and, unlike the
            // environmental variant, no warning is logged.
            var srcData = comps.vfxState.assetDataResource;
            //Note: We initializes all assets needing a "temporary" pool and give it them a "global/persistent" category.
            //Load up our commonly used assets
            //Since we must replace specific assets with biome specific ones letting these load to temporary pools seems safer/better
            if (srcData != null)
            {
                // Each list supplies one pool category, shared by every item it contains.
                foreach (PooledFxAssetList srcDataList in srcData.PooledFxAssetLists)
                {
                    // Lists tagged UNKNOWN fall back to the Temporary category instead of being
                    // skipped.
                    FxAssetCategory poolCategory = srcDataList.Category != FxAssetCategory.UNKNOWN ? srcDataList.Category : FxAssetCategory.Temporary;
                    foreach (var srcDataItem in srcDataList.AssetList)
                    {
                        // Each item queues a persistent load keyed by its addressable GUID, with
                        // its configured start and grow pool sizes. The sizes are expected to be
                        // non-negative, since the uint cast turns -1 into 4294967295.
                        comps.vfxState.TryLoadPersistentFxAsync(poolCategory, srcDataItem.assetReference.AssetGUID, (uint)srcDataItem.poolStartSize, (uint)srcDataItem.poolGrowSize);                    
                    }
                }
            }
        }
        
        private void GenerateVfxStateEnvironmentalAssetPools(Components comps)
        {
            // Both the data resource and its environmental list must exist. If either is missing,
            // a warning is logged, but the spawn delay timer at the end of the method is still
            // refreshed.
            var srcData = comps.vfxState.assetDataResource; 
            if (srcData != null && srcData.EnviroPooledFxAssets != null)
            {
                // The biome is read fresh from world generation data on every call. It is stored
                // in State before the loop, so a biome change invalidates the previous moat asset
                // handle first.
                BiomeType biomeType = WorldGenerationHelper.GetCurrentBiomeType(comps.worldGenerationDbRo, comps.assetLibrary);
                
                //Set current biome type
                comps.vfxState.InitializeEnviroBiomeType(biomeType);

                //Load up enviro Fx specific assets
                foreach (PooledFxAssetDataItemEnvironmental<FxController> srcEnviroDataItem in srcData.EnviroPooledFxAssets.AssetList)
                {
                    // Only the first entry matching the biome is used, because the break stops the
                    // scan. With entries [Forest, Desert, Forest] and biome Forest, only the entry
                    // at index 0 is loaded.
                    if (srcEnviroDataItem.biomeType == biomeType)
                    {
                        // This copies the entry's radius, check interval and spawn count range
                        // into State before the load is queued, so the timer refresh below already
                        // uses the new biome's interval.
                        comps.vfxState.InitializeEnviroFxAssets(srcEnviroDataItem);
                        
                        //*Note: We load all spawning env Fx to temporary pools because we don't want them to be shared or persitent across game states/scenes
                        comps.vfxState.TryLoadFxAsync(FxAssetCategory.Temporary, srcEnviroDataItem.assetReference.AssetGUID, (uint)srcEnviroDataItem.poolStartSize, (uint)srcEnviroDataItem.poolGrowSize);
                        break;
                    }
                }
            }
            else
            {
                Log.Warning(LogGroups.AssetLoading, "[VfxSystem] Unable to generate environmental Fx pool");
            }
            
            //Reset Spawn Timer
            comps.vfxState.RefreshEnviroFxSpawnDelayTimer();
        }
        
        /// <summary>
        /// This compares the requested biome with the one already stored in State. On a mismatch,
        /// the rebuild re-reads the biome from world generation data rather than using this
        /// parameter. On a match, nothing runs, including the spawn timer reset.
        /// </summary>
        private void RegenerateVfxStateEnvironmentalAssetPools(VisualEffectsSystem.Components comps, BiomeType biomeType)
        {
            //Check for current biome environmental asset pool updates
            if (comps.vfxState.envBiomeType != biomeType)
            {
                GenerateVfxStateEnvironmentalAssetPools(comps);
            }
        }
        
        private void GenerateVfxStateAbilityAssetPools(Components comps)
        {
            // Every active entity is visited, but only Unit entities queue ability Fx; all other
            // entity types are skipped.
            IReadOnlyList<EntityHandle> allActiveEntityHandles = comps.entityDbRo.GetActiveEntities();
            foreach (EntityHandle entityHandle in allActiveEntityHandles)
            {
                if (comps.entityDbRo.GetEntityType(entityHandle) == EntityType.Unit)
                {
                    // The result is ignored, and TryLoadFxAsyncAiAbilities returns true on every
                    // path anyway.
                    TryLoadFxAsyncAiAbilities(comps, entityHandle);
                }
            }
        }
        
        /// <summary> Returns whether any loaded Fx prefabs are currently in the pending loading state </summary>
        private bool VerifyVfxPrefabLoadingState(Components comps)
        {
            // The scan stops at the first handle that is not done. An empty dictionary yields
            // false, which reads as nothing pending.
            foreach (KeyValuePair<string, LansaLix.ReplaySystem.ReplayAsyncOperationHandle<GameObject>> handle in comps.vfxState.loadedFxPrefabs)
            {
                bool isLoadingPending = !handle.Value.IsDone; 
                if (isLoadingPending)
                {
                    return true;
                }
            }                
            
            return false;
        }
        
        /// <summary>
        /// Queues cast Fx for a unit's AI abilities, but only while the local player's entity is in
        /// combat. The turn phase comes from the local player's combat zone, not from the passed
        /// unit. It returns true on every path, so callers cannot tell whether anything was queued.
        /// </summary>
        private bool TryLoadFxAsyncAiAbilities(Components comps, EntityHandle entityHandle)
        {
            //*Note: Only load spawnable contextural AI ability Fx assets during COMBAT phase
            if (comps.unitCombatDbRo.GetHasEntity(comps.networkSystemRo.LocalEntityHandleInWorld))
            {
                // The zone handle belongs to the local player's world entity, so the passed unit's
                // own combat state is never consulted.
                EntityHandle combatZoneHandle = comps.unitCombatDbRo.GetCombatZoneEntityHandle(comps.networkSystemRo.LocalEntityHandleInWorld);

                bool isLoadingPlayerCombatTurnAi = false;
                bool isLoadingEnemyCombatTurnAi = false;
                if (comps.combatZoneDbRo.TryGetCombatStateRo(combatZoneHandle, out CombatState.IReadonly combatStateRo))
                {
                    // Only PlayerTurn and EnemyTurn set a flag. In a player turn, every unit with
                    // resolvable data loads. In an enemy turn, only units whose data sets
                    // AllowEnemyTurnImmediateIntentForGroundGunk load.
                    TurnPhase currentTurnPhase = combatStateRo.GetTurnPhaseStateMachineRo().GetCurrentTurnPhase();
                    switch (currentTurnPhase)
                    {
                        case TurnPhase.PlayerTurn:
                        {
                            isLoadingPlayerCombatTurnAi = true;
                            break;
                        }

                        case TurnPhase.EnemyTurn:
                        {
                            isLoadingEnemyCombatTurnAi = true;
                            break;
                        }

                        // Any other phase, or a zone without combat state, leaves both flags false,
                        // and nothing is loaded.
                    }
                }
                
                //if targeting a unit
                if (comps.scriptableObjectDbRo.TryGetGuid(entityHandle, out string unitDataID) 
                    && comps.assetLibrary.TryGetData(unitDataID, out UnitData unitData))
                {
                    //Load PLAYER combat targetable units Fx
                    if (isLoadingPlayerCombatTurnAi || 
                        (isLoadingEnemyCombatTurnAi && unitData.AllowEnemyTurnImmediateIntentForGroundGunk))
                    {
                        //Intent targets: Load All potential states AIEBs for all target selections
                        IReadOnlyList<AIEvaluationBlock> allUnitStateAiEvalBlocks = unitData.GetMidTurnSpawnEvaluationBlocks(entityHandle, comps.worldStateRo);
                        // Mid-turn spawn evaluation blocks are loaded first. Then the blocks of
                        // each AI state current for the unit are loaded, so the same cast Fx
                        // address can be requested from both sets.
                        TryLoadFxAsyncForAiEvaluationBlocks(comps, allUnitStateAiEvalBlocks);
                        
                        //Support targets
                        IReadOnlyList<AIState> unitStateAiStates = unitData.GetCurrentAIStatesRo(entityHandle, comps.worldStateRo, comps.statusEffectDbRo, out int evalAllyOrFoe);                                
                        //Load valid Combat AI states
                        foreach (var aiState in unitStateAiStates)
                        {           
                            // The local list is reused for each state's own blocks. The
                            // ally-or-foe result from GetCurrentAIStatesRo plays no part in what
                            // gets loaded.
                            allUnitStateAiEvalBlocks = aiState.EvaluationBlocks;
                            TryLoadFxAsyncForAiEvaluationBlocks(comps, allUnitStateAiEvalBlocks);
                        }
                    }
                }
            }
            
            return true;
        }
        
        /// <summary>
        /// For every action wrapper in every block, an action that resolves to an AI ability with
        /// non-null ability data queues its cast Fx. Non-ability actions and abilities without data
        /// are skipped. It returns true regardless of how much was queued.
        /// </summary>
        private bool TryLoadFxAsyncForAiEvaluationBlocks(Components comps, IReadOnlyList<AIEvaluationBlock> aiEvalBlocks)
        {
            foreach (AIEvaluationBlock aiEvalBlock in aiEvalBlocks)
            {
                var aiActionDataWrappers = aiEvalBlock.GetActions();
                
                //foreach Ability in AIActionDataWrapper load Fx Assets
                foreach(var aiActionDataWrapper in aiActionDataWrappers)
                {
                    if(aiActionDataWrapper.TryGetAbility(out AIAbilityData aiAbility))
                    {
                        AbilityData unitAbilityData = aiAbility.GetAbility();
                        if (unitAbilityData != null)
                        {
                            // Cast Fx go to the UnitAbilities category with a starting pool of 2
                            // and a growth step of 1. The player ability loaders below use the
                            // same sizes.
                            comps.vfxState.TryLoadFxAsync(FxAssetCategory.UnitAbilities, unitAbilityData.AssetAddressCastFx, 2u, 1u);
                        }
                    }
                }
            }
            return true;
        }
        
        /// <summary>
        /// Returns false only for a null or empty id. An id the asset library cannot resolve still
        /// returns true with nothing queued.
        /// </summary>
        private bool TryLoadFxAsyncForPlayerAbilityDataId(Components comps, string abilityDataId)
        {
            //Note: Only load player ability Fx assets during combat phases. We shouldn't predict when a player may play a combat ability outside of combat.  
            if (string.IsNullOrEmpty(abilityDataId))
            {
                return false;
            }
            
            // The source for target info is the local player's entity handle, not the world-bound
            // handle used by the AI loader.
            EntityHandle sourceEntityHandle = comps.networkSystemRo.LocalEntityHandle; 
            if (comps.assetLibrary.TryGetData(abilityDataId, out AbilityData unitAbilityData))
            {
                AbilityDBHelper.GetTargetInfoDefaultOrMutation(unitAbilityData, sourceEntityHandle, comps.statusEffectDbRo, out TargetInfoSource tgtInfoSource, out bool useTargetMutation);
                comps.vfxState.TryLoadFxAsync(FxAssetCategory.UnitAbilities, unitAbilityData.AssetAddressCastFx, 2u, 1u);
            }

            return true;
        }
        
        /// <summary>
        /// Same load as the id-based variant, but it takes the ability data directly, skips the
        /// library lookup and returns true on every path.
        /// </summary>
        private bool TryLoadFxAsyncForPlayerAbility(Components comps, AbilityData abilityData)
        {
            //Note: Only load player ability Fx assets during combat phases. We shouldn't predict when a player may play a combat ability outside of combat.  
            EntityHandle sourceEntityHandle = comps.networkSystemRo.LocalEntityHandle; 
            AbilityDBHelper.GetTargetInfoDefaultOrMutation(abilityData, sourceEntityHandle, comps.statusEffectDbRo, out TargetInfoSource tgtInfoSource, out bool useTargetMutation);
            comps.vfxState.TryLoadFxAsync(FxAssetCategory.UnitAbilities, abilityData.AssetAddressCastFx, 2u, 1u);

            return true;
        }
        
        /// <summary>
        /// Resolves the unit's world controller first. It returns null when the unit has no
        /// controller or when the spawn fails, so callers must null-check the result.
        /// </summary>
        private FxController TryPlayFxOnUnit(Components comps, EntityHandle unitEntityHandle, FxAssetCategory type, FxAssetTag tag, FxDespawnMode spawnMode = FxDespawnMode.AutoRelease)
        {
            WorldUnitController worldUnitController = comps.entitiesSystem.GetWorldUnitController(unitEntityHandle);
            if(worldUnitController != null)
            {
                return TryPlayFxOnUnit(comps, worldUnitController, type, tag, spawnMode);
            }  
            
            return null;
        }
        
        private FxController TryPlayFxOnUnit(Components comps, WorldUnitController unitController, FxAssetCategory type, FxAssetTag tag, FxDespawnMode spawnMode = FxDespawnMode.AutoRelease)
        {
            // The spawn is not tied to a prediction (PredictionId.Invalid). The controller is
            // bound to the unit before Play, so it already has its entity when playback starts.
            if(comps.vfxState.TrySpawnFx(type, tag, spawnMode, PredictionId.Invalid, out FxHandle spawnedFxHandle, out FxController spawnedFxController, true ))
            {
                spawnedFxController.BindEntityController(unitController, spawnedFxHandle);
                spawnedFxController.Play();
                return spawnedFxController;
            }  
            
            return null;
        }
        
        /// <summary>
        /// Spawns a status effect Fx on a target unit. It returns false, with fxInstance left null,
        /// when the asset handle is invalid or when the target has no guid in the scriptable object
        /// database; only after both checks is a spawn attempted.
        /// </summary>
        private bool TrySpawnStatusEffectFx(Components comps, EntityHandle targetUnitHandle, WorldUnitController targetUnitController, Guid128Handle assetGuidHandle, StatusEffectData statusEffectData, PredictionId predictionId, out FxStatusEffect fxInstance)
        {
            fxInstance = null;
            
            if (!assetGuidHandle.IsValid)
            {
                return false;
            }

            if (!comps.scriptableObjectDbRo.TryGetGuid(targetUnitHandle, out string statusEffectId))
            {
                return false;
            }

            // Status effect Fx spawn as InvalidEntityRelease. Only the OneShot playback mode
            // switches to AutoRelease; every other mode keeps the entity-bound release.
            if (comps.vfxState.TrySpawnFx<FxStatusEffect>(FxAssetCategory.UnitStatusEffect, assetGuidHandle, FxDespawnMode.InvalidEntityRelease, predictionId, out FxHandle spawnedFxHandle, out fxInstance, true))
            {
                if (fxInstance.StatusEffectPlaybackMode == FxStatusEffect.FxPlaybackMode.OneShot)
                {
                    fxInstance.DespawnMode = FxDespawnMode.AutoRelease;
                }
            
                // The status effect data is assigned before binding and Play, so the instance has
                // it from the first frame of playback.
                fxInstance.StatusEffectData = statusEffectData;
                fxInstance.BindEntityController(targetUnitController, spawnedFxHandle);
                fxInstance.Play();
            
                return true;
            }
            
            return false;
        }
        
        /// <summary>
        /// Plays an Fx for a stat or resource change on a unit, chosen through the filter
        /// arguments, which default to no resource, Increased, and no gameplay, source or custom
        /// context. It returns false when the unit has no world controller or when its Fx state
        /// controller exists but is not yet spawned.
        /// </summary>
        private bool TrySpawnStatResourceFx(Components comps, EntityHandle unitEntityHandle, string statDataGuid, ResourceType resourceType = ResourceType.NONE, FxStatResourceChange.AmountFilter amountFilter = FxStatResourceChange.AmountFilter.Increased, GameplayChangeContext gameplayFilter = GameplayChangeContext.NONE, EntityType sourceEntityFilter = EntityType.None, FxStatResourceChange.ContextFilter customContextFilter = FxStatResourceChange.ContextFilter.NONE)
        {
            WorldUnitController worldUnitController = comps.entitiesSystem.GetWorldUnitController(unitEntityHandle);
            if(worldUnitController != null)
            {
                //Ensure unit is spawned by Unity in the scene
                WorldUnitFxStateController unitStateController = worldUnitController.UnitFxStateController;
                // A missing Fx state controller does not block the spawn; only a present but
                // unspawned one does.
                if (unitStateController != null)
                {
                    if (!unitStateController.IsSpawned)
                    {
                        return false;
                    }
                }

                // The State matches the stat guid and filters to a concrete Fx. The spawn carries
                // no prediction id, and the result is bound to the unit before Play.
                if(comps.vfxState.TrySpawnStatResourceFx(statDataGuid, resourceType, amountFilter, gameplayFilter, sourceEntityFilter, customContextFilter, PredictionId.Invalid, out FxHandle spawnedFxHandle, out var spawnedFxController ))
                {
                    spawnedFxController.BindEntityController(worldUnitController, spawnedFxHandle);
                    spawnedFxController.Play();
                    return true;
                }
            }  
            
            return false;
        }
        
        /// <summary>
        /// Binds the object to the first output whose source is a T track with no existing binding,
        /// then stops. With two T tracks where the first is already bound, the second gets the
        /// binding. If both are bound, the result is false.
        /// </summary>
        public static bool TryBindAvailableTrack<T>(PlayableDirector director, UnityEngine.Object objectToBind)
            where T : TrackAsset
        {
            if (director != null && director.playableAsset != null)
            {
                foreach (var output in director.playableAsset.outputs)
                {
                    if (output.sourceObject is T && director.GetGenericBinding(output.sourceObject) == null)
                    {
                        director.SetGenericBinding(output.sourceObject, objectToBind);
                        return true;
                    }
                }
            }
            return false; // No tracks of the given type found or no unbound tracks
        }
        
        /// <summary>
        /// Binds every T track. When overwriteExistingBindings is false, only unbound tracks are
        /// bound. It returns true whenever a director and asset exist, even if no T track was
        /// found.
        /// </summary>
        public static bool TryBindAllTracks<T>(PlayableDirector director, UnityEngine.Object objectToBind, bool overwriteExistingBindings = false)
            where T : TrackAsset
        {
            if (director != null && director.playableAsset != null)
            {
                foreach (var output in director.playableAsset.outputs)
                {
                    if (output.sourceObject is T)
                    {
                        if (overwriteExistingBindings || director.GetGenericBinding(output.sourceObject) == null)
                        {
                            director.SetGenericBinding(output.sourceObject, objectToBind);
                        }
                    }
                }
                return true;
            }
            return false; // No director or playable asset
        }
        
        /// <summary> Clears all track bindings of type, useful when you might want to control something in a timeline at runtime (ie you don't want it binding over your logic and when you rebuild graph) </summary>
        public static bool TryClearTrackBindings<T>(PlayableDirector director)
            where T : TrackAsset
        {
            // The result is true only if at least one T track was found and its binding cleared. A
            // null director or asset, or no T tracks, yields false.
            bool isTrackClear = false;
            if (director != null && director.playableAsset != null)
            {
                foreach (var output in director.playableAsset.outputs)
                {
                    if (output.sourceObject is T)
                    {
                        director.ClearGenericBinding(output.sourceObject);
                        isTrackClear = true;
                    }
                }
            }
            return isTrackClear;
        }
        
        /// <summary> The only known way to check if something is a track asset, unity doesn't provide an interface for this? no idea why </summary>
        public static bool HasTrackType<T>(PlayableDirector director)
            where T : TrackAsset
        {
            // Returns at the first output whose source is a T track. A null director or asset
            // counts as having none.
            if (director != null && director.playableAsset != null)
            {
                foreach (var output in director.playableAsset.outputs)
                {
                    if (output.sourceObject is T)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Outputs are matched on stream name with exact, case-sensitive string equality. Only the
        /// first match is bound before returning true.
        /// </summary>
        public static bool TryBindTrack(PlayableDirector director, string trackName, UnityEngine.Object objectToBind)
        {
            if (director != null && director.playableAsset != null)
            {
                foreach (var output in director.playableAsset.outputs)
                {
                    if (output.streamName == trackName)
                    {
                        director.SetGenericBinding(output.sourceObject, objectToBind);
                        return true;
                    }
                }
            }
            return false;
        }
        
        /// <summary> Clears the binding on all tracks matching the passed name, This should be called whenever you expect to control the object outside of the timeline on all loops, otherwise timline may bind over what you are expecting to mutate at runtime </summary>
        public static bool TryClearTrackBinding(PlayableDirector director, string trackName)
        {
            // Clears the binding of the first output whose stream name matches exactly and returns
            // true at once. Later outputs with the same name keep their bindings.
            if (director != null && director.playableAsset != null)
            {
                foreach (var output in director.playableAsset.outputs)
                {
                    if (output.streamName == trackName)
                    {
                        director.ClearGenericBinding(output.sourceObject);
                        return true;
                    }
                }
            }
            return false;
        }
        
        /// <summary> Mute or unmute every track on the playablDirector whose name matches the passed trackname </summary>
        public static bool TryMuteTrack(PlayableDirector director, string trackName, bool isMuted)
        {
            // The playable asset is cast directly to TimelineAsset, so a director holding any
            // other playable asset throws InvalidCastException. Every output track whose name
            // matches is toggled, not just the first.
            if (director != null && director.playableAsset != null)
            {
                foreach (var track in ((TimelineAsset)director.playableAsset).GetOutputTracks())
                {
                    if(track.name == trackName)
                    {
                        if (isMuted)
                        {
                            // Muting rebuilds the graph so the running graph drops the muted
                            // track. The time is saved before the rebuild and written back after
                            // it, so Play resumes at the same point.
                            track.muted = true;
                            var previousTime = director.time;
                            director.RebuildGraph();
                            director.time = previousTime;
                            director.Play();
                        }
                        else
                        {
                            // Unmuting uses Stop then Play, so a fresh graph is built that
                            // includes the track again. The saved time is restored between the two
                            // calls. Both branches call Play, so a paused director starts playing.
                            track.muted = false;
                            var previousTime = director.time;
                            director.Stop();
                            director.time = previousTime;
                            director.Play();
                        }
                    }
                }
            }
            
            return false;
        }
        
        public static bool TryBindExposedReference(PlayableDirector director)
        {
            return false;
        }

        // Debugging filter to turn on or override certain Fx features
        public static readonly string DEBUG_TRACE_FILTER = "";
        
        /// <summary>
        /// Fixed GUID handles for individual Fx assets, built once when the type initializes.
        /// </summary>
        public static readonly Guid128Handle FxAssetGuid_WeaverAbilityCoordinator = new Guid128Handle("89b4152748353684891df35a8c519bf7");
        public static readonly Guid128Handle FxAssetGuid_ClairvoyantAbilityCoordinator = new Guid128Handle("16615cfc4eafbc74598175520529e158");
        public static readonly Guid128Handle FxAssetGuid_ClairvoyantMotionFx = new Guid128Handle("f958d0027767f3241a5d884d638b6c80");
        /// <summary>
        /// Uniform scale of 0.01 on every axis, converted from float to fixed point once at type
        /// initialization.
        /// </summary>
        public static FixVec3 FX_VERY_SMALL_SCALE = new FixVec3(0.01f.ToFix(), 0.01f.ToFix(), 0.01f.ToFix());
        /// <summary>
        /// Names of all FxAssetTag values, captured once. Enum.GetNames orders them by the enum's
        /// underlying values.
        /// </summary>
        public static string[] assetTagStringList = Enum.GetNames(typeof(FxAssetTag));
        
        /// <summary>
        /// Holds the references this system reads, gathered from the app state in Init. Predicted
        /// database views come from the predicted world state, and all others come from the
        /// authoritative one.
        /// </summary>
        public sealed class Components : EcsComponents
        {
            //***************
            // Ares State
            //***************
            
            //World - Sim State & Databases
            public WorldState.IReadonly worldStateRo;
            public WorldState.IReadonly worldStateRoPredicted;
            public AssetLibrary assetLibrary;
            public GlobalGameData globalGameData;
            public WorldClient worldClient;
            public ClientAssetDB clientAssetDb;
            public AppViewersDB viewersDb;
            public Ares.Navigation.WorldStateNavigation.IReadonly navigationRo;
            
            //Managers
            public EventOrchestrationSystem.State.IScheduleRequest scheduling;
            public CameraSystem.State.ICameraRequest cameraRequest;
            public AudioSystem.State.IAudioRequest audioRequest;
            public ResourceRegistrySystem.State.IReadonly resourceSystemRo;
            public CreateUnityEntitiesSystem.State entitiesSystem;
            public SceneSystem.State.IReadonly sceneSystem;
            public ScreenSystem.State screenSystem;
            public GameFsmSystem.State gameFsmSystem;
            public InputSystem.State.IReadonly inputSystemRo;
            public NetworkSystem.State.IReadonly networkSystemRo;
            public RunSimSystem.State.IReadonly runSimSystemRo;
            public TargetingSystem.State.IReadonly targetingSystemRo;
            public PartySystem.State.IReadonly partySystemRo;
            public PreferencesSystem.State preferencesSystem;
            public ClientUnitState.IReadOnly clientUnitStateRo;
            public PlayerVotingDB.IReadonly playerVotingDbRo;
            public AbilityDB.IReadonly abilityDbRo;
            
            //Common Gameplay ECS Data States
            public EntityDB.IReadonly entityDbRo;
            public ScriptableObjectDB.IReadonly scriptableObjectDbRo;
            public WorldGenerationDB.IReadonly worldGenerationDbRo;
            public UnitCombatDB.IReadonly unitCombatDbRo;
            public UnitCombatDB.IReadonly unitCombatDbRoPredicted;
            public CombatZoneDB.IReadonly combatZoneDbRo;
            public CombatZoneDB.IReadonly combatZoneDbRoPredicted;
            public WorldBoardDB.IReadonly worldBoardDbRo;
            public WorldBoardDB.IReadonly worldBoardDbRoPredicted;
            public TotemDB.IReadonly totemDbRo;
            public TotemDB.IReadonly totemDbRoPredicted;
            public PickupDB.IReadonly pickupDbRo;
            public PickupDB.IReadonly pickupDbRoPredicted;
            public StatusEffectDB.IReadonly statusEffectDbRo;
            public InventoryDB.IReadonly inventoryDbRo;
            public CharacterClassDB.IReadonly characterClassDbRo;
            public InteractableDB.IReadonly interactableDbRo;
            
            // Sim State Frame (Current sim virtual frame managed by RunSimManager)
            public int simFrameServer;
            
            public LocalizationSystem.State.IReadonly localizationRo;
            
            public EcsEventSystem.EventSystemState events;
            
            public CreateUnityEntitiesSystem.State.IControllerSpawningRequest ctrlRequestSpawning;
            public CreateUnityEntitiesSystem.State.IControllerRemovalRequest ctrlRequestRemoval;
            
            // VisualEffectsSystem State
            public VisualEffectsSystem.State vfxState;
            /// <summary>
            /// Exposes the shared Fx state only through its request interface.
            /// </summary>
            public VisualEffectsSystem.State.IFxRequest GetVisualEffectsStateRequest()
            {
                return this.vfxState;
            }

            /// <summary>
            /// Most database fields are read from worldStateRo, so its assignment must come before
            /// them. simFrameServer is sampled once here, into both these components and the Fx
            /// state, and does not follow later frames on its own.
            /// </summary>
            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                worldStateRo = appState.GetWorldClientRo().GetWorldStateRo();
                worldStateRoPredicted = appState.GetWorldClientRo().GetPredictedWorldStateRo();
                assetLibrary = appState.AssetLibrary;
                globalGameData = appState.AssetLibrary.GetOrLoadGlobalGameData();
                entitiesSystem = appState.UnityEntities;
                navigationRo = appState.WorldClient.GetNavigationRo();
                scheduling = appState.GetEventOrchestrationScheduleRequest();
                cameraRequest = appState.GetCameraSystemRequest();
                audioRequest = appState.GetAudioSystemRequest();
                resourceSystemRo = appState.GetResourceRegistryRo();
                worldClient = appState.WorldClient;
                sceneSystem = appState.Scenes;
                screenSystem = appState.Screens;
                gameFsmSystem = appState.GameFsm;
                networkSystemRo = appState.GetNetworkRo();
                navigationRo = appState.WorldClient.GetNavigationRo();
                runSimSystemRo = appState.GetRunSimRo();
                partySystemRo = appState.GetPartyRo();
                preferencesSystem = appState.Preferences;
                clientUnitStateRo = appState.EventOrchestration.ClientUnitStateRo;
                // Depends on worldStateRo having been assigned above; moving this line earlier
                // would dereference null.
                playerVotingDbRo = worldStateRo.GetPlayerVotingDBRo();
                
                worldGenerationDbRo = appState.WorldClient.GetWorldStateRo().GetWorldGenerationDBRo();
                
                targetingSystemRo = appState.GetTargetingRo();
                scriptableObjectDbRo = worldStateRo.GetScriptableObjectDBRo();
                entityDbRo = worldStateRo.GetEntityDBRo();
                abilityDbRo = worldStateRo.GetAbilityDBRo();
                
                combatZoneDbRo = worldStateRo.GetCombatZoneDBRo();
                // Each predicted database mirrors the authoritative one on the line above it, but
                // is read from the predicted world state.
                combatZoneDbRoPredicted = worldStateRoPredicted.GetCombatZoneDBRo();
                unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
                unitCombatDbRoPredicted = worldStateRoPredicted.GetUnitCombatDBRo();
                worldBoardDbRo = worldStateRo.GetWorldBoardDBRo();
                worldBoardDbRoPredicted = worldStateRoPredicted.GetWorldBoardDBRo();
                totemDbRo = worldStateRo.GetTotemDBRo();
                totemDbRoPredicted = worldStateRoPredicted.GetTotemDBRo();
                pickupDbRo = worldStateRo.GetPickupDBRo();
                pickupDbRoPredicted = worldStateRoPredicted.GetPickupDBRo();
                statusEffectDbRo = worldStateRo.GetStatusEffectDBRo();
                inventoryDbRo = worldStateRo.GetInventoryDBRo();
                characterClassDbRo = worldStateRo.GetCharacterClassDBRo();
                viewersDb = appState.AppViewersDB;
                interactableDbRo = worldStateRo.GetInteractableDBRo();
                
                inputSystemRo = appState.GetInputRo();
                
                clientAssetDb = appState.ClientAssetDB;
                simFrameServer = appState.WorldClient.GetMostRecentServerWorldStateFrameAckByClient();
                
                localizationRo = appState.Localization;
                
                events = appState.EventSystemState;

                ctrlRequestSpawning = appState.GetUnityEntitiesSpawningRequest();
                ctrlRequestRemoval = appState.GetUnityEntitiesRemovalRequest();

                vfxState = appState.VisualEffectsState;
                // The Fx state gets its own copy of the acknowledged server frame, taken from the
                // same call as the component field.
                vfxState.simFrameServer = appState.WorldClient.GetMostRecentServerWorldStateFrameAckByClient();
            }
            
            /// <summary>
            /// Nulls only the world-state and database references. System states, the asset
            /// library, the Fx state and the other app-level references stay assigned.
            /// </summary>
            public override void Deinit()
            {
                //Environment - Sim State & Databases
                worldStateRo = null;
                worldStateRoPredicted = null;
                playerVotingDbRo = null;
                worldGenerationDbRo = null;
            
                //Common Gameplay ECS Data Databases
                scriptableObjectDbRo = null;
                entityDbRo = null;
                abilityDbRo = null;
                
                combatZoneDbRo = null;
                combatZoneDbRoPredicted = null;
                unitCombatDbRo = null;
                unitCombatDbRoPredicted = null;
                worldBoardDbRo = null;
                worldBoardDbRoPredicted = null;
                totemDbRo = null;
                totemDbRoPredicted = null;
                pickupDbRo = null;
                pickupDbRoPredicted = null;
                statusEffectDbRo = null;
                inventoryDbRo = null;
                characterClassDbRo = null;
                interactableDbRo = null;
            }
        }

        public partial class State : State.IReadonly, State.IFxRequest
        {
            /// <summary>
            /// Both Fx toggles start enabled.
            /// </summary>
            public bool isFxEnabledAiDirectAttackTargeting = true;
            public bool isFxEnabledPlayerActionPoints = true;
            /// <summary>
            /// Both teardown paths reset this to Idle.
            /// </summary>
            public UpdateMode updateMode;
            public int simFrameServer;
            
            /// <summary>
            /// Source for the pool generators. While it is null, neither common nor environmental
            /// pools are queued.
            /// </summary>
            public VisualEffectsSystemData assetDataResource;
            public Transform fxPersistantPrefabPoolRoot;
            public Transform fxTemporaryPrefabPoolRoot;
            public CinemachineBrain cameraBrain;
            public CinemachineVirtualCamera unitVirtualCamera;
            
            public IDataViewerCinematicDecoration registeredVillainCinematic;
            public int simFrameLocalPlayerFirstSpawn;
            public int simFrameLastLootSpawn;
            public int simFrameLastCombatVote;
            public float lootSpawnDelay;
            public VotingSequence voteSequence;
            
            /// <summary>
            /// Environmental spawn settings, kept per biome. envBiomeType is compared on
            /// regeneration to decide whether pools reload.
            /// </summary>
            public FixVec2 envPrevLocalPlayerPos;
            public FixVec2 envSpawnOffset;
            public BiomeType envBiomeType;
            /// <summary>
            /// Invalidated whenever the biome changes, and set again from the matching biome
            /// entry's asset GUID.
            /// </summary>
            public Guid128Handle envMoatAssetGuidHandle;
            
            private int loadBalancingFrameCounter; //Note: Used to help spread out and load balance reading and spawning of Fx Assets
            public const int kwillLoadBalancingFrameWindow = 4;

            public TurnPhase CurrentTurnPhase { get; set; }
            
            /// <summary>
            /// Acts only when the biome differs. Invalidating the moat handle ensures no asset from
            /// the previous biome is used until InitializeEnviroFxAssets supplies the new one. That
            /// matches the call order in GenerateVfxStateEnvironmentalAssetPools.
            /// </summary>
            public void InitializeEnviroBiomeType(BiomeType biomeType)
            {
                //Initialize enivronmental Fx initially and refreshing bio system state on tramsition
                if (envBiomeType != biomeType)
                {
                    envBiomeType = biomeType;
                    //Reset range vars
                    envMoatAssetGuidHandle.Invalidate();
                }
            }
            
            //"Load" BioData
            public void InitializeEnviroFxAssets(PooledFxAssetDataItemEnvironmental<FxController> entry)
            {
                //Load state machine ready prefab Fx assets
                envMoatAssetGuidHandle = new Guid128Handle(entry.assetReference.AssetGUID);

                // The radius is stored both as a float, which GetEnviroFxSpawnPos uses, and as a
                // fixed-point copy.
                maxEnvFxRadius = entry.maxSpawnRadius;
                maxEnvFxFixRadius = maxEnvFxRadius.ToFix();
                
                minCheckEnvFxSecs = entry.minSpawnCheckSecs;
                maxCheckEnvFxSecs = entry.maxSpawnCheckSecs;
                
                minEnvFxSpawned = entry.minCountSpawned;
                maxEnvFxSpawned = entry.maxCountSpawned;
            }

            /// <summary>
            /// With forceExpiration, the timer starts at zero seconds, so the next expiry check
            /// succeeds. Otherwise the delay is a random value between the current biome's min and
            /// max check seconds.
            /// </summary>
            public void RefreshEnviroFxSpawnDelayTimer(bool forceExpiration = false)
            {
                //Reset timer always
                if (forceExpiration)
                {
                    envFxSpawnDelayTimer.StartTimer(0f);
                }
                else
                {
                    envFxSpawnDelayTimer.StartTimer(rng.Range(minCheckEnvFxSecs, maxCheckEnvFxSecs));
                }
            }

            public bool HasEnviroFxSpawnDelayTimerExpired()
            {
                // The timer must be running as well as expired, so a timer that was never started
                // reports false.
                return envFxSpawnDelayTimer.IsTimerOn() && envFxSpawnDelayTimer.IsTimerExpired() ? true : false;
            }
            
            public int GetEnviroFxSpawnCount()
            {
                // One is added to the upper bound. With an upper-exclusive integer range, a min of
                // 2 and a max of 4 call Range(2, 5), which yields 2, 3 or 4.
                return rng.Range(minEnvFxSpawned, maxEnvFxSpawned + 1);
            }
            
            public FixVec2 GetEnviroFxSpawnPos(FixVec2 sourcePos)
            {
                // A random yaw from 0 to 360 degrees rotates Vector3.one around the Y axis. The
                // result is scaled by a random distance from 1 to maxEnvFxRadius, added to the
                // source position, and converted back to fixed point.
                Vector3 randomEulerDir = Quaternion.Euler(0f, rng.Range(0f, 360f), 0f) * Vector3.one;  //Ludum Dare Crowdsurf game mechanic trick
                return (sourcePos.FixVec2ToVector3() + 
                        randomEulerDir * rng.Range(1f, maxEnvFxRadius)).ToFixVec2();
            }
            
            /// <summary>
            /// Boolean wrapper over TryGetCinematicPlaying that discards the found cinematic.
            /// </summary>
            public bool IsCinematicPlaying(AppViewersDB viewersDb)
            {
                if(TryGetCinematicPlaying(viewersDb, out IDataViewerCinematicDecoration cinematic))
                {
                    return true;
                }
                return false;
            }
            
            /// <summary>
            /// Returns the first registered cinematic viewer whose IsPlaying is true. When no
            /// viewers are registered or none is playing, the cinematic is null and the result is
            /// false.
            /// </summary>
            public bool TryGetCinematicPlaying(AppViewersDB viewersDb, out IDataViewerCinematicDecoration cinematic)
            {
                if( viewersDb.TryGetViewers<IDataViewerCinematicDecoration>(out var cinematics))
                {
                    foreach (var unused in cinematics)
                    {
                        if(unused.IsPlaying)
                        {
                            cinematic = unused;
                            return true;
                        }
                    }
                }

                cinematic = null;
                return false;
            }
        }
    }
}

/*
 * Holds the client-side visual-effects state queries and requests for cinematics, weapon
 * visibility, party voting, tracked ability playback and pooled effect spawning. Cinematic calls
 * either look up viewer decorations in the AppViewersDB or use the single registered villain
 * cinematic, which Clear also drops. Ability and status-effect playback is followed through a
 * reusable list of AbilityPlayedInfo slots whose integer tracker handles equal their list index
 * when created; callers move a slot from StartedPrep to ReadyToPlay to Played and then clear it
 * for reuse. Effects are taken from a pool either by category and tag or by a specific asset guid,
 * with the pool loaded synchronously when it is missing. Each instance is registered in
 * active-instance tracking before it is spawned, and Clear resets the shared state and releases
 * pooled and loaded assets.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using Cinemachine;
using UnityEngine;

namespace LansaLix
{
    /// ECS System for spawning effects on the world state and adding them to the runner.
    public partial class VisualEffectsSystem : EcsSystem<VisualEffectsSystem.Components>
    {
        // NO game logic here please - see Simulation or Commands for game logic

        public partial class State : State.IReadonly, State.IFxRequest
        {
            /// called once the player is able to start a combat, such as level load or on combat end after rewards
            public void CancelPlayingCinematic(WorldClient worldClient, EventSystemState events, AppViewersDB viewersDb, WorldBoardDB.IReadonly worldBoardDbRo, AudioSystem.State.IAudioRequest audioRequest)
            {
                // Only the cinematic that the viewer database reports as currently playing is
                // considered; when none is playing this call does nothing.
                if (TryGetCinematicPlaying(viewersDb, out IDataViewerCinematicDecoration cinematic))
                {
                    // Villain, level-start and local-player cinematics are stopped, and any other
                    // type, such as NPC, keeps playing; DeactivateAllNpcCinematics handles the NPC
                    // type. This state itself is passed as the fx request.
                    switch (cinematic.CinematicType)
                    {
                        case FxCinematicType.Villain:
                        case FxCinematicType.LevelStart:
                        case FxCinematicType.LocalPlayer:
                            cinematic.StopCinematic(worldClient, events, viewersDb, worldBoardDbRo, audioRequest, this);
                            break;
                    }
                }
            }

            /// register the currently active villain cinematic decoration, can be called multiple times throughout a combat for switching at different waves
            public void RegisterVillainCinematicController(IDataViewerCinematicDecoration controller)
            {
                // Only one villain cinematic is held at a time. Registering a new one replaces the
                // previous reference without stopping it, and Clear drops it through
                // ClearRegisteredVillainCinematicController.
                registeredVillainCinematic = controller;
            }
            public void ClearRegisteredVillainCinematicController()
            {
                registeredVillainCinematic = null;
            }

            /// returns true if given controller is registered and belongs to registered cinematic
            public bool HasRegisteredCinematicForVillain(WorldUnitController unitController, FxState type)
            {
                // A missing or destroyed controller counts as having no cinematic. A match on the
                // unit itself or on one of its minions is enough, and they are checked in that
                // order.
                if (!registeredVillainCinematic.IsNullOrDestroyed())
                {
                    if (this.registeredVillainCinematic.HasCinematicForUnit(unitController, type))
                        return true;
                    if (this.registeredVillainCinematic.HasCinematicForMinionUnit(unitController, type))
                        return true;
                }
                return false;
            }

            /// returns true if given entity matches the requirements of the registered cinematic
            public bool HasRegisteredCinematicForVillain(EntityHandle unitHandle, FxState type, ScriptableObjectDB.IReadonly scriptableObjectDbRo, LansaLix.SharedDataLoader.AssetLibrary assetLibrary)
            {
                // The lookup goes from entity handle to asset guid to UnitData. If no cinematic is
                // registered or either lookup fails, the result is false. Unlike the controller
                // overload, this one matches on the unit type rather than on a particular unit
                // controller.
                if (!registeredVillainCinematic.IsNullOrDestroyed()
                && scriptableObjectDbRo.TryGetGuid(unitHandle, out string unitGuid)
                && assetLibrary.TryGetData(unitGuid, out LansaLix.Ares.SharedSOs.UnitData unitData))
                {
                    if (registeredVillainCinematic.HasCinematicForUnitType(unitData, type))
                        return true;
                }
                return false;
            }
            
            /// if we had a successful vote and we're playing a cinematic, we want to wait for outro before starting combat
            public bool IsWaitingForVillainCinematicToFinish(FxState type)
            {
                // A vote frame of zero, which Clear also sets, returns false before the cinematic
                // is examined. Otherwise the result is true only while a registered cinematic has
                // a sequence for this state and has not reported IsDonePlaying.
                bool encounterAlreadyAdvancing = simFrameLastCombatVote == 0;
                if (encounterAlreadyAdvancing)
                    return false;

                return !registeredVillainCinematic.IsNullOrDestroyed() 
                    && registeredVillainCinematic.HasCinematic(type)
                    && !registeredVillainCinematic.IsDonePlaying;
            }
            /// <summary>
            /// Player management is reported only while IsWaitingForVillainCinematicToFinish holds
            /// and the style is not None. In every other case the style is set to None and false is
            /// returned.
            /// </summary>
            public bool IsVillainCinematicManagingPlayers(FxState type, out FxCinematicPlayerManagement style)
            {
                if (IsWaitingForVillainCinematicToFinish(type) && !registeredVillainCinematic.IsNullOrDestroyed() && registeredVillainCinematic.PlayerManagement != FxCinematicPlayerManagement.None)
                {
                    style = registeredVillainCinematic.PlayerManagement;
                    return true;
                }
                style = FxCinematicPlayerManagement.None;
                return false;
            }
            public bool TryGetVillainCinematicPlayerMarkerTransform(int index, out Transform marker)
            {
                // On every failure path the marker is forced to null, including when a cinematic
                // is registered but has no marker for this index.
                if (!registeredVillainCinematic.IsNullOrDestroyed() && registeredVillainCinematic.TryGetPlayerMarkerTransform(index, out marker))
                    return true;
                marker = null;
                return false;
            }
            public void NotifyLevelStartCinematicLoaded(IDataViewerCinematicDecoration cinematicController, CinemachineBrain worldCameraBrain, EntityHandle localPlayerHandle, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
            {
                // A controller that is missing or was destroyed is ignored instead of being
                // played.
                if (cinematicController.IsNullOrDestroyed())
                    return;
                cinematicController.PlayCinematicForLevelStart(worldCameraBrain, localPlayerHandle, worldEngineRo, worldStateRo, assetLibrary);
            }

            /// <summary>
            /// Uses the same lookup as TryGetCinematicForNpcDialogue and throws away the viewer it
            /// finds.
            /// </summary>
            public bool HasCinematicForNpcDialogue(Ink.Runtime.Story inkStory, NpcDialogueSystem.State.IReadonly npcDialogueSystemRo, AppViewersDB viewersDb) =>
                TryGetCinematicForNpcDialogue(inkStory, npcDialogueSystemRo, viewersDb, out IDataViewerCinematicDecoration _);

            public bool TryGetCinematicForNpcDialogue(Ink.Runtime.Story inkStory, NpcDialogueSystem.State.IReadonly npcDialogueSystemRo, AppViewersDB viewersDb, out IDataViewerCinematicDecoration cinematic)
            {
                // The out value is cleared first, so every false return leaves it null.
                cinematic = null;
                // dialogue will trigger when the npc has a registered cinematic viewer with the correct guid - keep cinematic loading logic completely separate from logic that triggers cinematic
                if (inkStory == null || !npcDialogueSystemRo.TryGetInkAssetGuid(inkStory, out string inkAssetGuid))
                    return false;

                // Matching uses the story's ink asset guid, not the story object. The first viewer
                // in database order that accepts the guid wins, so any later viewer with the same
                // guid is never returned.
                if (viewersDb.TryGetViewers(out IList<IDataViewerCinematicDecoration> cinematics))
                    foreach (IDataViewerCinematicDecoration viewer in cinematics)
                        if (viewer.HasCinematicForNpcDialogue(inkAssetGuid))
                        {
                            cinematic = viewer;
                            return true;
                        }
                return false;
            }

            /// while dialogue is active we don't want any of the other npc cinematics to remain active (e.g. flying around during dialogue spell things wrong even if that was the intent of npc in combat)
            public void DeactivateAllNpcCinematics(WorldClient worldClient, EventSystemState events, AppViewersDB viewersDb, WorldBoardDB.IReadonly worldBoardDbRo, AudioSystem.State.IAudioRequest audioRequest, IFxRequest vfxRequest)
            {
                // Only viewers of the NPC type are deactivated. The vfxRequest given by the caller
                // is passed on, not this state.
                if (viewersDb.TryGetViewers<IDataViewerCinematicDecoration>(out IList<IDataViewerCinematicDecoration> cinematics))
                    foreach (IDataViewerCinematicDecoration viewer in cinematics)
                        if (viewer.CinematicType == FxCinematicType.NPC)
                            viewer.DeactivateNpcCinematic(worldClient, events, viewersDb, worldBoardDbRo, audioRequest, vfxRequest);
            }
            /// <summary>
            /// Finds the first local-player cinematic viewer that has a sequence for the trigger
            /// state. The out value stays null when the database has no cinematic viewers or none
            /// of them match.
            /// </summary>
            public bool TryGetCinematicForLocalPlayer(FxState cineTrigger, AppViewersDB viewersDb, out IDataViewerCinematicDecoration cinematic)
            {
                cinematic = null;
                if (viewersDb.TryGetViewers(out IList<IDataViewerCinematicDecoration> cinematics))
                    foreach (IDataViewerCinematicDecoration viewer in cinematics)
                        if (viewer.CinematicType == FxCinematicType.LocalPlayer && viewer.HasCinematic(cineTrigger))
                        {
                            cinematic = viewer;
                            return true;
                        }
                return false;
            }
            
            /// <summary>
            /// True only for the Initializing mode itself, which is a narrower check than
            /// IsVfxSystemLoading.
            /// </summary>
            public bool IsVfxSystemInitializing() => updateMode == UpdateMode.Initializing;
            /// <summary>
            /// Depends on the declaration order of UpdateMode. Every mode from Initializing through
            /// Loading counts as loading, so reordering the enum changes all three
            /// checks.
            /// </summary>
            public bool IsVfxSystemLoading() => updateMode >= UpdateMode.Initializing && updateMode <= UpdateMode.Loading;
            /// <summary>
            /// Gameplay and any mode declared after it count as initialized.
            /// </summary>
            public bool IsVfxSystemInitialized() => updateMode >= UpdateMode.Gameplay;

            /// <summary>
            /// Weapon hiding is counted per request context. Each context that hides the weapon is
            /// added to a set for that unit, and showing removes only the caller's own context. For
            /// example, a unit hidden by two contexts still has one recorded after the first of
            /// them shows it again. Invalid entities are ignored.
            /// </summary>
            public void SetUnitWeaponVisible(RequestContext context, EntityHandle unitEntity, bool isVisible)
            {
                if (!unitEntity.IsValid)
                    return;
                if (!isVisible)
                {
                    // The set is created on the first hide. Showing never removes the map entry,
                    // so an emptied set stays in the map until Clear.
                    if (!UnitWeaponHiddenContextMap.ContainsKey(unitEntity))
                        UnitWeaponHiddenContextMap.Add(unitEntity, new HashSet<RequestContext>());
                    UnitWeaponHiddenContextMap[unitEntity].Add(context);
                }
                else if (UnitWeaponHiddenContextMap.TryGetValue(unitEntity, out var set))
                    set.Remove(context);
            }

            /// <summary>
            /// The colours come from the first active cosmetic effect bound to this unit that has a
            /// FxExtensionCosmeticKwill component; cosmetic effects without that component are
            /// skipped.
            /// </summary>
            public bool TryGetUnitThematicColors(WorldUnitController unitController, out Color primary, out Color secondary, out Color tertiary)
            {
                using (FxControllerEnumerator<FxStateCosmetic> enumerator = GetActiveFxInstancesEnumerator<FxStateCosmetic>())
                {
                    while (enumerator.MoveNext(unitController))
                    {
                        FxExtensionCosmeticKwill cosmetic = enumerator.Current.GetComponent<FxExtensionCosmeticKwill>();
                        if (cosmetic != null)
                        {
                            primary = cosmetic.PrimaryColor;
                            secondary = cosmetic.SecondaryColor;
                            tertiary = cosmetic.TertiaryColor;
                            return true;
                        }
                    }

                    // When no matching cosmetic is found, all three colours default to white and
                    // false is returned. The using block disposes the enumerator on both paths.
                    primary = Color.white;
                    secondary = Color.white;
                    tertiary = Color.white;
                    return false;
                }
            }

            /// <summary>
            /// Resets per-session fields to their defaults, stops both timers and then releases
            /// effect resources. The tracked ability list is not changed here;
            /// ClearAllTrackedAbilities resets it.
            /// </summary>
            public void Clear()
            {
                Log.Info(LogGroups.GameData, "[VfxSystem] Clearing VisualEffectsSystem.State");

                this.fxTemporaryPrefabPoolRoot = null;
                this.cameraBrain = null;
                this.unitVirtualCamera = null;
                this.ClearRegisteredVillainCinematicController();
                this.envMoatAssetGuidHandle.Invalidate();
                this.abilityTargetUnitHandles.Clear();
                this.abilityTargetUnitControllers.Clear();
                // Setting simFrameLastCombatVote to zero makes
                // IsWaitingForVillainCinematicToFinish return false until a new vote frame is
                // stored.
                this.simFrameLocalPlayerFirstSpawn = 0;
                this.simFrameLastLootSpawn = 0;
                this.simFrameLastCombatVote = 0;
                this.lootSpawnDelay = 0;
                this.agreedInteractableVotingTarget = EntityHandle.InvalidEntity;
                this.localPlayerVotingTargetEntity = EntityHandle.InvalidEntity;
                this.partyVoteBeamTimer.StopTimer();
                this.gameStateChangeOutroTimer.StopTimer();
                this.UnitWeaponHiddenContextMap.Clear();
                this.DeferredCallbacks.Clear();

                // Persistent pool instances are released before instance tracking is cleared, and
                // the temporary pools are cleared before their loaded addressables are released.
                this.ReleaseAllPersistentFxPoolInstances();
                this.ClearFxInstanceTracking();
                this.ClearTemporaryFxPools();
                this.ReleaseTemporaryLoadedFxAddressables();
            }

            /// <summary>
            /// Any stored voting target is replaced with the invalid entity.
            /// </summary>
            public void SetVotingSequence(VotingSequence sequence)
            {
                // overload for any vfx that dont track any entities
                SetVotingSequence(sequence, EntityHandle.InvalidEntity);
            }
            /// <summary>
            /// Stores the new sequence and then changes the agreed target and beam timer to match
            /// that stage.
            /// </summary>
            public void SetVotingSequence(VotingSequence sequence, EntityHandle votingTarget)
            {
                this.voteSequence = sequence;
                switch (sequence)
                {
                    // Not voting, or a vote that has just started, drops any agreed target and
                    // stops the beam timer.
                    case VotingSequence.NotVoting:
                    case VotingSequence.VotingStarted:
                        this.agreedInteractableVotingTarget = EntityHandle.InvalidEntity;
                        partyVoteBeamTimer.StopTimer();
                        break;

                    // The agreed target is stored, but the beam timer is not started at this
                    // stage.
                    case VotingSequence.VotingAgreedWaitingForServer:
                        agreedInteractableVotingTarget = votingTarget;
                        break;

                    // Finishing stores the target and starts the beam timer with 0.75.
                    case VotingSequence.VotingAgreedFinishing:
                        this.agreedInteractableVotingTarget = votingTarget;
                        partyVoteBeamTimer.StartTimer(0.75f);
                        break;

                    // VotingFinished leaves the target and timer as they were, so a beam timer
                    // started while finishing keeps running.
                    case VotingSequence.VotingFinished:
                        break;
                }

                // When the target is invalid the log line ends with an empty suffix instead of the
                // handle.
                Log.Info(LogGroups.Voting, $"[VfxSystem] Set {this.voteSequence} {(votingTarget.IsValid ? votingTarget.ToString() : "")}");
            }

            /// <summary>
            /// Exact match only; IsActiveVotingSequence covers the whole in-progress range.
            /// </summary>
            public bool IsCurrentVotingSequence(VotingSequence query) => this.voteSequence == query;

            public bool IsActiveVotingSequence()
            {
                // Depends on the enum's declaration order: any sequence declared strictly between
                // NotVoting and VotingFinished counts as active.
                return this.voteSequence > VotingSequence.NotVoting && this.voteSequence < VotingSequence.VotingFinished;
            }

            /// <summary>
            /// Returns -1 when the caster is invalid or the data is null. Every handle-based lookup
            /// here rejects -1, because each one requires a handle above -1.
            /// </summary>
            public void TrackStatusEffect(EntityHandle casterHandle, StatusEffectData statusEffectData, out int trackerHandle)
            {
                trackerHandle = -1;
                bool isValidStatus = casterHandle.IsValid && statusEffectData != null;
                if (isValidStatus)
                {
                    // A slot is reused or added and marked StartedPrep before the status effect
                    // details are attached to it.
                    trackerHandle = GetUnusedTrackedAbilitySlot(out var abilityPlayed);
                    abilityPlayed.SetStatus(AbilityPlayedInfo.Status.StartedPrep);
                    abilityPlayed.SetStatusEffectInfo(casterHandle, statusEffectData);
                }
            }
            public void TrackAbility(Ares.WorldStateChangeUnitPlayAbility wscPlayAbility, out int trackerHandle)
            {
                // Unlike TrackStatusEffect, nothing is validated here, so a slot is always taken.
                // The fixed-point target position is converted to a Vector3 when it is stored.
                trackerHandle = GetUnusedTrackedAbilitySlot(out var abilityPlayed);
                abilityPlayed.SetStatus(AbilityPlayedInfo.Status.StartedPrep);
                abilityPlayed.SetAbilityInfo(wscPlayAbility.UnitEntityHandle, wscPlayAbility.AbilityData, wscPlayAbility.WasPlayedFromActionNode, wscPlayAbility.ModifiedTargetWorldPosition.FixVec2ToVector3());
            }

            /// Prepping abilities are typically registered as reserved and indicate that an ability has been set for the caster, but won't trigger until the server gives the green light (may be multiple tick)
            public void SetTrackedAbilityFinishedPrep(int trackerHandle)
            {
                // Unknown or out-of-range handles are ignored.
                if (TryGetTrackedAbility(trackerHandle, out AbilityPlayedInfo abilityPlayed))
                    abilityPlayed.SetStatus(AbilityPlayedInfo.Status.ReadyToPlay);
            }
            /// Playing abilities are active and trigger their fx playback automatically next window, invalidates the handle in case the fx screws with the ability fx controller
            public void SetTrackedAbilityStartedFxPlaying(int trackerHandle)
            {
                if (TryGetTrackedAbility(trackerHandle, out AbilityPlayedInfo abilityPlayed))
                {
                    abilityPlayed.SetStatus(AbilityPlayedInfo.Status.Played);
                    // After this call the slot no longer refers to its spawned effect through
                    // fxHandle.
                    abilityPlayed.fxHandle.Invalidate();
                }
            }
            /// Clearing resets and returns ability status and tracker into a reuseable state
            public void ClearTrackedAbility(int trackerHandle)
            {
                // Unknown handles are ignored. The slot object stays in the list and is not
                // removed.
                if (TryGetTrackedAbility(trackerHandle, out AbilityPlayedInfo abilityPlayed))
                    abilityPlayed.Clear();
            }

            /// Clearing resets and returns all abilities into a reuseable state
            public void ClearInvalidTrackedAbilities()
            {
                // Unused slots are skipped. Any other slot whose ability data is no longer valid
                // is cleared.
                foreach (var abilityPlayed in this.abilityPlayedTrackingList)
                    if (abilityPlayed.status != AbilityPlayedInfo.Status.Unused && !abilityPlayed.HasValidAbilityData)
                        abilityPlayed.Clear();
            }

            /// Clearing resets and returns all abilities into a reuseable state
            public void ClearAllTrackedAbilities()
            {
                // Every slot is reset, but the list keeps its length, so handles that were already
                // issued stay within range.
                foreach (var abilityPlayed in this.abilityPlayedTrackingList)
                    abilityPlayed.Clear();
            }

            /// Get tracker by unique handle
            public bool TryGetTrackedAbility(int trackerHandle, out AbilityPlayedInfo trackedAbilityPlayed)
            {
                // Handles are issued as the list count at the time a slot is created, so a valid
                // handle lies between 0 and Count-1. For example, with 4 slots only handles 0 to 3
                // pass this check. The loop then matches the stored handle instead of indexing the
                // list directly.
                bool isValidTracker = trackerHandle > -1 && trackerHandle < abilityPlayedTrackingList.Count;
                if (isValidTracker)
                {
                    foreach (var abilityPlayed in this.abilityPlayedTrackingList)
                        if (abilityPlayed.trackerHandle == trackerHandle)
                        {
                            trackedAbilityPlayed = abilityPlayed;
                            return true;
                        }
                }
                trackedAbilityPlayed = null;
                return false;
            }
            /// Get tracker by unique handle and status
            public bool TryGetTrackedAbility(int trackerHandle, AbilityPlayedInfo.Status status, out AbilityPlayedInfo trackedAbilityPlayed)
            {
                // Uses the same range check as the handle-only overload, and the slot must also
                // match the given status.
                bool isValidTracker = trackerHandle > -1 && trackerHandle < abilityPlayedTrackingList.Count;
                if (isValidTracker)
                {
                    foreach (var abilityPlayed in this.abilityPlayedTrackingList)
                        if (abilityPlayed.trackerHandle == trackerHandle && abilityPlayed.Matches(status))
                        {
                            trackedAbilityPlayed = abilityPlayed;
                            return true;
                        }
                }
                trackedAbilityPlayed = null;
                return false;
            }
            /// Caster-Target seems to be the most common use case for a tracked ability
            public bool TryGetTrackedAbility(EntityHandle casterHandle, EntityHandle targetHandle, StatusEffectData sourceStatusEffectData, out AbilityPlayedInfo trackedAbilityPlayed)
            {
                // Both handles must be valid. The first slot with this caster, matching status
                // effect data and this target is returned.
                bool isValidCaster = casterHandle.IsValid;
                bool isValidTarget = targetHandle.IsValid;
                if (isValidCaster && isValidTarget)
                {
                    foreach (var abilityPlayed in this.abilityPlayedTrackingList)
                        if (abilityPlayed.caster == casterHandle && abilityPlayed.Matches(sourceStatusEffectData) && (targetHandle.IsInvalid || abilityPlayed.HasTarget(targetHandle)))
                        {
                            trackedAbilityPlayed = abilityPlayed;
                            return true;
                        }
                }
                trackedAbilityPlayed = null;
                return false;
            }

            public bool TryGetTrackedAbility(EntityHandle casterHandle, StatusEffectData statusEffectData, AbilityPlayedInfo.Status status, out AbilityPlayedInfo trackedAbilityPlayed)
            {
                // Returns the first slot for this caster whose status effect data and status both
                // match. An invalid caster always gives false.
                if (casterHandle.IsValid)
                {
                    foreach (var abilityPlayed in this.abilityPlayedTrackingList)
                        if (abilityPlayed.caster == casterHandle && abilityPlayed.Matches(statusEffectData) && abilityPlayed.Matches(status))
                        {
                            trackedAbilityPlayed = abilityPlayed;
                            return true;
                        }
                }
                trackedAbilityPlayed = null;
                return false;
            }

            public bool TryGetTrackedAbility(EntityHandle casterHandle, EntityHandle targetHandle, AbilityData abilityData, out AbilityPlayedInfo trackedAbilityPlayed)
            {
                // Only the caster has to be valid. An invalid target handle matches any target,
                // which is how TryGetTrackedAbilityScheduledWaitDuration calls this. The ability
                // is compared by guid, and a null AbilityData passes a null guid.
                bool isValidCaster = casterHandle.IsValid;
                if (isValidCaster)
                {
                    foreach (var abilityPlayed in this.abilityPlayedTrackingList)
                        if (abilityPlayed.caster == casterHandle && abilityPlayed.Matches(abilityData?.Guid) && (targetHandle.IsInvalid || abilityPlayed.HasTarget(targetHandle)))
                        {
                            trackedAbilityPlayed = abilityPlayed;
                            return true;
                        }
                }
                trackedAbilityPlayed = null;
                return false;
            }
            public bool TryGetTrackedAbility(EntityHandle casterHandle, string abilityDataGuid, AbilityPlayedInfo.Status status, out AbilityPlayedInfo trackedAbilityPlayed)
            {
                // Variant that matches by guid and status; the first matching slot in list order
                // wins.
                if (casterHandle.IsValid)
                {
                    foreach (var abilityPlayed in this.abilityPlayedTrackingList)
                        if (abilityPlayed.caster == casterHandle && abilityPlayed.Matches(abilityDataGuid) && abilityPlayed.Matches(status))
                        {
                            trackedAbilityPlayed = abilityPlayed;
                            return true;
                        }
                }
                trackedAbilityPlayed = null;
                return false;
            }
            public bool TryGetLastTrackedAbility(AbilityPlayedInfo.Status status, out AbilityPlayedInfo trackedAbilityPlayed)
            {
                // The loop starts at the end of the list, so it returns the matching slot with the
                // highest index. For example, if slots 1 and 3 are both Played, slot 3 is
                // returned.
                for (int i = abilityPlayedTrackingList.Count - 1; i >= 0; i--)
                {
                    var abilityPlayed = abilityPlayedTrackingList[i];
                    if (abilityPlayed.Matches(status))
                    {
                        trackedAbilityPlayed = abilityPlayed;
                        return true;
                    }
                }
                trackedAbilityPlayed = null;
                return false;
            }

            public int GetUnusedTrackedAbilitySlot(out AbilityPlayedInfo abilityPlayed)
            {
                // Reuses the first Unused slot in list order, so lower handles are recycled first.
                foreach (var unusedAbilityTracker in this.abilityPlayedTrackingList)
                    if (unusedAbilityTracker.status == AbilityPlayedInfo.Status.Unused)
                    {
                        abilityPlayed = unusedAbilityTracker;
                        return unusedAbilityTracker.trackerHandle;
                    }
                // When no slot is free the list grows, and the new handle is the old count. For
                // example, three busy slots give handle 3 and a list of four. The caller sets the
                // status afterwards.
                abilityPlayed = new AbilityPlayedInfo{ trackerHandle = this.abilityPlayedTrackingList.Count };
                this.abilityPlayedTrackingList.Add(abilityPlayed);
                return abilityPlayed.trackerHandle;
            }
            public bool TryGetTrackedAbilityScheduledWaitDuration(EntityHandle unitHandle, AbilityData abilityData, float animImpactTime, out float waitTime)
            {
                // used in other systems to schedule waits based on vfx
                waitTime = 0;
                // Every step has to succeed: a tracked ability for this unit with any target, its
                // guid matching the data, a spawned FxAbilityCast for its fx handle, and a
                // scheduled wait from that cast. If any step fails, false is returned; waitTime
                // starts at 0.
                if (TryGetTrackedAbility(unitHandle, EntityHandle.InvalidEntity, abilityData, out AbilityPlayedInfo abilityInfo))
                    if (abilityInfo.Matches(abilityData?.Guid))
                        if (TryGetSpawnedFxInstance(abilityInfo.fxHandle, out FxAbilityCast fxAbilityCast))
                            if (fxAbilityCast.TryGetScheduledWaitDurationOnPlayed(animImpactTime, out waitTime))
                                return true;
                return false;
            }

            /// <summary>
            /// Enumerates the tracked active instances of type T.
            /// </summary>
            public FxControllerEnumerator<T> GetActiveFxInstancesEnumerator<T>() where T : FxController => this.activeFxInstances.GetEnumerator<T>();
            public void ReleaseAllActiveFx<T>(bool removeImmediately = true) where T : FxController
            {
                // Every active instance of T is released, either despawned at once or left to
                // finish emitting, as removeImmediately chooses.
                using (FxControllerEnumerator<T> enumerator = GetActiveFxInstancesEnumerator<T>())
                    while (enumerator.MoveNext())
                        ReleaseActiveFxInstance(enumerator.Current, removeImmediately);
            }
            
            public void ReleaseAllActiveFx<T>(EntityHandle boundToEntity, bool removeImmediately = true) where T : FxController
            {
                // Same as the unfiltered overload, but only for instances bound to the given
                // entity.
                using (FxControllerEnumerator<T> enumerator = GetActiveFxInstancesEnumerator<T>())
                    while (enumerator.MoveNext(boundToEntity))
                        ReleaseActiveFxInstance(enumerator.Current, removeImmediately);
            }

            private void ReleaseActiveFxInstance(FxController instance, bool removeImmediately)
            {
                // Immediate removal despawns the instance straight away. Otherwise only emission
                // stops, and particles already emitted keep playing out.
                if (removeImmediately)
                {
                    instance.Despawn(true);
                }
                else
                {
                    instance.Kill(ParticleSystemStopBehavior.StopEmitting);
                }
            }

            #region Fx Random Spawning by Category & Tag
            public bool TryPlayFx(FxAssetCategory type, FxAssetTag tag, Vector3 position, Quaternion rotation, PredictionId predictionId)
            {
                // Nothing plays before the system reaches Gameplay mode or a later mode. The pool
                // picks the asset from the category and tag and returns its guid handle for
                // tracking.
                if (IsVfxSystemInitialized() 
                    && TryGetFxInstanceFromPool(type, tag, out Guid128Handle assetGuidHandle, out FxController instance))
                {
                    // Effects played by tag always use AutoRelease and their handle is not
                    // returned to the caller. The instance is tracked before Spawn and Play, and
                    // it is positioned and rotated after Play.
                    TrackFxInstance(instance, type, FxDespawnMode.AutoRelease, assetGuidHandle, out FxHandle handle);
                    instance.Spawn();
                    instance.SpawnSimFrame = this.simFrameServer;
                    instance.PredictionId = predictionId;
                    instance.Play();
                    instance.SetFxPosition(position);
                    instance.SetFxRotation(rotation);
                    return true;
                }
                return false;
            }
            public bool TryPlayFx(WorldUnitController unitController, FxAssetCategory type, Guid128Handle assetGuidHandle, FxDespawnMode mode, PredictionId predictionId, out FxHandle handle)
            {
                // An invalid asset guid is logged and rejected before any pool work is done.
                handle = FxHandle.Invalid;
                if (!assetGuidHandle.IsValid)
                {
                    Log.ErrorDev(LogGroups.Fx, "[VfxSystem] Tried to play {0} effect on {1}, but guid was invalid", type.ToString(), unitController.name);
                    return false;
                }

                // If the active-instance enumerator yields an instance for the handle, a handle
                // rebuilt from that instance's SpawnId, this category and the requested asset is
                // returned, and nothing new is spawned.
                using (FxControllerEnumerator<FxController> enumerator = GetActiveFxInstancesEnumerator<FxController>())
                {
                    if (enumerator.MoveNext(handle)) // handle can be invalid here, searching for matching asset handle
                    {
                        handle = new FxHandle(enumerator.Current.SpawnId, type, assetGuidHandle);
                        return true;
                    }

                    // A missing pool is loaded synchronously before returning. If that load fails,
                    // nothing is spawned.
                    if (!HasFxPoolForAsset(type, assetGuidHandle) && !TryLoadFxSynchronous(type, assetGuidHandle))
                    {
                        Log.ErrorDev(LogGroups.Fx, "VfxSystem Failed launching {0}", assetGuidHandle);
                        return false;
                    }

                    if (TryGetFxInstanceFromPool(type, assetGuidHandle, out FxController instance))
                    {
                        // Unlike the tag overload, this binds the effect to the unit controller
                        // with its new handle before playing, and it keeps the caller's despawn
                        // mode.
                        TrackFxInstance(instance, type, mode, assetGuidHandle, out handle);
                        instance.Spawn();
                        instance.SpawnSimFrame = this.simFrameServer;
                        instance.PredictionId = predictionId;
                        instance.BindEntityController(unitController, handle);
                        instance.Play();
                        return true;
                    }
                    return false;
                }
            }
            #endregion
            #region Fx Spawn by Category/Tag and Guid
            public bool TrySpawnFx(FxAssetCategory type, FxAssetTag tag, FxDespawnMode mode, PredictionId predictionId, out FxHandle handle)
            {
                // Spawns the effect without calling Play, so the caller is left to position and
                // start it. The handle is invalid on failure.
                if (IsVfxSystemInitialized()
                    && TryGetFxInstanceFromPool(type, tag, out Guid128Handle assetGuidHandle, out FxController instance))
                {
                    TrackFxInstance(instance, type, mode, assetGuidHandle, out handle);
                    instance.Spawn();
                    instance.SpawnSimFrame = this.simFrameServer;
                    instance.PredictionId = predictionId;
                    return true;
                }
                else
                {
                    handle = FxHandle.Invalid;
                    return false;
                }
            }
            /// <summary>
            /// Typed variant by tag. isVisible is passed to both the pool fetch and Spawn, and on
            /// failure the instance is null and the handle is invalid.
            /// </summary>
            public bool TrySpawnFx<T>(FxAssetCategory type, FxAssetTag tag, FxDespawnMode mode, PredictionId predictionId, out FxHandle handle, out T instance, bool isVisible = true) where T : FxController
            {
                if (IsVfxSystemInitialized()
                    && TryGetFxInstanceFromPool(type, tag, out Guid128Handle assetGuidHandle, out instance, isVisible))
                {
                    TrackFxInstance(instance, type, mode, assetGuidHandle, out handle);
                    instance.Spawn(isVisible);
                    instance.SpawnSimFrame = this.simFrameServer;
                    instance.PredictionId = predictionId;
                    return true;
                }
                else
                {
                    instance = null;
                    handle = FxHandle.Invalid;
                    return false;
                }
            }
            /// <summary>
            /// Variant by guid that does not call Play. The pool is loaded synchronously if needed,
            /// and the handle stays invalid when the pool gives no instance.
            /// </summary>
            public bool TrySpawnFx(FxAssetCategory type, Guid128Handle assetGuidHandle, FxDespawnMode mode, PredictionId predictionId, out FxHandle handle)
            {
                handle = FxHandle.Invalid;
                if (!assetGuidHandle.IsValid)
                {
                  Log.ErrorDev(LogGroups.Fx, "[VfxSystem] Tried to play {0} effect, but guid was invalid", type.ToString());
                  return false;
                }
                
                if (!HasFxPoolForAsset(type, assetGuidHandle) && !TryLoadFxSynchronous(type, assetGuidHandle))
                {
                    Log.ErrorDev(LogGroups.Fx, "VfxSystem Failed launching {0}", assetGuidHandle);
                    return false;
                }

                if (TryGetFxInstanceFromPool(type, assetGuidHandle, out FxController instance))
                {
                    TrackFxInstance(instance, type, mode, assetGuidHandle, out handle);
                    instance.Spawn();
                    instance.SpawnSimFrame = this.simFrameServer;
                    instance.PredictionId = predictionId;
                    return true;
                }
                return false;
            }
            public bool TrySpawnFx<T>(FxAssetCategory type, Guid128Handle assetGuidHandle, FxDespawnMode mode, PredictionId predictionId, out FxHandle handle, out T typedInstance, bool isVisible = true) where T : FxController
            {
                // Both outs are reset first, so every false path leaves the handle invalid and the
                // instance null.
                handle = FxHandle.Invalid;
                typedInstance = null;
                if (!assetGuidHandle.IsValid)
                {
                  Log.ErrorDev(LogGroups.Fx, "[VfxSystem] Tried to play {0} effect, but guid was invalid", type.ToString());
                }
                else if (HasFxPoolForAsset(type, assetGuidHandle) || TryLoadFxSynchronous(type, assetGuidHandle))
                {
                    // If the pooled instance is not a T, it goes back to the pool untracked
                    // through ReleaseFxInstance and false is returned.
                    if (TryGetFxInstanceFromPool(type, assetGuidHandle, out FxController instance, isVisible))
                    {
                        typedInstance = instance as T;
                        if (typedInstance != null)
                        {
                            TrackFxInstance(instance, type, mode, assetGuidHandle, out handle);
                            typedInstance.Spawn(isVisible);
                            typedInstance.SpawnSimFrame = this.simFrameServer;
                            instance.PredictionId = predictionId;
                            return true;
                        }
                        else
                            ReleaseFxInstance(instance);
                    }
                    return false;
                }
                else
                {
                    // Reached when no pool exists and the synchronous load also fails.
                    Log.ErrorDev(LogGroups.Fx, "TrySpawnFx: VfxSystem Failed launching {0}", assetGuidHandle);
                }
                return false;
            }
            #endregion


            /// <summary>
            /// Tries three sources in order: the unit's own targeting asset, then the enemy tag for
            /// AI units, then the player tag for the local player. Every path uses ManualRelease,
            /// so the caller has to release the handle.
            /// </summary>
            public bool TrySpawnTargetingFx(WorldUnitController unitController, PredictionId predictionId, out FxHandle handle)
            {
                handle = FxHandle.Invalid;
                WorldUnitFxStateController targetUnitFxStateController = unitController.UnitFxStateController;
                if (targetUnitFxStateController != null)
                {
                    // The unit's asset reference is wrapped in a guid handle. If that handle is
                    // invalid, the code falls through to the tag defaults.
                    Guid128Handle assetGuidHandle = new(targetUnitFxStateController.AssetTargetingFx);
                    if (assetGuidHandle.IsValid
                    && TrySpawnFx(FxAssetCategory.Common, assetGuidHandle, FxDespawnMode.ManualRelease, predictionId, out handle, out FxTargetingController unitTargetingFx))
                    {
                        unitTargetingFx.BindEntityController(unitController, handle);
                        return true;
                    }
                }
                // The tag fallbacks pass PredictionId.Invalid instead of the caller's prediction
                // id.
                if (unitController is WorldAIUnitController
                && TrySpawnFx(FxAssetCategory.Common, FxAssetTag.EnemyAbilityTargeting, FxDespawnMode.ManualRelease, PredictionId.Invalid, out handle, out FxTargetingController enemyTargetingFx))
                {
                    enemyTargetingFx.BindEntityController(unitController, handle);
                    return true;
                }
                if (unitController is WorldLocalPlayerUnitController
                && TrySpawnFx(FxAssetCategory.Common, FxAssetTag.PlayerAbilityTargeting, FxDespawnMode.ManualRelease, PredictionId.Invalid, out handle, out FxTargetingController playerTargetingFx))
                {
                    playerTargetingFx.BindEntityController(unitController, handle);
                    return true;
                }
                // Unit controllers of any other type that have no targeting asset of their own get
                // no effect.
                return false;
            }
        }
    }
}

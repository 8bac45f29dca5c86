/*
 * Drives the party-voting visuals and the stage and world-change transitions of the visual effects
 * system. The core is a per-update state machine, VfxSystem_UpdateVotingSequence. It moves
 * vfxState.voteSequence from NotVoting through VotingStarted to an agreed state (waiting for the
 * server, or finishing on a beam timer) and then to VotingFinished, with VotingFailed resetting
 * it. At each step it starts, retargets or ends each party member's FxAnimatedInteraction beam
 * through the Start/End helpers. Event and world-state-change handlers lock and unlock movement,
 * toggle cutscene mode, hold or release scheduling waits for SystemId.VisualEffects, play portal
 * and stage outros, and move the sequence on from outside. All of these share state through
 * comps.vfxState: the vote sequence, the agreed target, the local player's voting target, and the
 * beam and outro timers.
 */
using System.Collections.Generic;
using FMODUnity;
using FixedPointy;
using Newtonsoft.Json.Linq;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using UnityEngine;
using Tayx.Graphy;
using UnityEngine.Assertions;
using LansaLix.UI;

namespace LansaLix
{
    public partial class VisualEffectsSystem : EcsSystem<VisualEffectsSystem.Components>
    {
        /// <summary>
        /// Advances vfxState.voteSequence by at most one state per call and then refreshes every
        /// party member's voting beam to match. changedVoteSequence is true only when this call
        /// moved the sequence itself: NotVoting to VotingStarted, VotingStarted to an agreed or
        /// ended state, or VotingAgreedFinishing to VotingFinished. The VotingFailed reset back to
        /// NotVoting leaves it false.
        /// </summary>
        private void VfxSystem_UpdateVotingSequence(VisualEffectsSystem.Components comps, out bool changedVoteSequence)
        {
            // Predicted world-state voting data, read by IsPartyVoting's counterpart below and by
            // the in-progress update; the agreed and finished updates ignore it.
            PlayerVotingDB.IReadonly playBackViews = comps.worldStateRoPredicted.GetPlayerVotingDBRo();
            // Drops cutscene mode for the whole party, unlocks movement and returns the sequence
            // to NotVoting, so a later update can detect a fresh vote.
            void OnEndVoting()
            {
                UpdateHandler_SetPlayerCutsceneMode(false, comps);
                comps.events.AddEvent(EventOnMovementUnlocked.Create());
                comps.vfxState.SetVotingSequence(State.VotingSequence.NotVoting);
            }
            
            // Mirrors each member's live vote. A member found in the voting DB who channels a
            // valid interactable gets a beam started or retargeted onto it. A member in the DB who
            // channels nothing has any existing beam ended. Members missing from the DB or without
            // a valid unit entity are left untouched.
            void UpdateInProgressVote()
            {
                foreach (var partyMember in comps.partySystemRo.Members)
                {
                    var partyMemberPlayerEntity = comps.unitCombatDbRo.GetEntityHandleByPlayerIdCharacterId(partyMember.playerId, partyMember.characterId);
                    if (!partyMemberPlayerEntity.IsValid)
                    {
                        continue;
                    }
            
                    var activeVotingFx = GetActiveInteractionFx(partyMemberPlayerEntity, FxAssetTag.PlayerVoting, comps);
                    
                    if (playBackViews.GetHasEntity(partyMemberPlayerEntity))
                    {
                        var remoteChannelingInteractable = playBackViews.GetChannelingGenericInteractable(partyMemberPlayerEntity);
                        if (remoteChannelingInteractable.IsValid)
                        {
                            // Restarting only when there is no beam or it points elsewhere keeps
                            // an unchanged vote from replaying its FX every update. With
                            // allowRestart left true, an existing instance is retargeted rather
                            // than a second one being spawned.
                            if (activeVotingFx == null || activeVotingFx.TargetedEntity != remoteChannelingInteractable)
                            {
                                var playerInteractableVotedOn = UpdateHandler_StartVotingInteractionFx(
                                    partyMemberPlayerEntity, 
                                    remoteChannelingInteractable, 
                                    FxAssetTag.PlayerVoting, 
                                    PredictionId.Invalid,
                                    comps,
                                    PredictionFlowType.RealNotPredicted);
                            }
                        }
                        else if(activeVotingFx != null)
                        {
                            UpdateHandler_EndVotingInteractionFx(partyMemberPlayerEntity, FxAssetTag.PlayerVoting, comps);
                        }
                    }
                }
            }

            // Ignores the voting DB and forces every valid member's beam onto
            // vfxState.agreedInteractableVotingTarget, so all beams converge on one target once
            // the vote is settled.
            void UpdateAgreedVote()
            {
                foreach (var partyMember in comps.partySystemRo.Members)
                {
                    var partyMemberPlayerEntity = comps.unitCombatDbRo.GetEntityHandleByPlayerIdCharacterId(partyMember.playerId, partyMember.characterId);
                    if (!partyMemberPlayerEntity.IsValid)
                    {
                        continue;
                    }

                    var activeVotingFx = GetActiveInteractionFx(partyMemberPlayerEntity, FxAssetTag.PlayerVoting, comps);
                    if (activeVotingFx == null || activeVotingFx.TargetedEntity != comps.vfxState.agreedInteractableVotingTarget)
                    {
                        var playerInteractableVotedOn = UpdateHandler_StartVotingInteractionFx(
                            partyMemberPlayerEntity, 
                            comps.vfxState.agreedInteractableVotingTarget, 
                            FxAssetTag.PlayerVoting, 
                            PredictionId.Invalid,
                            comps,
                            PredictionFlowType.RealNotPredicted);
                    }
                }
            }
            
            // Ends each valid member's active PlayerVoting beam; members without one are skipped.
            void UpdateFinishedVote()
            {
                foreach (var partyMember in comps.partySystemRo.Members)
                {
                    var partyMemberPlayerEntity = comps.unitCombatDbRo.GetEntityHandleByPlayerIdCharacterId(partyMember.playerId, partyMember.characterId);
                    if (partyMemberPlayerEntity.IsValid)
                    {
                        var activeVotingFx = GetActiveInteractionFx(partyMemberPlayerEntity, FxAssetTag.PlayerVoting, comps);
                        if (activeVotingFx != null)
                        {
                            UpdateHandler_EndVotingInteractionFx(partyMemberPlayerEntity, FxAssetTag.PlayerVoting, comps);
                        }
                    }
                }
            }
            
            changedVoteSequence = false;
            switch (comps.vfxState.voteSequence)
            {
                case State.VotingSequence.NotVoting:
                {
                    // A single party member channeling any interactable is enough to start the
                    // sequence.
                    if (UpdateHandler_IsPartyVoting(comps))
                    {
                        changedVoteSequence = true;
                        comps.vfxState.SetVotingSequence(State.VotingSequence.VotingStarted);
                        UpdateInProgressVote();
                    }
                    break;
                }
                case State.VotingSequence.VotingStarted:
                {
                    // Returns true at once if an agreed target is already stored; otherwise it
                    // compares every member's channel target with the local player's.
                    var votesAgree = UpdateHandler_DoPartyInteractableVotesAgree(comps, out var agreedVotingTarget);
                    if (votesAgree)
                    {
                        changedVoteSequence = true;
                        // Agreement on an invalid target means the local player and every member
                        // are channeling nothing, which happens when everyone has withdrawn. That
                        // ends the vote instead of locking anyone.
                        if (agreedVotingTarget.IsValid)
                        {
                            // Movement locked here is unlocked later by VotingAgreedFinishing
                            // expiry, by OnEndVoting or by HandleEventOnRunCreationFailed.
                            comps.events.AddEvent(EventOnMovementLocked.Create());
                            
                            InteractableHelper.TryGetVotingChoiceType(agreedVotingTarget, comps.interactableDbRo, comps.assetLibrary, out var votingChoiceType);
                            switch (votingChoiceType)
                            {
                                // JoinGame stays in VotingAgreedWaitingForServer until
                                // HandleEventSetGameState sees GameState.World and moves it to
                                // VotingAgreedFinishing.
                                case PartyVoteType.JoinGame:
                                {
                                    comps.vfxState.SetVotingSequence(State.VotingSequence.VotingAgreedWaitingForServer, agreedVotingTarget);
                                    break;
                                }
                                case PartyVoteType.GenericInteractableChoice:
                                {
                                    // Interactables that carry a game-state transition wait for
                                    // the server like JoinGame; others finish locally once the
                                    // beam timer expires.
                                    bool generateGameStateChange = InteractableHelper.HasGameStateTransition(agreedVotingTarget, comps.interactableDbRo, comps.assetLibrary);
                                    if (generateGameStateChange)
                                    {
                                        comps.vfxState.SetVotingSequence(State.VotingSequence.VotingAgreedWaitingForServer, agreedVotingTarget);
                                    }
                                    else
                                    {
                                        comps.vfxState.SetVotingSequence(State.VotingSequence.VotingAgreedFinishing, agreedVotingTarget);
                                    }
                                    break;
                                }
                                case PartyVoteType.StartBattle:
                                {
                                    // Stores the server simulation frame of the most recent combat
                                    // vote in vfxState.
                                    comps.vfxState.simFrameLastCombatVote = comps.simFrameServer;
                                    comps.vfxState.SetVotingSequence(State.VotingSequence.VotingAgreedFinishing, agreedVotingTarget);
                                    break;
                                }
                                default:
                                {
                                    comps.vfxState.SetVotingSequence(State.VotingSequence.VotingAgreedFinishing, agreedVotingTarget);
                                    break;
                                }
                            }
                            // Runs after the state change in every branch above, pulling all beams
                            // onto the agreed target stored in vfxState.
                            UpdateAgreedVote();
                        }
                        else
                        {
                            OnEndVoting();
                            UpdateFinishedVote();
                        }
                    }
                    else
                    {
                        // Not yet unanimous, so the beams keep tracking each member's current
                        // choice.
                        UpdateInProgressVote();
                    }
                    break;
                }
                case State.VotingSequence.VotingAgreedWaitingForServer:
                {
                    // Holds the beams on the agreed target every update while the server answer is
                    // pending; nothing in this switch leaves this state.
                    UpdateAgreedVote();
                    break;
                }
                case State.VotingSequence.VotingAgreedFinishing:
                {
                    // Until partyVoteBeamTimer expires, the beams stay locked on the agreed
                    // target. On expiry, movement is unlocked, the sequence becomes VotingFinished
                    // and every beam is ended, all in the same update.
                    bool expired = comps.vfxState.partyVoteBeamTimer.IsTimerExpired();
                    if (expired)
                    {
                        changedVoteSequence = true;
                        comps.events.AddEvent(EventOnMovementUnlocked.Create());
                        comps.vfxState.SetVotingSequence(State.VotingSequence.VotingFinished);
                        UpdateFinishedVote();
                    }
                    else
                    {
                        UpdateAgreedVote();
                    }
                    break;
                }
                // Set by HandleEventOnRunCreationFailed. It resets to NotVoting and clears the
                // beams, without reporting a change through changedVoteSequence.
                case State.VotingSequence.VotingFailed:
                {
                    OnEndVoting();
                    UpdateFinishedVote();
                    break;
                }
                // No work and no transition here, so VotingFinished persists until something
                // outside this method sets a new sequence.
                case State.VotingSequence.VotingFinished:
                {
                    break;
                }
            }
        }
        
        /// <summary>
        /// True as soon as any party member with a valid unit channels an interactable, and false
        /// for an empty party. It does not check GetHasEntity first; it compares against
        /// EntityHandle.InvalidEntity instead.
        /// </summary>
        private bool UpdateHandler_IsPartyVoting(VisualEffectsSystem.Components comps)
        {
            PlayerVotingDB.IReadonly playBackViews = comps.worldStateRoPredicted.GetPlayerVotingDBRo();
            foreach (var partyMember in comps.partySystemRo.Members)
            {
                var partyMemberPlayerEntity = comps.unitCombatDbRo.GetEntityHandleByPlayerIdCharacterId(partyMember.playerId, partyMember.characterId);
                if (partyMemberPlayerEntity.IsValid)
                {
                    var remoteChannelingInteractable = playBackViews.GetChannelingGenericInteractable(partyMemberPlayerEntity);
                    if (remoteChannelingInteractable != EntityHandle.InvalidEntity)
                    {
                        return true;
                    }
                }
            }
            
            return false;
        }
        
        
        /// <summary>
        /// Unanimity check. For example, if the local player channels portal P and the members
        /// channel P, P and P, the result is true with target P. If one member channels Q, or
        /// channels nothing while the local player channels P, the result is false. If the local
        /// player is missing from the voting DB, the result is false whatever the members hold.
        /// </summary>
        private bool UpdateHandler_DoPartyInteractableVotesAgree(VisualEffectsSystem.Components comps, out EntityHandle agreedVotingTarget)
        {
            agreedVotingTarget = EntityHandle.InvalidEntity;
            
            // Once an agreed target is stored, agreement sticks without re-reading anyone's vote.
            if (comps.vfxState.agreedInteractableVotingTarget.IsValid)
            {
                agreedVotingTarget = comps.vfxState.agreedInteractableVotingTarget;
                return true;
            }
            
            PlayerVotingDB.IReadonly playBackViews = comps.worldStateRoPredicted.GetPlayerVotingDBRo();
            var localPlayerEntity = comps.networkSystemRo.LocalEntityHandleInWorld;
            
            // NOTE: Using LOCAL Player's vote values instead of server data,
            // because we're using predicted data and in some situations, the client data can get ahead
            if (playBackViews.GetHasEntity(localPlayerEntity))
            {
                var localChannelingInteractable = playBackViews.GetChannelingGenericInteractable(localPlayerEntity);
                foreach (var partyMember in comps.partySystemRo.Members)
                {
                    var partyMemberPlayerEntity = comps.unitCombatDbRo.GetEntityHandleByPlayerIdCharacterId(partyMember.playerId, partyMember.characterId);
                    if (!partyMemberPlayerEntity.IsValid)
                    {
                        continue;
                    }

                    var remoteChannelingInteractable = playBackViews.GetChannelingGenericInteractable(partyMemberPlayerEntity);
                    // Members without a valid unit entity are skipped above, so they cannot block
                    // agreement.
                    if (remoteChannelingInteractable != localChannelingInteractable)
                    {
                        // Failed!
                        return false;
                    }
                }
                agreedVotingTarget = localChannelingInteractable;
                return true;
            }            
            
            return false;
        }
        
        /// <summary>
        /// Points a player's interaction FX of the given tag at an interactable and returns that
        /// instance. It spawns a new FxAnimatedInteraction when none is active. It returns null
        /// when the player has no WorldUnitController or the spawn fails. With allowRestart false,
        /// an existing instance is returned untouched, keeping its old target.
        /// </summary>
        private FxAnimatedInteraction UpdateHandler_StartVotingInteractionFx(
            EntityHandle playerEntity, 
            EntityHandle interactableEntity, 
            FxAssetTag assetTag,
            PredictionId predictionId,
            VisualEffectsSystem.Components comps,
            PredictionFlowType predictionFlow = PredictionFlowType.RealNotPredicted,
            bool allowRestart = true)
        {
            // Recorded before the controller check, so the local player's chosen target is kept
            // even when no unit controller exists. The portal outro and the new-run vote handling
            // read it later.
            if (playerEntity == comps.networkSystemRo.LocalEntityHandleInWorld)
            {
                comps.vfxState.localPlayerVotingTargetEntity = interactableEntity;   
            }
            
            WorldUnitController unitController = comps.entitiesSystem.GetWorldUnitController(playerEntity);
            if (unitController == null)
            {
                return null;
            }
            
            var votingFxComponent = GetActiveInteractionFx(playerEntity, assetTag, comps);
            if (votingFxComponent != null)
            {
                if (allowRestart == false)
                {
                    return votingFxComponent;
                }
            }
            else
            {
                // New instances are spawned with ManualRelease and bound to the player's unit
                // controller, which is the binding GetActiveInteractionFx enumerates by.
                if (comps.vfxState.TrySpawnFx<FxAnimatedInteraction>(
                    FxAssetCategory.Common,
                    assetTag,
                    FxDespawnMode.ManualRelease,
                    predictionId,
                    out var interactionFxHandle,
                    out var interactionFx))
                {
                    votingFxComponent = interactionFx;
                    votingFxComponent.BindEntityController(unitController, interactionFxHandle);
                }
            }
            
            // Reached both for a reused instance (allowRestart true) and for a freshly spawned
            // one, so despawn mode and prediction flow are reapplied either way.
            if (votingFxComponent != null)
            {
                votingFxComponent.DespawnMode = FxDespawnMode.ManualRelease;
                votingFxComponent.PredictionFlowType = predictionFlow;
                
                // Clears this player's targeted highlight on the previous target before
                // retargeting, so an old interactable is not left marked.
                if (votingFxComponent.TargetedEntity != EntityHandle.InvalidEntity)
                {
                    if (comps.viewersDb.TryGetViewer(votingFxComponent.TargetedEntity, out IDataViewerInteractable currentVotingTarget))
                    {
                        currentVotingTarget.SetVisualOverrideStateTargeted(unitController.EntityHandle, false);   
                    }
                }

                // Falls back to EntityType.Interactable when the entity is not in the entity DB.
                var interactableEntityType = EntityType.Interactable;
                if (comps.entityDbRo.GetHasEntity(interactableEntity))
                {
                    interactableEntityType = comps.entityDbRo.GetEntityType(interactableEntity, true);
                }
                var interactionDistance = InteractableHelper.GetInteractionDistance(interactableEntity, interactableEntityType, false, comps.worldStateRo, comps.assetLibrary);
                // The fixed-point interaction distance is converted to float for the FX component.
                votingFxComponent.InteractionDistance =  interactionDistance.ToFloat();

                votingFxComponent.TargetedEntity = interactableEntity;
                if (comps.viewersDb.TryGetViewer(interactableEntity, out IDataViewerInteractable newVotingTarget))
                {
                    newVotingTarget.SetVisualOverrideStateTargeted(unitController.EntityHandle, true);
                }
            
                // The target point is the viewer's VotingTarget constraint node if it has one;
                // otherwise it is the entity's world position raised 0.75 on Y, for example (2, 0,
                // 5) becomes (2, 0.75, 5). If the interactable has no transform viewer,
                // BindTargetingParams is not called at all.
                Vector3 targetPosition = Vector3.zero;
                
                if (comps.viewersDb.TryGetViewer(interactableEntity, out IDataViewerEntityTransform transformViewer))
                {
                    if (transformViewer.TryGetFxConstraintLocation(FxConstraintLocationOption.VotingTarget, out var locationNode))
                    {
                        targetPosition = locationNode.position;
                    }
                    else
                    {
                        targetPosition = transformViewer.GetEntityWorldPosition().ToVector3() + new Vector3(0f, 0.75f, 0f);
                    }
                    
                    votingFxComponent.BindTargetingParams(Vector3.zero, targetPosition);
                }
                
                // Play is issued on every start and every retarget, not only on spawn.
                votingFxComponent.Play();
            }
            return votingFxComponent;
        }

        /// <summary>
        /// Ends a player's active FX of the given tag by clearing the target's highlight and then
        /// either stopping it outright or killing it with StopEmitting. The second option lets live
        /// particles finish. It acts only when the FX has a valid TargetedEntity. Callers in this
        /// file use the default endImmediately false.
        /// </summary>
        private void UpdateHandler_EndVotingInteractionFx(EntityHandle playerEntity, FxAssetTag assetTag, VisualEffectsSystem.Components comps, bool endImmediately = false)
        {
            var votingFxComponent = GetActiveInteractionFx(playerEntity, assetTag, comps);
            if (votingFxComponent != null)
            {
                if (votingFxComponent.TargetedEntity.IsValid)
                {
                    if (comps.viewersDb.TryGetViewer(votingFxComponent.TargetedEntity, out IDataViewerInteractable interactableViewer))
                    {
                        interactableViewer.SetVisualOverrideStateTargeted(playerEntity, false);
                    }
                    
                    if (endImmediately)
                    {
                        votingFxComponent.Stop();
                    }
                    else
                    {
                        votingFxComponent.Kill(ParticleSystemStopBehavior.StopEmitting);
                    }
                }
            }
        }

        /// <summary>
        /// For each party member that resolves to a player-unit viewer, sets CutsceneMode and
        /// re-applies the unit's current world position, converted to fixed point, through
        /// SetUnitWorldPositionForCutscene. Each change is logged.
        /// </summary>
        private void UpdateHandler_SetPlayerCutsceneMode(bool isActive, VisualEffectsSystem.Components comps)
        {
            // Set cutscene mode on all party member player units
            foreach (var partyMember in comps.partySystemRo.Members)
            {
                var partyMemberPlayerEntity = comps.unitCombatDbRo.GetEntityHandleByPlayerIdCharacterId(partyMember.playerId, partyMember.characterId);
                if (comps.viewersDb.TryGetViewer(partyMemberPlayerEntity, out IDataViewerUnitPlayer playerUnit))
                {
                    playerUnit.CutsceneMode = isActive;
                    playerUnit.SetUnitWorldPositionForCutscene(playerUnit.GetEntityWorldPosition().ToFixVec2(), false);

                    Log.Info(LogGroups.Gameflow, $"[VfxSystem] PlayerUnit OutroFX - Setting cutscene mode ({isActive}): {playerUnit.EntityHandle} [{playerUnit.DebugNetworkType}]");
                }
            }
        }
        
        /// <summary>
        /// Spawns beams for party members whose vote is already recorded in comps.playerVotingDbRo
        /// rather than the predicted voting DB. It passes allowRestart false, so a member whose
        /// existing beam points elsewhere is logged but keeps the old target. In practice only
        /// members with no beam gain one. It does nothing outside a party.
        /// </summary>
        private void UpdateHandler_TryAttachVotingInteractionFxFromPartySystem(VisualEffectsSystem.Components comps)
        {
            if (comps.partySystemRo.IsInParty() == false)
            {
                return;
            }

            foreach (var partyMember in comps.partySystemRo.Members)
            {
                var partyMemberPlayerEntity = comps.unitCombatDbRo.GetEntityHandleByPlayerIdCharacterId(partyMember.playerId, partyMember.characterId);
                if (comps.playerVotingDbRo.GetHasEntity(partyMemberPlayerEntity))
                {
                    var remoteChannelingInteractable = comps.playerVotingDbRo.GetChannelingGenericInteractable(partyMemberPlayerEntity);
                    if (remoteChannelingInteractable != EntityHandle.InvalidEntity)
                    {
                        var activeVotingFx = GetActiveInteractionFx(partyMemberPlayerEntity, FxAssetTag.PlayerVoting, comps);
                        if (activeVotingFx == null || activeVotingFx.TargetedEntity != remoteChannelingInteractable)
                        {
                            Log.Info(LogGroups.Voting, $"[VfxSystem] Syncing voting visuals for PartySystem - (player: {partyMemberPlayerEntity}) (target: {remoteChannelingInteractable})");
                            
                            UpdateHandler_StartVotingInteractionFx(
                                partyMemberPlayerEntity, 
                                remoteChannelingInteractable, 
                                FxAssetTag.PlayerVoting, 
                                PredictionId.Invalid,
                                comps,
                                PredictionFlowType.RealNotPredicted,
                                false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first active FxAnimatedInteraction bound to playerEntity whose AssetTag
        /// matches, or null; the enumerator is disposed by the using declaration on every return
        /// path.
        /// </summary>
        private FxAnimatedInteraction GetActiveInteractionFx(EntityHandle playerEntity, FxAssetTag assetTag, VisualEffectsSystem.Components comps)
        {
            using var interactionFxEnumerator = comps.vfxState.GetActiveFxInstancesEnumerator<FxAnimatedInteraction>();
            while (interactionFxEnumerator.MoveNext(playerEntity))
            {
                var current = interactionFxEnumerator.Current;
                if (current.AssetTag == assetTag)
                {
                    return current;
                }
            }
            return null;
        }

        
        /// <summary>
        /// Removes every interaction FX bound to one unit, each through
        /// UpdateHandler_RemoveInteractionFxInstance with that unit's handle.
        /// </summary>
        private static void UpdateHandler_RemoveAllInteractionFx(EntityHandle unitHandle, VisualEffectsSystem.Components comps)
        {
            using var interactionFxEnumerator = comps.vfxState.GetActiveFxInstancesEnumerator<FxAnimatedInteraction>();
            while (interactionFxEnumerator.MoveNext(unitHandle))
            {
                UpdateHandler_RemoveInteractionFxInstance(unitHandle, interactionFxEnumerator.Current, comps);
            }
        }

        /// <summary>
        /// Removes every active interaction FX of any unit, passing each instance's
        /// BoundViewerEntityHandle so the right player's highlight is cleared.
        /// </summary>
        private static void UpdateHandler_RemoveAllInteractionFx(VisualEffectsSystem.Components comps)
        {
            using var interactionFxEnumerator = comps.vfxState.GetActiveFxInstancesEnumerator<FxAnimatedInteraction>();
            while (interactionFxEnumerator.MoveNext())
            {
                UpdateHandler_RemoveInteractionFxInstance(interactionFxEnumerator.Current.BoundViewerEntityHandle, interactionFxEnumerator.Current, comps);
            }
        }

        /// <summary>
        /// Clears the unit's targeted highlight and then despawns the instance at once when
        /// removeImmediately is set, or kills it with StopEmitting otherwise. Instances without a
        /// valid TargetedEntity are left alone.
        /// </summary>
        public static void UpdateHandler_RemoveInteractionFxInstance(EntityHandle unitHandle, FxAnimatedInteraction instance, VisualEffectsSystem.Components comps, bool removeImmediately = false)
        {
            if (instance.TargetedEntity.IsValid)
            {
                if (comps.viewersDb.TryGetViewer(instance.TargetedEntity, out IDataViewerInteractable interactableViewer))
                {
                    interactableViewer.SetVisualOverrideStateTargeted(unitHandle, false);
                }

                if (removeImmediately)
                {
                    instance.Despawn(true);
                }
                else
                {
                    instance.Kill(ParticleSystemStopBehavior.StopEmitting);
                }
            }
        }

        /// <summary>
        /// Reacts only when the chosen interactable carries a game-state transition. In that case
        /// it locks movement and has scheduling hold world changes for the visual effects system;
        /// choices without a transition produce no effect here.
        /// </summary>
        private void HandleWscGenericInteractableChoiceFinished(WorldStateChangeGenericInteractableChoiceFinished wsc, VisualEffectsSystem.Components comps)
        {
            bool generateGameStateChange = InteractableHelper.HasGameStateTransition(wsc.InteractableVotedOn, comps.interactableDbRo, comps.assetLibrary);
            if (generateGameStateChange)
            {
                Log.Info(LogGroups.Voting, $"[VfxSystem] WorldStateChangeGenericInteractableChoiceFinished - Interactable with GameState transition: {wsc.InteractableVotedOn}");
                comps.events.AddEvent(EventOnMovementLocked.Create());
                comps.scheduling.RequestWorldChangeWaitForSystem(SystemId.VisualEffects, true);

            }
        }

        /// <summary>
        /// Only the local player's finished new-run vote triggers the portal presentation, the
        /// movement lock and the world-change wait.
        /// </summary>
        private void HandleWscNewRunVoteFinished(WorldStateChangeNewRunVoteFinished wsc, VisualEffectsSystem.Components comps)
        {
            if (wsc.PlayerHandle != comps.networkSystemRo.LocalEntityHandleInWorld)
            {
                // Early out if we aren't the local player
                return;
            }

            Log.Info(LogGroups.Voting, $"[VfxSystem] WorldStateChangeNewRunVoteFinished - Local Player: {wsc.PlayerHandle}");
            comps.events.AddEvent(EventOnMovementLocked.Create());
            comps.scheduling.RequestWorldChangeWaitForSystem(SystemId.VisualEffects, true);

            // If TryGetViewers fails, the lock and wait above stay in place without any portal
            // updates.
            if (comps.viewersDb.TryGetViewers(out IList<IDataViewerInteractable> tempListViews))
            {
                foreach (var viewer in tempListViews)
                {
                    // Only interactable controllers with a portal extension are touched; each is
                    // first forced back to the idle visual state if it is not already idle.
                    if (viewer is WorldInteractableController ic && ic.InteractableControllerExtension is InteractableControllerExtensionPortal icePortal)
                    {
                        if (ic.InteractableFxStateController != null && ic.InteractableFxStateController.IsFxStateActive(InteractableSystem.IDLE_STATE) == false)
                        {
                            ic.SetVisualOverrideState(InteractableSystem.IDLE_STATE);
                        }

                        // The portal the local player voted for is activated and given the
                        // decoration FX position used later by the world-change outro. Every other
                        // portal loses its highlight and is shown closed.
                        if (viewer.EntityHandle == comps.vfxState.localPlayerVotingTargetEntity)
                        {
                            ic.SetVisualOverrideStateActivated(true);
                            if (UpdateHandler_TryGetPortalDecorationFxPosition(comps, out Vector3 fxPos))
                            {
                                icePortal.SetPortalOpenedFxPosition(fxPos);
                            }
                        }
                        else
                        {
                            ic.InteractableFxStateController?.SetHighlight(false);
                            ic.SetVisualOverrideStateClosed(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Undoes the vote commitment. It unlocks movement, releases the world-change wait, drops
        /// cutscene mode and clears portal visual overrides. It sets VotingFailed so the next
        /// sequence update resets to NotVoting and ends every beam.
        /// </summary>
        private void HandleEventOnRunCreationFailed(EventOnRunCreationFailed ev, bool wasQueued, Components comps)
        {
            comps.events.AddEvent(EventOnMovementUnlocked.Create());
            comps.scheduling.RequestWorldChangeWaitForSystem(SystemId.VisualEffects, false);
            
            UpdateHandler_SetPlayerCutsceneMode(false, comps);
            
            comps.vfxState.SetVotingSequence(State.VotingSequence.VotingFailed);

            if (comps.viewersDb.TryGetViewers(out IList<IDataViewerInteractable> tempListViews))
            {
                foreach (var viewer in tempListViews)
                {
                    if (viewer is WorldInteractableController ic && ic.InteractableControllerExtension is InteractableControllerExtensionPortal icePortal)
                    {
                        ic.ClearVisualOverrideState();
                    }
                }
            }
        }
        
        /// <summary>
        /// Acts only when switching to GameState.World. It starts the world-change outro and its
        /// timer, moves a JoinGame-style vote out of waiting into finishing with the stored agreed
        /// target, and clears abilities on every non-null unit controller.
        /// </summary>
        private void HandleEventSetGameState(EventSetGameState ev, bool wasQueued, Components comps)
        {
            // We need to play the outro based on the state before we switch from Camp -> World.
            if (ev.GameStateAndParams.gameState == GameState.World)
            {
                comps.events.AddEvent(EventDeactivateNpcDialogueCamera.Create());
                VfxSystemMode_OnWorldChangeOutroBegin(comps);
                comps.vfxState.gameStateChangeOutroTimer.StartTimer(8f);
                if (comps.vfxState.IsCurrentVotingSequence(State.VotingSequence.VotingAgreedWaitingForServer))
                {
                    Log.Info( LogGroups.Voting, "[VfxSystem] EventSetGameState - GameState.World");
                    comps.vfxState.SetVotingSequence(State.VotingSequence.VotingAgreedFinishing, comps.vfxState.agreedInteractableVotingTarget);
                }

                foreach (var keyValuePair in comps.entitiesSystem.WorldUnitControllers)
                {
                    if (keyValuePair.Value != null)
                    {
                        keyValuePair.Value.ClearAbilities();
                    }
                }
            }
        }
        
        /// <summary>
        /// Spawns the portal outro FX on the local player's voting target. This happens only when
        /// that target is a WorldInteractableController with a portal extension and an FX state
        /// controller. The FX spans from the controller's transform position to the portal-opened
        /// position set during the new-run vote, auto-releases and is given a 7.6f kill timer.
        /// </summary>
        private void UpdateHandler_TriggerWorldChangeOutro(VisualEffectsSystem.Components comps)
        {
            if (comps.viewersDb.TryGetViewer(comps.vfxState.localPlayerVotingTargetEntity, out IDataViewerInteractable interactableViewer))
            {
                if (interactableViewer is WorldInteractableController icc)
                {
                    icc.InteractableFxStateController?.SetHighlight(false);
                    if (icc.InteractableControllerExtension is InteractableControllerExtensionPortal icepOld)
                    {
                        var ifsc = icc.InteractableFxStateController;
                        if (ifsc != null && comps.vfxState.TrySpawnFx<FxOutroWorldPortal>(FxAssetCategory.Temporary, ifsc.AssetGuidOutroFx, FxDespawnMode.AutoRelease, PredictionId.Invalid, out var fxHandleNew, out var fxInstanceNew))
                        {
                            fxInstanceNew.BindEntityController(icc, fxHandleNew);
                            fxInstanceNew.BindTargetingParams(icc.transform.position, icepOld.PortalOpenedFxPosition);
                            fxInstanceNew.SetFxPositionPortalOpened(icepOld.PortalOpenedFxPosition);
                            fxInstanceNew.SetKillTimer(7.6f);
                            fxInstanceNew.Play();
                        }
                    }
                }
            }
        }
        
        // Responds to server taking us into a new stage after voting together.
        private void HandleWscStageChanged(WorldStateChangeStageChanged wsc, VisualEffectsSystem.Components comps)
        {
            // NOTE: WorldStateChangeStageChanged is NOT predicted and instead latency compensated
            if (!wsc.IsFromVote) 
                return;
            
            // Cutscene mode goes on for the whole party before the stage outro starts.
            UpdateHandler_SetPlayerCutsceneMode(true, comps);
            
            // Despawn all enemy units
            using var enemyOutroEnumerator = comps.vfxState.GetActiveFxInstancesEnumerator<FxOutroUnitEnemy>();
            // Active enemy outro FX are despawned immediately rather than allowed to finish.
            while (enemyOutroEnumerator.MoveNext())
            {
                enemyOutroEnumerator.Current.Despawn(true);
            }

            VfxSystemMode_OnStageChangeOutroBegin(comps);
            comps.vfxState.gameStateChangeOutroTimer.StartTimer(10f);
            // The stage-change wait stays held for the visual effects system until something
            // releases it with false.
            comps.scheduling.RequestStageChangeWaitForSystem(SystemId.VisualEffects, true);
        }

        /// <summary>
        /// Closes a stage change: cutscene mode off for the party, environmental FX pools rebuilt
        /// for the new stage's biome, then all players respawned.
        /// </summary>
        private void HandleEventOnStageChangedDoneWaiting(EventOnStageChangedDoneWaiting ev, bool wasQueued, VisualEffectsSystem.Components comps)
        {
            UpdateHandler_SetPlayerCutsceneMode(false, comps);
            
            var biomeType = WorldGenerationHelper.GetCurrentBiomeType(comps.worldGenerationDbRo, comps.assetLibrary);
            RegenerateVfxStateEnvironmentalAssetPools(comps, biomeType);
            UpdateHandler_RespawnAllPlayers(comps);
        }
        
        /// <summary>
        /// Handles only leaving narrative stage mode. A non-local player simply replays the respawn
        /// animation. The local player enters cutscene mode and holds the stage-change wait. An
        /// instant full-screen loading task then defers a callback that undoes all of this and
        /// clears narrative mode.
        /// </summary>
        private void HandleWscSetNarrativeStageMode(WorldStateChangeSetNarrativeStageMode wsc, VisualEffectsSystem.Components comps)
        {
            if (wsc.InNarrativeStageMode)
            {
                // We only don't want to play fx when going out of NarrativeStageMode
                return;
            }
            
            if (comps.viewersDb.TryGetViewer(wsc.PlayerHandle, out IDataViewerUnitPlayer playerViewer) == false)
            {
                return;
            }

            if (wsc.PlayerHandle != comps.networkSystemRo.LocalEntityHandleInWorld)
            {
                PlayRespawnAnimation(playerViewer);
                return;
            }
            
            playerViewer.CutsceneMode = true;
            comps.scheduling.RequestStageChangeWaitForSystem(SystemId.VisualEffects, true);
            
            // The deferred callback takes its comps as a parameter when it runs, while
            // playerViewer is captured from this call.
            DeferredCallbacks<VisualEffectsSystem.Components> deferredCallbacks = comps.vfxState.DeferredCallbacks;
            comps.screenSystem.LoadingQueue.AddTask(new LoadInstantly(LoadingScreen.DisplayStyle.FullScreen, LoadingScreen.Tags.GameStateTransition,
                () =>
                {
                    deferredCallbacks.AddCallback((comps) =>
                    {
                        // Ends the local cutscene, replays the respawn, releases the stage-change
                        // wait, unlocks movement, re-enables input, and finally un-hides other
                        // units through SetNarrativeStageMode(false).
                        if (playerViewer != null)
                        {
                            playerViewer.CutsceneMode = false;
                            PlayRespawnAnimation(playerViewer);
                        }

                        comps.scheduling.RequestStageChangeWaitForSystem(SystemId.VisualEffects, false);
                        comps.events.AddEvent(EventOnMovementUnlocked.Create());
                        comps.events.AddEvent(EventRequestInputEnabled.Create(true));
                        SetNarrativeStageMode(false, comps);
                    });
                }));
        }
        
        /// <summary>
        /// Only entering narrative stage mode is handled here; leaving is finished by the deferred
        /// callback in HandleWscSetNarrativeStageMode.
        /// </summary>
        private void HandleEventSetNarrativeStageMode(EventSetNarrativeStageMode eventSetNarrativeStageMode, bool wasQueued, VisualEffectsSystem.Components comps)
        {
            if (eventSetNarrativeStageMode.WorldStateChange.InNarrativeStageMode)
            {
                // We only need to listen for going INTO NarrativeStageMode
                SetNarrativeStageMode(true, comps);   
            }
        }

        /// <summary>
        /// Stores the mode and sets HiddenBecauseLocalPlayerIsInNarrativeStage on every unit
        /// controller. For example, with three controllers of which one is the local player's,
        /// passing true hides the other two, and passing false un-hides all three.
        /// </summary>
        private void SetNarrativeStageMode(bool inNarrativeStageMode, VisualEffectsSystem.Components comps)
        {
            comps.vfxState.InNarrativeStageMode = inNarrativeStageMode;

            foreach (var unitControllerKey in comps.entitiesSystem.WorldUnitControllers)
            {
                var unitEntity = unitControllerKey.Key;
                
                WorldUnitController workUnitController = unitControllerKey.Value;
                workUnitController.HiddenBecauseLocalPlayerIsInNarrativeStage =
                    comps.vfxState.InNarrativeStageMode && unitEntity != comps.networkSystemRo.LocalEntityHandleInWorld;
            }
        }

        /// <summary>
        /// Respawns the viewer's FX state controller and hides it again, logging the player; a
        /// viewer without an FX state controller is ignored.
        /// </summary>
        private void PlayRespawnAnimation(IDataViewerUnitPlayer playerViewer)
        {
            WorldUnitFxStateController playerUnitController = playerViewer.UnitFxStateController;
            if (playerUnitController != null)
            {
                Log.Info(LogGroups.Gameflow, $"[VfxSystem] PlayerUnit OutroFX - Respawning player: {playerUnitController.EntityHandle} [{playerViewer.DebugNetworkType}]");
                playerUnitController.Respawn();
                
                // Hiding here because most of the time the player is rendered by the time we get here via despawn/respawn.
                playerUnitController.SetVisible(false);
            }
        }
    }
}

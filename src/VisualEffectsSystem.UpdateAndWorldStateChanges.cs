using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using LansaLix.ReplaySystem;
using UnityEngine;
using static UnityEngine.Object;
#if LANSALIX_DEBUG
using static LansaLix.UnityUtil;
#endif

namespace LansaLix
{
    public partial class VisualEffectsSystem : EcsSystem<VisualEffectsSystem.Components>
    {
        public override void Update(Components comps, GameState gameState)
        {
            switch (gameState)
            {
                case GameState.MainMenuTransitionIn:
                case GameState.MainMenu:
                case GameState.MainMenuTransitionOut:
                case GameState.CreditsTransitionIn:
                case GameState.Credits:
                case GameState.CreditsTransitionOut:
                    {
                        comps.vfxState.DeferredCallbacks.InvokeAll(comps);
                        comps.vfxState.eventHandlers.DiscardEvents(comps.events);
                        return;
                    }

                case GameState.WorldTransitionIn:
                    {
                        comps.vfxState.DeferredCallbacks.InvokeAll(comps);
                        UpdateEventHandler_WhileInitializing(comps);
                        return;
                    }

                case GameState.World:
                    {
                        comps.vfxState.DeferredCallbacks.InvokeAll(comps);
                        var updateMode = comps.vfxState.updateMode;
                        switch (updateMode)
                        {
                            case State.UpdateMode.Initializing:
                            {
                                UpdateEventHandler_WhileInitializing(comps);
                                if (comps.networkSystemRo.LocalEntityHandleInWorld.IsValid &&
                                    comps.networkSystemRo.FullySynced &&
                                    comps.sceneSystem.IsSceneLoaded("World")
                                )
                                {
                                    VfxSystemMode_OnInitializeWorldGenerateAssetPools(comps);
                                    return;
                                }

                                break;
                            }

                            case State.UpdateMode.Loading:
                            {
                                // The intent is to avoid switching over to State.UpdateMode.Gameplay
                                // if the loading screen is currently active in case WorldTransition-
                                // related assets still need to finish loading.
                                if (comps.screenSystem.IsScreenOpenAndVisible(ScreenName.Loading, out _))
                                {
                                    UpdateEventHandler_WhileInitializing(comps);
                                    return;
                                }

                                VfxSystem_HandleWorldStateChanges(comps, out _);
                                comps.vfxState.eventHandlers.HandleEvents(comps.events, comps);

                                VfxSystemMode_OnReadyForWorldGameplay(comps);
                                return;
                            }

                            case State.UpdateMode.Gameplay:
                            {
                                VfxSystem_HandleWorldStateChanges(comps, out var didChangeUpdateMode);
                                if (didChangeUpdateMode)
                                {
                                    comps.vfxState.eventHandlers.HandleEvents(comps.events, comps);
                                    break;
                                }

                                comps.vfxState.eventHandlers.HandleEvents(comps.events, comps);
                                VfxSystem_UpdateFxEnvironmental(comps);
                                VfxSystem_UpdateFxControllerInstances(comps);
                                VfxSystem_UpdateWorldEntityFxControllerInstances(comps);
                                VfxSystem_UpdateUnitWeaponVisibility(comps);
                                VfxSystem_UpdateVoting(comps);
                                break;
                            }

                            case State.UpdateMode.WaitingForWorldChangeOutro:
                            {
                                comps.vfxState.eventHandlers.HandleEvents(comps.events, comps);
                                VfxSystem_UpdateFxControllerInstances(comps);
                                VfxSystem_UpdateWorldEntityFxControllerInstances(comps);
                                VfxSystem_UpdateUnitWeaponVisibility(comps);
                                VfxSystem_UpdateVoting_WorldChangeOutro(comps, out var isCompleted);
                                if (isCompleted)
                                {
                                    comps.vfxState.SetVotingSequence(State.VotingSequence.NotVoting);
                                    VfxSystemMode_OnWorldChangeOutroEnd(comps);
                                }

                                break;
                            }

                            case State.UpdateMode.WaitingForStageChangeOutro:
                            {
                                comps.vfxState.eventHandlers.HandleEvents(comps.events, comps);
                                VfxSystem_UpdateFxControllerInstances(comps);
                                VfxSystem_UpdateWorldEntityFxControllerInstances(comps);
                                VfxSystem_UpdateUnitWeaponVisibility(comps);
                                VfxSystem_UpdateVoting_StageChangeOutro(comps, out var isCompleted);
                                if (isCompleted)
                                {
                                    comps.vfxState.SetVotingSequence(State.VotingSequence.NotVoting);
                                    VfxSystemMode_OnStageChangeOutroEnd(comps);
                                }

                                break;
                            }

                            case State.UpdateMode.WaitingForEndRunOutro:
                            {
                                comps.vfxState.eventHandlers.HandleEvents(comps.events, comps);
                                VfxSystem_UpdateFxEnvironmental(comps);
                                VfxSystem_UpdateFxControllerInstances(comps);
                                VfxSystem_UpdateWorldEntityFxControllerInstances(comps);
                                VfxSystem_ProcessEndRunOutro(comps);
                                break;
                            }

                            case State.UpdateMode.Idle:
                            {
                                comps.vfxState.eventHandlers.HandleEvents(comps.events, comps);
                                VfxSystem_UpdateFxEnvironmental(comps);
                                VfxSystem_UpdateFxControllerInstances(comps);
                                VfxSystem_UpdateWorldEntityFxControllerInstances(comps);
                                break;
                            }
                        }

                        break;
                    }

                case GameState.EndRun:
                    {
                        comps.vfxState.eventHandlers.DiscardEvents(comps.events);
                        VfxSystem_UpdateFxControllerInstances(comps);
                        VfxSystem_UpdateWorldEntityFxControllerInstances(comps);
                        break;
                    }

                default:
                    {
                        comps.vfxState.eventHandlers.DiscardEvents(comps.events);
                        break;
                    }
            }
        }

        public override void OnEnterState_WorldTransitionOut(Components comps, bool transitionInFailed)
        {
            VfxSystemMode_OnDeinitializeWorld(comps, transitionInFailed);
        }

        public override void OnEnterState_EndRunTransitionOut(Components comps, bool transitionInFailed)
        {
            VfxSystemMode_OnDeinitializeWorld(comps, transitionInFailed);
        }

        //
        // Private - Updates
        //

        private void VfxSystem_UpdateFxControllerInstances(Components comps)
        {
            try
            {
                for (int i = 0; i < comps.vfxState.activeFxInstances.List.Count; ++i)
                {
                    var controller = comps.vfxState.activeFxInstances.List[i];
                    if (controller.IsNullOrDestroyed())
                    {
                        continue;
                    }

                    switch (controller.DespawnMode)
                    {
                        case FxDespawnMode.AutoRelease:
                        {
                            if (!controller.IsSpawned ||
                                !controller.IsWaitingToPlay && !controller.IsPlaying)
                            {
                                comps.vfxState.QueueFxForRelease(controller);
                            }

                            break;
                        }

                        case FxDespawnMode.InvalidEntityRelease:
                        {
                            if (!controller.IsSpawned ||
                                controller.IsBoundEntityInvalid(comps.worldClient.GetWorldStateRo())
                            )
                            {
                                comps.vfxState.QueueFxForRelease(controller);
                            }

                            break;
                        }
                    }

                    controller.VfxSystemUpdateController(comps, Time.deltaTime);
                }

                foreach (var controller in comps.vfxState.GetFxQueuedForRelease())
                {
                    comps.vfxState.ReleaseFxInstance(controller);
                }

                comps.vfxState.ClearFxReleaseQueue();
            }
            catch (System.Exception e)
            {
                Log.Error(LogGroups.Gameplay,
                    CoreUtil.FormatExceptionString(nameof(VisualEffectsSystem), "Update FxControllers Error", e));
            }
        }

        private void VfxSystem_UpdateWorldEntityFxControllerInstances(Components comps)
        {
            try
            {
                if (comps.viewersDb.TryGetViewers<IDataViewerFxStateController>(out var viewers))
                {
                    foreach (var viewer in viewers)
                    {
                        if (viewer.IsNullOrDestroyed())
                        {
                            continue;
                        }

                        if (!viewer.EntityHandle.IsValid)
                        {
                            continue;
                        }

                        if (!viewer.IsVfxInitialized)
                        {
                            Log.Info(LogGroups.Gameflow, $"[VfxSystem] Initializing {nameof(IDataViewerFxStateController)} on {nameof(Update)}() Tick: {viewer.EntityHandle} {viewer.DebugName}");
                            UpdateHandler_InitializeAndTriggerEntityIntroFxState(viewer, comps);
                        }
                        else if (!viewer.IsSpawned && viewer.CanSpawn && !viewer.IsOutroStateActive)
                        {
                            UpdateHandler_TriggerEntityIntroFxState(viewer, comps);
                        }

                        viewer.VfxSystemUpdateController(comps, Time.deltaTime);
                        if (comps.ctrlRequestRemoval.IsEntityControllerRemovalDelayedBySystem(
                                SystemId.VisualEffects, viewer.EntityHandle))
                        {
                            UpdateHandler_ProcessWorldEntityOutroFxState(viewer, comps);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Log.Error(LogGroups.Gameplay, CoreUtil.FormatExceptionString(nameof(VisualEffectsSystem), "Update FxStateControllers Error", e));
            }
        }

        private void VfxSystem_UpdateUnitWeaponVisibility(Components comps)
        {
            if (comps.vfxState.UnitWeaponHiddenContextMap.Count <= 0)
            {
                return;
            }

            using (GenericPools.GetList<EntityHandle>(out var keysToRemove))
            {
                foreach (var pair in comps.vfxState.UnitWeaponHiddenContextMap)
                {
                    var entityHandle = pair.Key;
                    if (!comps.viewersDb.TryGetViewer(entityHandle, out IDataViewerEntityEquipment viewer) ||
                        viewer.IsNullOrDestroyed()
                    )
                    {
                        continue;
                    }

                    var shouldHide = pair.Value.Count > 0;
                    var curVisibility = viewer.IsEquipmentVisible(EquipmentType.Weapon);
                    if (shouldHide)
                    {
                        if (curVisibility)
                        {
                            viewer.SetEquipmentVisible(EquipmentType.Weapon, false);
                        }
                    }
                    else
                    {
                        viewer.SetEquipmentVisible(EquipmentType.Weapon, true);
                        keysToRemove.Add(entityHandle);
                    }
                }

                foreach (var key in keysToRemove)
                {
                    comps.vfxState.UnitWeaponHiddenContextMap.Remove(key);
                }
            }
        }

        //
        // Private - EventHandlers
        //

        private void UpdateEventHandler_WhileInitializing(Components comps)
        {
            foreach (var ev in comps.events.GetEventDB().GetUnhandledEventsForSystem(SystemId.VisualEffects, comps.events))
            {
                ev.SetHandledBy(SystemId.VisualEffects);

                switch (ev)
                {
                    case EventOnUnitAdded onUnitAdded:
                    {
                        HandleEventOnUnitAdded(onUnitAdded, false, comps);
                        continue;
                    }

                    // Note: Track WorldStateChanges in VisualEffectsSystem's VfxSystem_HandleWorldStateChanges().
                    // Using it to complement trigger Fx, because this isn't a filtered list of Protocol Action
                    // WorldStateChanges like the EventOnActionStateChange event is, and it makes it harder to be
                    // stateless on the VFX side.
                }

                comps.vfxState.eventHandlers.QueueSingleEvent(ev);
            }
        }

        //
        // Private - WorldStateChanges
        //

        private void VfxSystem_HandleWorldStateChanges(Components comps, out bool didChangeUpdateMode)
        {
            didChangeUpdateMode = false;

            var abilityGuid = -1;
            foreach (var wsc in comps.runSimSystemRo.GetLatestWorldStateChanges().WorldStateChangesListRo)
            {
                switch (wsc)
                {
                    case WorldStateChangeChannelingStarted channelingStarted:
                        {
                            HandleWscChannelingStarted(channelingStarted, comps);
                            continue;
                        }

                    case WorldStateChangeChannelingStopped channelingStopped:
                        {
                            HandleWscChannelingStopped(channelingStopped, comps);
                            continue;
                        }

                    case WorldStateChangePartyVoteAgreedOnInteractable partyVoteAgreedOnInteractable:
                        {
                            HandleWscPartyVoteAgreedOnInteractable(partyVoteAgreedOnInteractable, comps);
                            continue;
                        }

                    case WorldStateChangeGenericInteractableChoiceFinished genericInteractableChoiceFinished:
                    {
                        HandleWscGenericInteractableChoiceFinished(genericInteractableChoiceFinished, comps);
                        continue;
                    }

                    case WorldStateChangeNewRunVoteFinished newRunVoteFinished:
                    {
                        HandleWscNewRunVoteFinished(newRunVoteFinished, comps);
                        continue;
                    }

                    case WorldStateChangeStageChanged stageChanged:
                    {
                        HandleWscStageChanged(stageChanged, comps);
                        if (comps.vfxState.updateMode != State.UpdateMode.WaitingForStageChangeOutro)
                        {
                            continue;
                        }
                        didChangeUpdateMode = true;
                        continue;
                    }

                    case WorldStateChangeActionStackBegin _:
                        {
                            continue;
                        }

                    case WorldStateChangeActionStackEnd _:
                        {
                            continue;
                        }

                    case WorldStateChangeActionBegin begin:
                        {
                            var statusEffectData = begin.ActionState.GetStatusEffectData();
                            if (statusEffectData == null)
                            {
                                continue;
                            }

                            var entityHandle = begin.ActionState.GetCasterEntHandle();
                            if (comps.vfxState.TryGetTrackedAbility(entityHandle, statusEffectData, AbilityPlayedInfo.Status.StartedPrep, out _))
                            {
                                continue;
                            }

                            comps.vfxState.TrackStatusEffect(entityHandle, statusEffectData, out abilityGuid);
                            continue;
                        }

                    case WorldStateChangeActionEnd _:
                    {
                        if (abilityGuid <= -1)
                        {
                            continue;
                        }

                        if (comps.vfxState.TryGetTrackedAbility(abilityGuid, AbilityPlayedInfo.Status.StartedPrep,
                                out var abilityPlayedInfo))
                        {
                            if (abilityPlayedInfo.HasValidStatusEffectData &&
                                !abilityPlayedInfo.HasValidAbilityData)
                            {
                                abilityPlayedInfo.Clear();
                            }
                        }

                        abilityGuid = -1;
                        continue;
                    }

                    case WorldStateChangeUnitPlayAbility playAbility:
                        {
                            // StatusEffectData may get linked with the AbilityData
                            if (abilityGuid > -1 &&
                                comps.vfxState.TryGetTrackedAbility(abilityGuid, AbilityPlayedInfo.Status.StartedPrep,
                                    out var trackedWithStatusEffectData) &&
                                trackedWithStatusEffectData.HasValidStatusEffectData &&
                                trackedWithStatusEffectData.caster == playAbility.UnitEntityHandle
                            )
                            {
                                trackedWithStatusEffectData.SetAbilityInfo(
                                    playAbility.UnitEntityHandle,
                                    playAbility.AbilityData,
                                    playAbility.WasPlayedFromActionNode,
                                    playAbility.ModifiedTargetWorldPosition.FixVec2ToVector3()
                                );
                                continue;
                            }

                            // It's possible that VfxAction_StartAbility could have already happened,
                            // but the PlayAbility WSC arrived late and needs to be linked up separately.
                            if (comps.vfxState.TryGetTrackedAbility(playAbility.UnitEntityHandle,
                                    playAbility.AbilityData.Guid, AbilityPlayedInfo.Status.StartedPrep,
                                    out trackedWithStatusEffectData)
                            )
                            {
                                continue;
                            }

                            // If no valid Fx exist, no need to process anything.
                            var assetAddressCastFx = (Guid128Handle)playAbility.AbilityData.AssetAddressCastFx;
                            if (!assetAddressCastFx.IsValid)
                            {
                                continue;
                            }

                            comps.vfxState.TrackAbility(playAbility, out _);
                            continue;
                        }

                    case WorldStateChangeUnitFinishPlayAbility finishPlayAbility:
                        {
                            if (!comps.vfxState.TryGetTrackedAbility(finishPlayAbility.UnitEntityHandle,
                                    finishPlayAbility.AbilityData?.Guid, AbilityPlayedInfo.Status.StartedPrep,
                                    out var abilityPlayedInfo)
                            )
                            {
                                continue;
                            }

                            if (UpdateHandler_PrepareFxForAbilityPlayed(abilityPlayedInfo, comps))
                            {
                                abilityPlayedInfo.SetStatus(AbilityPlayedInfo.Status.ReadyToPlay);
                            }
                            else
                            {
                                abilityPlayedInfo.Clear();
                            }

                            continue;
                        }

                    case WorldStateChangeUnitAddStatusEffectStacks addStatusEffectStacks:
                        {
                            AddTargetUnitsForWorldStateChange(
                                comps,
                                addStatusEffectStacks.CasterUnitEntityHandle, addStatusEffectStacks.TargetUnitEntityHandle,
                                null/*statusEffectData*/, addStatusEffectStacks.SourceAbilityGuid,
                                0,
                                AbilityPlayedInfo.STATUS_EFFECT
                            );
                            continue;
                        }

                    case WorldStateChangeDamageUnit damageUnit:
                        {
                            AddTargetUnitsForWorldStateChange(
                                comps,
                                damageUnit.SourceEntityHandle, damageUnit.TargetUnitHandle,
                                damageUnit.StatusEffectData, damageUnit.AbilityData?.Guid,
                                damageUnit.DamageAmount
                            );
                            continue;
                        }

                    case WorldStateChangeHealUnit healUnit:
                        {
                            AddTargetUnitsForWorldStateChange(
                                comps,
                                healUnit.SourceEntityHandle, healUnit.UnitEntityHandle,
                                healUnit.StatusEffectData, healUnit.AbilityData?.Guid,
                                healUnit.HealAmount,
                                AbilityPlayedInfo.HEAL
                            );
                            continue;
                        }

                    case WorldStateChangeUnitAdded unitAdded:
                        {
                            if (!comps.vfxState.TryGetLastTrackedAbility(
                                    AbilityPlayedInfo.Status.StartedPrep, out var lastTrackedAbility
                                ) || !lastTrackedAbility.HasValidAbilityData
                            )
                            {
                                continue;
                            }

                            lastTrackedAbility.AddTargetUnit(unitAdded.EntityHandle, unitAdded.WorldPosition,
                                AbilityPlayedInfo.SPAWN);
                            continue;
                        }

                    case WorldStateChangeTeleportUnit teleportUnit:
                        {
                            if (!comps.vfxState.TryGetLastTrackedAbility(
                                    AbilityPlayedInfo.Status.StartedPrep, out var sourceAbility) ||
                                !sourceAbility.HasValidAbilityData
                            )
                            {
                                continue;
                            }

                            if (!comps.viewersDb.TryGetViewer(teleportUnit.UnitHandle, out IDataViewerUnitPlayer viewerPlayer))
                            {
                                continue;
                            }
                            
                            viewerPlayer.CutsceneMode = true;
                            continue;
                        }
                    
                    case WorldStateChangeSetNarrativeStageMode narrative:
                    {
                        HandleWscSetNarrativeStageMode(narrative, comps);
                        continue;
                    }
                    
                    case WorldStateChangeClassSelected playerClassSelection:
                    {
                        HandleWscPlayerClassSelected(playerClassSelection, comps);
                        continue;
                    }
                }
            }

            // cleanup after since clearing immediately could break in the event the action end
            // event comes before the statuseffectdata is set with wsc unitplayability
            comps.vfxState.ClearInvalidTrackedAbilities();
        }

        private static void AddTargetUnitsForWorldStateChange(
            Components comps,
            EntityHandle sourceEntityHandle, EntityHandle targetEntityHandle,
            Ares.SharedSOs.StatusEffectData statusEffectData, string wscPlayedAbilityGuid,
            int amount = 0,
            int context = AbilityPlayedInfo.DAMAGE
        )
        {
            AbilityPlayedInfo trackedAbility = null;

            // Custom Fx based on WSC.abilityGuid and StatusEffect
            if (wscPlayedAbilityGuid != null &&
                !comps.vfxState.TryGetTrackedAbility(sourceEntityHandle, wscPlayedAbilityGuid,
                    AbilityPlayedInfo.Status.StartedPrep, out trackedAbility) &&
                !comps.vfxState.TryGetTrackedAbility(sourceEntityHandle, wscPlayedAbilityGuid,
                    AbilityPlayedInfo.Status.ANY, out trackedAbility))
            {
                return;
            }

            // Custom Fx based only on StatusEffect
            if (statusEffectData != null &&
                !comps.vfxState.TryGetTrackedAbility(sourceEntityHandle, statusEffectData,
                    AbilityPlayedInfo.Status.StartedPrep, out trackedAbility)
            ) {
                return;
            }

            // Because this could be null from the code above above if condition checks fail
            if (trackedAbility != null)
            {
                var target_WorldUnitController = comps.entitiesSystem.GetWorldUnitController(targetEntityHandle);
                if (target_WorldUnitController != null)
                {
                    trackedAbility.AddTargetUnit(target_WorldUnitController, context);
                }
            }
        }

        private void HandleEventOnAccessibilitySettingsChanged(EventOnAccessibilitySettingsChanged ev, bool wasQueued, Components comps)
        {
            screenShakeDisabled = ev.AccessibilitySettings.isScreenShakeDisabled;
        }

        //
        // Private - One-Off Events
        //

        private void HandleEventOnActionPlayVfx(EventOnActionPlayVfx ev, bool wasQueued, Components comps)
        {
            var assetAddress = new Guid128Handle(ev.WorldStateChange.ActionData.AssetAddressGenericFx);
            if (!assetAddress.IsValid)
            {
                return;
            }

            var targetPos = ev.WorldStateChange.TargetEntityHandle;
            var entityType = comps.entityDbRo.GetHasEntity(targetPos)
                ? comps.entityDbRo.GetEntityType(targetPos)
                : EntityType.None;

            switch (entityType)
            {
                case EntityType.Unit:
                {
                    if (!comps.entitiesSystem.WorldUnitControllers.TryGetValue(targetPos, out var targetController))
                    {
                        return;
                    }

                    if (!comps.vfxState.TrySpawnFx<FxController>(
                            FxAssetCategory.Temporary,
                            assetAddress,
                            FxDespawnMode.AutoRelease,
                            PredictionId.Invalid,
                            out var fxHandle,
                            out var fxController
                        )
                    )
                    {
                        return;
                    }

                    fxController.BindEntityController(targetController, fxHandle);
                    fxController.Play();
                    break;
                }

                case EntityType.Interactable:
                case EntityType.WorldDynamic:
                {
                    break;
                }

                default:
                {
                    return;
                }
            }
        }

        private void HandleEventOnResumeTurnSucceeded(EventOnResumeTurnSucceeded ev, bool wasQueued, Components comps)
        {
            UpdateHandler_StopEndTurnEmoteIfNecessary(comps);
        }

        private void HandleEventOnChunkPruned(EventOnChunkPruned ev, bool wasQueued, Components comps)
        {
            using var fxDespawnContexts = comps.vfxState.GetActiveFxInstancesEnumerator<FxOutroUnitEnemy>();
            while (fxDespawnContexts.MoveNext())
            {
                var fxDespawnContext = fxDespawnContexts.Current;

                var instancePos = fxDespawnContext.GetFxPosition().ToFixVec2();
                if (comps.navigationRo.TryGetNavMeshInstanceWithPointInBounds(instancePos, out _))
                {
                    continue;
                }

                fxDespawnContext.Despawn(true);
            }
        }

        //
        // Private - Voting
        //

        private void HandleWscChannelingStarted(LansaLix.Ares.WorldStateChangeChannelingStarted wsc, Components comps)
        {
            if (comps.partySystemRo.IsPartyMember(wsc.PlayerHandle, comps.unitCombatDbRo))
            {
                Log.Info(LogGroups.Voting,
                    $"[VfxSystem] {nameof(LansaLix.Ares.WorldStateChangeChannelingStarted)} - Player: {wsc.PlayerHandle} Target: {wsc.InteractableHandle}");
            }
        }

        private void HandleWscChannelingStopped(LansaLix.Ares.WorldStateChangeChannelingStopped wsc, Components comps)
        {
            if (comps.partySystemRo.IsPartyMember(wsc.PlayerHandle, comps.unitCombatDbRo))
            {
                Log.Info(LogGroups.Voting,
                    $"[VfxSystem] {nameof(LansaLix.Ares.WorldStateChangeChannelingStopped)} - Player: {wsc.PlayerHandle} Reason: {wsc.Reason}");

                if (wsc.Reason == PlayerVotingHelper.EndVoteReason.PlayerPartyChanged &&
                    comps.vfxState.IsCurrentVotingSequence(State.VotingSequence.VotingAgreedWaitingForServer))
                {
                    comps.vfxState.SetVotingSequence(State.VotingSequence.VotingFailed);
                }
            }
            else
            {
                UpdateHandler_EndVotingInteractionFx(wsc.PlayerHandle, FxAssetTag.PlayerVoting, comps);
            }
        }

        private void HandleWscPartyVoteAgreedOnInteractable(LansaLix.Ares.WorldStateChangePartyVoteAgreedOnInteractable wsc, Components comps)
        {
            // Players who are not in the client's party should not trigger voting fx for a portal.
            // Note that we don't have a party / vote ID on other votes, like new run yet.
            // In those cases we should assume that failing to provide a party receipient is intended to be global.
            if (wsc.PartyId != null)
            {
                var clientPartyId = comps.unitCombatDbRo.GetPartyId(comps.networkSystemRo.LocalEntityHandleInWorld);
                if (clientPartyId != wsc.PartyId)
                {
                    return;
                }
            }
            
            Log.Info(LogGroups.Voting,
                $"[VfxSystem] {nameof(LansaLix.Ares.WorldStateChangePartyVoteAgreedOnInteractable)}: {wsc.InteractableHandle}");

            comps.vfxState.agreedInteractableVotingTarget = wsc.InteractableHandle;
        }

        private void VfxSystem_UpdateVoting(Components comps)
        {
            VfxSystem_UpdateVotingSequence(comps, out var didChangeVotingSequence);
            if (!didChangeVotingSequence)
            {
                return;
            }

            switch (comps.vfxState.voteSequence)
            {
                case State.VotingSequence.VotingAgreedWaitingForServer:
                {
                    UpdateHandler_SetPlayerCutsceneMode(true, comps);
                    break;
                }

                case State.VotingSequence.VotingFinished:
                {
                    comps.vfxState.SetVotingSequence(State.VotingSequence.NotVoting);
                    break;
                }
            }
        }

        private void VfxSystem_UpdateVoting_WorldChangeOutro(Components comps, out bool isCompleted)
        {
            isCompleted = false;

            VfxSystem_UpdateVotingSequence(comps, out var didChangeVotingSequence);
            if (didChangeVotingSequence)
            {
                switch (comps.vfxState.voteSequence)
                {
                    case State.VotingSequence.VotingAgreedWaitingForServer:
                    {
                        UpdateHandler_SetPlayerCutsceneMode(true, comps);
                        break;
                    }

                    case State.VotingSequence.VotingFinished:
                    {
                        UpdateHandler_SetPlayerCutsceneMode(true, comps);
                        UpdateHandler_TriggerWorldChangeOutro(comps);
                        break;
                    }
                }
            }

            if (comps.vfxState.voteSequence == State.VotingSequence.VotingFinished)
            {
                UpdateHandler_ProcessPortalOutroCommon(comps, out isCompleted, out var wasCutsceneModeActive);
                if (isCompleted)
                {
                    if (wasCutsceneModeActive)
                    {
                        UpdateHandler_SetPlayerCutsceneMode(false, comps);
                    }

                    Log.Info(LogGroups.Gameflow, "[VfxSystem] WorldChange OutroFx - Done Waiting for playback");
                    comps.scheduling.RequestWorldChangeWaitForSystem(SystemId.VisualEffects, false);
                }
            }
        }

        private void VfxSystem_UpdateVoting_StageChangeOutro(Components comps, out bool isCompleted)
        {
            isCompleted = false;
            
            VfxSystem_UpdateVotingSequence(comps, out var didChangeVotingSequence);
            if (didChangeVotingSequence &&
                (comps.vfxState.voteSequence == State.VotingSequence.NotVoting || comps.vfxState.voteSequence == State.VotingSequence.VotingFinished))
            {
                UpdateHandler_TriggerStageChangeOutro(comps);
            }

            if (comps.vfxState.voteSequence == State.VotingSequence.NotVoting || comps.vfxState.voteSequence == State.VotingSequence.VotingFinished)
            {
                UpdateHandler_ProcessPortalOutroCommon(comps, out isCompleted, out var wasCutsceneModeActive);
                if (isCompleted)
                {
                    if (wasCutsceneModeActive)
                    {
                        UpdateHandler_SetPlayerCutsceneMode(false, comps);
                        UpdateHandler_RespawnAllPlayers(comps);
                    }

                    Log.Info(LogGroups.Gameflow, "[VfxSystem] SegmentPortal OutroFx - Done Waiting for playback");
                    comps.scheduling.RequestStageChangeWaitForSystem(SystemId.VisualEffects, false);
                }
            }
        }
    }
}

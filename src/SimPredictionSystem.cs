#if ALLOW_LANSALIX_TEST || UNITY_EDITOR
#define LANSALIX_TESTING_UTILITIES_ENABLED
#endif

using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.SharedDataLoader;
using LansaLix.EcsEventSystem;
using UnityEngine;
using UnityEngine.AddressableAssets;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;

namespace LansaLix
{
    public sealed class SimPredictionSystem : EcsSystem<SimPredictionSystem.Components>
    {
        public override void Initialize(Components comps) {}
        public override void Deinitialize(Components comps)
        {
            comps.prediction.eventHandlers.UnsubscribeAll(comps.events);
        }
        
        #region State Transitions
        
        public override void OnEnterState_WorldTransitionOut(Components comps, bool transitionInFailed)
        {
            if (comps.gameFsm.GetGameStateTarget().gameState != GameState.EndRun)
            {
                OnLeaveWorld(comps, transitionInFailed);
            }
        }
        
        public override void OnEnterState_EndRunTransitionOut(Components comps, bool transitionInFailed)
        {
            OnLeaveWorld(comps, transitionInFailed);
        }
        
        private void OnLeaveWorld(Components comps, bool transitionInFailed)
        {
            comps.prediction.Clear();
        }
        
        #endregion
        
        public override void Update(Components comps, GameState gameState)
        {
            bool isReadyToProcessUpdates = IsReadyToUpdate( comps, gameState );

            comps.prediction.RemoveDonePredictions();
            comps.prediction.eventHandlers.HandleEvents( comps.events, comps, !isReadyToProcessUpdates );
            
            if (isReadyToProcessUpdates)
            {
                using var _ = GenericPools.GetList(out List<PredictedCommandFrame> predictedCommandFrames);

                comps.worldClient.CollectPredictedCommandFrames(predictedCommandFrames);
                
                CreateNewPredictions( comps, predictedCommandFrames );
                UpdatePredictions( comps, predictedCommandFrames );
                
                comps.prediction.whenLastEval = GetTimeStamp(comps);
            }
            
            
            if (!comps.prediction.whenLastEval.IsValid() || isReadyToProcessUpdates)
            {
                comps.worldClient.PruneClientFrameWorldStateChanges();
            }
        }

        private bool IsReadyToUpdate(Components comps, GameState gameState)
        {
            if ((gameState != GameState.World && gameState != GameState.WorldTransitionIn &&
                 gameState != GameState.EndRun && gameState != GameState.EndRunTransitionIn))
            {
                return false;
            }

            return true;
        }
        
        
        private void CreateNewPredictions( Components comps, IReadOnlyList<PredictedCommandFrame> predictedCommandFrames )
        {
            SimPredictTimeStamp predictedTimeStamp = GetTimeStamp(comps);
            if (!comps.prediction.IsCommandPredictionEnabled)
            {
                return;
            }
            
            if (!predictedTimeStamp.IsValid())
            {
                return; // not ready to predict yet
            }

            if (predictedCommandFrames.Count == 0)
            {
                return; // nothing to predict, no command frames
            }
            
            int firstFramePredictedNow = predictedCommandFrames[0].GetFrame();
            
            if (comps.prediction.whenLastEval.IsValid() && comps.prediction.whenLastEval.FramePredictedLast >= firstFramePredictedNow)
            {
                firstFramePredictedNow = comps.prediction.whenLastEval.FramePredictedLast + 1; // have been predicted last update, start with the next frame
            }
            
            int lastFramePredictedNow = predictedCommandFrames[predictedCommandFrames.Count - 1].GetFrame();
            for (int frame = firstFramePredictedNow; frame <= lastFramePredictedNow; frame++)
            {
                PredictedCommandFrame.IReadonly frameRo = WorldClient.FindPredictedCommandFrame( frame, predictedCommandFrames );
                if (frameRo == null || frameRo.HasServerFrame())
                {
                    continue;
                }

                foreach (WorldStateChange wsc in frameRo.GetLatestWorldStateChangesRo().WorldStateChangesListRo)
                {
                    // case log check:
                    if (wsc is WorldStateChangeSupportsPrediction wscSim && wscSim.GetWorldStateChangeId().IsValid)
                    {
                        Log.Assert( LogGroups.Prediction, frame == wscSim.GetWorldStateChangeId().WorldCommandId.Frame );
                    }
                    
                    // and code:
                    switch (wsc)
                    {
                        case WorldStateChangeEntityInteractionState entityInteractionStateTransition:
                            HandleCreatePrediction_InteractableTransition(comps, entityInteractionStateTransition, frameRo);
                            break;
                        
                        case WorldStateChangePickUpLootComplete lootComplete:
                            HandleCreatePrediction_PickUpLoot(comps, lootComplete, frameRo);
                            break;
                        
                        case WorldStateChangeAddCurrencyToUnit addCurrency:
                            HandleCreatePrediction_AddCurrency(comps, addCurrency, frameRo);
                            break;

                        case WorldStateChangeHealUnit addHealth:
                            HandleCreatePrediction_AddHealth(comps, addHealth, frameRo);
                            break;
                        
                        case WorldStateChangeTriggerStartDialogueForQuest openDialogueForQuest:
                            HandleCreatePrediction_OpenDialogue_StartQuest(comps, openDialogueForQuest);
                            break;
                        
                        case WorldStateChangeTriggerTurnInDialogueForQuest openDialogueForClaimQuest:
                            HandleCreatePrediction_OpenDialogue_TurnInQuest(comps, openDialogueForClaimQuest);
                            break;
                        
                        case WorldStateChangeTriggerAwaitedDialogueForQuest openDialogueForAwaitedQuest:
                            HandleCreatePrediction_OpenDialogue_AwaitedDialogue(comps, openDialogueForAwaitedQuest);
                            break;
                        
                        case WorldStateChangeTriggerDialogueForInteractable openDialogueForInteractable:
                            HandleCreatePrediction_OpenDialogue_InteractableDialogue( comps, openDialogueForInteractable );
                            break;
                        
                        case WorldStateChangePickupRemoved activatePickUp:
                            HandleCreatePrediction_ActivatedPickup(comps, activatePickUp, frameRo);
                            break;
                            
                        case WorldStateChangeItemSwapCanceled cancelLootPickup:
                            HandleCreatePrediction_CancelLootPickup(comps, cancelLootPickup, frameRo);
                            break;
                    }
                }
            }
        }

        private void UpdatePredictions( Components comps, IReadOnlyList<PredictedCommandFrame> predictedCommandFrames )
        {
            SimPredictTimeStamp predictedTimeStamp = GetTimeStamp(comps);
            if (!predictedTimeStamp.IsValid())
            {
                return; // not ready to predict yet
            }

            if (comps.prediction.whenLastEval.IsValid() &&
                comps.prediction.whenLastEval.FrameFromServer == predictedTimeStamp.FrameFromServer) // last evaluation was already on freshest data, no need to reevaluate
            {
                return;
            }
            
            for (int predictionIndex = comps.prediction.predictions.Count-1; predictionIndex >= 0; predictionIndex--)
            {
                comps.prediction.predictions[predictionIndex].Update( comps, predictedCommandFrames );
            }
        }

        // This is the core of the prediction system
        // if this works, prediction is going to work reliably
        public static PredictionResult FindPredictedWorldStateChange(WorldStateChangeSupportsPrediction predictedWsc,
            int framePredicted, IReadOnlyList<PredictedCommandFrame> predictedCommandFrames)
        {
            PredictedCommandFrame.IReadonly predictedCommandFrameOfPrediction = WorldClient.FindPredictedCommandFrame(framePredicted, predictedCommandFrames);
            if (predictedCommandFrameOfPrediction == null)
            {
                return PredictionResult.MispredictionErrorPredictionCommandFrameNotFound;
            }
            
            // search both predicted and server world states by checking if it exists in predicted frame
            // first search predicted
            {
                if (predictedCommandFrameOfPrediction.GetLatestWorldStateChangesRo().HasPredictedWorldStateChange(predictedWsc, out var validForApplying))
                {
                    // got it
                    if (!validForApplying)
                    {
                        if (!predictedCommandFrameOfPrediction.HasServerFrame())
                        {
                            return PredictionResult.MispredictionPredictedFrameDifferent;
                        }

                        return PredictionResult.MispredictionServerFrameDifferent;
                    }

                    if (!predictedCommandFrameOfPrediction.HasServerFrame())
                    {
                        return PredictionResult.Waiting;
                    }
                    

                    return PredictionResult.Success;
                }
            }


            // second search server frames before this one

            foreach (PredictedCommandFrame frame in predictedCommandFrames)
            {
                if (!frame.HasServerFrame())
                {
                    break; // actually done with server frames
                }
                if (frame.GetFrame() >= framePredicted)
                {
                    // some frame after the one we are predicted searching for
                    break;
                }
                
                // try to find it in server frame
                if (frame.GetLatestWorldStateChangesRo().HasPredictedWorldStateChange(predictedWsc, out var validForApplying))
                {
                    // got it
                    return validForApplying ? PredictionResult.MispredictionServerFrameDifferent
                            :PredictionResult.Waiting;
                }
            }

            // in this case if already marked as "real" might call this a misprediction and immediately update
            if (predictedCommandFrameOfPrediction.HasServerFrame())
            {
                return PredictionResult.MispredictionServerFrameMissing;
            }

            return PredictionResult.MispredictionPredictedFrameMissing;
        }

        private SimPredictTimeStamp GetTimeStamp(Components comps)
        {
            return new(
                comps.worldClient.GetMostRecentServerWorldStateFrameAckByClient(),
                comps.worldClient.GetMostRecentServerWorldStateFrameAckByClient() + comps.worldClient.GetClientNumPredictedFrames());  
        }
        
        #region HandleCreatePrediction...
        
        private static void HandleCreatePrediction_InteractableTransition( Components comps, WorldStateChangeEntityInteractionState wscToPredict, PredictedCommandFrame.IReadonly clientFrame )
        {
            Log.Assert(LogGroups.Prediction, wscToPredict.EntityHandleInstigator == comps.network.LocalEntityHandle);

            if (!wscToPredict.WorldStateChangeId.IsValid || wscToPredict.WorldStateChangeId.IthCreated != 0)
            {
                return; // nothing to predict
            }

            // this ensures we don't create a prediction for when we receive the initial world state at login but haven't run any commands yet
            if (!clientFrame.GetCommandFrameRo().TryGetWorldCommandRo( wscToPredict.WorldStateChangeId.WorldCommandId, out WorldCommandEntityInteractionStateChange.IReadonly worldCommand ))
            {
                return;
            }
            
            // only want to predict if there is a transition with that command
            if (!InteractableHelper.TryGetInteractionStateTransition( wscToPredict.EntityHandle, wscToPredict.TransitionHandle,
                    comps.interactableDbRo, comps.assetLibrary, out InteractionStateTransition transition ) ||
                transition.GetTriggerSource() != InteractionStateTransitionTrigger.PlayerInput )
            {
                return; // only want to predict transitions with interactions
            }
            
            comps.prediction.RegisterPrediction( new SimPredictionGeneric<WorldStateChangeEntityInteractionState>( wscToPredict, HandlePredictionResult_InteractableTransition ));
            comps.events.AddEvent( EventWorldStateChangeSupportsPrediction<WorldStateChangeEntityInteractionState, EventOnEntityInteractionStateChange>.Create(wscToPredict, PredictionFlowType.Prediction));
        }

        private static void HandlePredictionResult_InteractableTransition( SimPredictionGeneric<WorldStateChangeEntityInteractionState> prediction, Components comps )
        {
            if (prediction.GetFinalResult().IsMisprediction())
            {
                comps.events.AddEvent( EventWorldStateChangeSupportsPrediction<WorldStateChangeEntityInteractionState, EventOnEntityInteractionStateChange>.Create(prediction.GetGenericPredictedWsc(), PredictionFlowType.Misprediction));
            }
        }
        
        private static void HandleCreatePrediction_PickUpLoot( Components comps, WorldStateChangePickUpLootComplete wscToPredict, PredictedCommandFrame.IReadonly clientFrame )
        {
            LootDB.IReadonly lootDbRoPredict = comps.worldStateRo.GetLootDBRo();
            
            // If this is called for WSC with Invalid WorldStateChangeId then it means we are running HandleCreatePrediction() twice
            Log.Assert(LogGroups.Prediction, wscToPredict.WorldStateChangeId.IsValid, wscToPredict.WorldStateChangeId.ToString());
            
            if (!wscToPredict.WorldStateChangeId.IsValid || wscToPredict.WorldStateChangeId.IthCreated != 0)
            {
                return; // nothing to predict
            }

            // this ensures we don't create a prediction for when we receive the initial world state at login but haven't run any commands yet
            if (!clientFrame.GetCommandFrameRo().TryGetWorldCommandRo( wscToPredict.WorldStateChangeId.WorldCommandId, out WorldCommand.IReadonly wscPickUpLootComplete ))
            {
                return;
            }
            
            string? itemDataId = lootDbRoPredict.GetItemDataId(wscToPredict.LootEntHandle, false);
            bool isValidPredictableLootType = comps.assetLibrary.TryGetData<CurrencyData>(itemDataId, out _, false) || 
                                              comps.assetLibrary.TryGetData<HealthPodData>(itemDataId, out _, false);
                
            if (!isValidPredictableLootType)
            {
                return;
            }
            
            comps.prediction.RegisterPrediction( new SimPredictionGeneric<WorldStateChangePickUpLootComplete>( wscToPredict, HandlePredictionResult_PickUpLoot ));
            comps.events.AddEvent( EventWorldStateChangeSupportsPrediction<WorldStateChangePickUpLootComplete, EventOnPickUpLootCompleted>.Create(wscToPredict, PredictionFlowType.Prediction));
        }
        
        private static void HandleCreatePrediction_CancelLootPickup( Components comps, WorldStateChangeItemSwapCanceled wscToPredict, PredictedCommandFrame.IReadonly clientFrame )
        {
            Log.Assert(LogGroups.Prediction, wscToPredict.LootEntHandle.IsValid, $"Invalid Loot Handle passed to WorldStateChangePickupLootCanceled: {wscToPredict.LootEntHandle}");
            Log.Assert(LogGroups.Prediction, wscToPredict.PlayerEntHandle.IsValid, $"Invalid Unit Handle passed to WorldStateChangePickupLootCanceled: {wscToPredict.PlayerEntHandle}");
            
            if (!wscToPredict.WorldStateChangeId.IsValid || wscToPredict.WorldStateChangeId.IthCreated != 0)
            {
                return; // nothing to predict
            }

            // this ensures we don't create a prediction for when we receive the initial world state at login but haven't run any commands yet
            if (!clientFrame.GetCommandFrameRo().TryGetWorldCommandRo( wscToPredict.WorldStateChangeId.WorldCommandId, out WorldCommand.IReadonly wscPickUpLootComplete ))
            {
                return;
            }
            
            comps.prediction.RegisterPrediction( new SimPredictionGeneric<WorldStateChangeItemSwapCanceled>( wscToPredict,
                HandlePredictionResult_CancelLootPickup ));
            comps.events.AddEvent( EventWorldStateChangeSupportsPrediction<WorldStateChangeItemSwapCanceled, EventOnItemSwapCanceled>.Create(wscToPredict, PredictionFlowType.Prediction));
        }
        
        private static void HandlePredictionResult_PickUpLoot( SimPredictionGeneric<WorldStateChangePickUpLootComplete> prediction, Components comps )
        {
            if (prediction.GetFinalResult().IsMisprediction())
            {
                comps.events.AddEvent(EventWorldStateChangeSupportsPrediction<WorldStateChangePickUpLootComplete, EventOnPickUpLootCompleted>.Create(prediction.GetGenericPredictedWsc(), PredictionFlowType.Misprediction));
            }
        }
        
                
        private static void HandlePredictionResult_CancelLootPickup( SimPredictionGeneric<WorldStateChangeItemSwapCanceled> prediction, Components comps )
        {
            if (prediction.GetFinalResult().IsMisprediction())
            {
                comps.events.AddEvent(EventWorldStateChangeSupportsPrediction<WorldStateChangeItemSwapCanceled, EventOnItemSwapCanceled>.Create(prediction.GetGenericPredictedWsc(), PredictionFlowType.Misprediction));
            }
        }
        
        
        private static void HandleCreatePrediction_AddCurrency( Components comps, WorldStateChangeAddCurrencyToUnit wscToPredict, PredictedCommandFrame.IReadonly clientFrame )
        {
            if (!wscToPredict.WorldStateChangeId.IsValid || wscToPredict.WorldStateChangeId.IthCreated != 0)
            {
                return; // nothing to predict
            }
            
            // this ensures we don't create a prediction for when we receive the initial world state at login but haven't run any commands yet
            if (!clientFrame.GetCommandFrameRo().TryGetWorldCommandRo(wscToPredict.WorldStateChangeId.WorldCommandId, out WorldCommand.IReadonly wscAddCurrency ))
            {
                return;
            }
            
            comps.prediction.RegisterPrediction( new SimPredictionGeneric<WorldStateChangeAddCurrencyToUnit>( wscToPredict, HandlePredictionResult_AddCurrency ));
            comps.events.AddEvent( EventWorldStateChangeSupportsPrediction<WorldStateChangeAddCurrencyToUnit, EventOnUnitGainedCurrency>.Create(wscToPredict, PredictionFlowType.Prediction));
        }

        private static void HandlePredictionResult_AddCurrency( SimPredictionGeneric<WorldStateChangeAddCurrencyToUnit> prediction, Components comps )
        {
            if (prediction.GetFinalResult().IsMisprediction())
            {
                WorldStateChangeAddCurrencyToUnit predictWsc = prediction.GetGenericPredictedWsc();
                long realCurrencyAmount = comps.worldStateRo.GetInventoryDBRo().GetCurrencyAmount(predictWsc.UnitEntityHandle, predictWsc.CurrencyType);
                
                long oldCurrencyAmount = realCurrencyAmount - predictWsc.NewCurrencyAmount;
                WorldStateChangeAddCurrencyToUnit revertWsc = new WorldStateChangeAddCurrencyToUnit( predictWsc.UnitEntityHandle, predictWsc.CurrencyType, oldCurrencyAmount, realCurrencyAmount, predictWsc.GetWorldStateChangeId() );
                
                comps.events.AddEvent(EventWorldStateChangeSupportsPrediction<WorldStateChangeAddCurrencyToUnit, EventOnUnitGainedCurrency>.Create(revertWsc, PredictionFlowType.Misprediction));
            }
        }
        
        private static void HandleCreatePrediction_AddHealth( Components comps, WorldStateChangeHealUnit wscToPredict, PredictedCommandFrame.IReadonly clientFrame )
        {
            if (!wscToPredict.WorldStateChangeId.IsValid || wscToPredict.WorldStateChangeId.IthCreated != 0)
            {
                return; // nothing to predict
            }
            
            // this ensures we don't create a prediction for when we receive the initial world state at login but haven't run any commands yet
            if (!clientFrame.GetCommandFrameRo().TryGetWorldCommandRo(wscToPredict.WorldStateChangeId.WorldCommandId, out WorldCommand.IReadonly wscAddHealth ))
            {
                return;
            }
            
            comps.prediction.RegisterPrediction( new SimPredictionGeneric<WorldStateChangeHealUnit>( wscToPredict, HandlePredictionResult_AddHealth ));
            comps.events.AddEvent( EventWorldStateChangeSupportsPrediction<WorldStateChangeHealUnit, EventOnUnitHealed>.Create(wscToPredict, PredictionFlowType.Prediction));
        }

        private static void HandlePredictionResult_AddHealth( SimPredictionGeneric<WorldStateChangeHealUnit> prediction, Components comps )
        {
            if (prediction.GetFinalResult().IsMisprediction())
            {
                comps.events.AddEvent(EventWorldStateChangeSupportsPrediction<WorldStateChangeHealUnit, EventOnUnitHealed>.Create(prediction.GetGenericPredictedWsc(), PredictionFlowType.Misprediction));
            }
        }
        
        private static void HandleCreatePrediction_OpenDialogue_StartQuest( Components comps, WorldStateChangeTriggerStartDialogueForQuest wscToPredict )
        {
            if (wscToPredict.IsFollowUp)
            {
                HandleCreatePrediction_StartFollowUpQuest( comps, wscToPredict );
            }
            else
            {
                AssetReference inkJsonAsset = wscToPredict.QuestReadyToAccept.InkJSON;
                string inkKnot = wscToPredict.QuestReadyToAccept.DescriptionTextKnot;
                HandleCreatePrediction_OpenDialogue( comps, wscToPredict, wscToPredict.PlayerUnitHandle, wscToPredict.InteractableHandle, inkJsonAsset, inkKnot );
            }
        }
        
        private static void HandleCreatePrediction_StartFollowUpQuest(Components comps, WorldStateChangeTriggerStartDialogueForQuest wscToPredict)
        {
            comps.events.AddEvent(EventPromptStartQuest.Create(wscToPredict.InteractableHandle, wscToPredict.QuestReadyToAccept, true, PredictionFlowType.Prediction));
            comps.prediction.RegisterPrediction(new SimPredictionGeneric<WorldStateChangeSupportsPrediction>(wscToPredict, HandlePredictionResult_StartFollowUpQuest));
        }

        private static void HandlePredictionResult_StartFollowUpQuest(SimPredictionGeneric<WorldStateChangeSupportsPrediction> prediction, Components comps)
        {
            if (prediction.GetFinalResult().IsMisprediction())
            {
                Log.Warning(LogGroups.Prediction, "Detected a misprediction for StartFollowUpQuest.");

                // misprediction, close the open dialogue window, if it's the same quest
                if (prediction.GetPredictedWsc() is WorldStateChangeTriggerStartDialogueForQuest wscPredicted)
                {
                    comps.events.AddEvent(EventPromptStartQuest.Create(wscPredicted.InteractableHandle, wscPredicted.QuestReadyToAccept, wscPredicted.IsFollowUp, PredictionFlowType.Misprediction));
                }
            }
        }

        
        private static void HandleCreatePrediction_OpenDialogue_TurnInQuest( Components comps, WorldStateChangeTriggerTurnInDialogueForQuest wscToPredict )
        {
            AssetReference inkJsonAsset = wscToPredict.QuestReadyToTurnIn.InkJSON;
            string inkKnot = wscToPredict.QuestReadyToTurnIn.CompletionTextKnot;
            HandleCreatePrediction_OpenDialogue( comps, wscToPredict, wscToPredict.PlayerUnitHandle, wscToPredict.InteractableHandle, inkJsonAsset, inkKnot );
        }

        private static void HandleCreatePrediction_OpenDialogue_AwaitedDialogue( Components comps, WorldStateChangeTriggerAwaitedDialogueForQuest wscToPredict )
        {
            var dialogueEventData = wscToPredict.NpcDialogueEventData;
            AssetReference inkJsonAsset = dialogueEventData.InkJSONFile;
            string inkKnot = string.IsNullOrEmpty(wscToPredict.InkKnot) ? dialogueEventData.InkKnot : wscToPredict.InkKnot;
            HandleCreatePrediction_OpenDialogue( comps, wscToPredict, wscToPredict.PlayerUnitHandle, wscToPredict.InteractableHandle, inkJsonAsset, inkKnot );
        }

        private static void HandleCreatePrediction_OpenDialogue_InteractableDialogue( Components comps, WorldStateChangeTriggerDialogueForInteractable wscToPredict )
        {
            var playerRecordDb = comps.worldStatePredictedRo.GetPlayerRecordDBRo();
            if (!NpcDialogueSystemHelper.TryGetDialogueForInteractableInkStory(wscToPredict.InteractableHandle, comps.network.LocalEntityHandle, playerRecordDb, comps.assetLibrary, out var inkJsonAsset, out var inkKnot))
            {
                return;
            }

            // This method is using the coordinator, but it's basically the same as find _the_ dialogue for the interactable
            HandleCreatePrediction_OpenDialogue(comps, wscToPredict, wscToPredict.PlayerUnitHandle, wscToPredict.InteractableHandle, inkJsonAsset, inkKnot);
        }

        private static void HandleCreatePrediction_OpenDialogue( Components comps, WorldStateChangeSupportsPrediction predictedWsc, EntityHandle playerUnitHandle,
            EntityHandle interactableHandle, AssetReference inkJsonAsset, string inkKnot )
        {
            Log.Assert(LogGroups.Prediction, playerUnitHandle == comps.network.LocalEntityHandle);
            Log.Assert(LogGroups.Prediction, predictedWsc.GetWorldStateChangeId().IsValid);
            
            if (!predictedWsc.GetWorldStateChangeId().IsValid )
            {
                return; // nothing to predict
            }

            int frame = predictedWsc.GetWorldStateChangeId().WorldCommandId.Frame;
            
            // NPC Dialogue screen is already open
            if (comps.screensRo.IsScreenOpenAndVisible(ScreenName.NpcDialogue, out _))
            {
                Log.Info(LogGroups.Prediction, $"Prediction didn't open a dazzle dialogue screen because the dialogue screen was already open: frame {frame}, {predictedWsc}");
                return;
            }

            if (!NpcDialogueSystemHelper.TryGetWillOpenDialogueScreenType(interactableHandle, comps.network.LocalEntityHandle, inkJsonAsset, inkKnot, comps.dialogueRo, comps.assetLibrary, out var screenName, out var dialogueData))
            {
                // dialogue screen wont open, don't bother predicting this dialogue
                Log.Warning(LogGroups.Prediction, $"Prediction failed to find the dialogue screen type: {predictedWsc} [DDI] frame {frame}");
                return;
            }

            comps.prediction.RegisterPrediction( new SimPredictionGeneric<WorldStateChangeSupportsPrediction>( predictedWsc, HandlePredictionResult_OpenDialogue ));
            comps.events.AddEvent( EventOpenNpcDialogueScreenDazzle.Create( screenName, dialogueData, interactableHandle ));
        }

        private static void HandlePredictionResult_OpenDialogue( SimPredictionGeneric<WorldStateChangeSupportsPrediction> prediction, Components comps )
        {
            // this will instantly close a prediction the client just created if the client misses the dialogue trigger because the user clicked during a command evaluation
            // up to design... I didn't want a dialogue prediction to live forever when the player had already moved on, but this is a bad bad failure mode... Probably won't hit this often...
            if (prediction.GetFinalResult() == PredictionResult.MispredictionServerFrameMissing)
            {
                comps.events.AddEvent( EventCloseNpcDialogueScreen.Create() );
            }
        }
        
        private static void HandleCreatePrediction_ActivatedPickup( Components comps, WorldStateChangePickupRemoved wscToPredict, PredictedCommandFrame.IReadonly clientFrame )
        {
            if (!wscToPredict.WorldStateChangeId.IsValid || wscToPredict.WorldStateChangeId.IthCreated != 0)
            {
                return; // nothing to predict
            }
            
            // this ensures we don't create a prediction for when we receive the initial world state at login but haven't run any commands yet
            if (!clientFrame.GetCommandFrameRo().TryGetWorldCommandRo( wscToPredict.WorldStateChangeId.WorldCommandId, out WorldCommandActivatePickup.IReadonly wscPickupActivatePickup ))
            {
                return;
            }
            
            comps.prediction.RegisterPrediction( new SimPredictionGeneric<WorldStateChangePickupRemoved>( wscToPredict, HandlePredictionResult_ActivatedPickup ));
            comps.events.AddEvent( EventWorldStateChangeSupportsPrediction<WorldStateChangePickupRemoved, EventOnPickupRemoved>.Create(wscToPredict, PredictionFlowType.Prediction));
        }

        private static void HandlePredictionResult_ActivatedPickup( SimPredictionGeneric<WorldStateChangePickupRemoved> prediction, Components comps )
        {
            if (prediction.GetFinalResult().IsMisprediction())
            {
                comps.events.AddEvent(EventWorldStateChangeSupportsPrediction<WorldStateChangePickupRemoved, EventOnPickupRemoved>.Create(prediction.GetGenericPredictedWsc(), PredictionFlowType.Misprediction));
            }
        }
        
        
        #endregion
        
        #region State [Public + Private]
        
        public sealed class Components : EcsComponents
        {
            public State prediction;
            public WorldClient worldClient;
            public GameFsmSystem.State.IReadonly gameFsm;
            public NetworkSystem.State network;
            public ResourceRegistrySystem.State.IReadonly resources;
            public EventSystemState events;
            public WorldState.IReadonly worldStateRo;
            public WorldState.IReadonly worldStatePredictedRo;
            public AssetLibrary assetLibrary;
            public NpcDialogueSystem.State.IReadonly dialogueRo;
            public ScreenSystem.State.IReadonly screensRo;
            public InteractableDB.IReadonly interactableDbRo;
            
            public override void Init( ClientApplicationState appState, GameState gameState )
            {
                prediction = appState.SimPrediction;
                worldClient = appState.WorldClient;
                gameFsm = appState.GetGameFsmRo();
                network = appState.Network;
                resources = appState.GetResourceRegistryRo();
                events = appState.EventSystemState;
                worldStateRo = appState.WorldClient.GetWorldStateRo();
                worldStatePredictedRo = appState.WorldClient.GetPredictedWorldStateRo();
                assetLibrary = appState.AssetLibrary;
                dialogueRo = appState.NpcDialogueState;
                screensRo = appState.Screens;
                interactableDbRo = worldStateRo.GetInteractableDBRo();
            }

            public override void Deinit()
            {
                worldStateRo = null!;
                worldStatePredictedRo = null!;
                interactableDbRo = null!;
            }
        }
        
        public sealed class State : State.IReadonly
        {
            public interface IReadonly
            {
                PredictionFlowType GetPredictionFlowType( WorldStateChangeSupportsPrediction realWscToFind );
            }
            
            public bool IsCommandPredictionEnabled { get; private set; } = true;
            public SimPredictTimeStamp whenLastEval;
            public List<SimPrediction> predictions = new List<SimPrediction>();

            public EventHandlers<Components> eventHandlers = new EventHandlers<Components>(SystemId.SimPredictionSystem, true, LogGroups.Engine, "SimPredictionSystem");
            
            public PredictionId RegisterPrediction( SimPrediction prediction )
            {
                bool hasSame = HasSamePrediction( prediction );
                Log.Assert(LogGroups.Prediction, !hasSame);
                if (hasSame)
                {
                    return PredictionId.Invalid;
                }
                predictions.Add( prediction );
                return prediction.GetPredictionId();
            }

            private bool HasSamePrediction( SimPrediction predictionToFind )
            {
                WorldStateChangeId wscIdToFind = predictionToFind.GetPredictedWsc().GetWorldStateChangeId();
                foreach (SimPrediction prediction in predictions)
                {
                    WorldStateChangeId hasWscId = prediction.GetPredictedWsc().GetWorldStateChangeId();
                    if (hasWscId == wscIdToFind)
                    {
                        return true;
                    }
                }

                return false;
            }

            public PredictionFlowType GetPredictionFlowType( WorldStateChangeSupportsPrediction realWscToFind )
            {
                WorldStateChangeId wscIdToFind = realWscToFind.GetWorldStateChangeId();
                foreach (SimPrediction prediction in predictions)
                {
                    WorldStateChangeId hasWscId = prediction.GetPredictedWsc().GetWorldStateChangeId();
                    if (hasWscId == wscIdToFind)
                    {
                        return prediction.GetFinalResult().IsMisprediction() ? PredictionFlowType.Misprediction : PredictionFlowType.Prediction;
                    }
                }
                
                return PredictionFlowType.RealNotPredicted;
            }
            
            public bool TryGetPrediction( PredictionId predId, out SimPrediction predFound, bool expectToFind = true )
            {
                foreach (SimPrediction prediction in predictions) 
                {
                    if (prediction.GetPredictionId() == predId)
                    {
                        predFound = prediction;
                        return true;
                    }
                }

                Log.Assert(LogGroups.Prediction, !expectToFind, $"Expected to find prediction {predId}" );
                predFound = null!;
                return false;
            }

            public void RemoveDonePredictions()
            {
                for (int idx = predictions.Count - 1; idx >= 0; idx--)
                {
                    if (predictions[idx].IsDone())
                    {
                        predictions.RemoveAt(idx);
                    }
                }
            }

            public void Clear()
            {
                whenLastEval = SimPredictTimeStamp.Invalid;
                predictions.Clear();
            }
            
            public void SetCommandPredictionEnabled( bool set )
            {
                IsCommandPredictionEnabled = set;
            }
        }
        #endregion
    }
}

/*
 * Runs the game simulation. Each command frame is turned into changes to a WorldState, and every
 * change is recorded in WorldStateChanges. ProcessCommandFrame first applies the owner's input
 * (movement, selected ability, chat and feedback flags, missing-frame count). It then passes each
 * of the frame's commands through ResolveWorldCommand. That method runs the command and then
 * ResolveActionStack. ResolveActionStack repeatedly drains the queued-command FIFO, the normal
 * action stack and the finish action stack until all are empty or a size limit from global game
 * data is hit. CurrentWorldCommandId and wscIthCreatedFactory are shared by command resolution and
 * CreateWscId, so change ids can be numbered per command. BindAssetLibrary must be called before
 * any resolution, because these paths read global game data from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using FixedPointy;
using LansaLix.Ares.Navigation;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.SharedSOs.SetupNodes;
using LansaLix.Ares.WorldHandle;
using LansaLix.Logging;
using LogType = LansaLix.Logging.LogType;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares 
{
    /// <summary>
    /// Implements its own IReadonly view, so validation code can be handed the engine without
    /// mutating access.
    /// </summary>
    public sealed class WorldEngine : WorldEngine.IReadonly 
    {
        /// <summary>
        /// Narrow read-only view of the engine; IsValidCommandFromClientPass2 passes it on to
        /// WorldCommand.IsValidCommandFromClient.
        /// </summary>
        public interface IReadonly 
        {
            bool IsOfflineMode { get; }
            AnalyticsIdentity.IReadonly AnalyticsIdentity { get; }
        }
        
        /// <summary>
        /// Set only through BindAssetLibrary. ProcessCommandFrame, ResolveActionStack,
        /// ResolveActions and ResolveActionStackWorldCommands all dereference it to read
        /// MaxActionStackSize or global data, so it must be bound before any of them run.
        /// </summary>
        private SharedDataLoader.AssetLibrary assetLibrary;
        /// <summary>
        /// FIFO filled by QueueWorldCommand and drained only by ResolveActionStackWorldCommands. A
        /// queued command therefore waits until the next ResolveActionStack run, which also treats
        /// a non-empty queue as work to do.
        /// </summary>
        private Queue<WorldCommand> worldCommandsQueue = new Queue<WorldCommand>();
        private Navigation.WorldStateNavigation navigation;
        
        public FixedPointy.Fix CommandFrameFixedUpdateRate { get; set; }
        public bool IsDoingCombatPreview { get; private set; }
        /// <summary>
        /// Static mirror of IsDoingPrediction, written by its setter and compared by its getter's
        /// assert. Being static, it is one value shared by every WorldEngine instance.
        /// </summary>
        public static bool IsDoingPredictionDebug { get; private set; }
        public OfflineType OfflineType { get; private set; }
        public bool IsOfflineMode => OfflineType == LansaLix.OfflineType.OfflineMode;
        public bool IsOfflineSoloRun => OfflineType == LansaLix.OfflineType.OfflineSoloRun;
        public AnalyticsIdentity.IReadonly AnalyticsIdentity { get; }
        
        /// <summary>
        /// Valid only while ProcessCommandFrame resolves one of the frame's commands; outside that
        /// it stays Invalid. CreateWscId stamps this id into every change id it makes.
        /// </summary>
        public WorldCommandId CurrentWorldCommandId { get; private set; } = WorldCommandId.Invalid;
        /// <summary>
        /// Counts, per command id and change type, how many change ids CreateWscId has handed out.
        /// ProcessCommandFrame clears it after each command, so the counts start over for every
        /// command.
        /// </summary>
        private WscIthCreatedFactory wscIthCreatedFactory = new WscIthCreatedFactory();
        public WorldStateChangeFactory WorldStateChangeFactory { get; } = new WorldStateChangeFactory();
        
        /// <summary>
        /// Only started, read and reset when LogActionStack is on. It times one ResolveActionStack
        /// run for the log text.
        /// </summary>
        private LansaLix.ReplaySystem.SystemTime.Stopwatch actionStackStopwatch = new LansaLix.ReplaySystem.SystemTime.Stopwatch();
        public static bool LogActionStack { get; set; } = false;
        /// <summary>
        /// A logged resolve slower than this many milliseconds is reported with Log.Error instead
        /// of Log.Info. With the default 300, a 0.45 s resolve counts as an error.
        /// </summary>
        public static int ActionStackErrorThresholdMs { get; set; } = 300;
        /// <summary>
        /// Replaced at the start of each logged resolve, then appended to by ResolveAction for
        /// every action resolved.
        /// </summary>
        private string actionStackLog = string.Empty;
        /// <summary>
        /// Set semantics: blocking the same entity twice, or unblocking one that was never blocked,
        /// changes nothing.
        /// </summary>
        private HashSet<EntityHandle> entitiesWithQuestUpdatesBlocked = new HashSet<EntityHandle>();
        
        /// <summary>
        /// The asset library and navigation are not set here; BindAssetLibrary and BindNavigation
        /// supply them after construction.
        /// </summary>
        public WorldEngine(OfflineType setOfflineType, AnalyticsIdentity.IReadonly setAnalyticsIdentity, bool setIsCombatPreview = false) 
        {
            OfflineType = setOfflineType;
            IsDoingCombatPreview = setIsCombatPreview;
            AnalyticsIdentity = setAnalyticsIdentity;
        }
        
        public void BindAssetLibrary(AssetLibrary bindAssetLibrary) 
        {
            assetLibrary = bindAssetLibrary;
        }

        public void BindNavigation(Navigation.WorldStateNavigation bindNavigation) 
        {
            navigation = bindNavigation;
        }

        /// <summary>
        /// Commands queued here are resolved in arrival order by ResolveActionStackWorldCommands,
        /// between actions and at the start of each pass of ResolveActionStack.
        /// </summary>
        public void QueueWorldCommand(WorldCommand command) 
        {
            worldCommandsQueue.Enqueue(command);
        }

        public bool IsWorldCommandQueueEmpty() 
        {
            return worldCommandsQueue.Count == 0;
        }

        public Navigation.WorldStateNavigation GetNavigation()
        {
            return navigation;
        }

        public Navigation.WorldStateNavigation.IReadonly GetNavigationRo()
        {
            return navigation;
        }

        private bool isDoingPrediction = false;
        /// <summary>
        /// True only while ProcessCommandFrame runs with prediction set. The setter writes both the
        /// instance field and the static mirror, so the getter's assert holds.
        /// </summary>
        public bool IsDoingPrediction
        {
            get
            {
                Log.Assert(LogGroups.Engine, isDoingPrediction == IsDoingPredictionDebug);
                return isDoingPrediction;
            }
            private set
            {
                isDoingPrediction = value;
                IsDoingPredictionDebug = value;
            }
        }
        
        /// <summary>
        /// Resolves one command and then the action stack it may have filled. If an action stack
        /// resolve is already in progress, the inner ResolveActionStack returns at once and the
        /// outer loop picks up the new actions.
        /// </summary>
        public void ResolveWorldCommand(WorldCommand command, WorldState worldState, WorldStateChanges worldStateChanges) 
        {
            using (new ProfilingUtils.Sample($"WorldEngine.ResolveWorldCommand.{command.GetType().Name}")) 
            {
                Log.Info(LogGroups.Engine, $"Resolve command: {command}");

                // The command may change logging on worldStateChanges; the finally block restores
                // the caller's setting even if Resolve or the stack resolve throws.
                bool savedEnable = worldStateChanges.IsLoggingEnabled;
                try {
                    command.Resolve(this, worldState, assetLibrary, worldStateChanges);
                    ResolveActionStack(ActionStackResolutionTrigger.ResolveWorldCommand, worldState, worldStateChanges);
                } finally {
                    worldStateChanges.IsLoggingEnabled = savedEnable;
                }
            }
        }

        public void ProcessCommandFrame(CommandFrame commandFrame, 
            WorldState worldState, 
            EntityHandle commandOwnerEntHandle, 
            WorldStateChanges worldStateChanges, 
            bool prediction,
            bool applyCommandsOnly,
            bool isServerProcessingClientCommands,
            IMaliciousBytesHandler maliciousBytesHandler) 
        {
            using (new ProfilingUtils.Sample("WorldEngine.ProcessCommandFrame")) 
            {
                // Nested frame processing is not expected: prediction must already be off when a
                // frame starts.
                Log.Assert(LogGroups.Networking, !IsDoingPrediction);
                
                IsDoingPrediction = prediction;
                
                // Input is applied only when commands are not processed alone, the owner handle is
                // valid, and the owner exists in the unit combat DB.
                if (!applyCommandsOnly && commandOwnerEntHandle.IsValid && worldState.GetUnitCombatDB().GetHasEntity(commandOwnerEntHandle))
                {
                    InputState commandFrameInput = commandFrame.GetInputState();
                    // A frame without input is re-simulated with an input state built from the
                    // owner's stored state, and is counted as missing below.
                    bool resimulatingFrameDueToNoInput = commandFrameInput == null;
                    if (commandFrameInput == null)
                    {
                        commandFrameInput = UnitCombatDBHelper.CreateInputStateForMissingCommandFrame(commandOwnerEntHandle, worldState);
                    }
                    
                    // These three flags come straight from the frame's input, whether received or
                    // synthesized.
                    worldState.GetAbilityDB().SetSelectedAbilityInUse(commandOwnerEntHandle, commandFrameInput.GetSelectedAbilityInUse());
                    worldState.GetPlayerPropertyDB().SetIsChatting(commandOwnerEntHandle, commandFrameInput.GetIsChatScreenOpen());
                    worldState.GetPlayerPropertyDB().SetIsSubmittingFeedback(commandOwnerEntHandle, commandFrameInput.GetIsFeedbackScreenOpen());
                    
                    // Evaluate input in movement model
                    WorldEngineHelper.EvalMovement(commandFrameInput, worldState, commandOwnerEntHandle, assetLibrary.GetOrLoadGlobalGameData(), CommandFrameFixedUpdateRate, navigation, assetLibrary, worldStateChanges);

                    // The pooled MissingFrameState is filled from the DB, updated, and written
                    // back; the using returns it to the pool at scope end.
                    using var handle = GenericPools.Get(out MissingFrameState missingFrameState);

                    worldState.GetUnitCombatDB().GetMissingFrameState(commandOwnerEntHandle, missingFrameState);
                    
                    //Keep track of missing frames
                    int numMissingFrames = resimulatingFrameDueToNoInput ? (missingFrameState.NumMissingFramesSoFar + 1) : 0;
                    // Consecutive missing frames accumulate and any real input resets the count.
                    // With 2 missed so far, another missing frame stores 3; a frame with input
                    // stores 0.
                    missingFrameState.Set(numMissingFrames, commandFrameInput);

                    worldState.GetUnitCombatDB().SetMissingFrameState(commandOwnerEntHandle, missingFrameState);
                }

                // Walks a pooled copy of the frame's commands, so the RemoveWorldCommand call
                // below does not alter the sequence being iterated.
                using var listScope = GenericPools.GetList(out var resolvedWorldCommands, commandFrame.GetWorldCommands());
                foreach(var worldCommand in resolvedWorldCommands)
                {
                    using var commandScope = new ProfilingUtils.Sample("ProcessCommandFrame.Cmd");
                    // While predicting, only commands marked as predicted are resolved; the rest
                    // are skipped for this pass.
                    if (prediction && !worldCommand.IsPredicted()) {
                        continue;
                    }
                    // Every command in the frame is tagged with the frame's own owner handle
                    // before validation and resolution.
                    worldCommand.SetPlayerInitiatedEntHandle(commandFrame.GetCommandOwnerEntityHandle());

                    // This is the first check of two checks stages for very basic issues
                    if (isServerProcessingClientCommands)
                    {
                        // For the duration of validation, malicious-bytes reports are attributed
                        // to this frame's owner.
                        using var setMaliciousBytes = new SetMaliciousBytesHandlerClientToBlameInThisScope(maliciousBytesHandler, commandOwnerEntHandle);
                        // Pass2 runs only when Pass1 succeeds. A command failing either pass is
                        // removed from the frame and never resolved.
                        if (!IsValidCommandFromClientPass1(worldCommand, commandOwnerEntHandle) || !IsValidCommandFromClientPass2(worldCommand, this, worldState, assetLibrary))
                        {
                            commandFrame.RemoveWorldCommand(worldCommand);
                            continue;
                        }
                    }

                    // The id is set just for this resolve, so change ids made during it carry this
                    // command's id, and it is reset right after.
                    Log.Assert(LogGroups.Networking, !CurrentWorldCommandId.IsValid);
                    CurrentWorldCommandId = worldCommand.GetWorldCommandId();
                    ResolveWorldCommand(worldCommand, worldState, worldStateChanges);
                    CurrentWorldCommandId = WorldCommandId.Invalid;
                    // You can obviously create multiple of this WSC at the same WC, but you have to make them in an order where
                    // that can be predictable for the client to recreate.
                    wscIthCreatedFactory.Clear(); // Clear so that this factory can be used for create per worldCommand instead of per wholeCommandFrame
                }

                // Quest state is re-evaluated for a valid owner even during prediction; dialogue
                // events are rolled only outside prediction.
                if (commandOwnerEntHandle.IsValid)
                {
                    QuestHelper.EvaluateQuestStateChanges(commandOwnerEntHandle, this, worldState, assetLibrary, worldStateChanges);
                    if (!prediction)
                    {
                        DialogueHelper.RollDialogueEventsIfNecessary(commandOwnerEntHandle, this, worldState, assetLibrary, worldStateChanges);
                    }
                }
                
                // Records the owner's position, rotation and moving flag for this frame number.
                // This happens only outside prediction, outside server validation of client
                // commands, and only for an owner present in the unit combat DB.
                if (!prediction && !isServerProcessingClientCommands && commandOwnerEntHandle.IsValid && worldState.GetUnitCombatDB().GetHasEntity(commandOwnerEntHandle)) {
                    FixVec2 entityPosition = worldState.GetWorldBoardDBRo().GetEntityPosition(commandOwnerEntHandle);
                    Fix entityRotation = worldState.GetWorldBoardDBRo().GetEntityRotation(commandOwnerEntHandle);
                    bool entityIsMoving = worldState.GetWorldBoardDB().GetEntityIsMoving( commandOwnerEntHandle );
                        
                    worldStateChanges.Add(WorldStateChangeRemotePlayerMovementFrame.Create(commandOwnerEntHandle, commandFrame.GetFrame(), entityPosition, entityRotation, entityIsMoving, WorldStateChangeFactory), false);
                }
                
                IsDoingPrediction = false;
            }
        }

        /// <summary>
        /// Cheap checks needing no world state. Each failure logs a malicious-bytes error and
        /// rejects the command. A command restricted to player A but sent by B is rejected; an
        /// invalid restriction handle means no restriction.
        /// </summary>
        public static bool IsValidCommandFromClientPass1(WorldCommand worldCommand, EntityHandle commandOwnerEntHandle) 
        {
            if (!worldCommand.CanBeSentFromClient()) {
                Log.MaliciousBytesError(LogType.Error, $"WorldCommand sent from client but marked as a command that shouldn't be sent from client. [DDI] {worldCommand}");
                return false;
            }

            // Cheat commands are accepted only when cheats are enabled.
            if (!CoreUtilShared.AreCheatsEnabled() && worldCommand.IsCheatFromClient())
            {
                Log.MaliciousBytesError(LogType.Error, $"WorldCommand is a cheat, but cheats aren't enabled [DDI] {worldCommand}");
                return false;
            }

            var playerHandle = worldCommand.GetPlayerHandleCanOnlyBeSentByThisClient();
            if (playerHandle.IsValid && playerHandle != commandOwnerEntHandle) {
                Log.MaliciousBytesError(LogType.Error, $"WorldCommand affects an entity but was sent from a different entity [DDI] {worldCommand} affects {playerHandle} but was sent from {commandOwnerEntHandle}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Delegates to the command's own check against read-only views of the engine and world,
        /// under a profiling sample.
        /// </summary>
        public static bool IsValidCommandFromClientPass2(WorldCommand worldCommand, IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            using var _ = new ProfilingUtils.Sample("IsValidCommandFromClientPass2");
            if (!worldCommand.IsValidCommandFromClient(worldEngineRo, worldStateRo, assetLibrary)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Drains queued commands, normal actions and finish actions in repeated passes. It is
        /// bracketed by ActionStackBegin and ActionStackEnd changes, and capped by
        /// MaxActionStackSize from global game data.
        /// </summary>
        public void ResolveActionStack(ActionStackResolutionTrigger actionStackResolutionTrigger, WorldState worldState, WorldStateChanges worldStateChanges) 
        {
            var normalStackDB = worldState.GetActionStackDB();
            var finishStackDB = worldState.GetFinishActionStackDB();
            int maxActionStackSize = assetLibrary.GetOrLoadGlobalGameData().MaxActionStackSize;
            // Both stacks carry an in-progress flag; any call made while either is set is a no-op,
            // so nested calls leave the work to the outer loop.
            if (normalStackDB.IsResolvingActionStack || finishStackDB.IsResolvingActionStack) {
                return; //Recursive actions are dangerous. Since resolving an action can trigger an additional ResolveActionStack (move north triggers collision) recursion can happen easily
            }
            // Without this early return, an idle call would still emit Begin and End changes and
            // log output.
            if (normalStackDB.IsEmpty() && finishStackDB.IsEmpty() && IsWorldCommandQueueEmpty()) {
                return; //Nothing to do
            }
            if (LogActionStack)
            {
                actionStackLog = $"***************************\n Actionstack resolve: Start\n --Seconds since last resolve {actionStackStopwatch.Elapsed.TotalSeconds}\n";
                actionStackStopwatch.Reset();
                actionStackStopwatch.Start();
            }
            // Set before any work, so commands and actions resolved inside this loop cannot start
            // a second resolve.
            normalStackDB.SetIsResolvingActionStack(true);
            finishStackDB.SetIsResolvingActionStack(true);
            worldStateChanges.Add(new WorldStateChangeActionStackBegin(actionStackResolutionTrigger));
            bool didOverFlowStack = false;
            // Continues while both stacks' added-action counts stay below the limit and any of the
            // three sources has work. With a limit of 100, reaching 100 added actions on either
            // stack ends the loop.
            while (normalStackDB.AddedActionsSinceLastResolve < maxActionStackSize
                   && finishStackDB.AddedActionsSinceLastResolve < maxActionStackSize
                   && (!normalStackDB.IsEmpty() || !finishStackDB.IsEmpty() || !IsWorldCommandQueueEmpty()))
            {
                //Resolve all queued commands
                ResolveActionStackWorldCommands(worldState, worldStateChanges, out didOverFlowStack);
                if (didOverFlowStack) {
                    break;
                }
                
                //Resolve normal actions. Each resolve can queue more actions or commands
                ResolveActions(normalStackDB, worldState, worldStateChanges:worldStateChanges, false, out didOverFlowStack);
                if (didOverFlowStack) {
                    break;
                }

                //Resolve finish actions. This is last incase the units died from an earlier resolve
                ResolveActions(finishStackDB, worldState, worldStateChanges: worldStateChanges,  true, out didOverFlowStack);
                if (didOverFlowStack) {
                    break;
                }
            }

            const string RecursiveAbilityError = "Exiting resolution of action stack early and clearing remaining actions. Possible recursive ability. See most recently added actions";
            // When any sub-step overflowed or either count reached the limit, both stacks are
            // cleared so no actions carry over to the next resolve.
            if (didOverFlowStack || normalStackDB.AddedActionsSinceLastResolve >= maxActionStackSize || finishStackDB.AddedActionsSinceLastResolve >= maxActionStackSize)
            {
                Log.Error(LogGroups.GameData, RecursiveAbilityError, LogOptions.ReduceDuplicates);
                normalStackDB.ForceRemoveAllActions();
                finishStackDB.ForceRemoveAllActions();
            }
            
            // The End change and flag reset happen on every path past the early returns, including
            // overflow.
            worldStateChanges.Add(new WorldStateChangeActionStackEnd());
            normalStackDB.SetIsResolvingActionStack(false);
            finishStackDB.SetIsResolvingActionStack(false);
            if (LogActionStack)
            {
                actionStackLog += $"Actionstack resolve: End. -- Elapsed seconds: {actionStackStopwatch.Elapsed.TotalSeconds} \n***************************\n";
                // Compares the whole resolve time against ActionStackErrorThresholdMs to choose
                // between an error log and an info log.
                if (actionStackStopwatch.Elapsed.TotalMilliseconds > ActionStackErrorThresholdMs)
                {
                    Log.Error(LogGroups.Gameflow, actionStackLog);
                }
                else
                {
                    Log.Info(LogGroups.Gameflow, actionStackLog);
                }
                actionStackStopwatch.Reset();
            }
        }

        /// <summary>
        /// Takes actions one at a time from the bottom of the stack until it is empty. Each valid
        /// action's graph is resolved between ActionBegin and ActionEnd changes, and queued
        /// commands are drained after each action.
        /// </summary>
        private void ResolveActions(ActionStackDB actionStackDb, 
            WorldState worldState, 
            WorldStateChanges worldStateChanges,
            bool isFinishAction,
            out bool didOverflowStack)
        {
            var entityDbRo = worldState.GetEntityDBRo();
            // The same limit as ResolveActionStack, compared here against this stack's
            // added-action count.
            int maxActionStackSize = assetLibrary.GetOrLoadGlobalGameData().MaxActionStackSize;
            didOverflowStack = false;
            while (!actionStackDb.IsEmpty())
            {
                ActionState actionState = actionStackDb.RemoveFromBottomOfStack();
                ActionData actionData = actionState.GetActionData();
                
                // The check comes after removal, so the action just taken is discarded unresolved
                // when the limit is reached, together with everything left.
                if (actionStackDb.AddedActionsSinceLastResolve >= maxActionStackSize) {
                    actionStackDb.ForceRemoveAllActions();
                    didOverflowStack = true;
                    break;
                }
                
                Log.Assert(LogGroups.Gameplay, actionState != null);
                // Actions failing the validity check are dropped with no changes recorded.
                if (actionState != null && CheckActionStateIsValid(actionState, entityDbRo, isFinishAction))
                {
                    worldStateChanges.Add(new WorldStateChangeActionBegin(actionData, actionState));
                    ResolveAction(actionState, actionData, worldState, worldStateChanges);
                    worldStateChanges.Add(new WorldStateChangeActionEnd(actionData));
                    
                    //Also resolve commands after each action
                    ResolveActionStackWorldCommands(worldState, worldStateChanges, out didOverflowStack);
                    if (didOverflowStack)
                    {
                        const string RecursiveAbilityError = "Exiting resolution of action stack early and clearing remaining actions. Possible recursive ability. See most recently added actions";
                        Log.Error(LogGroups.GameData, RecursiveAbilityError, LogOptions.ReduceDuplicates);
                        actionStackDb.ForceRemoveAllActions();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Dequeues and resolves queued commands in order, each wrapped in QueuedCommandBegin/End
        /// changes. The overflow flag is set only if commands remain after the limit. With a limit
        /// of 100, the count check 101 &gt; 100 is first true after 101 commands, so 101 are
        /// resolved before overflow.
        /// </summary>
        private void ResolveActionStackWorldCommands(WorldState worldState, WorldStateChanges worldStateChanges, out bool didOverflowMaxWorldCommandSize)
        {
            int worldCommandCount = 0;
            int maxWorldCommandSize = assetLibrary.GetOrLoadGlobalGameData().MaxActionStackSize;
            didOverflowMaxWorldCommandSize = false;
            while (!IsWorldCommandQueueEmpty()) 
            {
                // Uses MaxActionStackSize as the command cap as well.
                if (worldCommandCount > maxWorldCommandSize) {
                    didOverflowMaxWorldCommandSize = true;
                    break;
                }
                
                var queuedCommand = worldCommandsQueue.Dequeue();
                worldStateChanges.Add(new WorldStateChangeQueuedCommandBegin(queuedCommand.GetFbType()));
                ResolveWorldCommand(queuedCommand, worldState, worldStateChanges);
                worldStateChanges.Add(new WorldStateChangeQueuedCommandEnd(queuedCommand.GetFbType()));
                worldCommandCount++;
            }
        }
        
        /// <summary>
        /// An action is valid when its target unit still exists. A finish action belonging to an
        /// ability is also valid when its target handle is invalid. A finish action whose valid
        /// handle points at a removed unit is still rejected.
        /// </summary>
        private bool CheckActionStateIsValid(ActionState.IReadonly actionState, EntityDB.IReadonly entityDbRo, bool isFinishAction) 
        {
            EntityHandle targetUnitHandle = actionState.GetTargetUnitHandle(); // The unit hit by the action
            bool actionForAbility = actionState.GetAbilityData() != null;
            return (entityDbRo.GetHasEntity(targetUnitHandle) || (targetUnitHandle.IsInvalid && isFinishAction && actionForAbility)); //Finish actions are intended to stick around after their target unit has been removed from world state
        }

        /// <summary>
        /// Runs the action's graph from its first entry node, following each node's returned next
        /// node until one returns null. A graph with no entry node, or a null graph, resolves
        /// nothing.
        /// </summary>
        private void ResolveAction(ActionState.IReadonly actionState, ActionData actionData, WorldState worldState, WorldStateChanges worldStateChanges) 
        {
            var actionNodeMethodParameters = new ActionNodeMethodParameters(actionState, actionData, this, worldState, worldState, assetLibrary);

            // Captured before the graph runs, so the dead-unit check below depends on whether a
            // combat zone was active when the action started.
            EntityHandle enteringEncounterEntityHandle = worldState.GetCombatZoneDBRo().GetFirstActiveCombatZone();

            ActionGraph graph = actionData.GetActionGraph();
            if (graph == null)
            {
                return;
            }
            if (LogActionStack)
            {
                actionStackLog += $"Actionstack resolve: action- {actionData.name}. Elapsed time: {actionStackStopwatch.Elapsed.TotalSeconds} \n";
            }
            ActionNodeBase node = null;
            // The first ActionNodeEntry in list order is used; any later entry nodes are ignored.
            for (int i = 0; i < graph.nodes.Count; ++i)
            {
                ActionNodeBase actionNode = graph.nodes[i] as ActionNodeBase;
                if (actionNode != null &&
                    actionNode is ActionNodeEntry)
                {
                    node = actionNode;
                    break;
                }
            }

            // An exception ends the walk at the failing node; it is logged and the remaining nodes
            // are not resolved, but the dead-unit check still runs.
            try {
                while (node != null)
                {
                    node = node.Resolve(actionNodeMethodParameters, worldStateChanges);
                }
            } catch (Exception e) {
                Log.Error(LogGroups.ActionStack, $"Unhandled exception while resolving action graph {graph.name}: {e}");
            }
            
            if (enteringEncounterEntityHandle.IsValid)
            {
                //Do this once at the end after all enter encounter statuses are resolved. They seemed to cause issues in the middle of applying stati, costs, damage, etc
                WorldEngineHelper.CheckForDeadUnits(false, this, worldState, actionNodeMethodParameters.assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// Moves a unit into a combat zone. It clears the unit's goal position, records its current
        /// position, applies the zone-entry reset and resets cooldowns. It then emits the enter
        /// change and either starts the encounter or joins the one already running.
        /// </summary>
        public static void UnitEnterCombat(EntityHandle unitEntityHandle, EntityHandle combatZoneEntityHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, bool procStatusEffects = false) 
        {
            UnitCombatDB unitCombatDB = worldState.GetUnitCombatDB();
            AbilityDB abilityDbRo = worldState.GetAbilityDB();

            worldState.GetWorldBoardDB().SetEntityGoalPosition(unitEntityHandle, false, FixVec2.ZERO);
            
            CombatState combatState = worldState.GetCombatZoneDB().GetCombatState(combatZoneEntityHandle);
            // Get the position of the unit entering encounter
            FixVec2 worldPosition = worldState.GetWorldBoardDBRo().GetEntityPosition(unitEntityHandle);
            unitCombatDB.SetLastWorldPositionInCombat(unitEntityHandle, worldPosition);
            WorldEngineHelper.EvalResetCombatZoneOnEntry(unitEntityHandle, worldState);
            // Reset abilities
            abilityDbRo.ResetAbilityCooldowns(unitEntityHandle);
            
            foreach (Handle<AbilityInUse> abilityInUse in abilityDbRo.GetAllAbilitiesInUse(unitEntityHandle)) 
            {
                string abilityDataId = abilityDbRo.GetAbilityInUseDataId(unitEntityHandle, abilityInUse);
                // Abilities whose data cannot be found are logged and skipped; the rest of the
                // unit's abilities are still processed.
                if (!assetLibrary.TryGetData(abilityDataId, out AbilityData abilityData, true)) 
                {
                    Log.Error(LogGroups.Gameplay, $"Failed to find AbilityData with ID {abilityDataId}");
                    continue;
                }
                // Only abilities flagged to start on cooldown with a positive turn count are set.
                // With an adjusted count of 2, the stored count is 3.
                if (abilityData.StartsCombatOnCooldown && abilityData.CooldownTurnCount > 0) 
                {
                    int adjustedCooldownTurnCount = AbilityDBHelper.GetAdjustedCooldownTurnCount(abilityData, unitEntityHandle, unitCombatDB);
                    abilityDbRo.SetAbilityCooldownTurnCount(unitEntityHandle, abilityInUse, adjustedCooldownTurnCount + 1); // Plus one because set turn count replaces normal decrement
                }
            }
            
            // The zone may have no combat state or turn machine. Then the phase reported below is
            // INITIAL and the turn-phase branch is skipped.
            TurnPhaseStateMachine turnState = combatState?.turnPhaseStateMachine;
            TurnPhase turnPhase = turnState?.GetCurrentTurnPhase() ?? TurnPhase.INITIAL;
            Team team = unitCombatDB.GetTeam(unitEntityHandle);

            // Make sure every entering unit adds a wsc since it could have been removed when exiting zone!
            worldStateChanges.Add(new WorldStateChangeUnitEnterCombat(unitEntityHandle, combatZoneEntityHandle, turnPhase, team), false);
            if (turnState != null)
            {
                // At INITIAL, every enemy in the zone is told to aggro, combat health lost is
                // reset without an entity argument, and the turn phase loop is advanced to start
                // the encounter.
                if (turnPhase == TurnPhase.INITIAL) 
                {
                    foreach (var enemyHandle in unitCombatDB.GetUnitsInCombatZone(combatZoneEntityHandle, Team.Enemy))
                    {
                        worldStateChanges.Add(new WorldStateChangeAiAggro(enemyHandle, combatZoneEntityHandle), false);
                    }

                    unitCombatDB.ResetCombatHealthLost();
                    CombatEngineHelper.AdvanceTurnPhaseLoop(worldEngine, worldState, assetLibrary, worldStateChanges, turnState, combatZoneEntityHandle);
                } 
                else
                {
                    // Joining mid-encounter emits its own change. On-first-turn status effects
                    // proc only during the player turn and only when the caller passes
                    // procStatusEffects.
                    worldStateChanges.Add(new WorldStateChangePlayerEnteredExistingCombat(unitEntityHandle, combatZoneEntityHandle, turnPhase), false);
                    if (turnPhase == TurnPhase.PlayerTurn && procStatusEffects) {
                        // On*Encounter StatusEffects for this unit triggers once per turn, regardless if it joins mid encounter
                        CombatEngineHelper.ProcAllStatusEffects(unitEntityHandle, unitEntityHandle, ProcType.OnFirstTurnInCombat, 0, (IReadOnlyList<ActionTagData>)null,true, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                }
            }
        }
        
        /////////////////////////////
        /// INTERNAL HELPER
        /////////////////////////////
        public WorldStateChangeId CreateWscId(Type type, string desc = "", [CallerFilePath] string sourceFile = "", [CallerLineNumber] int lineNumber = -1) {
            // The index counts earlier requests for the same type under the current command.
            // Paired with the command id, it gives ids that depend only on the order of creation
            // within that command. Outside a command the id is Invalid, and the counter for
            // Invalid is not cleared by the per-command Clear.
            int ith = wscIthCreatedFactory.GetIthCreated(CurrentWorldCommandId, type);
            return WorldStateChangeId.CreateAtLine(CurrentWorldCommandId, ith, desc, sourceFile, lineNumber);
        }

        /// <summary>
        /// Only updates the blocked set; AreQuestUpdatesBlocked is the only reader of it in this
        /// class.
        /// </summary>
        public void SetQuestUpdatesBlocked(EntityHandle entityHandle, bool blocked) 
        {
            if (blocked) {
                entitiesWithQuestUpdatesBlocked.Add(entityHandle);
            }
            else {
                entitiesWithQuestUpdatesBlocked.Remove(entityHandle);
            }
        }
        
        public bool AreQuestUpdatesBlocked(EntityHandle entityHandle) 
        {
            return entitiesWithQuestUpdatesBlocked.Contains(entityHandle);
        }
    }
}

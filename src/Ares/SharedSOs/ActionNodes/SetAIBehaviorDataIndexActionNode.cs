/*
 * Graph action node that switches the casting unit to another entry of its AI behavior data,
 * chosen by an integer input port, and then passes control on to the exit port. Resolve makes no
 * change in preview mode or when there is no world state. Otherwise it reads the caster's GUID
 * from the scriptable-object DB and uses it to load the caster's UnitData from the asset library.
 * If the index is accepted, it clears the caster's regular and direct-attack intents, stores the
 * new index, resets the behavior data and sets the AI default state. Each change is recorded in
 * worldStateChanges, and every path returns the exit node.
 */
using XNode;
using static XNode.Node;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class SetAIBehaviorDataIndexActionNode : ActionNodeBase {
        /// <summary>
        /// Control-flow ports. With Override, a new connection replaces the old one, so each
        /// control port has at most one link.
        /// </summary>
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override,
             typeConstraint: TypeConstraint.Strict)] PortControl enter = new();
        [SerializeField, Output(backingValue: ShowBackingValue.Never, connectionType: ConnectionType.Override,
             typeConstraint: TypeConstraint.Strict)] PortControl exit = new();
        /// <summary>
        /// Index of the behavior data to switch to. A negative value makes Resolve exit without
        /// touching the unit.
        /// </summary>
        [SerializeField, Input] PortInteger aiBehaviorDataIndex = new();
        
        public override string GetDescription() {
            return "Sets the AIBehaviorData index";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges) {
            if (methodParams.isPreview) {
                return GetExitNode();
            }

            if (methodParams.worldState == null) {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }
            
            int behaviorDataIndex = GetPortInteger(nameof(aiBehaviorDataIndex), methodParams);
            ScriptableObjectDB.IReadonly scriptableObjectDB = methodParams.worldState.GetScriptableObjectDBRo();
            UnitCombatDB combatDB = methodParams.worldState.GetUnitCombatDB();
            AIActionIntentDB aiActionIntentDB = methodParams.worldState.GetAIActionIntentDB();
            // With an index of -1, for example, Resolve returns here. The DB lookups above have
            // already run but nothing has been written.
            if (behaviorDataIndex < 0) {
                return GetExitNode();
            }

            // If the caster has no GUID, or the library holds no UnitData for it, control falls
            // through silently to the exit. Only the range check below logs anything.
            if (scriptableObjectDB.TryGetGuid(methodParams.casterEntityHandle, out string unitDataGuid)) {
                if (methodParams.assetLibrary.TryGetData(unitDataGuid, out UnitData unitData)) {
                    // Note: alternativeAIBehavior IS 1-based, while BehaviorDataIndex is, as its name implies, zero-based. so comparing behaviorDataIndex to alternativeAIBehaviorCount is fine.
                    if (behaviorDataIndex <= unitData.AlternateAIBehaviorDataCount) {
                        // If no behavior data is found at an accepted index, the node also changes
                        // nothing and logs nothing.
                        if (unitData.TryGetBehaviorDataByIndex(behaviorDataIndex, out AIBehaviorData behaviorData)) {
                            // Both kinds of AI intent are cleared before the new index is stored,
                            // so the caster keeps no intents queued under its previous behavior.
                            AIActionIntentDBHelper.RemoveAIUnitRegularIntents(aiActionIntentDB, methodParams.casterEntityHandle, worldStateChanges);
                            AIActionIntentDBHelper.RemoveAIUnitDirectAttackIntents(aiActionIntentDB, methodParams.casterEntityHandle, worldStateChanges);
                            combatDB.SetCurrentAIBehaviorIndex(methodParams.casterEntityHandle, behaviorDataIndex);
                            worldStateChanges.Add(new WorldStateChangeBossChangedAIBehaviorData(methodParams.casterEntityHandle));
                            // The reset runs after the new index is stored. The default state is
                            // written after the reset, so the new behavior's AIDefaultState is the
                            // last AI state set.
                            EntityDBHelpers.ResetBehaviorData(methodParams.casterEntityHandle, methodParams.worldState, methodParams.assetLibrary);
                            combatDB.SetCurrentAIState(methodParams.casterEntityHandle, behaviorData.AIDefaultState);
                            worldStateChanges.Add(new WorldStateChangeAiStateChanged(methodParams.casterEntityHandle, behaviorData.AIDefaultState));
                        }
                    } else {
                        // Logged under Gameflow rather than ActionStack. The unit keeps its
                        // current behavior.
                        Log.Error(
                            LogGroups.Gameflow,
                            $"Attempting to set out of range behavior data index on entity {methodParams.casterEntityHandle}");
                    }
                }
            }
            
            return GetExitNode();
        }
    }
}

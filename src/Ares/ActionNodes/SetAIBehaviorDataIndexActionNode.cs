/*
 * Switches the caster's AI behavior data to the one at a given index and resets its AI around the
 * switch. The caster handle is mapped to a guid, then to its UnitData asset. The index is checked
 * against AlternateAIBehaviorDataCount and resolved to behavior data. If that succeeds, pending
 * regular and direct-attack intents are cleared, the new index is stored, behavior data is reset
 * and the AI state is set to the new data's default, with each change recorded.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class SetAIBehaviorDataIndexActionNode : ActionNodeBase
    {
        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortControl enter = new();

        [Output(connectionType = ConnectionType.Override), SerializeField]
        private PortControl exit = new();

        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortInteger aiBehaviorDataIndex = new();
        
        public override string GetDescription() => "Sets the AIBehaviorData index";
        
        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }
            
            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }
            // The local named worldState holds the read-only scriptable-object DB; it is used only
            // to map the caster handle to its asset guid.
            var worldState = methodParams.worldState.GetScriptableObjectDBRo();
            var unitCombat = methodParams.worldState.GetUnitCombatDB();
            var intentDB = methodParams.worldState.GetAIActionIntentDB();

            var index = GetPortInteger(nameof(aiBehaviorDataIndex), methodParams);
            
            // Negative indices are dropped silently, with no log.
            if (index < 0)
            {
                return GetExitNode();
            }
            
            // A caster with no guid or no UnitData asset is skipped silently as well.
            if (worldState.TryGetGuid(methodParams.casterEntityHandle, out var guid))
            {
                if (methodParams.assetLibrary.TryGetData<UnitData>(guid, out var unitData))
                {
                    // The bound is inclusive: with a count of 2, indices 0, 1 and 2 pass, and 3
                    // logs an error. A passing index whose lookup fails changes nothing and logs
                    // nothing.
                    if (index <= unitData.AlternateAIBehaviorDataCount)
                    {
                        if (unitData.TryGetBehaviorDataByIndex(index, out var behaviorData))
                        {
                            // Intents queued under the old behavior data are removed before the
                            // index changes, so none of them run after the switch.
                            AIActionIntentDBHelper.RemoveAIUnitRegularIntents(intentDB, methodParams.casterEntityHandle, worldStateChanges);

                            //Make sure the boss doesn't immediately attack after this shift
                            AIActionIntentDBHelper.RemoveAIUnitDirectAttackIntents(intentDB, methodParams.casterEntityHandle, worldStateChanges);
			    			unitCombat.SetCurrentAIBehaviorIndex(methodParams.casterEntityHandle, index);
                            worldStateChanges.Add(new WorldStateChangeBossChangedAIBehaviorData(methodParams.casterEntityHandle), false);
                            // The reset runs after the new index is stored, and the default AI
                            // state is applied after the reset.
                            EntityDBHelpers.ResetBehaviorData(methodParams.casterEntityHandle, methodParams.worldState, methodParams.assetLibrary);
                            unitCombat.SetCurrentAIState(methodParams.casterEntityHandle, behaviorData.AIDefaultState);
                            worldStateChanges.Add(new WorldStateChangeAiStateChanged(methodParams.casterEntityHandle, behaviorData.AIDefaultState), false);
                        }
                    }
                    else
                    {
                        Log.Error(LogGroups.Gameflow, $"Attempting to set out of range behavior data index on entity {methodParams.casterEntityHandle}");
                    }
                }
            }

            return GetExitNode();
        }
    }
}

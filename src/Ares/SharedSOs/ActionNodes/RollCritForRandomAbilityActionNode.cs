/*
 * Rolls a crit for one randomly picked ability the owner has in use, as an action-graph node,
 * optionally limited to abilities carrying one of the given action tags. Resolve loads the owner's
 * in-use handles and their AbilityData into two pooled lists kept index-aligned, and
 * GetAbilitiesToAddCrit prunes both in step. If nothing survives, the lists are rebuilt and pruned
 * again with cooldowns ignored. One entry is then picked with an RNG seeded from the owner's
 * personal seed, and the roll goes to AbilityDBHelper.RollCritForAbility with the shared
 * WorldStateChanges. Every path, failures included, returns the exit node.
 */
using System.Collections.Generic;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.WorldHandle;
using XNode;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class RollCritForRandomAbilityActionNode : ActionNodeBase
    {
        [Input(connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict), SerializeField]
        private PortControl enter = new PortControl();

        [Output(connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict), SerializeField]
        private PortControl exit = new PortControl();
        
        [Input(connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict), SerializeField]
        private PortEntityHandle ownerUnitHandle = new PortEntityHandle();

        [Input(connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict), SerializeField]
        private PortBool guaranteeCrit = new PortBool();
        
        [Input(connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict), SerializeField]
        private PortActionTags actionTags = new PortActionTags();
        
        public override string GetDescription()
        {
            return "Triggers a crit roll for a random ability (that matches the action tags) for the given owner";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
                return GetExitNode();
            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            WorldState worldState = methodParams.worldState;
            AbilityDB abilityDb = worldState.GetAbilityDB();
            EntityHandle ownerEntityHandle = GetPortEntityHandle("ownerUnitHandle", methodParams);
            bool guarantee = GetPortBool("guaranteeCrit", methodParams);

            // The tag list is pooled and handed back when this using block ends, so it must not be
            // kept past Resolve.
            using (GenericPools.GetList<string>(out List<string> actionTags))
            {
                GetPortActionTags("actionTags", methodParams, actionTags);

                if (ownerEntityHandle.IsInvalid)
                {
                    Log.Error(LogGroups.Gameplay, "Invalid ownerUnitHandle for action-actionData:" + methodParams.actionData.DebugName
                        + "-abilityData:" + (methodParams.abilityData?.DebugName ?? "(none)")
                        + "-statusEffectData:" + (methodParams.statusEffectData?.DebugName ?? "(none)"));
                    return GetExitNode();
                }

                // The seed comes from the owner's personal RNG seed, which is advanced on each
                // call, so repeated runs for the same unit start from different seeds.
                var rng = new RNG(methodParams.worldState.GetUnitCombatDB().IncrementPersonalRngSeed(ownerEntityHandle));
                
                // The handle list is filled from GetAllAbilitiesInUse, and the data list is built
                // in the same order below. GetAbilitiesToAddCrit and the final index lookup both
                // rely on position i in one list matching position i in the other.
                using (GenericPools.GetList(out List<Handle<AbilityInUse>> abilitiesInUseHandles, abilityDb.GetAllAbilitiesInUse(ownerEntityHandle)))
                using (GenericPools.GetList(out List<AbilityData> abilitiesInUse))
                {
                    foreach (var candidateHandle in abilitiesInUseHandles)
                    {
                        // If any in-use ability's Guid or asset cannot be resolved, the node exits
                        // without rolling for any ability, instead of skipping just that one.
                        if (!abilityDb.TryGetAbilityInUseDataId(ownerEntityHandle, candidateHandle, out string abilityGuid) ||
                            !methodParams.assetLibrary.TryGetData(abilityGuid, out AbilityData ability))
                        {
                            return GetExitNode();
                        }
                        abilitiesInUse.Add(ability);
                    }

                    // Computed once so the filter can skip tag matching when no tags were
                    // supplied.
                    bool hasAnyTags = actionTags.Count > 0;
                    GetAbilitiesToAddCrit(abilitiesInUseHandles, abilitiesInUse, abilityDb, ownerEntityHandle, hasAnyTags, actionTags, false);

                    // Both lists must be rebuilt because the first pass removed entries from them.
                    // Handles are re-added next to their data so the lists stay aligned.
                    if (abilitiesInUse.Count <= 0)
                    {
                        abilitiesInUse.Clear();
                        abilitiesInUseHandles.Clear();
                        foreach (var candidateHandle in abilityDb.GetAllAbilitiesInUse(ownerEntityHandle))
                        {
                            if (!abilityDb.TryGetAbilityInUseDataId(ownerEntityHandle, candidateHandle, out string abilityGuid) ||
                                !methodParams.assetLibrary.TryGetData(abilityGuid, out AbilityData ability))
                            {
                                return GetExitNode();
                            }
                            abilitiesInUseHandles.Add(candidateHandle);
                            abilitiesInUse.Add(ability);
                        }
                        
                        // If no abilities remain, search again allowing abilities on cooldown
                        GetAbilitiesToAddCrit(abilitiesInUseHandles, abilitiesInUse, abilityDb, ownerEntityHandle, hasAnyTags, actionTags, true);
                    }

                    // Still empty means the owner has no abilities in use, or every one was
                    // CannotCrit, already set to crit, or lacking a required tag.
                    if (abilitiesInUse.Count <= 0)
                    {
                        Log.Debug(LogGroups.Gameplay, "No abilities in use available, or all of them already have a crit stored or are on cooldown");
                        return GetExitNode();
                    }

                    // RandomElement also reports the picked index, which fetches the matching
                    // AbilityData from the aligned list.
                    var abilityInUseHandle = abilitiesInUseHandles.RandomElement(rng, out int abilitiesInUseIndex);
                    if (abilityInUseHandle.IsInvalid)
                    {
                        Log.Error(LogGroups.Gameplay, $"Could not select an ability in use for unit: {ownerEntityHandle}");
                        return GetExitNode();
                    }
                    var abilityData = abilitiesInUse[abilitiesInUseIndex];
                    // The result is only logged; the node exits the same way whether the roll
                    // succeeded or not.
                    var success = AbilityDBHelper.RollCritForAbility(ownerEntityHandle, abilityInUseHandle, guarantee, 
                        methodParams.worldEngine, worldState, methodParams.assetLibrary, worldStateChanges, true);
                    Log.Debug(LogGroups.Gameplay, $"Crit roll for ability: {abilityData.DebugName} - success: {success}");
                    return GetExitNode();
                }
            }
        }

        /// <summary>
        /// Filters out the abilitiesInUse
        /// </summary>
        private static void GetAbilitiesToAddCrit(List<Handle<AbilityInUse>> abilitiesInUseHandles, List<AbilityData> abilitiesInUse, AbilityDB abilityDb, EntityHandle ownerUnitHandle, bool hasAnyTags, List<string> actionTags, bool allowOnCoolDown)
        {
            // Walking backward lets RemoveAt run without shifting the indices still to visit. An
            // entry is removed when its ability is CannotCrit, when its will-crit flag reads true,
            // when cooldowns are disallowed and its cooldown turn count is above zero, or when
            // tags are required and none match. Each removal hits both lists at the same index.
            // Example: with A, B, C and only B on cooldown, visiting i = 2, 1, 0 removes index 1
            // from both lists, leaving A and C.
            for (int i = abilitiesInUseHandles.Count - 1; i >= 0; i--)
            {
                if (abilitiesInUse[i].CannotCrit)
                {
                    abilitiesInUse.RemoveAt(i);
                    abilitiesInUseHandles.RemoveAt(i);
                    continue;
                }
                
                // If the will-crit flag cannot be read, this check keeps the entry, and it falls
                // through to the cooldown and tag checks.
                if (abilityDb.TryGetAbilityInUseWillCrit(ownerUnitHandle, abilitiesInUseHandles[i], out bool willCrit) && willCrit)
                {
                    abilitiesInUse.RemoveAt(i);
                    abilitiesInUseHandles.RemoveAt(i);
                }
                else if (!allowOnCoolDown && abilityDb.GetAbilityCooldownTurnCount(ownerUnitHandle, abilitiesInUseHandles[i]) > 0)
                {
                    abilitiesInUse.RemoveAt(i);
                    abilitiesInUseHandles.RemoveAt(i);
                }
                else if (hasAnyTags && !TryGetMatchesAnyActionTag(abilitiesInUse[i], actionTags))
                {
                    abilitiesInUse.RemoveAt(i);
                    abilitiesInUseHandles.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Returns true as soon as any requested tag equals the Guid of any of the ability's action
        /// tags. An empty request list gives false, which is why the caller gates on hasAnyTags
        /// first.
        /// </summary>
        private static bool TryGetMatchesAnyActionTag(AbilityData abilityInUse, List<string> actionTagsToMatch)
        {
            bool foundMatch = false;
            foreach (var tagToMatch in actionTagsToMatch)
            {
                foreach (var abilityTag in abilityInUse.GetActionTags())
                {
                    if (abilityTag.Guid == tagToMatch)
                    {
                        foundMatch = true;
                        break;
                    }
                }

                if (foundMatch)
                    break;
            }

            return foundMatch;
        }
    }
}

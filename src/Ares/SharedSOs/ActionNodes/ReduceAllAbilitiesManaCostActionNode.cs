/*
 * Lowers the mana cost of every ability a unit has in use by subtracting an amount from each one's
 * stored mana cost adjustment. An optional action tag list limits this to abilities whose data
 * carries one of the tags. Tag strings are first turned into tag data from the asset library.
 * Then, for each ability, player records are updated before its adjustment is written.
 */
using LansaLix.Ares;
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;
using UnityEngine.Assertions;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    /// <summary>
    /// Action graph node with one control output; Resolve always returns the exit node.
    /// </summary>
    [Node.NodeTint("#00A0A0")]
    public class ReduceAllAbilitiesManaCostActionNode : ActionNodeBase
    {
        public override string GetDescription()
        {
            return "Reduces the mana cost of all abilities.";
        }

        [SerializeField]
        [Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        private PortControl enter = new PortControl();

        [SerializeField]
        [Node.Output(backingValue = Node.ShowBackingValue.Never, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        private PortControl exit = new PortControl();

        [SerializeField]
        [Node.Input(backingValue = Node.ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        private PortInteger amount = new PortInteger();

        /// <summary>
        /// With no tag strings set, every ability whose data resolves is reduced.
        /// </summary>
        [SerializeField]
        [Node.Input(backingValue = Node.ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        private PortActionTags actionTags = new PortActionTags();

        /// <summary>
        /// Selects the unit whose abilities are changed; the caster is not used here.
        /// </summary>
        [SerializeField]
        [Node.Input(backingValue = Node.ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        private PortEntityHandle targetUnitEntityHandle = new PortEntityHandle();

        /// <summary>
        /// Resolve does nothing in preview or without a world state. Otherwise it applies the same
        /// reduction to each ability that qualifies.
        /// </summary>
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
            var unitEntityHandle = GetPortEntityHandle(nameof(targetUnitEntityHandle), methodParams);


            // The pooled lists are scoped to these using blocks, so the exit is returned from
            // inside them.
            using (GenericPools.GetList<string>(out var actionTagsStrings))
            {
                GetPortActionTags(nameof(actionTags), methodParams, actionTagsStrings);
                using (GenericPools.GetList<ActionTagData>(out var actionTagDatas))
                {
                    // Tag strings that do not resolve in the asset library are dropped silently.
                    foreach (var actionTagString in actionTagsStrings)
                    {
                        if (methodParams.assetLibrary.TryGetData<ActionTagData>(actionTagString, out var actionTagData))
                        {
                            actionTagDatas.Add(actionTagData);
                        }
                    }    
                    
                    GetPortBool("sourceAbility", methodParams);
                    var amountToReduce = GetPortInteger(nameof(amount), methodParams);

                    var abilityDb = methodParams.worldState.GetAbilityDB();

                    foreach(var abilityInUseHandle in abilityDb.GetAllAbilitiesInUse(unitEntityHandle))
                    {
                        var abilityId = abilityDb.GetAbilityInUseDataId(unitEntityHandle, abilityInUseHandle);
                        // Abilities whose data cannot be found are skipped even when no tag filter
                        // is set.
                        if (methodParams.assetLibrary.TryGetData<AbilityData>(abilityId, out var abilityData))
                        {
                            // The no-filter test counts the raw strings, so it applies only when
                            // no tags were entered at all.
                            if (actionTagsStrings.Count == 0 || abilityData.GetActionTags().ContainsAny(actionTagDatas))
                            {
                                // Runs before the adjustment changes, so the records helper sees
                                // each ability while its stored adjustment still holds the old
                                // value.
                                PlayerRecordHelper.UpdateAbilityCostReductionPlayerRecords(
                                            unitEntityHandle, abilityInUseHandle, amountToReduce, methodParams.worldEngine,
                                            methodParams.worldState, methodParams.assetLibrary, worldStateChanges);

                                // The adjustment accumulates: a stored 0 with amount 2 becomes -2,
                                // and a second resolve makes it -4.
                                var manaCostAdjustment =
                                    abilityDb.GetManaCostAdjustment(unitEntityHandle, abilityInUseHandle);
                                manaCostAdjustment -= amountToReduce;
                                abilityDb.SetManaCostAdjustment(unitEntityHandle, abilityInUseHandle, manaCostAdjustment);
                            }
                        }
                    }
                    
                    return GetExitNode();
                }
            }
        }
    }
}

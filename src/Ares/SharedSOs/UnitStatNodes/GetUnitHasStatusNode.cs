/*
 * Graph node that answers whether a unit carries a given status effect with at least one effective
 * stack, optionally counting only effects applied by a specific source unit. The status id must
 * resolve to data in the asset library; an unknown id returns false before any status lookup.
 */
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.UnitStatNodes
{
    [Node.NodeTint("#A000A0")]
    public sealed class GetUnitHasStatusNode : ActionNodeBase, IActionNodeBool
    {
        public override string GetDescription()
        {
            return "Returns True if the unit has the input Status Effect. False, otherwise.";
        }

        [Node.Input(connectionType = Node.ConnectionType.Override)]
        [SerializeField]
        private PortEntityHandle unitEntityHandle = new PortEntityHandle();
        /// <summary>
        /// This port is optional. When it resolves to EntityHandle.InvalidEntity, the source filter
        /// is skipped.
        /// </summary>
        [SerializeField][Node.Input(connectionType = Node.ConnectionType.Override), ActionNodePortCanBeNull]
        private PortEntityHandle sourceEntityHandleNullable = new();
        [SerializeField][Node.Input(connectionType = Node.ConnectionType.Override)]
        private PortStatusEffectId statusEffectId = new();
        [SerializeField][Node.Output()]
        private PortBool value = new();

        public bool GetBool(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != "value")
                return false;

            string statusEffectId = GetPortStatusEffectId(nameof(this.statusEffectId), methodParams);
            EntityHandle unitEntityHandle = GetPortEntityHandle(nameof(this.unitEntityHandle), methodParams);
            EntityHandle sourceEntityHandle = GetPortEntityHandle(nameof(sourceEntityHandleNullable), methodParams);

            AssetLibrary assetLibrary = methodParams.assetLibrary;
            AbilityDB.IReadonly abilityDB = methodParams.worldStateRo.GetAbilityDBRo();
            bool checkSource = sourceEntityHandle != EntityHandle.InvalidEntity;

            if (!assetLibrary.TryGetData(statusEffectId, out StatusEffectData data))
                return false;

            // Without a source filter, the database's effective stack count for this unit and
            // status data decides the answer.
            if (!checkSource)
                return methodParams.worldStateRo.GetStatusEffectDBRo().GetNumEffectiveStacks(unitEntityHandle, data, abilityDB) > 0;

            // With a source filter, each effect must match the id, have effective stacks above
            // zero and come from the given source. The first hit returns true, so stacks applied
            // by another source do not count.
            foreach (StatusEffectState.IReadOnly effectState in methodParams.worldStateRo.GetStatusEffectDBRo().GetStatusEffects(unitEntityHandle))
            {
                if (effectState.StatusDataId == statusEffectId &&
                    effectState.GetEffectiveStacks(abilityDB, data) > 0 &&
                    effectState.SourceUnitEntityHandle == sourceEntityHandle)
                {
                    return true;
                }
            }

            return false;
        }
    }
}

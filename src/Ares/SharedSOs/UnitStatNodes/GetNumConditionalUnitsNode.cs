/*
 * Counts the units in the first active combat zone that pass a chain of filters. Team filtering is
 * done by the zone query itself. A unit is then dropped if its guid differs from the requested
 * unit data, or if it is invulnerable, dead, pre-spawned or near death. When a status effect id is
 * given, a unit is also dropped unless it carries effective stacks of that effect, optionally from
 * a given source unit. Every input is read once before the loop, and each unit either adds one to
 * the count or is skipped with continue.
 */
using System;
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using XNode;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.UnitStatNodes
{
    [Node.NodeTintAttribute("#A000A0")]
    public sealed class GetNumConditionalUnitsNode : ActionNodeBase, IActionNodeInteger
    {
        /// <summary>
        /// This port may be left empty; a null or empty id switches the status effect filter off.
        /// </summary>
        [ActionNodePortCanBeNull]
        [SerializeField]
        [Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override)]
        private PortStatusEffectId statusEffectId = new PortStatusEffectId();
        /// <summary>
        /// If this port resolves to InvalidEntity, the source check is off and any source counts.
        /// </summary>
        [ActionNodePortCanBeNull]
        [SerializeField]
        [Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override)]
        private PortEntityHandle sourceEntityHandleNullable = new PortEntityHandle();
        /// <summary>
        /// The team is passed straight to GetUnitsInCombatZone rather than checked per unit.
        /// </summary>
        [SerializeField]
        [Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override)]
        private PortTeam teamId = new PortTeam();
        /// <summary>
        /// A null unit data switches the guid filter off.
        /// </summary>
        [SerializeField]
        [Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override)]
        private PortUnitData unitData = new PortUnitData();
        [SerializeField]
        [Node.Output(backingValue: Node.ShowBackingValue.Never, connectionType = Node.ConnectionType.Multiple)]
        private PortInteger value = new PortInteger();

        public override string GetDescription()
        {
            return "Returns number of combat units with specified conditions in combat zone";
        }

        /// <summary>
        /// Any port other than "value" returns 0.
        /// </summary>
        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName == "value")
            {
                UnitCombatDB.IReadonly unitCombatDbRo = methodParams.worldStateRo.GetUnitCombatDBRo();
                StatusEffectDB.IReadonly statusEffectDbRo = methodParams.worldStateRo.GetStatusEffectDBRo();
                ScriptableObjectDB.IReadonly scriptableObjectDbRo = methodParams.worldStateRo.GetScriptableObjectDBRo();
                AssetLibrary assetLibraryRo = methodParams.assetLibrary;
                AbilityDB.IReadonly abilityDbRo = methodParams.worldStateRo.GetAbilityDBRo();
                EntityHandle sourceEntityHandleNullable = GetPortEntityHandle(nameof(this.sourceEntityHandleNullable), methodParams);
                // Whether a source is present is worked out once, so each unit takes the same
                // branch.
                bool hasSourceEntityHandle = sourceEntityHandleNullable != EntityHandle.InvalidEntity;
                string statusEffectId = GetPortStatusEffectId(nameof(this.statusEffectId), methodParams);
                Team teamId = GetPortTeam(nameof(this.teamId), methodParams);
                UnitData unitDataSpecified = GetPortUnitData(nameof(this.unitData), methodParams);

                IEnumerable<EntityHandle> entities = unitCombatDbRo.GetUnitsInCombatZone(methodParams.worldStateRo.GetCombatZoneDBRo()
                    .GetFirstActiveCombatZone(), teamId);
                int numValidEntities = 0;
                foreach (EntityHandle unitEntityHandle in entities)
                {
                    // A unit is skipped when its guid cannot be looked up or differs from the
                    // requested one.
                    if (unitDataSpecified != null && (!scriptableObjectDbRo.TryGetGuid(unitEntityHandle, out string entityDataGuid) || unitDataSpecified.Guid != entityDataGuid))
                    {
                        continue;
                    }

                    // These states drop a unit before any status check, so an invulnerable unit
                    // carrying the effect is still not counted.
                    if (unitCombatDbRo.GetInvulnerable(unitEntityHandle) ||
                        unitCombatDbRo.GetIsDead(unitEntityHandle) ||
                        unitCombatDbRo.IsPreSpawned(unitEntityHandle) ||
                        unitCombatDbRo.GetIsNearDeath(unitEntityHandle))
                    {
                        continue;
                    }

                    if (string.IsNullOrEmpty(statusEffectId) == false)
                    {
                        // If the id does not resolve to StatusEffectData, no unit is ever counted
                        // while this id is set, so the result is 0.
                        if (assetLibraryRo.TryGetData(statusEffectId, out StatusEffectData statusEffectData))
                        {
                            if (hasSourceEntityHandle)
                            {
                                // With a source handle, a unit counts once if any effect
                                // instance with this id, effective stacks, and that source is
                                // found on it.
                                foreach (StatusEffectState.IReadOnly statusEffectStateRo in statusEffectDbRo.GetStatusEffects(unitEntityHandle))
                                {
                                    // An instance matches only if its id, its effective stacks and
                                    // its source all match. The break counts a unit once, so a
                                    // unit holding two matching instances from the same source
                                    // adds 1, not 2.
                                    if (statusEffectStateRo.StatusDataId == statusEffectId)
                                    {
                                        if (statusEffectStateRo.GetEffectiveStacks(abilityDbRo, statusEffectData) > 0)
                                        {
                                            if (statusEffectStateRo.SourceUnitEntityHandle == sourceEntityHandleNullable)
                                            {
                                                numValidEntities = numValidEntities + 1;
                                                break;
                                            }
                                        }
                                    }
                                }

                                // With a source set, the unit never falls back to the per-unit
                                // stack check below, even if no instance matched.
                                continue;
                            }

                            // Without a source, the DB's effective stack count for this effect on
                            // the unit decides, whichever unit applied it.
                            if (statusEffectDbRo.GetNumEffectiveStacks(unitEntityHandle, statusEffectData, abilityDbRo) > 0)
                            {
                                numValidEntities = numValidEntities + 1;
                                continue;
                            }
                        }

                        // Reached when the effect data lookup failed or the unit had no effective
                        // stacks, so the unit is not counted.
                        continue;
                    }

                    // Without a status filter, every unit that survived the earlier checks counts.
                    // For example, three units with one dead gives 2.
                    numValidEntities = numValidEntities + 1;
                    continue;
                }

                return numValidEntities;
            }

            return 0;
        }
    }
}

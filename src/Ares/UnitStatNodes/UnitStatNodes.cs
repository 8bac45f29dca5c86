/*
 * Graph nodes that read unit state from the read-only world state and return a single integer,
 * bool or entity handle to the port that asks for it. Each getter resolves its inputs through the
 * base class's GetPort* helpers, using strings equal to the port field names. It then queries the
 * combat, status effect, inventory, resource or combat zone databases. Every getter first checks
 * that the requested port is "value" and otherwise returns a fallback: 0 in some nodes, -1 in
 * others, false, or InvalidEntity. The nodes hold no state between calls beyond their serialized
 * port definitions and, in two nodes, a currency type picked in the editor.
 */
using FixedPointy;
using Newtonsoft.Json;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.UnitStatNodes
{
    /// <summary>
    /// Sums the damage of every matching status effect on the caster, scales each by stat-driven
    /// multipliers, then reduces the total by the target's reduction stat.
    /// </summary>
    [Node.NodeTintAttribute("#A000A0")]
    public sealed class GetSentinelDroneDamageNode : ActionNodeBase, IActionNodeInteger
    {
        /// <summary>
        /// Its only use is to read the reduction stat that scales the summed damage at the end.
        /// </summary>
        [Node.InputAttribute(backingValue = ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        [ActionNodePortCanBeNull] [SerializeField] PortEntityHandle targetEntityHandle = new PortEntityHandle();
        [Node.InputAttribute(backingValue = ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        [SerializeField] PortInteger baseDamage = new PortInteger();
        /// <summary>
        /// Stat id read from each effect's source unit, not from the caster, and added to the base
        /// damage.
        /// </summary>
        [Node.InputAttribute(backingValue = ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        [SerializeField] PortStatData sentinelDroneDamageStat = new PortStatData();
        /// <summary>
        /// Only status effects on the caster whose data id equals this value contribute damage.
        /// </summary>
        [Node.InputAttribute(backingValue = ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        [SerializeField] private PortStatusEffectId statusEffectId = new PortStatusEffectId();
        /// <summary>
        /// Each stat tag entry whose action tag guid appears in this list adds its stat times its
        /// multiplier to the damage multiplier.
        /// </summary>
        [Node.InputAttribute(backingValue = ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        [SerializeField] private PortActionTags actionTags = new PortActionTags();
        [Node.OutputAttribute(backingValue = ShowBackingValue.Never, connectionType = Node.ConnectionType.Multiple, typeConstraint = Node.TypeConstraint.Strict)]
        [SerializeField] private PortInteger value = new PortInteger();

        public override string GetDescription()
        {
            return "Returns the calculated amount for a sentinel drone damage attack from all sources";
        }

        /// <summary>
        /// With no matching status effect on the caster the sum stays 0, and the final reduction
        /// step cannot raise it above 0.
        /// </summary>
        public int GetInteger(string portName, ActionNodeMethodParameters methodParams) 
        {
            // Unlike the other integer nodes in this file, an unknown port yields 0 here rather
            // than -1.
            if (portName != "value")
                return 0;

            UnitCombatDB.IReadonly unitCombatDb = methodParams.worldStateRo.GetUnitCombatDBRo();
            StatusEffectDB.IReadonly statusEffectDBRo = methodParams.worldStateRo.GetStatusEffectDBRo();
            GlobalGameData gameData = methodParams.assetLibrary.GetOrLoadGlobalGameData();

            EntityHandle casterEntityHandle = methodParams.casterEntityHandle;
            string statusEffectIdString = GetPortStatusEffectId("statusEffectId", methodParams);
            EntityHandle targetUnit = GetPortEntityHandle("targetEntityHandle", methodParams);
            string sentinelDroneDamageStatString = GetPortStatData("sentinelDroneDamageStat", methodParams);
            int baseDamageInt = GetPortInteger("baseDamage", methodParams);
            // GetPortActionTags fills this list in place, so it must exist before the call.
            List<string> actionTagsList = new List<string>();
            GetPortActionTags("actionTags", methodParams, actionTagsList);

            int value = 0;
            // Each matching effect instance contributes separately and is floored on its own. Two
            // matching effects from different sources therefore add two independently scaled
            // amounts.
            foreach (StatusEffectState.IReadOnly statusEffect in statusEffectDBRo.GetStatusEffects(casterEntityHandle))
            {
                if (statusEffect.StatusDataId == statusEffectIdString)
                {
                    // Both the flat damage stat and the multiplier stats come from the unit that
                    // applied the effect.
                    EntityHandle effectSource = statusEffect.SourceUnitEntityHandle;

                    // Get damage from status effect
                    int statusEffectDamage = baseDamageInt + unitCombatDb.GetFunctionalStat(effectSource, sentinelDroneDamageStatString);

                    // Get damage multipliers from stats
                    Fix statDamageMultiplier = Fix.Zero;
                    // Multipliers from all matching entries add together before being applied
                    // once, so two entries giving 0.25 each make a factor of 1.5, not 1.5625.
                    foreach(StatTagData.StatTagDataEntry statTagEntry in gameData.GetStatTagData().StatTagEntries)
                    {
                        if(actionTagsList.Contains(statTagEntry.GetActionTag().Guid))
                        {
                            int statValue = unitCombatDb.GetFunctionalStat(effectSource, statTagEntry.GetStatData().Guid);
                            // A negative stat counts as 0, so it can only leave this entry's
                            // contribution at zero, never subtract from it.
                            statValue = Math.Max(statValue, 0);

                            statDamageMultiplier += statValue * statTagEntry.GetDamageMultiplier();
                        }
                    }
                    // Example: base 10 plus a stat of 5 gives 15. One matching entry with stat 2
                    // and multiplier 0.25 gives 0.5, and floor(15 * 1.5) = 22.
                    statusEffectDamage = (int)FixMath.Floor(statusEffectDamage * (Fix.One + statDamageMultiplier));

                    value += statusEffectDamage;
                }
            }

            // The stat is read as a percentage and clamped to 0..100, so values above 100 cancel
            // all damage and negative values add none.
            Fix damageReductionStat = FixMath.Clamp(unitCombatDb.GetFunctionalStat(targetUnit, "pq6hlsOe"), Fix.Zero, (Fix)100);
            // Rounded up, so any positive damage that is not fully reduced stays at least 1.
            // Example: 22 with a reduction of 25 gives ceiling(16.5) = 17.
            value = (int)FixMath.Ceiling(value * (Fix.One - (damageReductionStat / (Fix)100)));
            
            return value;
        }
    }

    /// <summary>
    /// Returns one functional stat of a unit, picked by the stat data port.
    /// </summary>
    [Node.NodeTintAttribute("#A000A0")]
    public sealed class GetUnitStatNode : ActionNodeBase, IActionNodeInteger
    {
        [Node.InputAttribute(backingValue = ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        [SerializeField] private PortEntityHandle unitEntityHandle = new PortEntityHandle();
        [Node.InputAttribute(backingValue = ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        [SerializeField] private PortStatData statData = new PortStatData();
        [Node.OutputAttribute(backingValue = ShowBackingValue.Never, connectionType = Node.ConnectionType.Multiple, typeConstraint = Node.TypeConstraint.Strict)]
        [SerializeField] private PortInteger value = new PortInteger();
        public override string GetDescription()
        {
            return "Get the requested stat for the unit.";
        }

        /// <summary>
        /// A valid handle returns the stat straight from the combat database. An invalid handle
        /// returns 0 after asserting that the call is a preview.
        /// </summary>
        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            // -1 marks a request for a port this node does not expose.
            if (portName != "value")
                return -1;

            string statData = GetPortStatData("statData", methodParams);
            EntityHandle unitEntityHandle = GetPortEntityHandle("unitEntityHandle", methodParams);
            AbilityDB.IReadonly abilityDBRo = methodParams.worldStateRo.GetAbilityDBRo();
            CombatZoneDB.IReadonly combatZoneDBRo = methodParams.worldStateRo.GetCombatZoneDBRo();
            UnitCombatDB.IReadonly unitCombatDBRo = methodParams.worldStateRo.GetUnitCombatDBRo();

            // Only this branch reads the stat; no combat-state check changes the returned value.
            if (unitEntityHandle.IsValid)
            {
                bool isInActiveCombat = CombatZoneDBHelper.IsInActiveCombat(unitEntityHandle, unitCombatDBRo, combatZoneDBRo);

                return methodParams.worldStateRo.GetUnitCombatDBRo().GetFunctionalStat(unitEntityHandle, statData);
            }

            // The assertion holds in preview mode, where no real unit may be bound, so only
            // non-preview calls with an invalid handle log it.
            Log.Assert(LogGroups.Gameplay, methodParams.isPreview, $"{nameof(GetUnitStatNode)} expected valid unit handle for port {nameof(unitEntityHandle)} in non-preview mode");

            return 0;
        }
    }

    /// <summary>
    /// Returns how much of one currency a unit holds in the inventory database.
    /// </summary>
    [Node.NodeTintAttribute("#A000A0")]
    public sealed class GetUnitCurrencyNode : ActionNodeBase, IActionNodeInteger
    {
        [Node.InputAttribute(backingValue = ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        [SerializeField] private PortEntityHandle unitEntityHandle = new PortEntityHandle();
        [Node.OutputAttribute(backingValue = ShowBackingValue.Never, connectionType = Node.ConnectionType.Multiple, typeConstraint = Node.TypeConstraint.Strict)]
        [SerializeField] private PortInteger value = new PortInteger();
        /// <summary>
        /// Set in the editor rather than through a port, so the currency cannot vary at runtime per
        /// graph evaluation.
        /// </summary>
        [SerializeField] CurrencyType currencyType;
        public override string GetDescription()
        {
            return "Get the requested currency for the unit.";
        }
        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != "value")
                return -1;

            EntityHandle unitEntityHandle = GetPortEntityHandle("unitEntityHandle", methodParams);
            // The inventory amount is cast to int before it is returned.
            return (int)methodParams.worldStateRo.GetInventoryDBRo().GetCurrencyAmount(unitEntityHandle, currencyType);
        }
    }

    /// <summary>
    /// Returns the unit's count of the resource type given on the resourceType port.
    /// </summary>
    [Node.NodeTintAttribute("#A000A0")]
    public sealed class GetUnitResourceNode : ActionNodeBase, IActionNodeInteger
    {
        [Node.InputAttribute(backingValue = ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        [SerializeField] private PortEntityHandle unitEntityHandle = new PortEntityHandle();
        [Node.InputAttribute(backingValue = ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        [SerializeField] private PortResourceType resourceType = new PortResourceType();
        [Node.OutputAttribute(backingValue = ShowBackingValue.Never, connectionType = Node.ConnectionType.Multiple, typeConstraint = Node.TypeConstraint.Strict)]
        [SerializeField] private PortInteger value = new PortInteger();
        [SerializeField] CurrencyType currencyType;
        public override string GetDescription()
        {
            return "Get the requested ResourceType amount for the unit.";
        }
        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != "value")
                return -1;

            ResourceType resourceType = GetPortResourceType("resourceType", methodParams);
            EntityHandle unitEntityHandle = GetPortEntityHandle("unitEntityHandle", methodParams);
            // The count comes from the unit resource database for this unit and resource type, as
            // is.
            return methodParams.worldStateRo.GetUnitResourceDBRo().GetResourceCount(unitEntityHandle, resourceType);
        }
    }

    /// <summary>
    /// Finds a unit in the first active combat zone, optionally restricted to one unit data type.
    /// </summary>
    [Node.NodeTintAttribute("#A000A0")]
    public sealed class GetConditionalUnitHandles : ActionNodeBase, IActionNodeEntityHandle
    {
        [Node.InputAttribute(backingValue = ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        [SerializeField] private PortUnitData unitData = new PortUnitData();
        [Node.OutputAttribute(backingValue = ShowBackingValue.Never, connectionType = Node.ConnectionType.Multiple, typeConstraint = Node.TypeConstraint.Strict)]
        [SerializeField] private PortEntityHandle value = new PortEntityHandle();
        public override string GetDescription()
        {
            return "Returns the first unit of requested type, if any in combat zone";
        }

        /// <summary>
        /// Walks the zone's units in the order the combat database yields them and returns the
        /// first that passes the type filter.
        /// </summary>
        public EntityHandle GetEntityHandle(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != "value") return EntityHandle.InvalidEntity;

            UnitCombatDB.IReadonly unitCombatDB = methodParams.worldStateRo.GetUnitCombatDBRo();
            ScriptableObjectDB.IReadonly scriptableObjectDBRo = methodParams.worldStateRo.GetScriptableObjectDBRo();

            UnitData specifiedUnitData = GetPortUnitData("unitData", methodParams);

            // Only the first active combat zone is searched; units in any other active zone are
            // never returned.
            IEnumerable<EntityHandle> unitHandles = unitCombatDB.GetUnitsInCombatZone(methodParams.worldStateRo.GetCombatZoneDBRo().GetFirstActiveCombatZone());
            foreach (EntityHandle unitHandle in unitHandles)
            {
                // A unit is skipped only when a type is set, its guid is found and the guid
                // differs. With no type set, or when the guid lookup fails, the unit is kept.
                if (specifiedUnitData != null
                    && scriptableObjectDBRo.TryGetGuid(unitHandle, out string unitGuid)
                    && specifiedUnitData.Guid != unitGuid)
                {
                    continue;
                }

                // The first kept unit ends the search, so with no type set this is simply the
                // zone's first unit.
                return unitHandle;
            }

            // An empty zone, or one where every unit was filtered out, gives InvalidEntity.
            return EntityHandle.InvalidEntity;
        }
    }

    /// <summary>
    /// Counts units of one team in the first active combat zone that pass the type, liveness and
    /// optional status filters.
    /// </summary>
    [Node.NodeTint("#A000A0")]
    public sealed class GetNumConditionalUnitsNode : ActionNodeBase, IActionNodeInteger
    {
        /// <summary>
        /// Empty or null means no status filter: every unit passing the other checks is counted.
        /// </summary>
        [ActionNodePortCanBeNull]
        [Node.InputAttribute(backingValue = ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        [SerializeField] private PortStatusEffectId statusEffectId = new PortStatusEffectId();
        /// <summary>
        /// When unset, a status effect counts regardless of which unit applied it.
        /// </summary>
        [ActionNodePortCanBeNull]
        [SerializeField]
        [Node.InputAttribute(backingValue = ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        private PortEntityHandle sourceEntityHandleNullable = new PortEntityHandle();
        [Node.InputAttribute(backingValue = ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        [SerializeField] private PortTeam teamId = new PortTeam();
        [Node.InputAttribute(backingValue = ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        [SerializeField] private PortUnitData unitData = new PortUnitData();
        [Node.OutputAttribute(backingValue = ShowBackingValue.Never, connectionType = Node.ConnectionType.Multiple, typeConstraint = Node.TypeConstraint.Strict)]
        [SerializeField] private PortInteger value = new PortInteger();

        public override string GetDescription()
        {
            return "Returns number of combat units with specified conditions in combat zone";
        }

        /// <summary>
        /// Filters run in order: type, then liveness, then status. Any failing check moves on to
        /// the next unit without counting.
        /// </summary>
        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != "value") return 0;

            UnitCombatDB.IReadonly unitCombatDB = methodParams.worldStateRo.GetUnitCombatDBRo();
            StatusEffectDB.IReadonly statusEffectDBRo = methodParams.worldStateRo.GetStatusEffectDBRo();
            ScriptableObjectDB.IReadonly scriptableObjectDBRo = methodParams.worldStateRo.GetScriptableObjectDBRo();
            AssetLibrary assetLibrary = methodParams.assetLibrary;
            AbilityDB.IReadonly abilityDBRo = methodParams.worldStateRo.GetAbilityDBRo();

            EntityHandle sourceEntityHandle = GetPortEntityHandle("sourceEntityHandleNullable", methodParams);
            // InvalidEntity is the marker for no source filter.
            bool isSourceEntitySpecified = sourceEntityHandle != EntityHandle.InvalidEntity;

            string statusEffectId = GetPortStatusEffectId("statusEffectId", methodParams);
            Team teamType = GetPortTeam("teamId", methodParams);

            UnitData specifiedUnitData = GetPortUnitData("unitData", methodParams);

            // The team filter is applied by the zone query itself, so units of other teams never
            // reach the loop.
            IEnumerable<EntityHandle> unitHandles = unitCombatDB.GetUnitsInCombatZone(methodParams.worldStateRo.GetCombatZoneDBRo().GetFirstActiveCombatZone(), teamType);
            int count = 0;
            foreach (EntityHandle unitHandle in unitHandles)
            {
                // Same type rule as GetConditionalUnitHandles: a failed guid lookup keeps the
                // unit.
                if (specifiedUnitData != null
                    && scriptableObjectDBRo.TryGetGuid(unitHandle, out string unitGuid)   
                    && specifiedUnitData.Guid != unitGuid)
                {
                    continue;
                }

                // Invulnerable, dead, pre-spawned and near-death units never count, even if they
                // carry the status.
                if (unitCombatDB.GetInvulnerable(unitHandle)
                    || unitCombatDB.GetIsDead(unitHandle)
                    || unitCombatDB.IsPreSpawned(unitHandle)
                    || unitCombatDB.GetIsNearDeath(unitHandle))
                {
                    continue;
                }

                // With a status id given, a unit counts only if the effect is active on it with
                // more than zero effective stacks.
                if (!string.IsNullOrEmpty(statusEffectId))
                {
                    // An id with no matching StatusEffectData in the asset library counts no units
                    // at all.
                    if (assetLibrary.TryGetData(statusEffectId, out StatusEffectData statusEffectData) == true)
                    {
                        if (isSourceEntitySpecified)
                        {
                            // Here every matching effect entry increments the count. A unit
                            // holding two qualifying entries from the same source adds 2, not 1.
                            foreach (StatusEffectState.IReadOnly statusEffectState in statusEffectDBRo.GetStatusEffects(unitHandle))
                            {
                                if (statusEffectState.StatusDataId == statusEffectId
                                    && statusEffectState.GetEffectiveStacks(abilityDBRo, statusEffectData) > 0
                                    && statusEffectState.SourceUnitEntityHandle == sourceEntityHandle)
                                {
                                    count++;
                                }
                            }
                        }
                        else
                        {
                            // Without a source filter each unit adds at most 1, based on its total
                            // effective stacks.
                            if (statusEffectDBRo.GetNumEffectiveStacks(unitHandle, statusEffectData, abilityDBRo) > 0)
                            {
                                count++;
                            }
                        }
                    }
                }
                else
                {
                    // Reached only when no status id is set; the unit already passed the type and
                    // liveness checks.
                    count++;
                }
            }

            return count;
        }
    }

    /// <summary>
    /// Reports whether a unit has a status effect with effective stacks, optionally applied by a
    /// given source.
    /// </summary>
    [Node.NodeTintAttribute("#A000A0")]
    public sealed class GetUnitHasStatusNode : ActionNodeBase, IActionNodeBool
    {
        [Node.InputAttribute(backingValue = ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        [SerializeField] private PortEntityHandle unitEntityHandle = new PortEntityHandle();
        [ActionNodePortCanBeNull]
        [Node.InputAttribute(backingValue = ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        [SerializeField] private PortEntityHandle sourceEntityHandleNullable = new PortEntityHandle();
        [Node.InputAttribute(backingValue = ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        [SerializeField] private PortStatusEffectId statusEffectId = new PortStatusEffectId();
        [Node.OutputAttribute(backingValue = ShowBackingValue.Never, connectionType = Node.ConnectionType.Multiple, typeConstraint = Node.TypeConstraint.Strict)]
        [SerializeField] private PortBool value = new PortBool();

        public override string GetDescription()
        {
            return "Returns True if the unit has the input Status Effect. False, otherwise.";
        }

        /// <summary>
        /// An id missing from the asset library returns false before any unit data is read.
        /// </summary>
        public bool GetBool(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != "value")
                return false;

            string statusEffectId = GetPortStatusEffectId("statusEffectId", methodParams);
            EntityHandle unitEntityHandle = GetPortEntityHandle("unitEntityHandle", methodParams);
            EntityHandle sourceEntityHandle = GetPortEntityHandle("sourceEntityHandleNullable", methodParams);
            AssetLibrary assetLibrary = methodParams.assetLibrary;
            AbilityDB.IReadonly abilityDBRo = methodParams.worldStateRo.GetAbilityDBRo();
            bool isSourceEntitySpecified = sourceEntityHandle != EntityHandle.InvalidEntity;

            if (!assetLibrary.TryGetData(statusEffectId, out StatusEffectData statusEffectData))
                return false;

            // With no source given, the unit's total effective stacks for this effect decide the
            // result.
            if (!isSourceEntitySpecified)
                return methodParams.worldStateRo.GetStatusEffectDBRo().GetNumEffectiveStacks(unitEntityHandle, statusEffectData, abilityDBRo) > 0;

            // With a source given, any single entry matching the id, with positive effective
            // stacks and that source, returns true at once.
            foreach (StatusEffectState.IReadOnly statusEffectState in methodParams.worldStateRo.GetStatusEffectDBRo().GetStatusEffects(unitEntityHandle))
            {
                if (statusEffectState.StatusDataId == statusEffectId
                    && statusEffectState.GetEffectiveStacks(abilityDBRo, statusEffectData) > 0
                    && statusEffectState.SourceUnitEntityHandle == sourceEntityHandle)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Returns a whole-number share of a unit's max health for a percentage clamped to 0..100.
    /// </summary>
    [Node.NodeTint("#A000A0")]
    public sealed class GetUnitPercentageOfMaxHealthNode : ActionNodeBase, IActionNodeInteger
    {
        [Node.InputAttribute(backingValue = ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        [SerializeField] private PortEntityHandle unitEntityHandle = new PortEntityHandle();
        [Node.InputAttribute(backingValue = ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        [SerializeField] private PortInteger percentage = new PortInteger();
        [Node.OutputAttribute(backingValue = ShowBackingValue.Never, connectionType = Node.ConnectionType.Multiple, typeConstraint = Node.TypeConstraint.Strict)]
        [SerializeField] private PortInteger value = new PortInteger();
        public override string GetDescription()
        {
            return "Takes a percentage (Integer between 0-100) and returns that percentage of the entity Max Health. The result is floored. For example, if percentage is 20 and Max Health is 200, value will be 40.";
        }

        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != "value")
                return -1;

            EntityHandle unitEntityHandle = GetPortEntityHandle("unitEntityHandle", methodParams);
            int percentage = GetPortInteger("percentage", methodParams);

            int maxHealth = UnitCombatDBHelper.GetUnitMaxHealth(unitEntityHandle, methodParams.worldStateRo.GetUnitCombatDBRo());

            // Out-of-range input is clamped, so -10 acts as 0 and 150 acts as 100.
            percentage = Math.Clamp(percentage, 0, 100);

            // Returns max health directly at 100%, bypassing the multiply and floor.
            if (percentage >= 100)
            {
                return maxHealth;
            }

            // The product is formed as a long so that a large max health times the percentage
            // cannot overflow int. Integer division then truncates: 33 percent of 10 gives 330 /
            // 100 = 3.
            return (int)((long)percentage * maxHealth / 100);
        }
    }

    /// <summary>
    /// Returns current health as a whole-number percentage of max health.
    /// </summary>
    [Node.NodeTint("#A000A0")]
    public sealed class GetUnitHealthPercentageNode : ActionNodeBase, IActionNodeInteger
    {
        [Node.InputAttribute(backingValue = ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict)]
        [SerializeField] private PortEntityHandle unitEntityHandle = new PortEntityHandle();
        [Node.OutputAttribute(backingValue = ShowBackingValue.Never, connectionType = Node.ConnectionType.Multiple, typeConstraint = Node.TypeConstraint.Strict)]
        [SerializeField] private PortInteger value = new PortInteger();
        public override string GetDescription()
        {
            return "Returns a percentage (Integer between 0-100) of the entity Current Health / Max Health. If Max Health is 0, value will be 0.";
        }

        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != "value")
                return -1;

            EntityHandle unitEntityHandle = GetPortEntityHandle("unitEntityHandle", methodParams);
            UnitCombatDB.IReadonly unitCombatDBRo = methodParams.worldStateRo.GetUnitCombatDBRo();
            // This stat value is the numerator, taken for the same unit and from the same database
            // as max health.
            int unitHealth = unitCombatDBRo.GetFunctionalStat(unitEntityHandle, "nJj1wHLS");
            int maxHealth = UnitCombatDBHelper.GetUnitMaxHealth(unitEntityHandle, unitCombatDBRo);

            // Guards the division below; a zero max health yields 0 instead of a divide-by-zero.
            if (maxHealth == 0)
            {
                return 0;
            }

            // Computed in whole numbers and truncated. For example, 50 of 200 gives 25.
            return (int)((long)unitHealth * 100 / maxHealth);
        }
    }
}

/*
 * Computes an integer damage amount by summing a per-effect damage over the caster's status
 * effects that match an input status id, then shrinking the total by a percent reduction read from
 * the target. Inputs come from ports through the base class helpers. World data is read only
 * through read-only database views and the global stat-tag data.
 */
using System.Collections.Generic;
using FixedPointy;
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;
using Fix = FixedPointy.Fix;
using FixMath = FixedPointy.FixMath;

namespace LansaLix.Ares.SharedSOs.UnitStatNodes
{
    [Node.NodeTint("#A000A0")]
    public sealed class GetSentinelDroneDamageNode : ActionNodeBase, IActionNodeInteger
    {
        public override string GetDescription()
        {
            return "Returns the calculated amount for a sentinel drone damage attack from all sources";
        }

        [SerializeField][Node.Input(connectionType = Node.ConnectionType.Override), ActionNodePortCanBeNull]
        private PortEntityHandle targetEntityHandle = new();

        [SerializeField][Node.Input(connectionType = Node.ConnectionType.Override)]
        private PortInteger baseDamage = new();
        [SerializeField][Node.Input(connectionType = Node.ConnectionType.Override)]
        private PortStatData sentinelDroneDamageStat = new();
        [SerializeField][Node.Input(connectionType = Node.ConnectionType.Override), ActionNodePortCanBeNull]
        private PortStatusEffectId statusEffectId = new();
        [SerializeField][Node.Input(connectionType = Node.ConnectionType.Override), ActionNodePortCanBeNull]
        private PortActionTags actionTags = new();
        [SerializeField][Node.Output()]
        private PortInteger value = new();

        /// <summary>
        /// Only the "value" output port is served; any other name yields 0.
        /// </summary>
        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != "value")
                return 0;

            UnitCombatDB.IReadonly unitCombatRo = methodParams.worldStateRo.GetUnitCombatDBRo();
            StatusEffectDB.IReadonly statusEffectDB = methodParams.worldStateRo.GetStatusEffectDBRo();
            GlobalGameData globals = methodParams.assetLibrary.GetOrLoadGlobalGameData();

            EntityHandle sourceEntityHandle = methodParams.casterEntityHandle;
            string statusId = GetPortStatusEffectId(nameof(statusEffectId), methodParams);
            EntityHandle targetEntityHandle = GetPortEntityHandle(nameof(this.targetEntityHandle), methodParams);
            string damageStat = GetPortStatData(nameof(sentinelDroneDamageStat), methodParams);
            int rawBaseDamage = GetPortInteger(nameof(baseDamage), methodParams);
            // The tags go into a fresh list that the helper fills, so the Contains checks below
            // see only tags from this evaluation.
            List<string> actionTags = new List<string>();
            GetPortActionTags(nameof(actionTags), methodParams, actionTags);

            int damage = 0;
            // Effects are listed for the graph's caster, not the target. Each effect whose id
            // matches adds its own amount, so two matching effects add two amounts. If no effect
            // carries the port's status id, the total stays 0.
            foreach (StatusEffectState.IReadOnly effectState in statusEffectDB.GetStatusEffects(sourceEntityHandle))
            {
                if (effectState.StatusDataId != statusId)
                    continue;

                EntityHandle casterEntityHandle = effectState.SourceUnitEntityHandle;

                // Stats are read from the unit that applied the effect, not from the caster
                // holding it. For example, base 10 and a stat of 5 give 15.
                int damagePerStatus = rawBaseDamage + unitCombatRo.GetFunctionalStat(casterEntityHandle, damageStat);

                // Add after-effects damage from action tags with matching guids per the global stat tag data
                Fix dmgMultiplier = Fix.Zero;
                // Each stat-tag entry whose action tag guid is among this call's tags adds the
                // effect source's stat for that entry times the entry's multiplier.
                foreach (var entry in globals.GetStatTagData().StatTagEntries)
                {
                    if (actionTags.Contains(entry.GetActionTag().Guid))
                    {
                        int statDamageBonus = unitCombatRo.GetFunctionalStat(casterEntityHandle, entry.GetStatData().Guid);
                        // A negative bonus stat is clamped to 0, so a tag can raise damage but
                        // never lower it.
                        statDamageBonus = Mathf.Max(statDamageBonus, 0);
                        dmgMultiplier += (Fix)statDamageBonus * entry.GetDamageMultiplier();
                    }
                }

                // Bonuses add up before a single multiply, and the product is floored. A
                // multiplier summing to 0.2 turns 15 into floor(18.0) = 18, and two such effects
                // total 36.
                damagePerStatus = (int)FixMath.Floor(damagePerStatus * (1 + dmgMultiplier));

                damage += damagePerStatus;
            }

            // Apply all taken damage multipliers
            Fix damageReductionPct = FixMath.Clamp(
                unitCombatRo.GetFunctionalStat(targetEntityHandle, "pq6hlsOe"),
                Fix.Zero, 100);

            // The reduction stat is clamped to 0..100 first, so values above 100 give 0 damage and
            // negative values give no reduction. The result rounds up: 10 percent off 36 is
            // ceil(32.4) = 33.
            damage = (int)FixMath.Ceiling(damage * (1 - damageReductionPct / 100));
            return damage;
        }
    }
}

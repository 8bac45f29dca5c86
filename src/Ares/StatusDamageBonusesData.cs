/*
 * Lists pairs of a stat and a status effect, with both fields marked AssertNotNull. The asset
 * exposes its serialized entries as a read-only collection over the same list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
    [System.Serializable]
    public sealed class StatusDamageBonus
    {
        [SerializeField, AssertNotNull]
        private StatData statData;

        [SerializeField, AssertNotNull]
        private StatusEffectData requiredStatusEffectData;

        public StatData StatData => statData;

        public StatusEffectData RequiredStatusEffectData => requiredStatusEffectData;
    }

    public sealed class StatusDamageBonusesData : BaseData
    {
        [SerializeField]
        private List<StatusDamageBonus> entries = new List<StatusDamageBonus>();

        public IReadOnlyCollection<StatusDamageBonus> Entries => entries;
    }
}

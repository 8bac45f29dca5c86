/*
 * Holds a serializable snapshot of a player's build, meant to be saved and applied again later. It
 * stores ids for the player, character class, abilities and their upgrades, vestiges, stats and a
 * trinket. Every field is a Unity-serialized private field behind a public get/set property, and
 * nested classes hold ability upgrade groups and stat values. Nested IReadOnly interfaces expose
 * the same data through read-only list views, so consumers can read the snapshot without the
 * mutable lists.
 */
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
    /// <summary>
    /// Each field starts as an empty string or empty list, so a new or freshly deserialized
    /// instance has no null collections. The setters, however, accept any value, null included.
    /// </summary>
    [System.Serializable]
    public sealed class PlayerUpgradeState : PlayerUpgradeState.IReadOnly
    {
        [SerializeField]
        private string playerId = string.Empty;
        public string PlayerId
        {
            get
            {
                return this.playerId;
            }
            set
            {
                this.playerId = value;
            }
        }

        [SerializeField]
        private string characterClassDataId = string.Empty;
        /// <summary>
        /// Stores the CharacterClassData guid; IsPlayerUpgradeStateValid needs it to resolve for
        /// the snapshot to be valid.
        /// </summary>
        public string CharacterClassDataId
        {
            get
            {
                return this.characterClassDataId;
            }
            set
            {
                this.characterClassDataId = value;
            }
        }

        [SerializeField]
        private List<string> abilitiesInUse = new List<string>();
        /// <summary>
        /// Parallel to AbilitiesWereDraftedInRun: entry i of each list describes the same ability.
        /// Code that adds to one must add to the other so the counts stay equal.
        /// </summary>
        public List<string> AbilitiesInUse
        {
            get
            {
                return this.abilitiesInUse;
            }
            set
            {
                this.abilitiesInUse = value;
            }
        }

        [SerializeField]
        private List<bool> abilitiesWereDraftedInRun = new List<bool>();
        /// <summary>
        /// One flag per entry of AbilitiesInUse, at the same index, saying whether that ability was
        /// drafted during the run.
        /// </summary>
        public List<bool> AbilitiesWereDraftedInRun
        {
            get
            {
                return this.abilitiesWereDraftedInRun;
            }
            set
            {
                this.abilitiesWereDraftedInRun = value;
            }
        }

        [SerializeField]
        private List<AbilityUpgradeInUse> abilityUpgradesInUse = new List<AbilityUpgradeInUse>();
        /// <summary>
        /// Only abilities with at least one resolved upgrade get an entry here, so the list can be
        /// shorter than AbilitiesInUse.
        /// </summary>
        public List<AbilityUpgradeInUse> AbilityUpgradesInUse
        {
            get
            {
                return this.abilityUpgradesInUse;
            }
            set
            {
                this.abilityUpgradesInUse = value;
            }
        }

        [SerializeField]
        private List<string> vestiges = new List<string>();
        /// <summary>
        /// Holds guids of accessory-type equipment items.
        /// </summary>
        public List<string> Vestiges
        {
            get
            {
                return this.vestiges;
            }
            set
            {
                this.vestiges = value;
            }
        }

        [SerializeField]
        private List<StatValue> stats = new List<StatValue>();
        /// <summary>
        /// Each entry pairs a stat data guid with an integer value.
        /// </summary>
        public List<StatValue> Stats
        {
            get
            {
                return this.stats;
            }
            set
            {
                this.stats = value;
            }
        }

        [SerializeField]
        private string trinketId = string.Empty;
        /// <summary>
        /// At most one trinket id is kept; an empty string means no trinket.
        /// </summary>
        public string TrinketId
        {
            get
            {
                return this.trinketId;
            }
            set
            {
                this.trinketId = value;
            }
        }

        /// <summary>
        /// The read-only views return the same list objects as the mutable properties, not copies,
        /// so later changes made through the mutable lists show up in them.
        /// </summary>
        public IReadOnlyList<string> AbilitiesInUseRo
        {
            get
            {
                return this.AbilitiesInUse;
            }
        }

        public IReadOnlyList<bool> AbilitiesWereDraftedInRunRo
        {
            get
            {
                return this.AbilitiesWereDraftedInRun;
            }
        }

        /// <summary>
        /// This works without conversion because IReadOnlyList is covariant and AbilityUpgradeInUse
        /// implements its own IReadOnly interface. The same holds for StatsRo.
        /// </summary>
        public IReadOnlyList<AbilityUpgradeInUse.IReadOnly> AbilityUpgradesInUseRo
        {
            get
            {
                return this.AbilityUpgradesInUse;
            }
        }

        public IReadOnlyList<string> VestigesRo
        {
            get
            {
                return this.Vestiges;
            }
        }

        public IReadOnlyList<StatValue.IReadOnly> StatsRo
        {
            get
            {
                return this.Stats;
            }
        }

        /// <summary>
        /// Groups the upgrade guids applied to one ability, keyed by that ability's guid.
        /// </summary>
        [System.Serializable]
        public sealed class AbilityUpgradeInUse : AbilityUpgradeInUse.IReadOnly
        {
            [SerializeField]
            private string abilityId = string.Empty;
            public string AbilityId
            {
                get
                {
                    return this.abilityId;
                }
                set
                {
                    this.abilityId = value;
                }
            }

            [SerializeField]
            private List<string> upgradeIds = new List<string>();
            public List<string> UpgradeIds
            {
                get
                {
                    return this.upgradeIds;
                }
                set
                {
                    this.upgradeIds = value;
                }
            }

            public IReadOnlyList<string> UpgradeIdsRo
            {
                get
                {
                    return this.upgradeIds;
                }
            }

            public interface IReadOnly
            {
                string AbilityId { get; }
                IReadOnlyList<string> UpgradeIdsRo { get; }
            }
        }

        /// <summary>
        /// One saved stat as an id and integer value pair.
        /// </summary>
        [System.Serializable]
        public sealed class StatValue : StatValue.IReadOnly
        {
            [SerializeField]
            private string id = string.Empty;
            public string Id
            {
                get
                {
                    return this.id;
                }
                set
                {
                    this.id = value;
                }
            }

            /// <summary>
            /// Defaults to zero when not set.
            /// </summary>
            [SerializeField]
            private int value;
            public int Value
            {
                get
                {
                    return this.value;
                }
                set
                {
                    this.value = value;
                }
            }

            public interface IReadOnly
            {
                string Id { get; }
                int Value { get; }
            }
        }

        /// <summary>
        /// Read-only view consumed by the validation and apply helpers, so they can read a snapshot
        /// without being able to change it.
        /// </summary>
        public interface IReadOnly
        {
            string PlayerId { get; }
            string CharacterClassDataId { get; }
            IReadOnlyList<string> AbilitiesInUseRo { get; }
            IReadOnlyList<bool> AbilitiesWereDraftedInRunRo { get; }
            IReadOnlyList<AbilityUpgradeInUse.IReadOnly> AbilityUpgradesInUseRo { get; }
            IReadOnlyList<string> VestigesRo { get; }
            IReadOnlyList<StatValue.IReadOnly> StatsRo { get; }
            string TrinketId { get; }
        }
    }
}

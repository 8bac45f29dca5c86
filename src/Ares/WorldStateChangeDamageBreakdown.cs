/*
 * Describes how one damage calculation unfolded: DamageResult is the compact outcome,
 * DamageBreakdown holds every intermediate multiplier and flag, and
 * WorldStateChangeDamageBreakdown wraps a breakdown with the attacker, target, ability and action
 * names and lists of the stats behind each multiplier. GetDamageResult reduces a breakdown to a
 * DamageResult. Both structs are plain mutable value types with no logic beyond that mapping.
 */
using System.Collections.Generic;
using FixedPointy;

namespace LansaLix.Ares
{
    /// <summary>
    /// Value type: copies are independent, so changing one after assignment leaves the source
    /// untouched.
    /// </summary>
    public struct DamageResult
    {
        public int FinalDamageAmount { get; set; }
        public int BuffedDamageAmount { get; set; }
        public int BaseDamageAmount { get; set; }

        public bool CritSuccess  { get; set; }
        public bool DodgeSuccess { get; set; }
    }
    
    /// <summary>
    /// Mutable struct whose fields are only stored here; none of them is derived from another
    /// inside this type.
    /// </summary>
    public struct DamageBreakdown
    {
        public bool BossInPhaseTransition { get; set; }
        public bool IsLiteralFlatDamage { get; set; }
        
        public int DamageAmount { get; set; }
        public int StackCount { get; set; }
        public int BaseDamageAmount { get; set; }
        public bool CritSuccess { get; set; }
        public bool DodgeSuccess { get; set; }

        public bool HasOwner { get; set; }
        public bool HasTarget { get; set; }
        public bool AllowDamageMult { get; set; }
        public int OutgoingDamageMultiplier { get; set; }
        public int BindingOnlyMultiplier { get; set; }
        public int DirectAttackMultiplier { get; set; }
        public bool IsRanked { get; set; }
        public int RunDifficultyLevel { get; set; }
        public int NumFriendlyPlayers { get; set; }
        public int StatusDamageMultiplier { get; set; }
        public int WeaknessMultiplier { get; set; }
        public int IncomingDamageMultiplier { get; set; }
        public int DamageReductionMultiplier { get; set; }
        public int UncappedDamageReductionMultiplier { get; set; }
        public int ResistanceReductionMultiplier { get; set; }
        public int CriticalDamageMultiplier { get; set; }
        public int AdditionalCritDamageParam { get; set; }
        public int DistanceScaledMultiplier { get; set; }
        public int OutgoingDamageReductionMultiplier { get; set; }
        public int ValueAfterIncreaseMultipliers { get; set; }
        public int AmountReducedByFlatDamageReductionStat { get; set; }

        /// <summary>
        /// Copies DamageAmount into FinalDamageAmount plus base damage, crit and dodge;
        /// BuffedDamageAmount is not set and stays 0.
        /// </summary>
        public DamageResult GetDamageResult()
        {
            return new DamageResult()
            {
                FinalDamageAmount = DamageAmount,
                BaseDamageAmount = BaseDamageAmount,
                CritSuccess = CritSuccess,
                DodgeSuccess = DodgeSuccess
            };
        }
    }


    public sealed class WorldStateChangeDamageBreakdown : WorldStateChange
    {
        /// <summary>
        /// Returns a copy of the struct, so writing a field through this property does not compile;
        /// read it, change the copy, then assign it back.
        /// </summary>
        public DamageBreakdown DamageBreakdown { get; set; }
        public EntityHandle TargetHandle { get; set; }
        public EntityHandle AttackerHandle { get; set; }
        public string AbilityDataName { get; set; }
        public string AbilityDataDebugName { get; set; }
        public string ActionDataName { get; set; }
        public string ActionDataDebugName { get; set; }
        /// <summary>
        /// Starts as an empty list so callers can add entries without a null check, but the public
        /// setter lets it be replaced, even with null.
        /// </summary>
        public List<(string statName, int value)> OutGoingMultiplierStats { get; set; } = new List<(string statName, int value)>();
        /// <summary>
        /// The two Fix elements have no names and are reached as Item3 and Item4.
        /// </summary>
        public List<(string statName, int value, Fix, Fix)> BindingOnlyMultiplierStats { get; set; } = new List<(string statName, int value, Fix, Fix)>(); 
        public List<(string statName, int value)> StatusDamageBonuses { get; set; } = new List<(string statName, int value)>();
        public List<(string statName, int value)> WeaknessStats { get; set; } = new List<(string statName, int value)>();
        public List<(string statName, int value)> DamageReductionStats { get; set; } = new List<(string statName, int value)>();
        /// <summary>
        /// Stays 0 unless a caller sets it.
        /// </summary>
        public int IncomingDamageMultiplierStat { get; set; } = 0;

        public override string ToString()
        {
            // Returns only the type name; none of the breakdown appears in logs.
            return $"{nameof(WorldStateChangeDamageBreakdown)}";
        }
    }
}

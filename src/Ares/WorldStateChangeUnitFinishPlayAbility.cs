/*
 * Records that an entity finished playing an ability. It holds flags about the source: whether it
 * is a unit, whether it is immobile, and whether the ability was played from an action node. It
 * also holds the source's team, the ability data, and the pause settings for this step. The
 * constructor derives HasAnimation from the ability's animation type and accepts a null ability,
 * in which case HasAnimation is false. The pause length is a fixed-point Fix that must not be
 * negative.
 */
using FixedPointy;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeUnitFinishPlayAbility : WorldStateChange
    {
        public EntityHandle UnitEntityHandle                 { get; private set; } = EntityHandle.InvalidEntity;
        public bool             IsUnit                       { get; private set; }
        public Team             UnitTeam                     { get; private set; }
        public bool             IsUnitImmobile               { get; private set; }
        public bool             WasPlayedFromActionNode      { get; private set; }
        public bool             HasAnimation                 { get; private set; }
        public AbilityData      AbilityData                  { get; private set; }
        /// <summary>
        /// OverrideGlobalPauseDuration and LocalPauseDuration are stored as passed; this class does
        /// not combine them.
        /// </summary>
        public bool             OverrideGlobalPauseDuration  { get; private set; }
        public Fix              LocalPauseDuration           { get; private set; }

        public WorldStateChangeUnitFinishPlayAbility(EntityHandle unitEntityHandle, bool isUnit, Team unitTeam, bool isUnitImmobile, bool wasPlayedFromActionNode, AbilityData abilityData, bool overrideGlobalPauseDuration, Fix localPauseDuration)
        {
            Log.Assert(LogGroups.Gameplay, unitEntityHandle.IsValid, "Expected unitEntityHandle to be valid");
            // Team is only required when IsUnit is true; non-unit sources may pass Team.None.
            Log.Assert(LogGroups.Gameplay, !(isUnit) || (unitTeam != Team.None), "Expected unitTeam to be valid");
            // Zero is allowed, so Fix.Zero passes and only a negative duration fails the check.
            Log.Assert(LogGroups.Gameplay, localPauseDuration >= Fix.Zero, "Expected localPauseDuration to be valid");
            
            UnitEntityHandle                = unitEntityHandle;
            IsUnit                          = isUnit;
            UnitTeam                        = unitTeam;
            IsUnitImmobile                  = isUnitImmobile;
            WasPlayedFromActionNode         = wasPlayedFromActionNode;
            // HasAnimation is computed here rather than passed in. A null abilityData gives false
            // without calling GetAnimationType; otherwise AbilityAnimationTypeHelper decides from
            // the ability's animation type.
            HasAnimation                    = (abilityData != null) ? AbilityAnimationTypeHelper.HasAnimation(abilityData.GetAnimationType()) : false;
            AbilityData                     = abilityData;
            OverrideGlobalPauseDuration     = overrideGlobalPauseDuration;
            LocalPauseDuration              = localPauseDuration;
        }

        public override string ToString()
        {
            // AbilityData?.DebugName interpolates as an empty string for a null ability, so the
            // null case the constructor allows still prints.
            return $"{nameof(WorldStateChangeUnitFinishPlayAbility)}-{nameof(UnitEntityHandle)}:{UnitEntityHandle}-{nameof(IsUnit)}:{IsUnit}-{nameof(UnitTeam)}:{UnitTeam}-{nameof(IsUnitImmobile)}:{IsUnitImmobile}-{nameof(WasPlayedFromActionNode)}:{WasPlayedFromActionNode}-{nameof(AbilityData)}:{AbilityData?.DebugName}-{nameof(HasAnimation)}:{HasAnimation}-{nameof(OverrideGlobalPauseDuration)}:{OverrideGlobalPauseDuration}-{nameof(LocalPauseDuration)}:{LocalPauseDuration}";
        }
    }
}

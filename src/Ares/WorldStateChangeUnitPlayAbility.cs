/*
 * Records that a unit started playing an ability. It carries the ability data, the immobile and
 * action-node flags, the team, and three fixed-point positions: the origin, the target and a
 * modified target. Unlike the other changes here, two public setters let the target and the
 * modified target change after construction. Every holder of the same instance then sees the
 * updated positions.
 */
using FixedPointy;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeUnitPlayAbility : WorldStateChange
    {
        public EntityHandle UnitEntityHandle    { get; private set; }   = EntityHandle.InvalidEntity;
        public AbilityData  AbilityData         { get; private set; }
        public bool         IsUnitImmobile      { get; private set; }
        public bool         WasPlayedFromActionNode { get; private set; }
        public bool         HasAnimation        { get; private set; }
        public Team         Team                { get; private set; }
        public FixVec2      FromWorldPosition   { get; private set; }   = FixVec2.Zero;
        public FixVec2      TargetWorldPosition { get; private set; }   = FixVec2.Zero;
        /// <summary>
        /// ModifiedTargetWorldPosition is kept separately from TargetWorldPosition, so both values
        /// remain available.
        /// </summary>
        public FixVec2      ModifiedTargetWorldPosition { get; private set; }    = FixVec2.Zero;

        public WorldStateChangeUnitPlayAbility(EntityHandle setEntityHandle, AbilityData abilityData, bool isUnitImmobile, bool wasPlayedFromActionNode, FixVec2 fromWorldPosition, FixVec2 targetWorldPosition, FixVec2 modifiedTargetWorldPosition, Team team)
        {
            Log.Assert(LogGroups.Gameplay, setEntityHandle.IsValid, "Must pass valid entity handle");
            
            UnitEntityHandle   = setEntityHandle;
            AbilityData        = abilityData;
            IsUnitImmobile     = isUnitImmobile;
            WasPlayedFromActionNode = wasPlayedFromActionNode;
            // abilityData must be non-null here, because GetAnimationType is called on it
            // unconditionally.
            HasAnimation       = AbilityAnimationTypeHelper.HasAnimation(abilityData.GetAnimationType());
            FromWorldPosition  = fromWorldPosition;
            TargetWorldPosition = targetWorldPosition;
            ModifiedTargetWorldPosition = modifiedTargetWorldPosition;
            Team               = team;
        }

        public void SetTargetWorldPosition(FixVec2 setTargetWorldPosition)
        {
            TargetWorldPosition = setTargetWorldPosition;
        }

        /// <summary>
        /// This setter writes ModifiedTargetWorldPosition, not a separate move-to field.
        /// </summary>
        public void SetMoveToWorldPosition(FixVec2 setMoveToWorldPosition)
        {
            ModifiedTargetWorldPosition = setMoveToWorldPosition;
        }

        public override string ToString()
        {
            // ModifiedTargetWorldPosition is not printed, and AbilityData.DebugName is read
            // directly.
            return $"{nameof(WorldStateChangeUnitPlayAbility)}-{nameof(UnitEntityHandle)}:{UnitEntityHandle}-{nameof(AbilityData)}:{AbilityData.DebugName}-{nameof(IsUnitImmobile)}:{IsUnitImmobile}-{nameof(WasPlayedFromActionNode)}:{WasPlayedFromActionNode}-{nameof(HasAnimation)}:{HasAnimation}-{nameof(FromWorldPosition)}:{FromWorldPosition}-{nameof(TargetWorldPosition)}:{TargetWorldPosition}-{nameof(Team)}:{Team}";
        }
    }
}

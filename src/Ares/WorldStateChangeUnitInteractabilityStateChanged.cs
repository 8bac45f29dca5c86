/*
 * Records a change to a unit's interactability: whether it is invulnerable, ignores the movement
 * radius and ignores collision. Each change carries all three flags together with the unit handle.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeUnitInteractabilityStateChanged : WorldStateChange
    {
        /// <summary>
        /// UnitHandle has no InvalidEntity initializer, unlike the handles in the other changes.
        /// The constructor still always sets it after asserting it is valid.
        /// </summary>
        public EntityHandle UnitHandle          { get; private set; }
        public bool         IsInvulnerable      { get; private set; }
        public bool         IgnoresMovementRadius { get; private set; }
        public bool         IgnoresCollision    { get; private set; }

        public WorldStateChangeUnitInteractabilityStateChanged(EntityHandle setUnitHandle, bool isInvulnerable, bool ignoresMovementRadius, bool ignoresCollision)
        {
            Log.Assert(LogGroups.Gameplay, setUnitHandle.IsValid, "Expected sourceEntityHandle to be valid");
            
            UnitHandle      = setUnitHandle;
            IsInvulnerable  = isInvulnerable;
            IgnoresMovementRadius = ignoresMovementRadius;
            IgnoresCollision = ignoresCollision;
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeUnitInteractabilityStateChanged)}-PlayerUnitHandle:{UnitHandle}-{nameof(IsInvulnerable)}:{IsInvulnerable}-{nameof(IgnoresMovementRadius)}:{IgnoresMovementRadius}-{nameof(IgnoresCollision)}:{IgnoresCollision}";
        }
    }
}

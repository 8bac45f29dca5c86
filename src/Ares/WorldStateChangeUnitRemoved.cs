/*
 * Specialises the entity-removed change for units by passing the handle to the base class and
 * printing its own type name in ToString.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeUnitRemoved : WorldStateChangeEntityRemoved
    {
        public WorldStateChangeUnitRemoved(EntityHandle entityHandle) : base(entityHandle)
        {
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeUnitRemoved)}-{nameof(EntityHandle)}:{EntityHandle}";
        }
    }
}

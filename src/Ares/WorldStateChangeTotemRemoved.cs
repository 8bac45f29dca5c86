/*
 * Announces a totem's removal; the handle goes to the WorldStateChangeEntityRemoved base, and
 * TotemHandle reads it back.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeTotemRemoved : WorldStateChangeEntityRemoved
    {
        public EntityHandle TotemHandle => EntityHandle;

        public WorldStateChangeTotemRemoved(EntityHandle setTotemHandle) : base(setTotemHandle)
        {
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeTotemRemoved)}-TotemHandle:{TotemHandle}";
        }
    }
}

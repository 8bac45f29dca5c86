/*
 * Announces a season change for one player unit; the constructor asserts that the handle is valid,
 * with an empty assert message.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangePlayerSeasonChanged : WorldStateChange
    {
        public EntityHandle UnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;

        public WorldStateChangePlayerSeasonChanged(EntityHandle unitEntityHandle)
        {
            Log.Assert(LogGroups.Gameplay, unitEntityHandle.IsValid, "");
            UnitEntityHandle = unitEntityHandle;
        }
    }
}

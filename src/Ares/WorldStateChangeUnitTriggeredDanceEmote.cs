/*
 * Records that a unit triggered a dance emote. It carries only the unit handle, which the
 * constructor asserts valid and ToString prints.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeUnitTriggeredDanceEmote : WorldStateChange
    {
        public EntityHandle UnitHandle { get; private set; } = EntityHandle.InvalidEntity;

        public WorldStateChangeUnitTriggeredDanceEmote(EntityHandle unitHandle)
        {
            Log.Assert(LogGroups.Gameplay, unitHandle.IsValid, "Expected unitHandle to be valid");
            UnitHandle = unitHandle;
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeUnitTriggeredDanceEmote)}-UnitHandle:{UnitHandle}";
        }
    }
}

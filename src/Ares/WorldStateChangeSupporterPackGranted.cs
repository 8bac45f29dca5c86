/*
 * Records supporter packs granted to a player unit as an array of pack ids; the handle must be
 * valid and the array non-empty.
 */
namespace LansaLix.Ares
{
    public class WorldStateChangeSupporterPackGranted : WorldStateChange
    {
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public string[] SupporterPackIds { get; private set; } = new string[0];

        public WorldStateChangeSupporterPackGranted(EntityHandle setPlayerUnitHandle, string[] supporterPackIds)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setPlayerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, supporterPackIds.Length != 0, "Expected supporterPackIds to be populated");

            PlayerUnitHandle = setPlayerUnitHandle;
            // Keeps the caller's array itself rather than a copy, so later writes to that array
            // show through SupporterPackIds.
            SupporterPackIds = supporterPackIds;
        }

        public override string ToString()
        {
            // Ids are joined with commas, so two packs a and b print as a,b.
            return $"{nameof(WorldStateChangeSupporterPackGranted)}-SupporterPackIds:{string.Join(',', SupporterPackIds)}";
        }
    }
}

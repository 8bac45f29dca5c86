/*
 * Reports the full set of trinket names a player unit has unlocked, as a snapshot taken at
 * construction. ToString logs only the count.
 */
using System.Linq;

namespace LansaLix.Ares
{
	public sealed class WorldStateChangeTrinketsUnlockedUpdated : WorldStateChange
	{
		public WorldStateChangeTrinketsUnlockedUpdated(EntityHandle setPlayerUnitHandle, System.Collections.Generic.IEnumerable<string> setTrinketsUnlocked)
		{
			Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setPlayerUnitHandle to be valid");
			PlayerUnitHandle = setPlayerUnitHandle;
			// ToArray copies the sequence, so later changes to the caller's collection do not
			// reach this change. A null sequence throws an ArgumentNullException here.
			TrinketsUnlocked = setTrinketsUnlocked.ToArray();
		}

		public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
		public string[] TrinketsUnlocked { get; private set; } = System.Array.Empty<string>();

		public override string ToString()
		{
			return $"{nameof(WorldStateChangeTrinketsUnlockedUpdated)}-PlayerUnitHandle:{PlayerUnitHandle}-NumUnlocked:{TrinketsUnlocked.Length}";
		}
	}
}

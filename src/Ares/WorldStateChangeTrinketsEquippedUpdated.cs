/*
 * Reports the full set of trinket names a player unit has equipped, as a snapshot taken at
 * construction. ToString logs only how many there are.
 */
using System.Linq;

namespace LansaLix.Ares
{
	public sealed class WorldStateChangeTrinketsEquippedUpdated : WorldStateChange
	{
		public WorldStateChangeTrinketsEquippedUpdated(EntityHandle setPlayerUnitHandle, System.Collections.Generic.IEnumerable<string> setTrinketsEquipped)
		{
			Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setPlayerUnitHandle to be valid");
			PlayerUnitHandle = setPlayerUnitHandle;
			// ToArray copies the sequence, so later changes to the caller's collection do not
			// reach this change. A null sequence throws an ArgumentNullException here.
			TrinketsEquipped = setTrinketsEquipped.ToArray();
		}

		public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
		public string[] TrinketsEquipped { get; private set; } = System.Array.Empty<string>();

		public override string ToString()
		{
			return $"{nameof(WorldStateChangeTrinketsEquippedUpdated)}-PlayerUnitHandle:{PlayerUnitHandle}-NumEquipped:{TrinketsEquipped.Length}";
		}
	}
}

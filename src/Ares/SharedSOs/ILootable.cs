/*
 * Loot view that adds a loot asset address, a color set and a debug name.
 */
namespace LansaLix.Ares.SharedSOs {
public interface ILootable : INameable, IDescribeable, IGuid, IRarity {
	string AssetAddressLoot { get; }
	EquipmentColorSetData GetColorSet();
	string DebugName { get; }
}
}

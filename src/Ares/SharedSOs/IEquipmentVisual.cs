/*
 * Equipment interfaces: a primary-attribute flag, lists of stat and status-effect entries, and
 * IEquipmentVisual, which combines IGuid, INameable and IAssetAddress with a slot, a color set and
 * a class filter.
 */
namespace LansaLix.Ares.SharedSOs {
public interface IEquipmentAttribute {
	bool IsPrimaryAttribute { get; }
}

public interface IEquipmentAttributes {
	System.Collections.Generic.IReadOnlyList<StatEntryData> GetEquipmentAttributeStatEntries();
	System.Collections.Generic.IReadOnlyList<StatusEffectEntryData> GetEquipmentAttributeStatusEffectEntries();
}

public interface IEquipmentVisual : IGuid, INameable, IAssetAddress {
	EquipmentType EquipmentType { get; }
	CosmeticSlotType CosmeticSlotType { get; }
	EquipmentColorSetData GetColorSet();

	System.Collections.Generic.IReadOnlyList<CharacterClassType> CharacterClassFilter { get; }

	bool HasEquipmentType();
}
}

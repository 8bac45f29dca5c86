namespace LansaLix.Ares.SharedSOs {
/// <summary>
/// IItemable inherits naming, rarity, guid and icon contracts. ISellable inherits them again, but
/// C# still needs only one implementation per member.
/// </summary>
public interface IItemable : INameable, IDescribeable, IFlavorText, IRarity, IGuid, IAssetAddressIcon {
	string DebugName { get; }
	System.Collections.Generic.IReadOnlyList<ActionTagData> ActionTags { get; }
	bool CanDrop { get; }
	bool IsStackable { get; }
	int MaxStackSize { get; }

	/// <summary>
	/// Is this item type allowed to be sent to a run's inventory overflow?
	/// It can still get rejected for having too many in that player's inventory.
	/// </summary>
	bool ShouldUseInventoryOverflow { get; }

	System.Collections.Generic.IReadOnlyList<CharacterClassType> CharacterClassFilter { get; }

	System.Collections.Generic.IReadOnlyList<PlayerRecordCondition> RequiredPlayerRecordConditions { get; }

	EntityType EntityType { get; }

	System.Collections.Generic.IReadOnlyList<HelperData> AdditionalHelperDatas { get; }
}
}

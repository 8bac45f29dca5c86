/*
 * Declares hex color strings for action node kinds and a family of IActionNode interfaces, one per
 * value type. Each interface has a single getter that takes a port name and an
 * ActionNodeMethodParameters and returns a value of its type. The interactable, pickup and totem
 * variants instead use a Try form that returns a bool and an out value. IActionNodeWorldHandle<T>
 * generalizes the handle getter to any IWorldHandle type.
 */
namespace LansaLix.Ares.SharedSOs {
/// <summary>
/// Tints are #RRGGBB strings; UnitNodeTint, TotemNodeTint and PickupNodeTint share one value, so
/// those three node kinds cannot be told apart by color.
/// </summary>
public static class ActionNodeHelper {
	public const string ActionNodeTint = "#00A0A0";
	public const string EntryNodeTint = "#00A000";
	public const string SetupNodeTint = "#A0A000";
	public const string UnitNodeTint = "#A000A0";
	// totem and pickup should be same as unit..
	public const string TotemNodeTint = "#A000A0";
	public const string PickupNodeTint = "#A000A0";
	public const string FlowNodeTint = "#200020";
	public const string ConstantNodeTint = "#0000A0";
	public const string ConditionalNodeTint = "#0030A0";
	public const string ConversionNodeTint = "#3300A0";
}

public interface IActionNodeAbilityData {
	AbilityData GetAbilityData(string portName, ActionNodeMethodParameters methodParams);
}

public interface IActionNodeAbilityListData {
	AbilityListData GetAbilityListData(string portName, ActionNodeMethodParameters methodParams);
}

public interface IActionNodeAbilityUpgradeData {
	AbilityUpgradeData GetAbilityUpgradeData(string portName, ActionNodeMethodParameters methodParams);
}

public interface IActionNodeAudioVoEvent {
	FMODUnity.EventReference? GetAudioEvent(string portName, ActionNodeMethodParameters methodParams);
}

public interface IActionNodeBool {
	bool GetBool(string portName, ActionNodeMethodParameters methodParams);
}

public interface IActionNodeEntityHandle {
	EntityHandle GetEntityHandle(string portName, ActionNodeMethodParameters methodParams);
}

public interface IActionNodeEquipmentData {
	EquipmentData GetEquipmentData(string portName, ActionNodeMethodParameters methodParams);
}

public interface IActionNodeFix {
	FixedPointy.Fix GetFix(string portName, ActionNodeMethodParameters methodParams);
}

public interface IActionNodeFixVec2 {
	FixedPointy.FixVec2 GetFixVec2(string portName, ActionNodeMethodParameters methodParams);
}

/// <summary>
/// Despite the Float name, GetFloat returns FixedPointy.Fix, the same type that
/// IActionNodeFix.GetFix returns.
/// </summary>
public interface IActionNodeFloat {
	FixedPointy.Fix GetFloat(string portName, ActionNodeMethodParameters methodParams);
}

public interface IActionNodeInteger {
	int GetInteger(string portName, ActionNodeMethodParameters methodParams);
}

/// <summary>
/// Try form: the out value must be assigned by any implementation even when it returns false, so
/// callers read value only after a true result.
/// </summary>
public interface IActionNodeInteractableData {
	bool TryGetInteractableData(
		string portName,
		ActionNodeMethodParameters methodParams,
		out InteractableData value);
}

public interface IActionNodeInventoryHandle {
	LansaLix.Ares.WorldHandle.Handle<LansaLix.Ares.WorldHandle.Inventory> GetInventoryHandle(string portName, ActionNodeMethodParameters methodParams);
}

public interface IActionNodeLootTableData {
	LootTableData GetLootTable(string portName, ActionNodeMethodParameters methodParams);
}

public interface IActionNodePickupData {
	bool TryGetPickupData(
		string portName,
		ActionNodeMethodParameters methodParams,
		out PickupData value);
}

public interface IActionNodePlayerRecordVariableData {
	PlayerRecordVariableData GetPlayerRecordVariableData(string portName, ActionNodeMethodParameters methodParams);
}

public interface IActionNodeProcType {
	ProcType GetProcType(string portName, ActionNodeMethodParameters methodParams);
}

public interface IActionNodeQuestSetData {
	QuestSetData GetQuestSet(string portName, ActionNodeMethodParameters methodParams);
}

public interface IActionNodeRarityType {
	RarityType GetRarity(string portName, ActionNodeMethodParameters methodParams);
}

public interface IActionNodeResourceType {
	ResourceType GetResourceType(string portName, ActionNodeMethodParameters methodParams);
}

/// <summary>
/// Unlike most getters here, GetStatData returns a string rather than a data object, and so does
/// GetStatusEffectId.
/// </summary>
public interface IActionNodeStatData {
	string GetStatData(string portName, ActionNodeMethodParameters methodParams);
}

public interface IActionNodeStatusEffectId {
	string GetStatusEffectId(string portName, ActionNodeMethodParameters methodParams);
}

public interface IActionNodeString {
	string GetString(string portName, ActionNodeMethodParameters methodParams);
}

/// <summary>
/// GetActionTags returns nothing and writes into the List&lt;string&gt; passed in, so the caller
/// supplies and owns the list.
/// </summary>
public interface IActionNodeTagData {
	void GetActionTags(
		string portName,
		ActionNodeMethodParameters methodParams,
		System.Collections.Generic.List<string> actionTags);
}

public interface IActionNodeTeam {
	Team GetTeam(string portName, ActionNodeMethodParameters methodParams);
}

public interface IActionNodeTotemData {
	bool TryGetTotemData(
		string portName,
		ActionNodeMethodParameters methodParams,
		out TotemData value);
}

public interface IActionNodeTurnPhase {
	TurnPhase GetTurnPhase(string portName, ActionNodeMethodParameters methodParams);
}

public interface IActionNodeUnitData {
	UnitData GetUnitData(string portName, ActionNodeMethodParameters methodParams);
}

/// <summary>
/// The constraint limits T to IWorldHandle types, and GetHandle returns a Handle&lt;T&gt; for that
/// same type.
/// </summary>
public interface IActionNodeWorldHandle<T> where T : LansaLix.Ares.WorldHandle.IWorldHandle {
	LansaLix.Ares.WorldHandle.Handle<T> GetHandle(string portName, ActionNodeMethodParameters methodParams);
}



} // namespace LansaLix.Ares.SharedSOs

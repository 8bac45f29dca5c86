/*
 * Empty serializable marker types, one for each kind of value an action-graph port carries. Nodes
 * declare port fields of these types, as ConditionalNodeBase does with PortBool. Where a port uses
 * XNode's strict type constraint, only ports of the same marker type can connect, so a graph
 * cannot wire an integer output into a team input. The markers hold no data; the actual values are
 * fetched through the matching IActionNode interfaces.
 */
using System;
using FixedPointy;
using FMODUnity;

namespace LansaLix.Ares
{
	[Serializable]
	public sealed class PortControl
	{
	}

	[Serializable]
	public sealed class PortInteger
	{
	}

	[Serializable]
	public sealed class PortFloat
	{
	}

	[Serializable]
	public sealed class PortFix
	{
	}

	[Serializable]
	public sealed class PortFixVec2
	{
	}

	[Serializable]
	public sealed class PortEntityHandle
	{
	}

	[Serializable]
	public sealed class PortStatusEffectHandle
	{
	}

	[Serializable]
	public sealed class PortString
	{
	}

	[Serializable]
	public sealed class PortResourceType
	{
	}

	[Serializable]
	public sealed class PortStatData
	{
	}

	[Serializable]
	public sealed class PortStatusEffectId
	{
	}

	[Serializable]
	public sealed class PortTurnPhase
	{
	}

	[Serializable]
	public sealed class PortUnitData
	{
	}

	[Serializable]
	public sealed class PortTotemData
	{
	}

	[Serializable]
	public sealed class PortTotemAuraData
	{
	}

	[Serializable]
	public sealed class PortTotemAuraDataId
	{
	}

	[Serializable]
	public sealed class PortInteractableData
	{
	}

	[Serializable]
	public sealed class PortPickupData
	{
	}

	[Serializable]
	public sealed class PortAbilityData
	{
	}

	[Serializable]
	public sealed class PortAbilityListData
	{
	}

	[Serializable]
	public sealed class PortAbilityUpgradeData
	{
	}

	[Serializable]
	public sealed class PortPlayerRecordVariableData
	{
	}

	[Serializable]
	public sealed class PortEquipmentData
	{
	}

	[Serializable]
	public sealed class PortBool
	{
	}

	[Serializable]
	public sealed class PortActionTags
	{
	}

	[Serializable]
	public sealed class PortProcType
	{
	}

	[Serializable]
	public sealed class PortLootTableData
	{
	}

	[Serializable]
	public sealed class PortTeam
	{
	}

	[Serializable]
	public sealed class PortQuestSetData
	{
	}

	[Serializable]
	public sealed class PortInventoryHandle
	{
	}

	[Serializable]
	public sealed class PortRarityType
	{
	}

	[Serializable]
	public sealed class PortAudioEvent
	{
	}
}

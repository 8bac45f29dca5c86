/*
 * Base for nodes in an XNode action graph. Resolve does a node's work and returns the next node to
 * run. Inputs are read by following a named port to the node connected to it. Every port getter
 * uses the same lookup: TryGetActionNode takes the first connection on the port, casts that node
 * to the interface for the value, and asks it for the value by the connected port's field name, so
 * one source node can serve several outputs. A port that is unconnected, or wired to a node of the
 * wrong kind, yields a default for its type: zero, an invalid handle, empty text, null or None.
 */
using System.Collections.Generic;
using FixedPointy;
using LansaLix.Ares.WorldHandle;
using UnityEngine;
using XNode;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
	public abstract class ActionNodeBase : Node
	{
		[SerializeField]
		private DataComment comment = new DataComment();

		/// <summary>
		/// Each concrete node must supply its own description text.
		/// </summary>
		public abstract string GetDescription();

		/// <summary>
		/// Always null: values are handed out through the IActionNode interfaces called by the port
		/// getters, not through XNode's GetValue.
		/// </summary>
		public override object GetValue(NodePort port)
		{
			return null;
		}

		/// <summary>
		/// By default does nothing and returns null, which ends the chain. A subclass that acts
		/// uses worldStateChanges and returns the next node to run.
		/// </summary>
		public virtual ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
		{
			return null;
		}

		/// <summary>
		/// Builds read-only parameters with no engine and no writable world state, so value nodes
		/// reached from here can read the world but cannot change it. All amounts start at zero and
		/// shields are not ignored. The default passes straight on to the exit node, so a caller
		/// that follows the returned node steps past nodes that report no damage.
		/// </summary>
		public virtual ActionNodeBase CollectDamage(ActionState.IReadonly actionState, ActionData actionData, bool tooltipOnly, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out int baseDamageAmount, out int buffedDamageAmount, out int finalDamageAmount, out bool ignoresShields)
		{
			ActionNodeMethodParameters p = new ActionNodeMethodParameters(actionState, actionData, null, null, worldStateRo, assetLibrary);
			baseDamageAmount = 0;
			buffedDamageAmount = 0;
			finalDamageAmount = 0;
			ignoresShields = false;
			return GetExitNode(p);
		}

		/// <summary>
		/// Shorthand for nodes that pick their exit without parameters; an override of the
		/// parameterised form then receives null.
		/// </summary>
		protected ActionNodeBase GetExitNode()
		{
			return GetExitNode(null);
		}

		/// <summary>
		/// Follows the port named "exit" and returns the node on its first connection; only
		/// connection 0 is read, so extra links from the exit are ignored. Returns null, which ends
		/// the chain, when nothing is connected or the node is not an ActionNodeBase. It is virtual
		/// so a node can choose among several exits based on the parameters.
		/// </summary>
		protected virtual ActionNodeBase GetExitNode(ActionNodeMethodParameters methodParams)
		{
			NodePort port = GetPort("exit");
			if (port != null && port.ConnectionCount > 0)
			{
				return port.GetConnection(0).node as ActionNodeBase;
			}
			return null;
		}

		/// <summary>
		/// Reads only the first connection of the named port. It passes back the connected port's
		/// fieldName so the source node can tell which of its outputs was asked for. Returns false,
		/// with null and an empty name, when the port is missing, unconnected, or linked to a node
		/// that does not implement T.
		/// </summary>
		private bool TryGetActionNode<T>(string portName, out T actionNode, out string fieldName) where T : class
		{
			actionNode = null;
			fieldName = "";
			NodePort port = GetPort(portName);
			if (port != null && port.ConnectionCount > 0)
			{
				NodePort connectionNodePort = port.GetConnection(0);
				T connectionNode = connectionNodePort.node as T;
				if (connectionNode != null)
				{
					fieldName = connectionNodePort.fieldName;
					actionNode = connectionNode;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Example: an input wired to another node's output field "count" calls GetInteger("count",
		/// methodParams) on that node; an unwired input gives 0.
		/// </summary>
		protected int GetPortInteger(string portName, ActionNodeMethodParameters methodParams)
		{
			if (!TryGetActionNode<IActionNodeInteger>(portName, out var actionNode, out var fieldName))
			{
				return 0;
			}
			return actionNode.GetInteger(fieldName, methodParams);
		}

		/// <summary>
		/// The float port carries a fixed-point Fix value, like GetPortFix, but is read through its
		/// own interface; an unwired port gives Fix.Zero.
		/// </summary>
		protected Fix GetPortFloat(string portName, ActionNodeMethodParameters methodParams)
		{
			if (!TryGetActionNode<IActionNodeFloat>(portName, out var actionNode, out var fieldName))
			{
				return Fix.Zero;
			}
			return actionNode.GetFloat(fieldName, methodParams);
		}

		protected Fix GetPortFix(string portName, ActionNodeMethodParameters methodParams)
		{
			if (!TryGetActionNode<IActionNodeFix>(portName, out var actionNode, out var fieldName))
			{
				return Fix.Zero;
			}
			return actionNode.GetFix(fieldName, methodParams);
		}

		protected FixVec2 GetPortFixVec2(string portName, ActionNodeMethodParameters methodParams)
		{
			if (!TryGetActionNode<IActionNodeFixVec2>(portName, out var actionNode, out var fieldName))
			{
				return FixVec2.Zero;
			}
			return actionNode.GetFixVec2(fieldName, methodParams);
		}

		protected EntityHandle GetPortEntityHandle(string portName, ActionNodeMethodParameters methodParams)
		{
			if (!TryGetActionNode<IActionNodeEntityHandle>(portName, out var actionNode, out var fieldName))
			{
				return EntityHandle.InvalidEntity;
			}
			return actionNode.GetEntityHandle(fieldName, methodParams);
		}

		/// <summary>
		/// Nullable, so an unwired port (null) can be told apart from a connected one.
		/// </summary>
		protected FMODUnity.EventReference? GetPortAudioEvent(string portName, ActionNodeMethodParameters methodParams)
		{
			if (!TryGetActionNode<IActionNodeAudioVoEvent>(portName, out var actionNode, out var fieldName))
			{
				return null;
			}
			return actionNode.GetAudioEvent(fieldName, methodParams);
		}

		protected Team GetPortTeam(string portName, ActionNodeMethodParameters methodParams)
		{
			if (!TryGetActionNode<IActionNodeTeam>(portName, out var actionNode, out var fieldName))
			{
				return Team.None;
			}
			return actionNode.GetTeam(fieldName, methodParams);
		}

		protected RarityType GetPortRarityType(string portName, ActionNodeMethodParameters methodParams)
		{
			if (!TryGetActionNode<IActionNodeRarityType>(portName, out var actionNode, out var fieldName))
			{
				return RarityType.None;
			}
			return actionNode.GetRarity(fieldName, methodParams);
		}

		/// <summary>
		/// The connected node must implement IActionNodeWorldHandle for the same T; otherwise the
		/// invalid handle of that kind is returned.
		/// </summary>
		protected Handle<T> GetPortHandle<T>(string portName, ActionNodeMethodParameters methodParams) where T : IWorldHandle
		{
			if (!TryGetActionNode<IActionNodeWorldHandle<T>>(portName, out var actionNode, out var fieldName))
			{
				return Handle<T>.Invalid;
			}
			return actionNode.GetHandle(fieldName, methodParams);
		}

		protected string GetPortString(string portName, ActionNodeMethodParameters methodParams)
		{
			if (!TryGetActionNode<IActionNodeString>(portName, out var actionNode, out var fieldName))
			{
				return string.Empty;
			}
			return actionNode.GetString(fieldName, methodParams);
		}

		protected bool GetPortBool(string portName, ActionNodeMethodParameters methodParams)
		{
			if (!TryGetActionNode<IActionNodeBool>(portName, out var actionNode, out var fieldName))
			{
				return false;
			}
			return actionNode.GetBool(fieldName, methodParams);
		}

		protected string GetPortStatusEffectId(string portName, ActionNodeMethodParameters methodParams)
		{
			if (!TryGetActionNode<IActionNodeStatusEffectId>(portName, out var actionNode, out var fieldName))
			{
				return string.Empty;
			}
			return actionNode.GetStatusEffectId(fieldName, methodParams);
		}

		protected ResourceType GetPortResourceType(string portName, ActionNodeMethodParameters methodParams)
		{
			if (!TryGetActionNode<IActionNodeResourceType>(portName, out var actionNode, out var fieldName))
			{
				return ResourceType.NONE;
			}
			return actionNode.GetResourceType(fieldName, methodParams);
		}

		/// <summary>
		/// Unlike the other getters, a missing or mismatched connection also logs a gameplay
		/// warning naming the port before returning empty text.
		/// </summary>
		protected string GetPortStatData(string portName, ActionNodeMethodParameters methodParams)
		{
			if (!TryGetActionNode<IActionNodeStatData>(portName, out var actionNode, out var fieldName))
			{
				Log.Warning(LogGroups.Gameplay, "StatData requested but no StatData hooked up to " + portName, LogOptions.None);
				return "";
			}
			return actionNode.GetStatData(fieldName, methodParams);
		}

		protected UnitData GetPortUnitData(string portName, ActionNodeMethodParameters methodParams)
		{
			if (!TryGetActionNode<IActionNodeUnitData>(portName, out var actionNode, out var fieldName))
			{
				return null;
			}
			return actionNode.GetUnitData(fieldName, methodParams);
		}

		/// <summary>
		/// Returns false both when the port is unconnected and when the source node reports no
		/// totem data; value stays null unless the source supplies one.
		/// </summary>
		protected bool TryGetPortTotemData(string portName, ActionNodeMethodParameters methodParams, out TotemData value)
		{
			bool result = false;
			value = null;
			if (TryGetActionNode<IActionNodeTotemData>(portName, out var actionNode, out var fieldName))
			{
				result = actionNode.TryGetTotemData(fieldName, methodParams, out value);
			}
			return result;
		}

		/// <summary>
		/// Uses the same try pattern as TryGetPortTotemData; the pickup getter below does the same.
		/// </summary>
		protected bool TryGetPortInteractableData(string portName, ActionNodeMethodParameters methodParams, out InteractableData value)
		{
			bool result = false;
			value = null;
			if (TryGetActionNode<IActionNodeInteractableData>(portName, out var actionNode, out var fieldName))
			{
				result = actionNode.TryGetInteractableData(fieldName, methodParams, out value);
			}
			return result;
		}

		protected bool TryGetPortPickupData(string portName, ActionNodeMethodParameters methodParams, out PickupData value)
		{
			bool result = false;
			value = null;
			if (TryGetActionNode<IActionNodePickupData>(portName, out var actionNode, out var fieldName))
			{
				result = actionNode.TryGetPickupData(fieldName, methodParams, out value);
			}
			return result;
		}

		protected AbilityData GetPortAbilityData(string portName, ActionNodeMethodParameters methodParams)
		{
			if (!TryGetActionNode<IActionNodeAbilityData>(portName, out var actionNode, out var fieldName))
			{
				return null;
			}
			return actionNode.GetAbilityData(fieldName, methodParams);
		}

		protected AbilityListData GetPortAbilityListData(string portName, ActionNodeMethodParameters methodParams)
		{
			if (!TryGetActionNode<IActionNodeAbilityListData>(portName, out var actionNode, out var fieldName))
			{
				return null;
			}
			return actionNode.GetAbilityListData(fieldName, methodParams);
		}

		protected AbilityUpgradeData GetPortAbilityUpgradeData(string portName, ActionNodeMethodParameters methodParams)
		{
			if (!TryGetActionNode<IActionNodeAbilityUpgradeData>(portName, out var actionNode, out var fieldName))
			{
				return null;
			}
			return actionNode.GetAbilityUpgradeData(fieldName, methodParams);
		}

		protected PlayerRecordVariableData GetPortPlayerRecordVariableData(string portName, ActionNodeMethodParameters methodParams)
		{
			if (!TryGetActionNode<IActionNodePlayerRecordVariableData>(portName, out var actionNode, out var fieldName))
			{
				return null;
			}
			return actionNode.GetPlayerRecordVariableData(fieldName, methodParams);
		}

		protected EquipmentData GetPortEquipmentData(string portName, ActionNodeMethodParameters methodParams)
		{
			if (!TryGetActionNode<IActionNodeEquipmentData>(portName, out var actionNode, out var fieldName))
			{
				return null;
			}
			return actionNode.GetEquipmentData(fieldName, methodParams);
		}

		/// <summary>
		/// Appends to the caller's list instead of returning a new one; when the port is unwired
		/// the list is left as it was.
		/// </summary>
		protected void GetPortActionTags(string portName, ActionNodeMethodParameters methodParams, List<string> actionTags)
		{
			if (TryGetActionNode<IActionNodeTagData>(portName, out var actionNode, out var fieldName))
			{
				actionNode.GetActionTags(fieldName, methodParams, actionTags);
			}
		}

		protected ProcType GetPortProcType(string portName, ActionNodeMethodParameters methodParams)
		{
			if (!TryGetActionNode<IActionNodeProcType>(portName, out var actionNode, out var fieldName))
			{
				return ProcType.NONE;
			}
			return actionNode.GetProcType(fieldName, methodParams);
		}

		protected LootTableData GetPortLootTableData(string portName, ActionNodeMethodParameters methodParams)
		{
			if (!TryGetActionNode<IActionNodeLootTableData>(portName, out var actionNode, out var fieldName))
			{
				return null;
			}
			return actionNode.GetLootTable(fieldName, methodParams);
		}

		protected QuestSetData GetPortQuestSetData(string portName, ActionNodeMethodParameters methodParams)
		{
			if (!TryGetActionNode<IActionNodeQuestSetData>(portName, out var actionNode, out var fieldName))
			{
				return null;
			}
			return actionNode.GetQuestSet(fieldName, methodParams);
		}

		/// <summary>
		/// Uses its own interface rather than GetPortHandle&lt;Inventory&gt;, so the source node
		/// must implement IActionNodeInventoryHandle.
		/// </summary>
		protected Handle<Inventory> GetPortInventoryHandle(string portName, ActionNodeMethodParameters methodParams)
		{
			if (!TryGetActionNode<IActionNodeInventoryHandle>(portName, out var actionNode, out var fieldName))
			{
				return Handle<Inventory>.Invalid;
			}
			return actionNode.GetInventoryHandle(fieldName, methodParams);
		}

		/// <summary>
		/// Picks an id for the current context in priority order: the ability's Guid, else the
		/// running status effect's id, else the action's Guid. Example: a status effect run with no
		/// ability returns its statusEffectId. On the last branch actionData must not be null.
		/// </summary>
		protected string GetContextGuid(ActionNodeMethodParameters methodParams)
		{
			string text;
			if (methodParams.abilityData != null)
			{
				text = methodParams.abilityData.Guid;
			}
			else if (!string.IsNullOrEmpty(methodParams.statusEffectParams.statusEffectId))
			{
				text = methodParams.statusEffectParams.statusEffectId;
			}
			else
			{
				text = methodParams.actionData.Guid;
			}
			return text;
		}
	}
}

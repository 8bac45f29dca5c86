/*
 * Base class for action-graph nodes built on xNode. Execution walks a chain: Resolve and
 * CollectDamage each return the node to run next, found by following the first connection of the
 * exit port, and null ends the chain. Inputs are pulled rather than pushed. Each typed GetPort
 * helper finds the node wired to a named input port, checks that it implements the matching
 * IActionNode interface, and asks it for the value under the connected output's field name. When
 * nothing compatible is wired, the helper falls back to a type-specific empty value.
 * GetContextGuid picks the identifier of whichever ability, status effect or action is running.
 */
using FMODUnity;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using XNode;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    public abstract class ActionNodeBase : Node
    {
        [SerializeField]
        private DataComment comment = new DataComment();

        public abstract string GetDescription();

        /// <summary>
        /// Always returns null. The xNode GetValue mechanism is not used to pass data here; values
        /// flow through the typed GetPort helpers, which call interface methods on the connected
        /// node directly.
        /// </summary>
        public override object GetValue(NodePort port)
        {
            return null;
        }

        /// <summary>
        /// The default resolution applies nothing and returns null, which stops the chain at this
        /// node. An override that wants the chain to continue must return its next node, for
        /// example from GetExitNode.
        /// </summary>
        public virtual ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            return null;
        }  

        /// <param name="actionState">Reference to the current action being collected</param>
        public virtual ActionNodeBase CollectDamage(ActionState.IReadonly actionState, ActionData actionData, bool tooltipOnly, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out int baseDamageAmount, out int buffedDamageAmount, out int finalDamageAmount, out bool ignoresShields)
        {
            // Passes null for the world engine and the writable world state. The constructor
            // dereferences actionState and worldStateRo unconditionally, so both must be non-null
            // here.
            ActionNodeMethodParameters methodParams = new ActionNodeMethodParameters(actionState, actionData, null, null, worldStateRo, assetLibrary);
            // A base node contributes no damage: all three amounts are zero and shields are not
            // ignored. The caller just moves on to the returned exit node.
            baseDamageAmount = 0;
            buffedDamageAmount = 0;
            finalDamageAmount = 0;
            ignoresShields = false;
            // The exit is chosen through the virtual overload, so a subclass that branches on the
            // parameters also branches during damage collection.
            return GetExitNode(methodParams); 
        }

        /// <summary>
        /// Get the first child action in the list of exit nodes (if any).
        /// </summary>
        /// <returns>Next node in the chain of nodes to resolve.</returns>
        protected ActionNodeBase GetExitNode()
        {
            // Passes null parameters, so an override of GetExitNode(methodParams) that chooses an
            // exit from the parameters must handle null.
            return GetExitNode(null);
        }

        /// <summary>
        /// Follows the port named exit and uses only its first connection; any further connections
        /// are ignored. Returns null when the port is absent or unconnected, or when the connected
        /// node is not an ActionNodeBase, because the as cast yields null.
        /// </summary>
        protected virtual ActionNodeBase GetExitNode(ActionNodeMethodParameters methodParams)
        {
            NodePort exitPort = GetPort("exit");

            if ((exitPort != null) && (exitPort.ConnectionCount > 0))
            {
                return exitPort.GetConnection(0).node as ActionNodeBase;
            }
            return null;
        }

        /// <summary>
        /// Shared lookup behind every typed getter. It takes the first connection on the named port
        /// and requires the connected node to implement T. It then reports the connected output's
        /// field name, so the source node knows which of its outputs is being asked for. On failure
        /// actionNode is null and fieldName is empty.
        /// </summary>
        private bool TryGetActionNode<T>(string portName, out T actionNode, out string fieldName) where T : class
        {
            actionNode = default(T);
            fieldName = "";

            NodePort port = GetPort(portName);
            if (port != null && port.ConnectionCount > 0)
            {
                // Only connection 0 is read, so if several nodes feed one input, the others are
                // ignored.
                NodePort fieldToGetValueFrom = port.GetConnection(0);
                if (fieldToGetValueFrom.node is T castActionNode)
                {
                    // This is the source node's output name. For a ConditionalNodeBase it is
                    // result, which its GetBool compares against.
                    fieldName = fieldToGetValueFrom.fieldName;
                    actionNode = castActionNode;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// An unwired port reads as 0 rather than failing. A node that needs to tell 0 apart from
        /// missing has to check the port itself.
        /// </summary>
        protected int GetPortInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            if (TryGetActionNode(portName, out IActionNodeInteger node, out string fieldName))
            {
                return node.GetInteger(fieldName, methodParams);
            }
            return 0;
        }

        /// <summary>
        /// Both this getter and GetPortFix return Fix, but they go through different interfaces,
        /// IActionNodeFloat and IActionNodeFix. A source node that implements only one of them
        /// answers only that getter; the other sees Fix.Zero.
        /// </summary>
        protected Fix GetPortFloat(string portName, ActionNodeMethodParameters methodParams)
        {
            if (TryGetActionNode(portName, out IActionNodeFloat node, out string fieldName))
            {
                return node.GetFloat(fieldName, methodParams);
            }
            return Fix.Zero;
        }

        protected Fix GetPortFix(string portName, ActionNodeMethodParameters methodParams)
        {
            if (TryGetActionNode(portName, out IActionNodeFix node, out string fieldName))
            {
                return node.GetFix(fieldName, methodParams);
            }
            return Fix.Zero;
        }

        protected FixVec2 GetPortFixVec2(string portName, ActionNodeMethodParameters methodParams)
        {
            if (TryGetActionNode(portName, out IActionNodeFixVec2 node, out string fieldName))
            {
                return node.GetFixVec2(fieldName, methodParams);
            }
            return FixVec2.Zero;
        }

        /// <summary>
        /// Falls back to EntityHandle.InvalidEntity, so callers test validity rather than null.
        /// </summary>
        protected EntityHandle GetPortEntityHandle(string portName, ActionNodeMethodParameters methodParams)
        {
            if (TryGetActionNode(portName, out IActionNodeEntityHandle node, out string fieldName))
            {
                return node.GetEntityHandle(fieldName, methodParams);
            }
            return EntityHandle.InvalidEntity;
        }

        /// <summary>
        /// Nullable so that an unwired port can return null. A wired node may still supply its own
        /// value through GetAudioEvent.
        /// </summary>
        protected EventReference? GetPortAudioEvent(string portName, ActionNodeMethodParameters methodParams)
        {
            if (TryGetActionNode(portName, out IActionNodeAudioVoEvent node, out string fieldName))
            {
                return node.GetAudioEvent(fieldName, methodParams);
            }
            return null;
        }

        /// <summary>
        /// Team.None is the fallback when no team node is wired.
        /// </summary>
        protected Team GetPortTeam(string portName, ActionNodeMethodParameters methodParams)
        {
            if (TryGetActionNode(portName, out IActionNodeTeam node, out string fieldName))
            {
                return node.GetTeam(fieldName, methodParams);
            }
            return Team.None;
        }

        protected RarityType GetPortRarityType(string portName, ActionNodeMethodParameters methodParams)
        {
            if (TryGetActionNode(portName, out IActionNodeRarityType node, out string fieldName))
            {
                return node.GetRarity(fieldName, methodParams);
            }
            return RarityType.None;
        }

        /// <summary>
        /// Generic over the handle kind. The connected node must implement IActionNodeWorldHandle
        /// for that exact T, otherwise Handle&lt;T&gt;.Invalid is returned.
        /// </summary>
        protected Handle<T> GetPortHandle<T>(string portName, ActionNodeMethodParameters methodParams) where T : IWorldHandle
        {
            if (TryGetActionNode(portName, out IActionNodeWorldHandle<T> node, out string fieldName))
            {
                return node.GetHandle(fieldName, methodParams);
            }
            return Handle<T>.Invalid;
        }

        protected string GetPortString(string portName, ActionNodeMethodParameters methodParams)
        {
            if (TryGetActionNode(portName, out IActionNodeString node, out string fieldName))
            {
                return node.GetString(fieldName, methodParams);
            }
            return string.Empty;
        }

        /// <summary>
        /// Short-circuits: with no bool node wired, the condition reads as false and GetBool is
        /// never called.
        /// </summary>
        protected bool GetPortBool(string portName, ActionNodeMethodParameters methodParams)
        {
            return TryGetActionNode(portName, out IActionNodeBool node, out string fieldName) && node.GetBool(fieldName, methodParams);
        }

        protected string GetPortStatusEffectId(string portName, ActionNodeMethodParameters methodParams)
        {
            if (TryGetActionNode(portName, out IActionNodeStatusEffectId node, out string fieldName))
            {
                return node.GetStatusEffectId(fieldName, methodParams);
            }
            return string.Empty;
        }

        protected ResourceType GetPortResourceType(string portName, ActionNodeMethodParameters methodParams)
        {
            if (TryGetActionNode(portName, out IActionNodeResourceType node, out string fieldName))
            {
                return node.GetResourceType(fieldName, methodParams);
            }
            return ResourceType.NONE;
        }

        /// <summary>
        /// Unlike the other getters, a missing connection here also logs a gameplay warning naming
        /// the port before returning an empty string.
        /// </summary>
        protected string GetPortStatData(string portName, ActionNodeMethodParameters methodParams)
        {
            if (TryGetActionNode(portName, out IActionNodeStatData node, out string fieldName))
            {
                return node.GetStatData(fieldName, methodParams);
            }
            Log.Warning(LogGroups.Gameplay, "StatData requested but no StatData hooked up to " + portName);
            return "";
        }

        protected UnitData GetPortUnitData(string portName, ActionNodeMethodParameters methodParams)
        {
            if (TryGetActionNode(portName, out IActionNodeUnitData node, out string fieldName))
            {
                return node.GetUnitData(fieldName, methodParams);
            }
            return null;
        }

        /// <summary>
        /// Try pattern. value is set to null first, so it stays null whenever nothing compatible is
        /// wired and the method returns false. When a node is wired, that node's TryGetTotemData
        /// decides both the result and value.
        /// </summary>
        protected bool TryGetPortTotemData(string portName, ActionNodeMethodParameters methodParams, out TotemData value)
        {
            bool didPass = false;
            value = null;
            if (TryGetActionNode(portName, out IActionNodeTotemData node, out string fieldName))
            {
                didPass = node.TryGetTotemData(fieldName, methodParams, out value);
            }
            return didPass;
        }

        /// <summary>
        /// Same try pattern as TryGetPortTotemData, for interactable data.
        /// </summary>
        protected bool TryGetPortInteractableData(string portName, ActionNodeMethodParameters methodParams, out InteractableData value)
        {
            bool didPass = false;
            value = null;
            if (TryGetActionNode(portName, out IActionNodeInteractableData node, out string fieldName))
            {
                didPass = node.TryGetInteractableData(fieldName, methodParams, out value);
            }
            return didPass;
        }

        /// <summary>
        /// Same try pattern as TryGetPortTotemData, for pickup data.
        /// </summary>
        protected bool TryGetPortPickupData(string portName, ActionNodeMethodParameters methodParams, out PickupData value)
        {
            bool didPass = false;
            value = null;
            if (TryGetActionNode(portName, out IActionNodePickupData node, out string fieldName))
            {
                didPass = node.TryGetPickupData(fieldName, methodParams, out value);
            }
            return didPass;
        }

        protected AbilityData GetPortAbilityData(string portName, ActionNodeMethodParameters methodParams)
        {
            if (TryGetActionNode(portName, out IActionNodeAbilityData node, out string fieldName))
            {
                return node.GetAbilityData(fieldName, methodParams);
            }
            return null;
        }

        protected AbilityListData GetPortAbilityListData(string portName, ActionNodeMethodParameters methodParams)
        {
            if (TryGetActionNode(portName, out IActionNodeAbilityListData node, out string fieldName))
            {
                return node.GetAbilityListData(fieldName, methodParams);
            }
            return null;
        }

        protected AbilityUpgradeData GetPortAbilityUpgradeData(string portName, ActionNodeMethodParameters methodParams)
        {
            if (TryGetActionNode(portName, out IActionNodeAbilityUpgradeData node, out string fieldName))
            {
                return node.GetAbilityUpgradeData(fieldName, methodParams);
            }
            return null;
        }

        protected PlayerRecordVariableData GetPortPlayerRecordVariableData(string portName, ActionNodeMethodParameters methodParams)
        {
            if (TryGetActionNode(portName, out IActionNodePlayerRecordVariableData node, out string fieldName))
            {
                return node.GetPlayerRecordVariableData(fieldName, methodParams);
            }
            return null;
        }

        protected EquipmentData GetPortEquipmentData(string portName, ActionNodeMethodParameters methodParams)
        {
            if (TryGetActionNode(portName, out IActionNodeEquipmentData node, out string fieldName))
            {
                return node.GetEquipmentData(fieldName, methodParams);
            }
            return null;
        }

        /// <summary>
        /// Appends into the caller's list instead of returning a new one. When nothing is wired,
        /// the list is left exactly as it was passed in.
        /// </summary>
        protected void GetPortActionTags(string portName, ActionNodeMethodParameters methodParams, List<string> actionTags)
        {
            if (TryGetActionNode(portName, out IActionNodeTagData node, out string fieldName))
            {
                node.GetActionTags(fieldName, methodParams, actionTags);
            }
        }

        /// <summary>
        /// ProcType.NONE is the fallback when no proc-type node is wired.
        /// </summary>
        protected ProcType GetPortProcType(string portName, ActionNodeMethodParameters methodParams)
        {
            if (TryGetActionNode(portName, out IActionNodeProcType node, out string fieldName))
            {
                return node.GetProcType(fieldName, methodParams);
            }
            return ProcType.NONE;
        }

        protected LootTableData GetPortLootTableData(string portName, ActionNodeMethodParameters methodParams)
        {
            if (TryGetActionNode(portName, out IActionNodeLootTableData node, out string fieldName))
            {
                return node.GetLootTable(fieldName, methodParams);
            }
            return null;
        }

        protected QuestSetData GetPortQuestSetData(string portName, ActionNodeMethodParameters methodParams)
        {
            if (TryGetActionNode(portName, out IActionNodeQuestSetData node, out string fieldName))
            {
                return node.GetQuestSet(fieldName, methodParams);
            }
            return null;
        }

        /// <summary>
        /// Handle&lt;Inventory&gt;.Invalid is the fallback when no inventory node is wired.
        /// </summary>
        protected Handle<Inventory> GetPortInventoryHandle(string portName, ActionNodeMethodParameters methodParams)
        {
            if (TryGetActionNode(portName, out IActionNodeInventoryHandle node, out string fieldName))
            {
                return node.GetInventoryHandle(fieldName, methodParams);
            }
            return Handle<Inventory>.Invalid;
        }

        /// <summary>
        /// Chooses an identifier in priority order. First comes the ability's Guid if abilityData
        /// is set, then the status effect id if it is non-empty, otherwise the action data's Guid.
        /// Example: an action run from a status effect with no ability yields the status effect id.
        /// </summary>
        protected string GetContextGuid(ActionNodeMethodParameters methodParams)
        {
            string guid;
            if (methodParams.abilityData != null)
            {
                guid = methodParams.abilityData.Guid;
            }
            else if (!string.IsNullOrEmpty(methodParams.statusEffectParams.statusEffectId))
            {
                guid = methodParams.statusEffectParams.statusEffectId;
            }
            else
            {
                guid = methodParams.actionData.Guid;
            }
            return guid;
        }
    }
}

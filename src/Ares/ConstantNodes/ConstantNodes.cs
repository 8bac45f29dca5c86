/*
 * Defines one constant node per value type for action graphs: each holds a single serialized value
 * set in the inspector and hands it out through its interface getter when asked for the port named
 * "output". The classes share no state. Each pairs a private value field with an output port
 * field, and every getter checks the requested port name first. For any other name it returns a
 * type-specific default: null, false, zero, -1, a None member or an empty string. Two nodes hand
 * out a data asset's Guid string instead of the asset, and two use a try-pattern that reports
 * success through a bool.
 */
using LansaLix;
using LansaLix.Ares;
using FixedPointy;
using FMODUnity;
using Unity.Mathematics;
using UnityEngine;
using System;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares.ConstantNodes {
    [NodeTint("#0000A0")]
    public class AbilityUpgradeDataConstantNode : ActionNodeBase, IActionNodeAbilityUpgradeData {

        [SerializeField] private AbilityUpgradeData value;

        /// <summary>
        /// The output port is marked with a strict type constraint; the getter below finds it by
        /// the literal "output", which matches this field's name, so renaming the field and the
        /// literal must go together.
        /// </summary>
        [SerializeField, Output(typeConstraint = TypeConstraint.Strict)]
        PortAbilityUpgradeData output = new PortAbilityUpgradeData();

        public override string GetDescription() {
            return "An AbilityData Constant used for ActionGraphs.";
        }

        /// <summary>
        /// Returns the stored asset for the "output" port and null for any other port name;
        /// methodParams is not read, so every evaluation gives the same result.
        /// </summary>
        public AbilityUpgradeData GetAbilityUpgradeData(string portName, ActionNodeMethodParameters methodParams) {
            if (portName != "output") {
                return null;
            }

            return value;
        }

    }

    [NodeWidth(300), NodeTint("#0000A0")]
    public class AudioVoEventConstantNode : ActionNodeBase, IActionNodeAudioVoEvent {

        [SerializeField] private EventReference value;

        [SerializeField, Output(typeConstraint = TypeConstraint.Strict)]
        PortAudioEvent output = new PortAudioEvent();

        public override string GetDescription() {
            return "An audio event Constant used for ActionGraphs.";
        }

        /// <summary>
        /// The nullable return lets a wrong port name give null instead of a default EventReference
        /// struct; for "output" the stored reference is returned wrapped as a non-null value.
        /// </summary>
        public EventReference? GetAudioEvent(string portName, ActionNodeMethodParameters methodParams) {
            if (portName != "output") {
                return null;
            }

            return value;
        }
    }

    [NodeTint("#0000A0")]
    public class BoolConstantNode : ActionNodeBase, IActionNodeBool {

        [SerializeField] private bool value;
        [SerializeField, Output(typeConstraint = TypeConstraint.Strict)]
        PortBool output = new PortBool();

        public override string GetDescription() {
            return "A Bool Constant used for ActionGraphs.";
        }

        /// <summary>
        /// A wrong port name yields false, which callers cannot tell apart from a stored false.
        /// </summary>
        public bool GetBool(string portName, ActionNodeMethodParameters methodParams) {
            if (portName != "output") {
                return false;
            }

            return value;
        }
    }

    [NodeTint("#0000A0")]
    public class EquipmentDataConstantNode : ActionNodeBase, IActionNodeEquipmentData {

        [SerializeField] private EquipmentData value;

        [SerializeField, Output(typeConstraint = TypeConstraint.Strict)]
        PortEquipmentData output = new PortEquipmentData();

        public override string GetDescription() {
            return "An EquipmentData Constant used for ActionGraphs.";
        }

        public EquipmentData GetEquipmentData(string portName, ActionNodeMethodParameters methodParams) {
            if (portName != "output") {
                return null;
            }

            return value;
        }
    }

    [NodeTint("#0000A0")]
    public class FixConstantNode : ActionNodeBase, IActionNodeFix {

        [SerializeField] private Fix value;

        [SerializeField, Output(typeConstraint = TypeConstraint.Strict)]
        PortFix output = new PortFix();

        public override string GetDescription() {
            return "A Fix Constant used for ActionGraphs.";
        }

        /// <summary>
        /// Any port other than "output" gets Fix.Zero, which looks the same as a stored zero.
        /// </summary>
        public Fix GetFix(string portName, ActionNodeMethodParameters methodParams) {
            if (portName != "output") {
                return Fix.Zero;
            }

            return value;
        }
    }

    [NodeTint("#0000A0")]
    public class FixVec2ConstantNode : ActionNodeBase, IActionNodeFixVec2 {

        [SerializeField] private FixVec2 value;

        [SerializeField, Output(typeConstraint = TypeConstraint.Strict)]
        PortFixVec2 output = new PortFixVec2();

        public override string GetDescription() {
            return "An FixVec2 Constant used for ActionGraphs.";
        }

        /// <summary>
        /// A wrong port name falls back to FixVec2.Zero.
        /// </summary>
        public FixVec2 GetFixVec2(string portName, ActionNodeMethodParameters methodParams) {
            if (portName != "output") {
                return FixVec2.Zero;
            }

            return value;
        }
    }

    [NodeTint("#0000A0")]
    public class FloatConstantNode : ActionNodeBase, IActionNodeFloat {

        /// <summary>
        /// Stored as a FixedPointy Fix rather than a float, so GetFloat returns the serialized
        /// fixed-point value with no conversion.
        /// </summary>
        [SerializeField] private Fix value;

        [SerializeField, Output(typeConstraint = TypeConstraint.Strict)]
        PortFloat output = new PortFloat();

        public override string GetDescription() {
            return "A float Constant used for ActionGraphs.";
        }

        public Fix GetFloat(string portName, ActionNodeMethodParameters methodParams) {
            if (portName != "output") {
                return Fix.Zero;
            }

            return value;
        }
    }

    [NodeTint("#0000A0")]
    public class IntegerConstantNode : ActionNodeBase, IActionNodeInteger {

        [SerializeField] private int value;

        [SerializeField, Output(typeConstraint = TypeConstraint.Strict)]
        PortInteger output = new PortInteger();

        public override string GetDescription() {
            return "An Integer Constant used for ActionGraphs.";
        }

        /// <summary>
        /// -1 marks a wrong port name; a stored -1 looks the same to callers.
        /// </summary>
        public int GetInteger(string portName, ActionNodeMethodParameters methodParams) {
            if (portName != "output") {
                return -1;
            }

            return value;
        }
    }

    [NodeTint("#0000A0")]
    public class InteractableDataConstantNode : ActionNodeBase, IActionNodeInteractableData {
        [SerializeField] private InteractableData value;
        [SerializeField, Output(typeConstraint = TypeConstraint.Strict)]
        PortInteractableData output = new PortInteractableData();

        public override string GetDescription() {
            return "A Interactable Data Constant used for ActionGraphs.";
        }

        /// <summary>
        /// Try-pattern: result is set on both paths. A wrong port name gives null and false, and
        /// "output" gives the stored value and true, even when that value is itself null.
        /// </summary>
        public bool TryGetInteractableData(string portName, ActionNodeMethodParameters methodParams, out InteractableData result) {
            if (portName != "output") {
                result = null;
                return false;
            }

            result = value;
            return true;
        }
    }

    [NodeTint("#0000A0")]
    public class LootTableDataConstantNode : ActionNodeBase, IActionNodeLootTableData {

        [SerializeField] private LootTableData value;

        [SerializeField, Output(typeConstraint = TypeConstraint.Strict)]
        PortLootTableData output = new PortLootTableData();

        public override string GetDescription() {
            return "A Loot Table Constant used for ActionGraphs.";
        }

        public LootTableData GetLootTable(string portName, ActionNodeMethodParameters methodParams) {
            if (portName != "output") {
                return null;
            }

            return value;
        }
    }

    [NodeTint("#0000A0")]
    public class RarityTypeConstantNode : ActionNodeBase, IActionNodeRarityType {

        [SerializeField] private RarityType value;

        [SerializeField, Output(typeConstraint = TypeConstraint.Strict)]
        PortRarityType output = new PortRarityType();

        public override string GetDescription() {
            return "A RarityType Constant used for ActionGraphs.";
        }

        /// <summary>
        /// RarityType.None is the fallback for a wrong port name.
        /// </summary>
        public RarityType GetRarity(string portName, ActionNodeMethodParameters methodParams) {
            if (portName != "output") {
                return RarityType.None;
            }

            return value;
        }
    }

    [NodeTint("#0000A0")]
    public class ResourceTypeConstantNode : ActionNodeBase, IActionNodeResourceType {

        [SerializeField] private ResourceType value;

        [SerializeField, Output(typeConstraint = TypeConstraint.Strict)]
        PortResourceType output = new PortResourceType();

        public override string GetDescription() {
            return "A ResourceType Constant used for ActionGraphs.";
        }

        /// <summary>
        /// ResourceType.NONE is the fallback for a wrong port name.
        /// </summary>
        public ResourceType GetResourceType(string portName, ActionNodeMethodParameters methodParams) {
            if (portName != "output") {
                return ResourceType.NONE;
            }

            return value;
        }
    }

    [NodeTint("#0000A0")]
    public class StatDataConstantNode : ActionNodeBase, IActionNodeStatData{

        [SerializeField] private StatData value;

        [SerializeField, Output(typeConstraint = TypeConstraint.Strict)]
        PortStatData output = new PortStatData();

        public override string GetDescription() {
            return "A StatData Constant used for ActionGraphs.";
        }

        /// <summary>
        /// Returns the StatData's Guid string rather than the asset, so downstream nodes receive an
        /// identifier. A wrong port name yields an empty string.
        /// </summary>
        public string GetStatData(string portName, ActionNodeMethodParameters methodParams) {
            if (portName != "output") {
                return "";
            }

            return value.Guid;
        }
    }

    [NodeTint("#0000A0")]
    public class StatusEffectDataConstantNode : ActionNodeBase, IActionNodeStatusEffectId {

        [SerializeField] private StatusEffectData value;

        [SerializeField, Output(typeConstraint = TypeConstraint.Strict)]
        PortStatusEffectId output = new PortStatusEffectId();

        public override string GetDescription() {
            return "A StatusEffectData Constant used for ActionGraphs. Will return the GUID of the supplied StatusEffectData";
        }

        /// <summary>
        /// Produces the same kind of id string as StatusEffectIdConstantNode, since both implement
        /// IActionNodeStatusEffectId with a PortStatusEffectId output, so either can feed a
        /// status-effect id input.
        /// </summary>
        public string GetStatusEffectId(string portName, ActionNodeMethodParameters methodParams) {
            if (portName != "output") {
                return string.Empty;
            }

            return value.Guid;
        }
    }


    [NodeTint("#0000A0")]
    public class StatusEffectIdConstantNode : ActionNodeBase, IActionNodeStatusEffectId {

        /// <summary>
        /// The id is typed by hand rather than taken from an asset. It starts as an empty string,
        /// so a fresh node returns "" and not null.
        /// </summary>
        [SerializeField] private string value = string.Empty;

        [SerializeField, Output(typeConstraint = TypeConstraint.Strict)]
        PortStatusEffectId output = new PortStatusEffectId();

        public override string GetDescription() {
            return "A String Constant used for ActionGraphs.";
        }

        public string GetStatusEffectId(string portName, ActionNodeMethodParameters methodParams) {
            if (portName != "output") {
                return string.Empty;
            }

            return value;
        }
    }

    [NodeTint("#0000A0")]
    public class StringConstantNode : ActionNodeBase, IActionNodeString {

        [SerializeField] private string value = string.Empty;

        [SerializeField, Output(typeConstraint = TypeConstraint.Strict)]
        PortString output = new PortString();

        public override string GetDescription() {
            return "A String Constant used for ActionGraphs.";
        }

        public string GetString(string portName, ActionNodeMethodParameters methodParams) {
            if (portName != "output") {
                return string.Empty;
            }

            return value;
        }
    }

    public class TeamConstantNode : ActionNodeBase, IActionNodeTeam {

        [SerializeField] private Team value;

        [SerializeField, Output(typeConstraint = TypeConstraint.Strict)]
        PortTeam output = new PortTeam();

        public override string GetDescription() {
            return "A Team Constant used for ActionGraphs.";
        }

        /// <summary>
        /// Team.None is the fallback for a wrong port name.
        /// </summary>
        public Team GetTeam(string portName, ActionNodeMethodParameters methodParams) {
            if (portName != "output") {
                return Team.None;
            }

            return value;
        }
    }

    [NodeTint("#0000A0")]
    public class TotemDataConstantNode : ActionNodeBase, IActionNodeTotemData{

        [SerializeField] private TotemData totemData;

        [SerializeField, Output(typeConstraint = TypeConstraint.Strict)]
        PortTotemData output = new PortTotemData();

        public override string GetDescription() {
            return "An TotemData Constant used for ActionGraphs.";
        }

        /// <summary>
        /// Unlike InteractableDataConstantNode, success here needs a non-null asset. The ternary
        /// picks totemData only for "output", and true is returned only when that pick is not null,
        /// so an unassigned field also reports false.
        /// </summary>
        public bool TryGetTotemData(string portName, ActionNodeMethodParameters methodParams, out TotemData value) {
            value = portName == "output" ? totemData : null;
            return value != null;
        }
    }

    [NodeTint("#0000A0")]
    public class UnitDataConstantNode : ActionNodeBase, IActionNodeUnitData {

        [SerializeField] private UnitData value;

        [SerializeField, Output(typeConstraint = TypeConstraint.Strict)]
        PortUnitData output = new PortUnitData();

        public override string GetDescription() {
            return "A Unit Data Constant used for ActionGraphs.";
        }

        /// <summary>
        /// Returns null for any port but "output", and otherwise the stored asset.
        /// </summary>
        public UnitData GetUnitData(string portName, ActionNodeMethodParameters methodParams) {
            if (portName != "output") {
                return null;
            }

            return value;
        }
    }
}

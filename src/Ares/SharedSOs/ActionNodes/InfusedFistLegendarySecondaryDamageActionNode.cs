/*
 * Deals repeated flat damage to each entity a target selector picks around a position, skipping
 * the primary target, and reports how many such secondary targets exist. Resolve builds one shared
 * damage parameter set from the input ports. It then selects targets using the shared ability's
 * target info, and for each target other than the primary one sets that target on the parameters
 * and calls the damage helper the requested number of times. GetInteger repeats the same selection
 * and primary-target filter without dealing damage, so for the same inputs and world state its
 * count matches the set of targets Resolve hits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LansaLix;
using XNode;
using LansaLix.Ares.WorldHandle;
using FixedPointy;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [Node.NodeWidth(300)]
    [Node.NodeTint("#00A0A0")]
    public sealed class InfusedFistLegendarySecondaryDamageActionNode : ActionNodeBase, IActionNodeInteger
    {
        [SerializeField, Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType: Node.ConnectionType.Override)] private PortControl enter = new PortControl();
        [SerializeField, Node.Output(backingValue: Node.ShowBackingValue.Never, connectionType: Node.ConnectionType.Override)] private PortControl exit = new PortControl();

        /// <summary>
        /// Read through GetInteger, not set by Resolve; it yields the number of distinct secondary
        /// targets, not the number of damage calls made.
        /// </summary>
        [SerializeField, Node.Output(backingValue: Node.ShowBackingValue.Never, connectionType: Node.ConnectionType.Override)] private PortInteger numSecondaryTargetsHit = new PortInteger();  //return output

        /// <summary>
        /// Passed to the damage helper as flatAmount with useFlatAmount set to true.
        /// </summary>
        [SerializeField, Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType: Node.ConnectionType.Override)] private PortInteger amount = new PortInteger();
        [SerializeField, Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType: Node.ConnectionType.Override)] private PortBool ignoreGodMode = new PortBool();
        [SerializeField, Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType: Node.ConnectionType.Override)] private PortAbilityData abilityData = new PortAbilityData();
        [SerializeField, Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType: Node.ConnectionType.Override)] private PortEntityHandle ownerEntityHandle = new PortEntityHandle();
        [SerializeField, Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType: Node.ConnectionType.Override)] private PortEntityHandle primaryTargetHandle = new PortEntityHandle();
        /// <summary>
        /// Forwarded as additionalCritDamage; crits are always allowed for these hits.
        /// </summary>
        [SerializeField, Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType: Node.ConnectionType.Override)] private PortInteger additionalCritDamage = new PortInteger();
        [SerializeField, Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType: Node.ConnectionType.Override)] private PortActionTags actionTags = new PortActionTags();
        /// <summary>
        /// Position handed to the target selector together with the shared ability's target info to
        /// choose the secondary targets.
        /// </summary>
        [SerializeField, Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType: Node.ConnectionType.Override)] private PortFixVec2 targetPos = new PortFixVec2();

        [SerializeField, Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType: Node.ConnectionType.Override)] private PortBool ignoreShields = new PortBool();

        [SerializeField, Tooltip("If true will deal exactly the flat damage ignoring all modifiers except opponent shield."), Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType: Node.ConnectionType.Override)] private PortBool dealLiteralFlatDamage = new PortBool();

        /// <summary>
        /// Any value below 1, including 0 or a negative number, is raised to 1 in Resolve, so each
        /// secondary target is hit at least once.
        /// </summary>
        [SerializeField, Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType: Node.ConnectionType.Override), ActionNodePortCanBeNull] private PortInteger numberOfTimesToHit = new PortInteger();

        public override string GetDescription()
        {
            return "Applies amount damage to a target unitId for legendary infused fist";
        }

        /// <summary>
        /// Every path returns the exit node, so the graph continues whether or not damage was
        /// dealt. Preview mode and a missing world state skip all effects before any port is read.
        /// </summary>
        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview == true)
            {
                return GetExitNode();
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            // Taken from the writable world state and passed unchanged into every DamageNode call
            // in the loop below.
            AIActionIntentDB aiActionIntentDB = methodParams.worldState.GetAIActionIntentDB();

            WorldState.IReadonly worldStateRo = methodParams.worldStateRo;
            UnitCombatDB.IReadonly unitCombatDBRo = worldStateRo.GetUnitCombatDBRo();
            AbilityDB.IReadonly abilityDBRo = worldStateRo.GetAbilityDBRo();
            TotemDB.IReadonly totemDBRo = worldStateRo.GetTotemDBRo();
            WorldBoardDB.IReadonly worldBoardDBRo = worldStateRo.GetWorldBoardDBRo();

            // Fails only when the shared ActionData for methodParams.actionData cannot be found,
            // in which case no target selection or damage happens.
            if (GetDamageHelperParams(methodParams, unitCombatDBRo, abilityDBRo, false, worldStateChanges, out DamageHelper.Params damageHelperParams) == false)
            {
                return GetExitNode();
            }

            int numberOfTimesToHitVal = GetPortInteger(nameof(this.numberOfTimesToHit), methodParams);
            // Examples: a port value of 0 gives 1 hit per target, and 3 gives 3 hits.
            int numberOfTimesToHit = Math.Max(numberOfTimesToHitVal, 1); //do at least the primary portion

            AbilityData abilityData = GetPortAbilityData(nameof(this.abilityData), methodParams);

            EntityHandle ownerEntityHandle = GetPortEntityHandle(nameof(this.ownerEntityHandle), methodParams);
            EntityHandle primaryTargetHandle = GetPortEntityHandle(nameof(this.primaryTargetHandle), methodParams);
            FixVec2 targetPos = GetPortFixVec2(nameof(this.targetPos), methodParams);

            // Checked before selection because the loop compares each selected handle against it
            // to exclude the primary target.
            if (primaryTargetHandle.IsInvalid)
            {
                Log.Warning(LogGroups.Gameflow, "primary target is null or invalid for InfusedFistLegendarySecondaryDamageActionNode");
                return GetExitNode();
            }

            // The shared asset-library copy, not the port value itself, supplies the target info
            // for selection.
            if (abilityData == null || !methodParams.assetLibrary.TryGetData(abilityData.Guid, out AbilityData sharedAbilityData))
            {
                Log.Warning(LogGroups.Gameflow, "AbilityData is null or invalid for InfusedFistLegendarySecondaryDamageActionNode");
                return GetExitNode();
            }

            // The pooled list handle is disposed when Resolve returns; the container is only read
            // inside this method.
            using var secondaryTargetsList = GenericPools.GetList<EntityHandle>(out var secondaryTargetsContainer);
            TargetSelector.Select(ownerEntityHandle, Team.Friendly, sharedAbilityData.GetTargetInfo(), false, targetPos, worldStateRo, secondaryTargetsContainer);
            foreach (var secondaryTarget in secondaryTargetsContainer)
            {
                if (secondaryTarget == primaryTargetHandle) continue;//this should never ever happen but just in case.
                // The same parameter struct is reused for every target, and only
                // targetEntityHandle changes, so all hits share amount, tags and flags. Example:
                // if 3 targets are selected, one of them the primary, and numberOfTimesToHit is 2,
                // DamageNode runs 4 times.
                damageHelperParams.targetEntityHandle = secondaryTarget;
                for (int i = 0; i < numberOfTimesToHit; i++)
                {
                    DamageHelper.DamageNode(damageHelperParams, methodParams.playerRecordUpdateParams, aiActionIntentDB, unitCombatDBRo, totemDBRo, worldBoardDBRo, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                }
            }
            return GetExitNode();
        }

        /// <summary>
        /// Gathers port values and method context into one DamageHelper.Params. It returns false,
        /// leaving value at default, only when the shared ActionData lookup fails. The abilityData
        /// it stores comes from methodParams, not from this node's abilityData port, which only
        /// drives target selection.
        /// </summary>
        private bool GetDamageHelperParams(ActionNodeMethodParameters methodParams, UnitCombatDB.IReadonly unitCombatDbRo, AbilityDB.IReadonly abilityDbRo, bool previewOnly, WorldStateChanges worldStateChanges, out DamageHelper.Params value)
        {
            value = default;

            int amount = GetPortInteger(nameof(this.amount), methodParams);
            int additionalCritDamage = GetPortInteger(nameof(this.additionalCritDamage), methodParams);
            bool ignoreGodMode = GetPortBool(nameof(this.ignoreGodMode), methodParams);
            EntityHandle ownerEntityHandle = GetPortEntityHandle(nameof(this.ownerEntityHandle), methodParams);
            bool dealLiteralFlatDamage = GetPortBool(nameof(this.dealLiteralFlatDamage), methodParams);
            bool ignoreShields = GetPortBool(nameof(this.ignoreShields), methodParams);

            // A new list on each call; every damage call made by one Resolve references this same
            // list through the shared parameters.
            List<string> matchingTags = new List<string>();
            GetPortActionTags(nameof(actionTags), methodParams, matchingTags);

            if (!methodParams.assetLibrary.TryGetData<ActionData>(methodParams.actionData.Guid, out ActionData sharedActionData))
            {
                Log.Error(LogGroups.GameData, "Unable to retrieve SharedSOs version of ActionData with guid: " + methodParams.actionData.Guid);
                return false;
            }

            // Crit, dodge, damage multipliers and on-hit procs are switched on unconditionally;
            // only god mode, shields and literal flat damage come from ports.
            value.useFlatAmount = true;
            value.flatAmount = amount;
            value.ownerEntityHandle = ownerEntityHandle;
            value.allowCrit = true;
            value.allowDodge = true;
            value.allowDamageMult = true;
            value.allowOnHittingProc = true;
            value.ignoreGodMode = ignoreGodMode;
            value.matchingTags = matchingTags;
            value.unitCombatDbRo = unitCombatDbRo;
            value.abilityDbRo = abilityDbRo;
            value.dealLiteralFlatDamage = dealLiteralFlatDamage;
            value.additionalCritDamage = additionalCritDamage;
            value.ignoreShield = ignoreShields;
            value.worldEngine = methodParams.worldEngine;
            value.worldState = methodParams.worldState;
            value.worldStateRo = methodParams.worldStateRo;
            value.worldStateChanges = worldStateChanges;
            value.assetLibrary = methodParams.assetLibrary;
            value.actionData = sharedActionData;
            value.abilityData = methodParams.abilityData;
            value.abilityInUseHandle = methodParams.abilityInUseHandle;
            value.parentAbilityInUseHandle = methodParams.parentAbilityInUseHandle;
            value.statusEffectData = methodParams.statusEffectData;
            value.lootableData = methodParams.lootableData;

            return true;
        }

        /// <summary>
        /// Answers only the numSecondaryTargetsHit port; any other port name returns 0.
        /// </summary>
        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName == nameof(numSecondaryTargetsHit))
            {
                AbilityData abilityData = GetPortAbilityData(nameof(this.abilityData), methodParams);

                EntityHandle ownerEntityHandle = GetPortEntityHandle(nameof(this.ownerEntityHandle), methodParams);
                EntityHandle primaryTargetHandle = GetPortEntityHandle(nameof(this.primaryTargetHandle), methodParams);
                FixVec2 targetPos = GetPortFixVec2(nameof(this.targetPos), methodParams);

                WorldState.IReadonly worldStateRo = methodParams.worldStateRo;

                // Unlike Resolve, this checks the ability before the primary target and does not
                // check the preview flag or the world state first.
                if (abilityData == null || !methodParams.assetLibrary.TryGetData(abilityData.Guid, out AbilityData sharedAbilityData))
                {
                    Log.Warning(LogGroups.Gameflow, "AbilityData is null or invalid for InfusedFistLegendarySecondaryDamageActionNode");
                    return 0;
                }

                if (primaryTargetHandle.IsInvalid)
                {
                    Log.Warning(LogGroups.Gameflow, "primaryTargetHandle is null or invalid for InfusedFistLegendarySecondaryDamageActionNode");
                    return 0;
                }
                using var secondaryTargetsList = GenericPools.GetList<EntityHandle>(out var secondaryTargetsContainer);
                TargetSelector.Select(ownerEntityHandle, Team.Friendly, sharedAbilityData.GetTargetInfo(), false, targetPos, worldStateRo, secondaryTargetsContainer);

                int count = 0;

                foreach (var secondaryTarget in secondaryTargetsContainer)
                {
                    // Example: if the selector returns the primary target plus two others, the
                    // count is 2.
                    if (secondaryTarget == primaryTargetHandle) continue;
                    count++;
                }

                return count;
            }

            return 0;
        }
    }
}

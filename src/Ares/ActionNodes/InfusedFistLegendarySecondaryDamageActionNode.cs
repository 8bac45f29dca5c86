/*
 * Deals secondary damage to every entity picked by an ability's target selection except the
 * primary target, optionally several times each, and reports how many such targets there are.
 * Resolve does nothing in preview mode. Otherwise it builds one DamageHelper.Params through
 * GetDamageHelperParams, runs TargetSelector.Select into a pooled list and calls
 * DamageHelper.DamageNode for each non-primary handle, swapping in the target handle each time.
 * GetInteger repeats the same selection and exclusion but only counts, so numSecondaryTargetsHit
 * matches the set Resolve damages while the ports and world state are unchanged. Crits, dodges,
 * damage multipliers and on-hit procs are all allowed here.
 */
using System.Collections.Generic;
using FixedPointy;
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0"), NodeWidth(300)]
    public sealed class InfusedFistLegendarySecondaryDamageActionNode : ActionNodeBase, IActionNodeInteger
    {
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortControl enter = new PortControl();

        [SerializeField, Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortControl exit = new PortControl();

        /// <summary>
        /// Output answered through GetInteger, not set by Resolve; it is recomputed each time it is
        /// read.
        /// </summary>
        [SerializeField, Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortInteger numSecondaryTargetsHit = new PortInteger();

        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortInteger amount = new PortInteger();

        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortBool ignoreGodMode = new PortBool();

        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortAbilityData abilityData = new PortAbilityData();

        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortEntityHandle ownerEntityHandle = new PortEntityHandle();

        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortEntityHandle primaryTargetHandle = new PortEntityHandle();

        /// <summary>
        /// Extra crit damage, passed to DamageHelper as additionalCritDamage.
        /// </summary>
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortInteger additionalCritDamage = new PortInteger();

        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortActionTags actionTags = new PortActionTags();

        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortFixVec2 targetPos = new PortFixVec2();

        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortBool ignoreShields = new PortBool();

        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict), Tooltip("If true will deal exactly the flat damage ignoring all modifiers except opponent shield.")]
        PortBool dealLiteralFlatDamage = new PortBool();

        /// <summary>
        /// May be left empty; Resolve treats any value below 1 as 1.
        /// </summary>
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict), ActionNodePortCanBeNull]
        PortInteger numberOfTimesToHit = new PortInteger();

        public override string GetDescription()
        {
            return "Applies amount damage to a target unitId for legendary infused fist";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // In preview mode no targets are selected and no damage is dealt.
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, $"Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            // The AI action intent DB comes from the writable world state, which is why the null
            // check above must come first.
            AIActionIntentDB aiActionIntentDb = methodParams.worldState.GetAIActionIntentDB();
            WorldState.IReadonly worldStateRo = methodParams.worldStateRo;
            UnitCombatDB.IReadonly unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
            AbilityDB.IReadonly abilityDbRo = worldStateRo.GetAbilityDBRo();
            TotemDB.IReadonly teamTotemDbRo = worldStateRo.GetTotemDBRo();
            WorldBoardDB.IReadonly worldBoardDbRo = worldStateRo.GetWorldBoardDBRo();
            
            // The target handle is not set here; the loop below fills it in for each target.
            if (!GetDamageHelperParams(methodParams, unitCombatDbRo, abilityDbRo, false,
                worldStateChanges, out DamageHelper.Params val))
            {
                return GetExitNode();
            }

            // Clamped to at least 1: an empty port or 0 gives one hit per target, and 3 gives
            // three.
            int numberOfTimesToHit = System.Math.Max(GetPortInteger("numberOfTimesToHit", methodParams), 1);
            AbilityData ability = GetPortAbilityData("abilityData", methodParams);
            EntityHandle owner = GetPortEntityHandle("ownerEntityHandle", methodParams);
            EntityHandle primaryTarget = GetPortEntityHandle("primaryTargetHandle", methodParams);
            FixVec2 targetPosition = GetPortFixVec2("targetPos", methodParams);

            // The primary target is the one handle excluded from the hits, so without a valid one
            // the node stops.
            if (primaryTarget.IsInvalid)
            {
                Log.Warning(LogGroups.Gameflow, $"primary target is null or invalid for {nameof(InfusedFistLegendarySecondaryDamageActionNode)}");
                return GetExitNode();
            }
            
            // The SharedSOs copy of the ability is needed because it supplies the target info used
            // for selection.
            if (ability == null || !methodParams.assetLibrary.TryGetData(ability.Guid, out LansaLix.Ares.SharedSOs.AbilityData sharedAbility))
            {
                Log.Warning(LogGroups.Gameflow, $"AbilityData is null or invalid for {nameof(InfusedFistLegendarySecondaryDamageActionNode)}");
                return GetExitNode();
            }

            // The handle list is borrowed from a pool and released when pooledList is disposed at
            // the end of the method, so the list must not be kept beyond it.
            using var pooledList = GenericPools.GetList(out List<EntityHandle> target);

            // Selects from the owner around targetPosition using the ability's target info. The
            // primary target may appear in the result and is skipped below.
            TargetSelector.Select(owner, Team.Friendly, sharedAbility.GetTargetInfo(), false, targetPosition,
                worldStateRo, target);
            foreach (EntityHandle entityHandle in target)
            {
                if (entityHandle == primaryTarget)
                {
                    continue;
                }
                
                // The same params object is reused for every target with only the target handle
                // changed, so every other field set above applies to all secondary hits.
                val.targetEntityHandle = entityHandle;

                // Each hit is a separate DamageNode call; for example, 2 secondary targets with
                // numberOfTimesToHit 3 make 6 calls.
                for (int i = 0; i < numberOfTimesToHit; i++)
                {
                    DamageHelper.DamageNode(val, methodParams.playerRecordUpdateParams, aiActionIntentDb, unitCombatDbRo,
                        teamTotemDbRo, worldBoardDbRo, methodParams.worldEngine, methodParams.worldState,
                        methodParams.assetLibrary, worldStateChanges);
                }
            }

            return GetExitNode();
        }

        /// <summary>
        /// Builds the params shared by every secondary hit. targetEntityHandle is left unset for
        /// Resolve to fill in.
        /// </summary>
        private bool GetDamageHelperParams(ActionNodeMethodParameters methodParams, UnitCombatDB.IReadonly unitCombatDbRo, AbilityDB.IReadonly abilityDbRo, bool previewOnly, WorldStateChanges worldStateChanges,
            out DamageHelper.Params value)
        {
            value = default;

            var amt = GetPortInteger(nameof(amount), methodParams);
            var additionalCritDamage = GetPortInteger(nameof(additionalCritDamage), methodParams);
            var ignoreGodMode = GetPortBool(nameof(ignoreGodMode), methodParams);
            var ownerEntityHandle = GetPortEntityHandle(nameof(ownerEntityHandle), methodParams);
            var dealLiteralFlatDamage = GetPortBool(nameof(dealLiteralFlatDamage), methodParams);
            var ignoreShield = GetPortBool(nameof(ignoreShields), methodParams);
            var matchingTags = new List<string>();
            GetPortActionTags(nameof(actionTags), methodParams, matchingTags);
            // A missing shared ActionData is logged and returns false, which makes Resolve exit
            // before any target selection.
            if (!methodParams.assetLibrary.TryGetData(methodParams.actionData.Guid, out LansaLix.Ares.SharedSOs.ActionData actionData))
            {
                Log.Error(LogGroups.GameData, "Unable to retrieve SharedSOs version of ActionData with guid: "
                    + methodParams.actionData.Guid);
                return false;
            }

            // Unlike the flat indirect node, crits, dodges, damage multipliers and on-hit procs
            // are enabled. ignoreGodMode and additionalCritDamage come from ports, and numStacks
            // is not set.
            value = new DamageHelper.Params
            {
                useFlatAmount = true,
                flatAmount = amt,
                ownerEntityHandle = ownerEntityHandle,
                allowCrit = true,
                allowDodge = true,
                allowDamageMult = true,
                allowOnHittingProc = true,
                ignoreGodMode = ignoreGodMode,
                matchingTags = matchingTags,
                unitCombatDbRo = unitCombatDbRo,
                abilityDbRo = abilityDbRo,
                dealLiteralFlatDamage = dealLiteralFlatDamage,
                additionalCritDamage = additionalCritDamage,
                ignoreShield = ignoreShield,
                worldEngine = methodParams.worldEngine,
                worldState = methodParams.worldState,
                worldStateRo = methodParams.worldStateRo,
                worldStateChanges = worldStateChanges,
                assetLibrary = methodParams.assetLibrary,
                actionData = actionData,
                abilityData = methodParams.abilityData,
                abilityInUseHandle = methodParams.abilityInUseHandle,
                parentAbilityInUseHandle = methodParams.parentAbilityInUseHandle,
                statusEffectData = methodParams.statusEffectData,
                lootableData = methodParams.lootableData
            };

            return true;
        }

        /// <summary>
        /// Only numSecondaryTargetsHit is answered; any other port name returns 0.
        /// </summary>
        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName == "numSecondaryTargetsHit")
            {
                AbilityData ability = GetPortAbilityData("abilityData", methodParams);
                EntityHandle owner = GetPortEntityHandle("ownerEntityHandle", methodParams);
                EntityHandle primaryTarget = GetPortEntityHandle("primaryTargetHandle", methodParams);
                FixVec2 targetPosition = GetPortFixVec2("targetPos", methodParams);
                var worldStateRo = methodParams.worldStateRo;
                
                // The ability is checked before the primary target. No preview or world state null
                // check is made, because only the read-only world state is used.
                if (ability == null || !methodParams.assetLibrary.TryGetData(ability.Guid, out LansaLix.Ares.SharedSOs.AbilityData sharedAbility))
                {
                    Log.Warning(LogGroups.Gameflow, $"AbilityData is null or invalid for {nameof(InfusedFistLegendarySecondaryDamageActionNode)}");
                    return 0;
                }

                if (primaryTarget.IsInvalid)
                {
                    Log.Warning(LogGroups.Gameflow, $"primaryTargetHandle is null or invalid for {nameof(InfusedFistLegendarySecondaryDamageActionNode)}");
                    return 0;
                }

                // Uses the same pooled list pattern as Resolve; the list is released when this
                // branch returns.
                using var pooledList = GenericPools.GetList(out List<EntityHandle> target);

                TargetSelector.Select(owner, Team.Friendly, sharedAbility.GetTargetInfo(), false, targetPosition,
                    worldStateRo, target);

                // Uses the same exclusion as Resolve. If selection returns the primary target plus
                // 3 others, the result is 3; numberOfTimesToHit does not multiply it.
                int totalCount = 0;
                foreach ( var targetHandle in target)
                {
                    if (targetHandle == primaryTarget)
                    {
                        continue;
                    }

                    totalCount++;
                }

                return totalCount;
            }
            
            return 0;
        }
    }
}

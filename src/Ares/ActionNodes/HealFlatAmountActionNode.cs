/*
 * Graph node that heals a target by a flat amount taken from its input port, and exposes the
 * resulting overheal as an integer output. Resolve reads the ports, loads the shared ActionData
 * and fills DamageHelper.Params in flat-amount mode. It computes the heal with GetHeal, applies it
 * with ApplyHeal and reports friendly-target heals to analytics. ApplyHeal writes the overheal
 * into the overHealedAmount field, and GetInteger serves that field to the overHeal port. A
 * downstream node that reads overHeal therefore sees a meaningful value only after this node's
 * Resolve has run. Preview calls, a null world state and a missing ActionData skip the heal and
 * leave the stored overheal untouched.
 */
namespace LansaLix.Ares.ActionNodes;

using LansaLix.AnalyticsTracking;
using UnityEngine;
using XNode;

[NodeTint("#00A0A0")]
public sealed class HealFlatAmountActionNode : ActionNodeBase, IActionNodeInteger {
    [SerializeField]
    [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortControl enter = new();

    [SerializeField]
    [Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortControl exit = new();

    /// <summary>
    /// Integer output read through GetInteger. Its value comes from overHealedAmount, not from this
    /// port object.
    /// </summary>
    [SerializeField]
    [Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortInteger overHeal = new();

    [SerializeField]
    [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortInteger amount = new();

    [SerializeField]
    [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortEntityHandle targetEntityHandle = new();

    [SerializeField]
    [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortEntityHandle ownerEntityHandle = new();

    /// <summary>
    /// Passed to GetHeal, which decides whether heal modifiers adjust the flat amount. The
    /// adjustment itself happens in DamageHelper.
    /// </summary>
    [SerializeField]
    [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortBool ignoreHealModifiers = new();

    /// <summary>
    /// Overheal from the most recent Resolve that reached ApplyHeal. It starts at zero and persists
    /// on the node between calls, so a read after an early exit returns the previous heal's value.
    /// </summary>
    private int overHealedAmount;

    public override string GetDescription() => "Applies amount heal to a target unitId";

    public override ActionNodeBase Resolve(
        ActionNodeMethodParameters methodParams,
        WorldStateChanges worldStateChanges
    ) {
        if (methodParams.isPreview) {
            return GetExitNode();
        }

        if (methodParams.worldState == null) {
            Log.Warning(
                LogGroups.ActionStack,
                "Resolve called with a null world state, in non-preview mode"
            );

            return GetExitNode();
        }

        int amount = GetPortInteger("amount", methodParams);

        EntityHandle targetEntityHandle = GetPortEntityHandle("targetEntityHandle", methodParams);
        EntityHandle ownerEntityHandle = GetPortEntityHandle("ownerEntityHandle", methodParams);
        bool ignoreHealModifiers = GetPortBool("ignoreHealModifiers", methodParams);

        if (
            !methodParams.assetLibrary.TryGetData(
                methodParams.actionData.Guid,
                out SharedSOs.ActionData actionData,
                true
            )
        ) {
            Log.Error(
                LogGroups.GameData,
                "Unable to retrieve SharedSOs version of ActionData with guid: "
                    + methodParams.actionData.Guid
            );
            return GetExitNode();
        }

        // useFlatAmount makes GetHeal work from flatAmount, so no percent value is set in this
        // bundle.
        DamageHelper.Params @params =
            new() {
                useFlatAmount = true,
                flatAmount = amount,
                ignoreHealModifiers = ignoreHealModifiers,
                ownerEntityHandle = ownerEntityHandle,
                targetEntityHandle = targetEntityHandle,
                unitCombatDbRo = methodParams.worldStateRo.GetUnitCombatDBRo(),
                abilityDbRo = methodParams.worldStateRo.GetAbilityDBRo(),
                worldState = methodParams.worldState,
                worldStateRo = methodParams.worldStateRo,
                assetLibrary = methodParams.assetLibrary
            };
        // The value GetHeal returns, not the raw amount input, is what gets applied and tracked.
        int healAmount = DamageHelper.GetHeal(@params);

        // Unlike the percent heal, the overheal out value is stored in the node field, where the
        // overHeal port reads it.
        DamageHelper.ApplyHeal(
            healAmount,
            @params.ownerEntityHandle,
            @params.targetEntityHandle,
            actionData,
            methodParams.abilityData,
            methodParams.statusEffectData,
            methodParams.lootableData,
            methodParams.interactableData,
            methodParams.playerRecordUpdateParams,
            GameplayChangeContext.ActionNode,
            methodParams.worldEngine,
            @params.worldState,
            methodParams.assetLibrary,
            worldStateChanges,
            out overHealedAmount
        );

        // Analytics fire only for friendly targets and report the computed heal, not the overheal.
        if (
            methodParams.worldStateRo.GetUnitCombatDBRo().GetTeam(@targetEntityHandle)
            == Team.Friendly
        ) {
            // The success flag is discarded, so the event uses whatever id the lookup leaves
            // behind, even on failure.
            _ = methodParams.worldStateRo
                .GetCharacterClassDBRo()
                .TryGetCharacterClassDataId(targetEntityHandle, out string characterClassDataId);
            Analytics.Track(
                new AnalyticsEvent.HealEvent {
                    isRanked = methodParams.worldStateRo.GetWorldGenerationDBRo().GetIsRankedRun(),
                    difficultyTier = DifficultyHelper.GetTierLevel(
                        methodParams.assetLibrary.GetOrLoadGlobalGameData(),
                        methodParams.worldStateRo.GetWorldGenerationDBRo().GetRunDifficultyLevel()
                    ),
                    runType = WorldGenerationHelper
                        .GetRunType(methodParams.worldStateRo.GetWorldGenerationDBRo())
                        .ToString(),
                    characterClassGuid = characterClassDataId,
                    encounterGuid = GetContextGuid(methodParams),
                    amount = healAmount
                },
                methodParams.worldEngine.AnalyticsIdentity,
                AnalyticsEvent.ProducerType.Server
            );
        }

        return GetExitNode();
    }

    /// <summary>
    /// Serves integer output ports by name. Only overHeal has a value; any other name yields 0.
    /// nameof ties the matched key to the field name, so renaming the field also renames the key.
    /// </summary>
    public int GetInteger(string portName, ActionNodeMethodParameters methodParams) =>
        portName switch {
            nameof(overHeal) => overHealedAmount,
            _ => 0
        };
}

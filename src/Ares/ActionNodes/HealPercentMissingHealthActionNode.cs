/*
 * Graph node that heals a target by a percentage of the health it is missing, and computes that
 * amount in the node itself. Resolve reads the percent and entity ports and loads the shared
 * ActionData. It then reads the target's current health stat and maximum health from the unit
 * combat database and derives a flat heal amount. That amount goes straight to
 * DamageHelper.ApplyHeal without passing through GetHeal. The same figure is used as the amount in
 * the friendly-target analytics event. Preview calls, a null world state and a failed ActionData
 * lookup skip the heal and return the exit node.
 */
namespace LansaLix.Ares.ActionNodes;

using LansaLix.AnalyticsTracking;
using UnityEngine;
using XNode;

[NodeTint("#00A0A0")]
public sealed class HealPercentMissingHealthActionNode : ActionNodeBase {
    [SerializeField]
    [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortControl enter = new();

    [SerializeField]
    [Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortControl exit = new();

    /// <summary>
    /// Whole-number percentage of missing health to restore; for example, 50 restores half of what
    /// is missing.
    /// </summary>
    [SerializeField]
    [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortInteger percent = new();

    [SerializeField]
    [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortEntityHandle targetEntityHandle = new();

    [SerializeField]
    [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortEntityHandle ownerEntityHandle = new();

    public override string GetDescription() => "Heals a percent of the target unit's missing health";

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

        // Read from the mutable world state, which the null check above guarantees is present.
        UnitCombatDB.IReadonly unitCombatDbRo = methodParams.worldState.GetUnitCombatDBRo();

        int percent = GetPortInteger("percent", methodParams);

        EntityHandle targetEntityHandle = GetPortEntityHandle("targetEntityHandle", methodParams);
        EntityHandle ownerEntityHandle = GetPortEntityHandle("ownerEntityHandle", methodParams);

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

        // The stat read under this id is used as the target's current health in the subtraction
        // below.
        int targetHealth = unitCombatDbRo.GetFunctionalStat(
            targetEntityHandle,
            "nJj1wHLS"
        );
        // Missing health is multiplied by percent/100, and the int cast truncates the result
        // toward zero. Example: max health 100, current health 40, percent 33 gives 60 * 0.33 =
        // 19.8, so 19 is healed. A target at full health gets 0.
        int missingHealthAmount = (int)(
            (UnitCombatDBHelper.GetUnitMaxHealth(targetEntityHandle, unitCombatDbRo) - targetHealth)
            * (percent / 100f)
        );

        // Only the owner and target handles from this bundle are passed on to ApplyHeal below.
        DamageHelper.Params @params =
            new() {
                useFlatAmount = true,
                flatAmount = missingHealthAmount,
                ignoreHealModifiers = true,
                ownerEntityHandle = ownerEntityHandle,
                targetEntityHandle = targetEntityHandle,
                unitCombatDbRo = methodParams.worldStateRo.GetUnitCombatDBRo(),
                abilityDbRo = methodParams.worldStateRo.GetAbilityDBRo(),
                worldState = methodParams.worldState,
                worldStateRo = methodParams.worldStateRo,
                assetLibrary = methodParams.assetLibrary
            };

        // The derived amount is applied directly, and any overheal is discarded.
        DamageHelper.ApplyHeal(
            missingHealthAmount,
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
            out _
        );

        // Friendly-target heals are tracked, with the derived amount reported as the event amount.
        if (
            methodParams.worldStateRo.GetUnitCombatDBRo().GetTeam(targetEntityHandle)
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
                    amount = missingHealthAmount
                },
                methodParams.worldEngine.AnalyticsIdentity,
                AnalyticsEvent.ProducerType.Server
            );
        }

        return GetExitNode();
    }
}

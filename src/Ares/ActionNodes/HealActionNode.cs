/*
 * Graph node that heals a target entity by an amount that DamageHelper.GetHeal derives from the
 * percent1 input, then passes control to the exit port. Resolve reads its input ports and loads
 * the shared ActionData for the running action. It then builds one DamageHelper.Params, computes
 * the heal and applies it through DamageHelper.ApplyHeal, using the method parameters as context.
 * When the target is on the friendly team, a heal analytics event is sent with the computed
 * amount. Preview calls, a missing world state and a failed ActionData lookup all skip the heal
 * and go straight to the exit node.
 */
namespace LansaLix.Ares.ActionNodes;

using LansaLix.AnalyticsTracking;
using UnityEngine;
using XNode;

[NodeTint("#00A0A0")]
public sealed class HealActionNode : ActionNodeBase {
    /// <summary>
    /// Control input that triggers Resolve. Like every port here, it shows its inline value in the
    /// editor only while nothing is connected to it.
    /// </summary>
    [SerializeField]
    [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortControl enter = new();

    [SerializeField]
    [Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortControl exit = new();

    /// <summary>
    /// Percentage handed to DamageHelper.GetHeal as percent1. How it scales the heal is decided
    /// there, not in this node.
    /// </summary>
    [SerializeField]
    [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortInteger percent1 = new();

    [SerializeField]
    [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortEntityHandle targetEntityHandle = new();

    [SerializeField]
    [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortEntityHandle ownerEntityHandle = new();

    public override string GetDescription() => "Applies amount heal to a target unitId";

    public override ActionNodeBase Resolve(
        ActionNodeMethodParameters methodParams,
        WorldStateChanges worldStateChanges
    ) {
        // Preview resolution only walks the graph, so it continues to the exit without computing
        // or applying anything.
        if (methodParams.isPreview) {
            return GetExitNode();
        }

        // Outside preview a world state is needed to apply the heal. Without one the node logs a
        // warning and still returns the exit node, so the rest of the graph keeps running.
        if (methodParams.worldState == null) {
            Log.Warning(
                LogGroups.ActionStack,
                "Resolve called with a null world state, in non-preview mode"
            );

            return GetExitNode();
        }

        // Inputs are read by port name, so each string must match one of the field names declared
        // above.
        int percent1 = GetPortInteger("percent1", methodParams);

        EntityHandle targetEntityHandle = GetPortEntityHandle("targetEntityHandle", methodParams);
        EntityHandle ownerEntityHandle = GetPortEntityHandle("ownerEntityHandle", methodParams);

        // ApplyHeal needs the SharedSOs form of the action's data, looked up by the action's Guid.
        // If it cannot be found, nothing is healed and no event is sent.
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

        // Only the percent and the two entity handles vary per call. The rest of the bundle is
        // database and world-state context that GetHeal reads from.
        DamageHelper.Params @params =
            new() {
                percent1 = percent1,
                ownerEntityHandle = ownerEntityHandle,
                targetEntityHandle = targetEntityHandle,
                unitCombatDbRo = methodParams.worldStateRo.GetUnitCombatDBRo(),
                abilityDbRo = methodParams.worldStateRo.GetAbilityDBRo(),
                worldState = methodParams.worldState,
                worldStateRo = methodParams.worldStateRo,
                assetLibrary = methodParams.assetLibrary
            };

        // This computed amount is used both for the heal and for the analytics event, so the
        // report always matches what was passed to ApplyHeal.
        int healAmount = DamageHelper.GetHeal(@params);

        // The overheal out value is discarded here. This is also the only heal node in this set
        // that passes the trailing false argument.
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
            out _,
            false
        );

        // Only heals landing on friendly-team targets are tracked. Heals on other teams are
        // applied but not reported.
        if (
            methodParams.worldStateRo.GetUnitCombatDBRo().GetTeam(@targetEntityHandle)
            == Team.Friendly
        ) {
            // The lookup's success flag is discarded, so the event carries whatever the call
            // leaves in characterClassDataId, even when no class is found.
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
}

using XNode;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    /// <summary>
    /// Applies heal to a unit
    /// </summary>
	[NodeTint("#00A0A0")]
    public sealed class HealActionNode : ActionNodeBase
    {
        /// <summary>
        /// Returns the description of the Action Node
        /// </summary>
        public override string GetDescription()
        {
            return "Applies amount heal to a target unitId";
        }

        /// <summary>
        /// Resolves the incoming portion of the node
        /// </summary>
        /// <param name="methodParams">Input params for execution</param>
        /// <param name="worldStateChanges">A structure that holds collecting changes until the DoResolve node is hit</param>
        /// <returns>Returns the exit node when complete</returns>
        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Preview runs only walk the graph, so they exit before reading ports or touching
            // world state, and no heal or analytics event is produced.
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            // Outside preview a null world state cannot be healed into; the node logs a warning
            // and continues the graph rather than throwing.
            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            // The port name strings must match the serialized field names below, so renaming a
            // field without updating these strings breaks the lookup.
            int percent = GetPortInteger("percent1", methodParams);
            EntityHandle targetEntityHandle = GetPortEntityHandle("targetEntityHandle", methodParams);
            EntityHandle ownerEntityHandle = GetPortEntityHandle("ownerEntityHandle", methodParams);

            // to prevent committed saved data from needing byte-for-byte structural equivalence to the sim data, we
            // use the SharedDataType stuff to confirm identity and then convert it to the sim type we want.
            if (!methodParams.assetLibrary.TryGetData(methodParams.actionData.Guid, out ActionData action, true))
            {
                Log.Error(LogGroups.GameData, $"Unable to retrieve SharedSOs version of ActionData with guid: {methodParams.actionData.Guid}");
                return GetExitNode();
            }

            DamageHelper.Params damageParams = new DamageHelper.Params
            {
                percent1 = percent,
                ownerEntityHandle = ownerEntityHandle,
                targetEntityHandle = targetEntityHandle,
                unitCombatDbRo = methodParams.worldStateRo.GetUnitCombatDBRo(),
                abilityDbRo = methodParams.worldStateRo.GetAbilityDBRo(),
                worldState = methodParams.worldState,
                worldStateRo = methodParams.worldStateRo,
                assetLibrary = methodParams.assetLibrary,
            };

            // The amount comes from the percent path of the helper; this node sets no flat amount,
            // so the percent is the only size input.
            int healAmount = DamageHelper.GetHeal(damageParams);

            // The heal is queued into worldStateChanges and only lands when the DoResolve node
            // commits; the overheal out value is discarded here.
            DamageHelper.ApplyHeal(
                healAmount,
                damageParams.ownerEntityHandle,
                damageParams.targetEntityHandle,
                action,
                methodParams.abilityData,
                methodParams.statusEffectData,
                methodParams.lootableData,
                methodParams.interactableData,
                methodParams.playerRecordUpdateParams,
                GameplayChangeContext.ActionNode,
                methodParams.worldEngine,
                damageParams.worldState,
                methodParams.assetLibrary,
                worldStateChanges,
                out _);

            // Analytics only fire for friendly targets, and they report the computed heal amount,
            // not what actually landed after capping at max health.
            if (methodParams.worldStateRo.GetUnitCombatDBRo().GetTeam(targetEntityHandle) == Team.Friendly)
            {
                // The lookup result is ignored, so a target with no class entry still sends the
                // event with whatever the out value holds.
                methodParams.worldStateRo.GetCharacterClassDBRo().TryGetCharacterClassDataId(targetEntityHandle, out string characterClassGuid);
                Analytics.Track(new AnalyticsTracking.AnalyticsEvent.HealEvent
                {
                    isRanked = methodParams.worldStateRo.GetWorldGenerationDBRo().GetIsRankedRun(),
                    difficultyTier = DifficultyHelper.GetTierLevel(methodParams.assetLibrary.GetOrLoadGlobalGameData(), methodParams.worldStateRo.GetWorldGenerationDBRo().GetRunDifficultyLevel()),
                    runType = WorldGenerationHelper.GetRunType(methodParams.worldStateRo.GetWorldGenerationDBRo()).ToString(),

                    characterClassGuid = characterClassGuid,
                    encounterGuid = GetContextGuid(methodParams),

                    amount = healAmount,
                }, methodParams.worldEngine.AnalyticsIdentity);
            }

            return GetExitNode();
        }

        /// <summary>
        /// Generic action input, see ActionNodeBase for usage
        /// </summary>
        [UnityEngine.SerializeField]
        [Input(connectionType = ConnectionType.Override)]
        PortControl enter = new PortControl();

        /// <summary>
        /// Generic action output, see ActionNodeBase for usage
        /// </summary>
        [UnityEngine.SerializeField]
        [Output(connectionType = ConnectionType.Override)]
        PortControl exit = new PortControl();

        /// <summary>
        /// The heal percent as a value from 1-100
        /// </summary>
        [UnityEngine.SerializeField]
        [Input(connectionType = ConnectionType.Override)]
        PortInteger percent1 = new PortInteger();

        /// <summary>
        /// A valid TargetUnitId
        /// </summary>
        [UnityEngine.SerializeField]
        [Input(connectionType = ConnectionType.Override)]
        PortEntityHandle targetEntityHandle = new PortEntityHandle();

        /// <summary>
        /// A valid ownerUnitId
        /// </summary>
        [UnityEngine.SerializeField]
        [Input(connectionType = ConnectionType.Override)]
        PortEntityHandle ownerEntityHandle = new PortEntityHandle();
    }
}

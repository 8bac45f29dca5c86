using XNode;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    /// <summary>
    /// Applies heal to a unit
    /// </summary>
	[NodeTint("#00A0A0")]
    public sealed class HealPercentMissingHealthActionNode : ActionNodeBase
    {
        /// <summary>
        /// Returns the description of the Action Node
        /// </summary>
        public override string GetDescription()
        {
            return "Heals a percent of the target unit's missing health";
        }

        /// <summary>
        /// Resolves the incoming portion of the node
        /// </summary>
        /// <param name="methodParams">Input params for execution</param>
        /// <param name="worldStateChanges">A structure that holds collecting changes until the DoResolve node is hit</param>
        /// <returns>Returns the exit node when complete</returns>
        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            // This reads from worldState, while the heal parameters below read from worldStateRo;
            // both views must agree on the target's current and max health.
            UnitCombatDB.IReadonly unitCombatDB_r = methodParams.worldState.GetUnitCombatDBRo();
            int percent = GetPortInteger("percent", methodParams);
            EntityHandle targetEntityHandle = GetPortEntityHandle("targetEntityHandle", methodParams);
            EntityHandle ownerEntityHandle = GetPortEntityHandle("ownerEntityHandle", methodParams);

            // to prevent committed saved data from needing byte-for-byte structural equivalence to the sim data, we
            // use the SharedDataType stuff to confirm identity and then convert it to the sim type we want.
            if (!methodParams.assetLibrary.TryGetData(methodParams.actionData.Guid, out ActionData action, true))
            {
                Log.Error(LogGroups.GameData, $"Unable to retrieve SharedSOs version of ActionData with guid: {methodParams.actionData.Guid}");
                return GetExitNode();
            }

            // The stat key is an opaque identifier used as the target's current health here; it
            // must stay in step with whatever the unit combat data stores under it.
            int currentHealth = unitCombatDB_r.GetFunctionalStat(targetEntityHandle, "nJj1wHLS");
            // Missing health times the percent, truncated toward zero. Example: max 200, current
            // 150, percent 30 gives (200 - 150) * 0.30 = 15. A full-health target heals 0, and a
            // percent over 100 heals past the missing amount.
            int healAmount = (int)((UnitCombatDBHelper.GetUnitMaxHealth(targetEntityHandle, unitCombatDB_r) - currentHealth) * (percent/100.0f));

            // Modifiers are always ignored so the heal stays exactly the computed share of missing
            // health; these params are built only to feed handles and world state into ApplyHeal,
            // as GetHeal is never called.
            DamageHelper.Params damageParams = new DamageHelper.Params
            {
                useFlatAmount = true,
                flatAmount = healAmount,
                ignoreHealModifiers = true,
                ownerEntityHandle = ownerEntityHandle,
                targetEntityHandle = targetEntityHandle,
                unitCombatDbRo = methodParams.worldStateRo.GetUnitCombatDBRo(),
                abilityDbRo = methodParams.worldStateRo.GetAbilityDBRo(),
                worldState = methodParams.worldState,
                worldStateRo = methodParams.worldStateRo,
                assetLibrary = methodParams.assetLibrary,
            };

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

            // Analytics report the computed share before ApplyHeal runs, not the health actually
            // restored.
            if (methodParams.worldStateRo.GetUnitCombatDBRo().GetTeam(targetEntityHandle) == Team.Friendly)
            {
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
        PortInteger percent = new PortInteger();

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

using XNode;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    /// <summary>
    /// Applies heal to a unit
    /// </summary>
	[NodeTint("#00A0A0")]
    public sealed class HealFlatAmountActionNode : ActionNodeBase, IActionNodeInteger
    {
        // stashed out variable after DoResolve happens in order for OverHeal to be queryable
        int overHealedAmount;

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
            // Preview exits before ApplyHeal, so overHealedAmount keeps whatever an earlier
            // non-preview resolve left in it.
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            // Every early exit here also skips the out assignment, leaving overHealedAmount stale
            // for downstream readers of the overHeal port.
            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            int amount = GetPortInteger("amount", methodParams);
            EntityHandle targetEntityHandle = GetPortEntityHandle("targetEntityHandle", methodParams);
            EntityHandle ownerEntityHandle = GetPortEntityHandle("ownerEntityHandle", methodParams);
            // When true, healing dealt and healing received modifiers are skipped, so the amount
            // reaching the target is the port value as given.
            bool ignoreHealModifiers = GetPortBool("ignoreHealModifiers", methodParams);
            
            // to prevent committed saved data from needing byte-for-byte structural equivalence to the sim data, we
            // use the SharedDataType stuff to confirm identity and then convert it to the sim type we want.
            if (!methodParams.assetLibrary.TryGetData(methodParams.actionData.Guid, out ActionData action, true))
            {
                Log.Error(LogGroups.GameData, $"Unable to retrieve SharedSOs version of ActionData with guid: {methodParams.actionData.Guid}");
                return GetExitNode();
            }

            DamageHelper.Params damageParams = new DamageHelper.Params
            {
                useFlatAmount = true,
                flatAmount = amount,
                ignoreHealModifiers = ignoreHealModifiers,
                ownerEntityHandle = ownerEntityHandle,
                targetEntityHandle = targetEntityHandle,
                unitCombatDbRo = methodParams.worldStateRo.GetUnitCombatDBRo(),
                abilityDbRo = methodParams.worldStateRo.GetAbilityDBRo(),
                worldState = methodParams.worldState,
                worldStateRo = methodParams.worldStateRo,
                assetLibrary = methodParams.assetLibrary,
            };

            // With useFlatAmount set, the helper starts from the flat amount, and the result may
            // differ from it when modifiers apply.
            int healAmount = DamageHelper.GetHeal(damageParams);

            // The overheal out value is stored on the node instance so GetInteger can return it
            // after resolve; it describes only the latest resolve of this node.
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
                out overHealedAmount);
            // The reported amount is the pre-cap heal, so it includes any overheal.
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
        /// Only the overHeal output is answered; any other port name yields zero instead of an
        /// error.
        /// </summary>
        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            switch (portName)
            {
                case "overHeal":
                    // Meaningful only after Resolve has reached ApplyHeal for the current
                    // activation; before that it holds an earlier run's value or zero.
                    return overHealedAmount;
                default:
                    return 0;
            }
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
        /// The amount healed beyond the target's max health
        /// </summary>
        [UnityEngine.SerializeField]
        [Output(connectionType = ConnectionType.Override)]
        PortInteger overHeal = new PortInteger();

        /// <summary>
        /// The flat heal amount
        /// </summary>
        [UnityEngine.SerializeField]
        [Input(connectionType = ConnectionType.Override)]
        PortInteger amount = new PortInteger();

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

        /// <summary>
        /// Whether to ignore healing and healing received modifiers
        /// </summary>
        [UnityEngine.SerializeField]
        [Input(connectionType = ConnectionType.Override)]
        PortBool ignoreHealModifiers = new PortBool();
    }
}

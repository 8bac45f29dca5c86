/*
 * Picks one of the target entity's abilities in use at random, ascends it with a randomly chosen
 * ascension, and can then apply an upgrade to the new ascension. Resolve reads its ports and
 * filters candidates through the read-only ability database. It draws both random choices from the
 * world RNG and makes every change through AbilityAscensionHelper and AbilityDBHelper, which share
 * worldStateChanges. Every path, including previews and failures, returns the exit node, so the
 * graph continues either way.
 */
using LansaLix.Ares.WorldHandle;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public class AscendRandomAbilityActionNode : ActionNodeBase
    {
        [SerializeField][Input(connectionType = ConnectionType.Override)] private PortControl enter = new PortControl();
        [Output(connectionType = ConnectionType.Override)] [SerializeField] private PortControl exit = new PortControl();
        [Input(connectionType = ConnectionType.Override)] [SerializeField] private PortEntityHandle targetEntityHandle = new PortEntityHandle();
        [Input(connectionType = ConnectionType.Override)] [SerializeField] private PortAbilityUpgradeData abilityUpgradeData = new PortAbilityUpgradeData();
        [Input(connectionType = ConnectionType.Override)] [SerializeField] private PortBool stabilizeRngForDc = new PortBool();

        public override string GetDescription()
        {
            return "Ascends a random ability the player currently has. May optionally apply a provided upgrade.";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Preview resolution changes nothing and only passes control on.
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            WorldState worldState = methodParams.worldState;
            if (worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            EntityHandle targetEntHandle = GetPortEntityHandle(nameof(targetEntityHandle), methodParams);
            AbilityUpgradeData upgradeData = GetPortAbilityUpgradeData(nameof(abilityUpgradeData), methodParams);
            bool stabilizeRngState = GetPortBool(nameof(stabilizeRngForDc), methodParams);

            AbilityDB.IReadonly abilityDbRo = worldState.GetAbilityDBRo();
            var rng = worldState.GetRNG();

            // Reseeding runs before the target check and before any draw from the RNG, so it still
            // happens when the node then exits on an invalid target.
            if (stabilizeRngState)
            {
                RunStabilizationHelper.Reseed(RunStabilizationHelper.ReseedContext.Gameplay, 0, EntityHandle.InvalidEntity,
                    EntityHandle.InvalidEntity, worldState, methodParams.assetLibrary);
            }

            if (targetEntHandle.IsInvalid)
            {
                Log.Error(LogGroups.Gameplay, "AscendRandomAbilityActionNode - targetEntHandle is invalid.");
                return GetExitNode();
            }

            // The pooled list is given back when the using scope closes at the end of Resolve.
            using var _ = GenericPools.GetList<Handle<AbilityInUse>>(out var filteredAbilities);

            // Candidates are gathered first. The two RemoveAll calls then drop abilities already
            // ascended and abilities with three or more upgrades.
            AbilityAscensionHelper.GetAbilitiesInUseToConsiderForAscension(targetEntHandle, new string[] { }, Handle<AbilityInUse>.Invalid, abilityDbRo, methodParams.assetLibrary, filteredAbilities);
            filteredAbilities.RemoveAll((Handle<AbilityInUse> i) => abilityDbRo.GetAbilityAscended(targetEntHandle, i));
            filteredAbilities.RemoveAll((Handle<AbilityInUse> i) => abilityDbRo.GetNumUpgrades(targetEntHandle, i) >= 3);

            // The three steps short-circuit. An empty candidate list, a failed lookup or an
            // ability with no ascensions skips ascension entirely. The second RNG draw happens
            // only after the first succeeds.
            if (filteredAbilities.TryGetRandomElement(rng, out var randomAbilityHandle, out int _) &&
                AbilityDBHelper.TryGetAbilityInUse(targetEntHandle, randomAbilityHandle, abilityDbRo, methodParams.assetLibrary, out var randomAbilityData) &&
                randomAbilityData.Ascensions.TryGetRandomElement(rng, out var randomAscensionData, out int _))
            {
                var ascensionHandle = AbilityAscensionHelper.AscendAbility(targetEntHandle, EntityHandle.InvalidEntity, randomAbilityHandle, randomAscensionData, methodParams.worldEngine, worldState,
                    methodParams.assetLibrary, worldStateChanges);

                // The upgrade needs three things: a valid ascension handle, a wired upgrade and an
                // upgrade Guid that the asset library resolves. It targets the new ascension
                // handle, not the original ability, and is skipped if that handle already has
                // three or more upgrades.
                if (ascensionHandle.IsValid && upgradeData != null && methodParams.assetLibrary.TryGetData(upgradeData.Guid, out SharedSOs.AbilityUpgradeData upgradeDataLink, true))
                {
                    if (abilityDbRo.GetNumUpgrades(targetEntHandle, ascensionHandle) < 3)
                    {
                        AbilityDBHelper.ApplyAbilityUpgrade(targetEntHandle, ascensionHandle, upgradeDataLink, methodParams.worldEngine,
                            worldState, methodParams.assetLibrary, worldStateChanges);
                    }
                }
            }

            return GetExitNode();
        }
    }
}

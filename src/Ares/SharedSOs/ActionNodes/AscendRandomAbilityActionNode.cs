/*
 * A graph action node that ascends one randomly chosen ability belonging to the target entity and
 * can then apply an upgrade to the new ability. Outside preview, and only when a world state is
 * present, it gathers the target's candidate abilities and drops any that are already ascended or
 * have three or more upgrades. It then makes two random draws: one candidate ability, and then one
 * of that ability's ascensions. Both draws use the world state's RNG, which can optionally be
 * reseeded first. Every change is recorded into worldStateChanges, and each path ends at the exit
 * node.
 */
using System.Collections.Generic;
using LansaLix.Ares.WorldHandle;
using XNode;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
[Node.NodeTint("#00A0A0")]
public class AscendRandomAbilityActionNode : ActionNodeBase
{
    [Node.Input(connectionType = Node.ConnectionType.Override), SerializeField]
    PortControl enter = new();

    [Node.Output(Node.ShowBackingValue.Never, connectionType = Node.ConnectionType.Override), SerializeField]
    PortControl exit = new();

    [Node.Input(connectionType = Node.ConnectionType.Override), SerializeField]
    PortEntityHandle targetEntityHandle = new();

	[Node.Input(connectionType = Node.ConnectionType.Override), SerializeField]
	PortAbilityUpgradeData abilityUpgradeData = new();

    [Node.Input(connectionType = Node.ConnectionType.Override), SerializeField]
    PortBool stabilizeRngForDc = new();

    public override string GetDescription()
    {
        return "Ascends a random ability the player currently has. May optionally apply a provided upgrade.";
    }

    public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
    {
        // Preview resolution returns before any RNG draw or state change, so previewing this node
        // changes nothing in the world.
        if (methodParams.isPreview)
        {
            return GetExitNode();
        }
        if (methodParams.worldState is null)
        {
            Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode", LogOptions.None);
            return GetExitNode();
        }

        var targetEntHandle = GetPortEntityHandle(nameof(targetEntityHandle), methodParams);
        var abilityUpgradeData = GetPortAbilityUpgradeData(nameof(this.abilityUpgradeData), methodParams);
        var stabilizeRngForDc = GetPortBool(nameof(this.stabilizeRngForDc), methodParams);

        var abilityDbRo = methodParams.worldState.GetAbilityDBRo();
        var rng = methodParams.worldState.GetRNG();
        // The reseed runs before both random picks below, so moving it after them would change
        // which ability and ascension get chosen.
        if (stabilizeRngForDc)
        {
            RunStabilizationHelper.Reseed(RunStabilizationHelper.ReseedContext.Gameplay, 0, EntityHandle.InvalidEntity,
                                          EntityHandle.InvalidEntity, methodParams.worldState,
                                          methodParams.assetLibrary);
        }
        // An invalid target only logs an error and falls through to the exit node; nothing is
        // ascended.
        if (targetEntHandle.IsInvalid)
        {
            Log.Error(LogGroups.Gameplay, "AscendRandomAbilityActionNode - targetEntHandle is invalid.");
        }
        else
        {
	        // The pooled list is disposed when this else block ends, so it must not be kept beyond
	        // it.
	        using var _1 = GenericPools.GetList(out List<Handle<AbilityInUse>> abilitiesInUseToConsider);
	        AbilityAscensionHelper.GetAbilitiesInUseToConsiderForAscension(targetEntHandle,
	                                                                       System.Array.Empty<string>(),
	                                                                       Handle<AbilityInUse>.Invalid,
	                                                                       abilityDbRo, methodParams.assetLibrary,
	                                                                       abilitiesInUseToConsider);
	        // Only abilities for which the query returns exactly true are removed, so an ability
	        // is never ascended twice.
	        abilitiesInUseToConsider.RemoveAll(i =>
		                                           abilityDbRo.GetAbilityAscended(targetEntHandle, i) == true);
	        // This is an upgrade cap: an ability with 2 upgrades stays a candidate, while one with
	        // 3 or more is dropped.
	        abilitiesInUseToConsider.RemoveAll(i =>
		                                           abilityDbRo.GetNumUpgrades(targetEntHandle, i) >= 3);

	        // The conditions short-circuit. An empty candidate list, a failed lookup, or an
	        // ability with no ascensions each skips the ascension silently. The second RNG draw
	        // happens only after the first succeeds.
	        if (abilitiesInUseToConsider.TryGetRandomElement(rng, out var abilRngInUseHandle, out var _) &&
	            AbilityDBHelper.TryGetAbilityInUse(targetEntHandle, abilRngInUseHandle, abilityDbRo,
	                                               methodParams.assetLibrary, out var abilRngInUse) &&
	            abilRngInUse.Ascensions.TryGetRandomElement(rng, out var ascensionRngAbilityData, out var _))
	        {
		        var newAscInUseHandle = AbilityAscensionHelper.AscendAbility(targetEntHandle, EntityHandle.InvalidEntity,
		                                                                     abilRngInUseHandle, ascensionRngAbilityData,
		                                                                     methodParams.worldEngine,
		                                                                     methodParams.worldState,
		                                                                     methodParams.assetLibrary,
		                                                                     worldStateChanges);

		        // The upgrade is applied only when ascension returned a valid handle, an upgrade
		        // was supplied and found in the asset library, and the new ability is still under
		        // the same three-upgrade cap used for candidates.
		        if (newAscInUseHandle.IsValid && abilityUpgradeData != null &&
		            methodParams.assetLibrary.TryGetData(abilityUpgradeData.Guid, out
			                                                  AbilityUpgradeData abilUpgradeData, true) &&
		            abilityDbRo.GetNumUpgrades(targetEntHandle, newAscInUseHandle) < 3)
		        {
			        AbilityDBHelper.ApplyAbilityUpgrade(targetEntHandle, newAscInUseHandle, abilUpgradeData,
			                                            methodParams.worldEngine, methodParams.worldState,
			                                            methodParams.assetLibrary,
			                                            worldStateChanges);
		        }
	        }
        }

        return GetExitNode();
    }
}
}

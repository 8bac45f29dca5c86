/*
 * Holds two pooled event types with no added members. One carries
 * WorldStateChangeCosmeticsOwnedUpdated. The other, named for premium passes owned, carries
 * WorldStateChangeLoadedSeasonPremiumPasses.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnCosmeticsOwnedUpdated : EventWorldStateChange<WorldStateChangeCosmeticsOwnedUpdated, EventOnCosmeticsOwnedUpdated>
    {
    }

    public sealed class EventOnPremiumPassesOwnedUpdated : EventWorldStateChange<WorldStateChangeLoadedSeasonPremiumPasses, EventOnPremiumPassesOwnedUpdated>
    {
    }
}

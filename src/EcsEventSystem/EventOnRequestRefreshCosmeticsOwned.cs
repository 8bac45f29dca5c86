/*
 * Pooled event wrapping a WorldStateChangeRequestRefreshCosmeticsOwned, with creation and copying
 * inherited from the base.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnRequestRefreshCosmeticsOwned : EventWorldStateChange<WorldStateChangeRequestRefreshCosmeticsOwned, EventOnRequestRefreshCosmeticsOwned>
    {
    }
}

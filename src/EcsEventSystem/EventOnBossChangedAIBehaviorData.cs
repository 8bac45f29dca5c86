/*
 * Pooled event carrying a WorldStateChangeBossChangedAIBehaviorData. Create, CreateCopy and
 * ToString all come from EventWorldStateChange.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnBossChangedAIBehaviorData : EventWorldStateChange<WorldStateChangeBossChangedAIBehaviorData, EventOnBossChangedAIBehaviorData>
    {
    }
}

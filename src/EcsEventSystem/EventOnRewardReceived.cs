/*
 * Six pooled event types for season reward grants and their failure, cosmetic vault rewards,
 * special rewards, refunds and supporter packs. Each is a plain EventWorldStateChange over its own
 * change type. The supporter pack event carries WorldStateChangeSupporterPackGranted despite its
 * Notify name.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventPendingSeasonRewardGrantFailed : EventWorldStateChange<WorldStateChangePendingSeasonRewardGrantFailed, EventPendingSeasonRewardGrantFailed>
    {
    }

    public sealed class EventGrantSeasonReward : EventWorldStateChange<WorldStateChangeGrantSeasonReward, EventGrantSeasonReward>
    {
    }

    public sealed class EventGrantCosmeticVaultReward : EventWorldStateChange<WorldStateChangeGrantCosmeticVaultReward, EventGrantCosmeticVaultReward>
    {
    }

    public sealed class EventSpecialRewardGranted : EventWorldStateChange<WorldStateChangeSpecialRewardGranted, EventSpecialRewardGranted>
    {
    }

    public sealed class EventGrantRefund : EventWorldStateChange<WorldStateChangeGrantRefund, EventGrantRefund>
    {
    }

    public sealed class EventNotifyObtainedSupporterPack : EventWorldStateChange<WorldStateChangeSupporterPackGranted, EventNotifyObtainedSupporterPack>
    {
    }
}

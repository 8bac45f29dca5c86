/*
 * Three pooled event types whose world state changes target an interactable. One opens a UI
 * screen, one sets world state and one requests placement. None adds members to
 * EventWorldStateChange.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnTriggerOpenUIScreenForInteractable : EventWorldStateChange<WorldStateChangeTriggerOpenUIScreenForInteractable, EventOnTriggerOpenUIScreenForInteractable>
    {
    }

    public sealed class EventOnTriggerSetWorldStateForInteractable : EventWorldStateChange<WorldStateChangeTriggerSetWorldStateForInteractable, EventOnTriggerSetWorldStateForInteractable>
    {
    }

    public sealed class EventOnTriggerRequestPlacementForInteractable : EventWorldStateChange<WorldStateChangeTriggerRequestPlacementForInteractable, EventOnTriggerRequestPlacementForInteractable>
    {
    }
}

/*
 * Four pooled event types tied to interactables: one updates quest and dialogue visibility, one
 * reports a quest or dialogue change, one updates unlock visibility and one starts a party vote.
 * Each only wraps its matching world state change through EventWorldStateChange.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnTriggerUpdateQuestAndDialogueVisibilityForInteractable : EventWorldStateChange<WorldStateChangeTriggerUpdateQuestAndDialogueVisibilityForInteractable, EventOnTriggerUpdateQuestAndDialogueVisibilityForInteractable>
    {
    }

    public sealed class EventOnInteractableQuestOrDialogueChanged : EventWorldStateChange<WorldStateChangeInteractableQuestOrDialogueChanged, EventOnInteractableQuestOrDialogueChanged>
    {
    }

    public sealed class EventOnTriggerUpdateUnlockVisibilityForInteractable : EventWorldStateChange<WorldStateChangeTriggerUpdateUnlockVisibilityForInteractable, EventOnTriggerUpdateUnlockVisibilityForInteractable>
    {
    }

    public sealed class EventOnTriggerPartyStartVoteForInteractable : EventWorldStateChange<WorldStateChangeTriggerPartyStartVoteForInteractable, EventOnTriggerPartyStartVoteForInteractable>
    {
    }
}

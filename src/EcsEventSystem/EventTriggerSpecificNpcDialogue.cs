/*
 * Asks for a given knot of an NpcDialogueEventData to be played for an interactable entity. Create
 * stores the handle, data and knot unchecked, and CreateCopy rebuilds an equal event from them.
 */
namespace LansaLix.EcsEventSystem
{
    using Ares;
    using Ares.SharedSOs;

    /// <summary>
    /// Event for triggering specific branches of dialogue in a <see cref="NpcDialogueEventData"/> 
    /// </summary>
    public class EventTriggerSpecificNpcDialogue : Event<EventTriggerSpecificNpcDialogue>
    {
        public EntityHandle interactableHandle { get; private set; } = EntityHandle.InvalidEntity;
        public NpcDialogueEventData dialogEventData { get; private set; }
        /// <summary>
        /// Defaults to an empty string; a null passed to Create replaces it with null.
        /// </summary>
        public string knot { get; private set; } = string.Empty;

        public static EventTriggerSpecificNpcDialogue Create(EntityHandle interactableHandle, NpcDialogueEventData setDialogEventData, string setKnot)
        {
            EventTriggerSpecificNpcDialogue ev  = GetFromPool<EventTriggerSpecificNpcDialogue>();
            ev.interactableHandle               = interactableHandle;
            ev.dialogEventData                  = setDialogEventData;
            ev.knot                             = setKnot;
            return ev;
        }

        public override Event CreateCopy()
        {
            return Create(interactableHandle, dialogEventData, knot);
        }

        public override string ToString()
        {
            // Prints only the type name, leaving out the handle, data and knot.
            return $"{TypeName}";
        }
    }
}

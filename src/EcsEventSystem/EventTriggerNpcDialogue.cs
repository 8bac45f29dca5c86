/*
 * Asks for NPC dialogue with an interactable entity and records how it was triggered. Create
 * stores both values without asserting the handle, and CreateCopy rebuilds an equal event through
 * Create.
 */
namespace LansaLix.EcsEventSystem
{
    using Ares;

    public class EventTriggerNpcDialogue : Event<EventTriggerNpcDialogue>
    {
        public EntityHandle InteractableEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public TriggeredDialogType DialogType { get; private set; }

        /// <summary>
        /// Names the trigger source. ToString prints it by name, so Create(handle,
        /// TriggeredDialogType.Proximity) prints as "{TypeName}-{handle}-Proximity".
        /// </summary>
        public enum TriggeredDialogType
        {
            Interact,
            Proximity,
            HubInitialDialog,
            PrologueInitialDialog,
            Cheat,
            AutoTriggeredDialog
        }

        public static EventTriggerNpcDialogue Create(EntityHandle setInteractableEntityHandle, TriggeredDialogType dialogType)
        {
            EventTriggerNpcDialogue ev      = GetFromPool<EventTriggerNpcDialogue>();

            ev.InteractableEntityHandle     = setInteractableEntityHandle;
            ev.DialogType                   = dialogType;

            return ev;
        }

        public override Event CreateCopy()
        {
            // Passes both stored values back through Create, so the copy is a separate pooled
            // instance with the same handle and trigger type.
            return Create(InteractableEntityHandle, DialogType);
        }

        public override string ToString()
        {
            return $"{TypeName}-{InteractableEntityHandle}-{DialogType}";
        }
    }
}

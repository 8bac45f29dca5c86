/*
 * Pooled event that opens the NPC dialogue screen for an interactable entity, carrying a dialogue
 * type, body text, quest data, an Ink story, an optional accept callback and an external tag.
 * Create takes every value from its caller. CreateDialogue fixes the type to NpcText and clears
 * the text and quest, so only the story, callback and handle come from outside. Both factories
 * assign all seven properties, so a pooled instance keeps nothing from its previous use.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using Ink.Runtime;
using System;
using Log = LansaLix.Log;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOpenNpcDialogueScreen : Event<EventOpenNpcDialogueScreen>
	{
		public EntityHandle InteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
		public NpcDialogueType DialogueType { get; private set; }
		public string BodyText { get; private set; } = string.Empty;
		public QuestData QuestData { get; private set; }
		public Story InkStory { get; private set; }
		public Action OnAcceptCallback { get; private set; }
		public string ExternalTag { get; private set; } = String.Empty;

        /// <summary>
        /// The callback defaults to null and the tag to empty; passing null for bodyText or
        /// externalTag stores null, since neither value is checked.
        /// </summary>
        public static EventOpenNpcDialogueScreen Create(EntityHandle interactableHandle, NpcDialogueType dialogueType, QuestData questData, string bodyText, Story inkStory, string externalTag = "", Action setOnAcceptCallback = null)
        {
            var newEvent = Event.GetFromPool<EventOpenNpcDialogueScreen>();
            newEvent.DialogueType = dialogueType;
            newEvent.BodyText = bodyText;
            newEvent.QuestData = questData;
            newEvent.InkStory = inkStory;
            newEvent.OnAcceptCallback = setOnAcceptCallback;
            newEvent.InteractableHandle = interactableHandle;
			newEvent.ExternalTag = externalTag;
            return newEvent;
        }

        public static EventOpenNpcDialogueScreen CreateDialogue(EntityHandle interactableHandle, Story inkStory, Action setOnAcceptCallback = null)
        {
            var newEvent = Event.GetFromPool<EventOpenNpcDialogueScreen>();
            // ExternalTag is set to an empty string, so a reused instance does not keep the tag it
            // last held.
            newEvent.ExternalTag = string.Empty;
            newEvent.DialogueType = NpcDialogueType.NpcText;
            newEvent.BodyText = string.Empty;
            newEvent.QuestData = null;
            newEvent.InkStory = inkStory;
            newEvent.OnAcceptCallback = setOnAcceptCallback;
            newEvent.InteractableHandle = interactableHandle;
            return newEvent;
        }
	}
}

/*
 * Pooled event opening the NPC dialogue screen with a dialogue type and NpcDialogueData for one
 * interactable entity, whose handle is asserted valid before the instance is filled.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.EcsEventSystem
{
	public sealed class EventOpenNpcDialogueScreenDazzle : Event<EventOpenNpcDialogueScreenDazzle>
	{
		/// <summary>
		/// Unlike the other properties, this setter is public, so the handle can be replaced after
		/// Create.
		/// </summary>
		public EntityHandle InteractableHandle { get; set; } = EntityHandle.InvalidEntity;
		public NpcDialogueType DialogueType { get; private set; }
		public NpcDialogueData NpcData { get; private set; }

		public static EventOpenNpcDialogueScreenDazzle Create(NpcDialogueType dialogueType, NpcDialogueData npcData, EntityHandle interactableHandle)
		{
			Log.Assert(LogGroups.Gameplay, interactableHandle.IsValid, "Expected interactableHandle to be valid");

			EventOpenNpcDialogueScreenDazzle newEvent = Event.GetFromPool<EventOpenNpcDialogueScreenDazzle>();
			newEvent.DialogueType = dialogueType;
			newEvent.NpcData = npcData;
			newEvent.InteractableHandle = interactableHandle;
			return newEvent;
		}
	}
}

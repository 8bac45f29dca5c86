/*
 * Shows one status icon above an interactable, picked from inspector-assigned sprites either by a
 * chat state or by a quest state. SetChattingState and SetQuestState both write the same Image, so
 * whichever runs last decides the icon, but only SetQuestState records its state. ShowIfNecessary
 * belongs after them: it turns the component on only when a quest state other than None is stored
 * and a sprite is present.
 */
namespace LansaLix
{
    public sealed class InteractableQuestDisplay : OverheadComponent
    {
        /// <summary>
        /// Chat states map to chattingSprite, feedbackSprite and disconnectedSprite, and None maps
        /// to no sprite.
        /// </summary>
        public enum ChattingState
        {
            None = 0,
            Chatting = 1,
            SubmittingFeedback = 2,
            Disconnected = 3,
        }

        /// <summary>
        /// In SetQuestState each state other than None maps to its own sprite, and None or any
        /// unlisted value leaves the icon empty.
        /// </summary>
        public enum QuestState
        {
            None = 0,
            QuestAvailable = 1,
            QuestCanBeTurnedIn = 2,
            QuestObjectiveAwaitingInteraction = 3,
            DialogueAvailable = 4,
            UnlocksAvailable = 5,
        }

        [UnityEngine.SerializeField]
        private UnityEngine.RectTransform rt;
        [UnityEngine.SerializeField]
        private UnityEngine.UI.Image image;
        [UnityEngine.SerializeField]
        private UnityEngine.Sprite chattingSprite;
        [UnityEngine.SerializeField]
        private UnityEngine.Sprite feedbackSprite;
        [UnityEngine.SerializeField]
        private UnityEngine.Sprite disconnectedSprite;
        [UnityEngine.SerializeField]
        private UnityEngine.Sprite questAvailableSprite;
        [UnityEngine.SerializeField]
        private UnityEngine.Sprite questCanBeTurnedInSprite;
        [UnityEngine.SerializeField]
        private UnityEngine.Sprite questObjectiveAwaitingInteractionSprite;
        [UnityEngine.SerializeField]
        private UnityEngine.Sprite dialogueAvailableSprite;
        [UnityEngine.SerializeField]
        private UnityEngine.Sprite unlocksAvailableSprite;
        [UnityEngine.SerializeField]
        private UnityEngine.Sprite runOnlyQuestAvailableSprite;
        [UnityEngine.SerializeField]
        private UnityEngine.Sprite runOnlyQuestCanBeTurnedInSprite;
        [UnityEngine.SerializeField]
        private UnityEngine.Sprite seasonalQuestAvailableSprite;
        [UnityEngine.SerializeField]
        private UnityEngine.Sprite seasonalQuestCanBeTurnedInSprite;
        [UnityEngine.SerializeField]
        private UnityEngine.Sprite seasonalQuestObjectiveAwaitingInteractionSprite;

        /// <summary>
        /// Starts as None, so ShowIfNecessary keeps the display hidden until SetQuestState stores
        /// another state. Clear does not reset it.
        /// </summary>
        private InteractableQuestDisplay.QuestState questState = InteractableQuestDisplay.QuestState.None;

        public override float ComponentHeight
        {
            get
            {
                return this.rt.rect.height;
            }
        }

        public override void Clear()
        {
            this.image.sprite = null;
        }

        /// <summary>
        /// Leaves questState untouched, so a chat icon becomes visible only if a quest state is
        /// already stored. For example, Chatting while questState is None gives IsActive false at
        /// the next ShowIfNecessary.
        /// </summary>
        public void SetChattingState(InteractableQuestDisplay.ChattingState state)
        {
            UnityEngine.Sprite a = state switch
            {
                ChattingState.Chatting => chattingSprite,
                ChattingState.SubmittingFeedback => feedbackSprite,
                ChattingState.Disconnected => disconnectedSprite,
                _ => null,
            };
            this.image.sprite = a;
        }

        public void ShowIfNecessary()
        {
            // Both conditions are needed. A stored quest state whose switch gave no sprite stays
            // hidden, and so does a sprite while questState is None.
            this.IsActive = this.questState != 0 && this.image.sprite != null;
        }

        public void SetQuestState(InteractableQuestDisplay.QuestState state, bool isQuestRunOnly, bool isQuestSeasonal)
        {
            this.questState = state;
            UnityEngine.Sprite a = state switch
            {
                QuestState.QuestAvailable => questAvailableSprite,
                QuestState.QuestCanBeTurnedIn => questCanBeTurnedInSprite,
                QuestState.QuestObjectiveAwaitingInteraction => questObjectiveAwaitingInteractionSprite,
                QuestState.DialogueAvailable => dialogueAvailableSprite,
                QuestState.UnlocksAvailable => unlocksAvailableSprite,
                _ => null,
            };

            // Run-only quests swap just the available and can-be-turned-in icons for their
            // run-only variants, and the other states keep their normal sprite. The check compares
            // sprite references after the switch.
            if (isQuestRunOnly)
            {
                if (a == questAvailableSprite)
                {
                    a = this.runOnlyQuestAvailableSprite;
                }

                if (a == questCanBeTurnedInSprite)
                {
                    a = this.runOnlyQuestCanBeTurnedInSprite;
                }
            }

            CoreUtilShared.NoOp(seasonalQuestAvailableSprite);
            CoreUtilShared.NoOp(seasonalQuestCanBeTurnedInSprite);
            CoreUtilShared.NoOp(seasonalQuestObjectiveAwaitingInteractionSprite);

            this.image.sprite = a;
        }
    }
}

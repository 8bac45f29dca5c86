/*
 * Shows one quest cell of the victory board. Set picks sprites and a tint from the quest's
 * completion, and LateUpdate applies that tint to the icon each frame. Hover and gamepad focus are
 * forwarded to the owner with the quest data and tooltip positions. ShouldAnimate and Animate let
 * the animation controller play a completion timeline for quests that are complete now but were
 * not when the run began.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class VictoryGridButtonUI : MonoBehaviour
    {
        [SerializeField]
        private InventoryItemUI item = default;
        [SerializeField]
        private Sprite spriteDefault = default;
        [SerializeField]
        private SpriteState spriteStateDefault = default;
        [SerializeField]
        private Sprite spriteComplete = default;
        [SerializeField]
        private SpriteState spriteStateComplete = default;

        [SerializeField]
        private Image iconArt = default;
        [SerializeField]
        private Color incompleteTint = Color.white;
        [SerializeField]
        private Color completeTint = Color.white;
        /// <summary>
        /// Tint chosen by Initialize, Set and PrepareForAnimation; only its RGB reaches the icon.
        /// </summary>
        [SerializeField]
        private Color tintColor = Color.white;

        [SerializeField]
        private PlayableDirector completionAnimationDirector = default;

        public System.Action<QuestData, Vector3, Vector3> OnVictoryGridQuestHovered;
        public System.Action OnVictoryGridQuestUnhovered;
        public bool IsQuestComplete { get; private set; }
        public bool WasQuestsCompleteWhenRunBegan { get; private set; }

        public InventoryItemUI Item => item;


        private void LateUpdate()
        {
            // If we want our color tints to fade and animate, we need to use a late update model because otherwise the same code is driven from two places and they override each other :/
            float originalColorAlpha = iconArt.color.a;
            // The icon's own alpha is kept, so a tint of (1, 0, 0, 0.2) over an icon with alpha
            // 0.5 gives (1, 0, 0, 0.5).
            iconArt.color = new Color(tintColor.r, tintColor.g, tintColor.b, originalColorAlpha);
        }

        public void Initialize(ClientAssetDB setClientAssetDb, LansaLix.EcsEventSystem.EventDB setEventDb)
        {
            item.OnSelfHovered = InnerOnVictoryGridButtonHovered;
            // The unhover delegate's current value is copied into the item here, so
            // OnVictoryGridQuestUnhovered must be assigned before Initialize. Hover goes through
            // InnerOnVictoryGridButtonHovered, which reads OnVictoryGridQuestHovered at call time.
            item.OnSelfUnhovered = OnVictoryGridQuestUnhovered;
            item.OnSelfNavEnter = InnerOnVictoryGridButtonHovered;
            item.OnSelfNavExit = OnVictoryGridQuestUnhovered;

            item.Initialize(InventoryLocation.None, setClientAssetDb, setEventDb, 1f, 0.2f);

            item.ResetItem();

            tintColor = incompleteTint;
        }

        public void Set(EntityHandle entHandle, QuestData questData, bool isComplete, bool wasCompleteWhenRunBegan)
        {
            IsQuestComplete = isComplete;
            WasQuestsCompleteWhenRunBegan = wasCompleteWhenRunBegan;

            item.SetVictoryBoardQuestData(entHandle, questData);

            GameUIButton itemButton = item.GetGameUIButton();
            itemButton.Button.image.sprite = isComplete ? spriteComplete : spriteDefault;
            itemButton.Button.spriteState = isComplete ? spriteStateComplete : spriteStateDefault;

            tintColor = isComplete ? completeTint : incompleteTint;
        }

        private void InnerOnVictoryGridButtonHovered(InventoryItemUI ui)
        {
            // Cells without quest data raise no hover event.
            if (ui.VictoryBoardQuestData != null)
            {
                OnVictoryGridQuestHovered?.Invoke(ui.VictoryBoardQuestData, ui.LeftTooltipPos, ui.RightTooltipPos);
            }
        }

        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            // If the input came to the item, it's true that we applied the screen input
            return item.ApplyScreenInput(inputSignal);
        }

        public bool ShouldAnimate()
        {
           // Example: complete now but not when the run began gives true; complete in both cases
           // gives false, and so does incomplete now.
           return IsQuestComplete && WasQuestsCompleteWhenRunBegan == false;
        }

        public void PrepareForAnimation()
        {
            // Set gives a completed quest completeTint; calling this afterwards shows
            // incompleteTint until tintColor changes again.
            tintColor = incompleteTint;
        }
        
        public void Animate()
        {
            completionAnimationDirector.gameObject.SetActive(true);
            completionAnimationDirector.Play();
        }
    }
}

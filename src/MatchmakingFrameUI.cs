/*
 * Represents one matchmaking queue option: a checkbox plus a label and icon whose colour and
 * sprite follow the checked state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class MatchmakingFrameUI : MonoBehaviour
    {
        public GameUIButton Button => checkbox.Button;
        public bool IsChecked => checkbox.IsChecked;
        [SerializeField]
        private TextMeshProUGUI runTypeLabel = default;
        [SerializeField]
        private Image runIcon = default;
        [SerializeField]
        private Sprite activeSprite = default;
        [SerializeField]
        private Sprite inactiveSprite = default;
        [SerializeField]
        private CheckboxUI checkbox = default;
        [SerializeField]
        private Color activeColor = Color.white;
        [SerializeField]
        private Color inactiveColor = Color.white;
        
        public void Set(bool isChecked)
        {
            checkbox.Set(isChecked);
            runTypeLabel.color = isChecked ? activeColor : inactiveColor;
            runIcon.sprite = isChecked ? activeSprite : inactiveSprite;
        }
        
        public void SetInteractable(bool isInteractable)
        {
            checkbox.SetInteractable(isInteractable);
        }

        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            if (checkbox.TryTrigger(inputSignal))
            {
                // TryTrigger has already toggled the checkbox, so re-applying its current state
                // brings the label colour and icon into line with it.
                Set(IsChecked);
                return true;
            }
            return false;
        }
    }
}

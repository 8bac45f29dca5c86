/*
 * Drives one profile picture element: it switches the button's look and clickability together,
 * swaps the shown sprite, and forwards input signals to the button.
 */
using LansaLix.Ares;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix.UI
{
    public sealed class ProfilePictureDisplayUI : MonoBehaviour
    {
        public void SetButtonEnabled(bool isEnabled)
        {
            // Both the button's visual state and Unity's interactable flag are set, so the look
            // and the click handling stay in step.
            button.SetState( isEnabled ? GameUIButton.StateType.Enabled : GameUIButton.StateType.Disabled );
            button.Button.interactable = isEnabled;
        }

        public void SetSprite(Sprite sprite)
        {
            profileImage.sprite = sprite;
        }

        public bool TryTrigger(InputSignal inputSignal)
        {
            // Returns true only when the button consumed the signal.
            if (button.TryTrigger(inputSignal))
            {
                return true;
            }

            return false;
        }

        [SerializeField] GameUIButton button;
        [SerializeField] Image profileImage;
    }
}

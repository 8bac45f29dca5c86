/*
 * Shows a current/max value as a filled Image, with an optional text field for the current number.
 * The first Set snaps the fill straight to the goal. Later Set calls only move goalFill, and
 * Update eases the image toward it each frame. Initialize resets the bar to full and clears the
 * text, but only before the first Set.
 */
using LansaLix.ReplaySystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class FilledImageDisplayUi : MonoBehaviour
    {
        [SerializeField]
        private Image fillImage;
        [SerializeField]
        private TextMeshProUGUI textField;

        private float goalFill = 1f;
        private bool hasInitialSet;

        public void Initialize()
        {
            if (hasInitialSet)
            {
                return;
            }

            fillImage.fillAmount = 1f;
            if (textField != null)
            {
                textField.SetText(string.Empty);
            }
        }

        private void Update()
        {
            if (!hasInitialSet)
            {
                return;
            }

            if (!Mathf.Approximately(fillImage.fillAmount, goalFill))
            {
                // Lerping toward the goal by deltaTime*2 each frame gives an easing that slows as
                // it nears the goal. The Approximately check stops the updates once the fill
                // arrives.
                fillImage.fillAmount = Mathf.Lerp(fillImage.fillAmount, goalFill, UnityTime.Time.deltaTime  * 2f);
            }
        }

        public void Set(int setCurrentValue, int setMaxValue, float minFill = 0f)
        {
            setMaxValue = Mathf.Max(setMaxValue, 1);
            // A max below 1 is raised to 1 to avoid dividing by zero. For example, Set(1, 20,
            // 0.1f) gives 0.05, which is raised to 0.1, while Set(0, 20, 0.1f) stays 0, so an
            // empty bar still reads as empty.
            goalFill = (float)setCurrentValue / (float)setMaxValue;
            if (goalFill > 0f)
            {
                goalFill = Mathf.Max(goalFill, minFill);
            }

            if (textField != null)
            {
                textField.SetText(setCurrentValue.ToString());
                // Negative values hide the text but still drive the fill.
                textField.gameObject.SetActive(setCurrentValue >= 0.0f);
            }

            if (!hasInitialSet)
            {
                hasInitialSet = true;
                fillImage.fillAmount = goalFill;
            }
        }
    }
}

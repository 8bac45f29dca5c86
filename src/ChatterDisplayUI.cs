/*
 * Shows one overhead chat line. Show sets the label text, sizes the box to fit it, and starts a
 * coroutine that fades in the art, box and text, holds them for a time based on the line's length,
 * fades them out and then calls Clear. Show and Clear both stop the previous coroutine first, so
 * only one fade sequence runs at a time. Clear leaves every graphic fully transparent, and it also
 * runs when the object is destroyed.
 */
using System.Collections;
using FixedPointy;
using LansaLix;
using LansaLix.EcsEventSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class ChatterDisplayUI : OverheadComponent
    {
        [SerializeField]
        private RectTransform rt = null;
        
        [SerializeField]
        private Image chatterArt = null;

        [SerializeField]
        private Image boxArt = null;
        
        [SerializeField]
        private TextMeshProUGUI textLabel = null;
        
        [Range(0f, 100f)]
        [SerializeField]
        private float heightOffset = 0f;
        
        [SerializeField]
        private Color textColor = Color.white;
        
        [SerializeField]
        private Color boxColor = Color.white;

        [Range(0f, 10f)]
        [SerializeField]
        private float fadeInTime = 0.2f;

        [Range(0f, 10f)]
        [SerializeField]
        private float fadeOutTime = 0.5f;

        public const int UnsetChatterHash = -1;

        public override float ComponentHeight => rt.rect.height;

        private Coroutine coroutine;

        private void OnDestroy()
        {
            Clear();
        }

        private void KillCoroutine()
        {
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
                coroutine = null;
            }
        }

        public void Show(EventShowChatter ev)
        {
            // Stopping the previous coroutine first keeps an older line's fade from overwriting
            // the new line's colours.
            KillCoroutine();
            textLabel.SetText(ev.ChatterLine);
            // Height follows the wrapped text plus padding, rounded up to a whole unit; e.g. a
            // preferredHeight of 37.4 with heightOffset 10 gives 48. The width keeps its current
            // value.
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, Mathf.CeilToInt(textLabel.preferredHeight + heightOffset));

            // Hold time is the line length times the per-character rate, but never below the
            // minimum; e.g. 40 characters at 0.05 s gives 2 s, which is raised to 3 s if
            // MinSecondsChatter is 3. The fade-in and fade-out times are added on top of this.
            var estimatedDuration = Mathf.Max(ev.ChatterLine.Length * ev.SecondsPerChatterChar.ToFloat(), ev.MinSecondsChatter.ToFloat());
            coroutine = StartCoroutine(ShowAsync(estimatedDuration));
        }

        private IEnumerator ShowAsync(float duration)
        {
            // fade in
            yield return CoroutineHelper.WaitForSeconds(
                fadeInTime,
                step =>
                {
                    // The character art fades to plain white, while the box and text fade to their
                    // configured colours.
                    chatterArt.color = Color.Lerp(Color.clear, Color.white, step);
                    boxArt.color = Color.Lerp(Color.clear, boxColor, step);
                    textLabel.color = Color.Lerp(Color.clear, textColor, step);
                }
            );

            // wait for display duration
            yield return CoroutineHelper.WaitForSeconds(duration);
            
            // fade out
            yield return CoroutineHelper.WaitForSeconds(
                fadeOutTime,
                step =>
                {
                    chatterArt.color = Color.Lerp(Color.white, Color.clear, step);
                    boxArt.color = Color.Lerp(boxColor, Color.clear, step);
                    textLabel.color = Color.Lerp(textColor, Color.clear, step);
                }
            );
            
            // done
            Clear();
        }

        public override void Clear()
        {
            KillCoroutine();
            chatterArt.color = Color.clear;
            boxArt.color = Color.clear;
            textLabel.color = Color.clear;
        }
    }
}

/*
 * Lays out one subobjective row in a vertical stack. Set shows the checkmark only for complete
 * entries, writes the title, sizes the row to the label's preferred height plus padding but never
 * below minHeight, places it at the running offset and advances that offset by the row height.
 */
using TMPro;
using UnityEngine;

namespace LansaLix {
    public sealed class QuestSubobjectiveUI : MonoBehaviour {
        [SerializeField] private RectTransform rt;
        [SerializeField] private GameObject checkmarkIcon;
        [SerializeField] private TextMeshProUGUI label;
        [SerializeField, Range(0, 100)] private float minHeight;
        [SerializeField, Range(0, 100)] private float verticalPadding;

        public void Set(Entry entry, ref float yPos) {
            checkmarkIcon.SetActive(entry.isComplete);

            label.SetText(entry.title);

            gameObject.SetActive(true);

            float height = label.preferredHeight;
            // Example: a preferred height of 18 with padding 10 and minHeight 40 gives 40; a
            // 60-high label gives 70.
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, Mathf.Max(height + verticalPadding, minHeight));
            rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, -yPos);
            yPos += rt.sizeDelta.y;
        }

        public sealed class Entry {
            public readonly string title;
            public readonly bool isComplete;

            public Entry(string setTitle, bool setIsComplete) {
                title = setTitle;
                isComplete = setIsComplete;
            }
        }
    }
}

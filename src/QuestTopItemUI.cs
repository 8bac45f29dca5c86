/*
 * Shows the header for a quest set. Set activates the object, points the title and description
 * localized-string events at the set's table with its name and description keys, and pins the item
 * at y 0. GetHeight reports offset plus the description label's preferred height, rounded to a
 * whole number.
 */
using LansaLix.Ares.SharedSOs;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;

namespace LansaLix {
    public sealed class QuestTopItemUI : MonoBehaviour {
        [SerializeField] private RectTransform rt;
        [SerializeField] private LocalizeStringEvent titleLocEvent;
        [SerializeField] private LocalizeStringEvent descriptionLocEvent;

        [SerializeField] private TextMeshProUGUI descriptionLabel;
        [Range(0, 250)]
        [SerializeField] private float offset;

        public float GetHeight() {
            return Mathf.RoundToInt(offset + descriptionLabel.preferredHeight);
        }

        public void Set(QuestSetData questSetData) {
            gameObject.SetActive(true);

            titleLocEvent.StringReference = new LocalizedString(questSetData.GetLocTableName(), questSetData.NameKey);
            descriptionLocEvent.StringReference = new LocalizedString(questSetData.GetLocTableName(), questSetData.DescriptionKey);

            rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, 0f);
        }
    }
}

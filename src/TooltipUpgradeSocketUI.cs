/*
 * Lays out one upgrade entry inside a stacked tooltip. Set activates the slot and places it at a
 * downward offset. It fills the title and description through localization, tints the pip and
 * title by rarity, and returns the offset where the next slot should start. GetHeight measures the
 * slot as title height plus description height plus an optional separator height. Because it
 * returns zero while the slot is inactive, a cleared slot adds nothing to a stack.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using LansaLix.UI;

namespace LansaLix
{
    public sealed class TooltipUpgradeSocketUI : MonoBehaviour
    {
        [SerializeField] RectTransform rt;
        [Range(0, 100)]
        [SerializeField] float titleHeight;
        [Range(0, 100)]
        [SerializeField] float hrHeight;
        [SerializeField] RarityVisualData rarityVisualData;
        [SerializeField] Image pipImage;
        [SerializeField] TextMeshProUGUI titleLabel;
        [SerializeField] TextMeshProUGUI descriptionLabel;
        [SerializeField] Image hrImage;
        [SerializeField] Sprite hrSprite;
        [SerializeField] Sprite hrSpriteGold;
        /// <summary>
        /// Emptiness is read from the GameObject's own active flag, which Clear turns off and Set
        /// turns on.
        /// </summary>
        public bool IsEmpty => !gameObject.activeSelf;

        public float GetHeight(bool includeHrHeight)
        {
            if (IsEmpty)
            {
                return 0;
            }
            float result = 0;
            // The description height counts only while its label is active. The title and
            // separator heights are fixed serialized values rather than measured ones.
            if (descriptionLabel.gameObject.activeSelf)
            {
                result = descriptionLabel.preferredHeight;
            }
            result += titleHeight;
            if (includeHrHeight)
            {
                result += hrHeight;
            }
            // Rounded to whole units, e.g. description 37.4 + title 20 + separator 2 = 59.4 gives
            // 59.
            return Mathf.RoundToInt(result);
        }

        public void Clear()
        {
            gameObject.SetActive(false);
        }

        public float Set(TooltipSocketEntry entry, bool isAscended, bool isInCombat, bool includeHrHeight, float yPos, LocalizationSystem.State.IReadonly localizationRo, ILocalizationParameterContext localizationContext)
        {
            gameObject.SetActive(true);

            // yPos grows downward as slots stack, so it is negated because local UI y increases
            // upward.
            rt.localPosition = new Vector2(rt.localPosition.x, -yPos);
            hrImage.sprite = isAscended ? hrSpriteGold : hrSprite;
            titleLabel.SetText(LocalizationSystemHelper.LocalizeSafe(localizationRo, entry.statusEffectData.NameKey, null, true, null), true);
            string description = LocalizationSystemHelper.ReplaceNoDraftForKey(localizationRo, entry.statusEffectData.DescriptionKey, false, isInCombat, localizationContext);
            descriptionLabel.SetText(description, true);
            descriptionLabel.gameObject.SetActive(true);

            pipImage.color = titleLabel.color = rarityVisualData.GetColor(entry.rarityType);

            // Returning the new running offset lets a caller pass it straight into the next slot's
            // Set.
            return yPos + GetHeight(includeHrHeight);
        }
    }
}

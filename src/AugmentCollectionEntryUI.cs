/*
 * Shows one augment as a rarity-coloured pip, a localized name label and a button, all reflecting
 * whether the augment is locked. Set records the upgrade data, fills the visuals and activates the
 * object. Clear hides and disables the entry and drops its data, so a cleared entry reports null
 * for AbilityUpgradeData.
 */
using LansaLix.Ares.SharedSOs;
using LansaLix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class AugmentCollectionEntryUI : MonoBehaviour
    {
        [SerializeField] private RarityVisualData rarityVisualData;
        [SerializeField] private Image pipIcon;
        [SerializeField] private TextMeshProUGUI label;
        [SerializeField] private Color lockedColor = Color.white;
        [SerializeField] private Color unlockedColor = Color.white;
        [SerializeField] private LocalizeStringEvent labelLocEvent;
        [SerializeField] private GameUIButton button;

        public AbilityUpgradeData AbilityUpgradeData { get; private set; }
        public GameUIButton Button => button;

        public void Clear()
        {
            pipIcon.gameObject.SetActive(false);
            // Color.clear makes the label invisible while leaving its text in place.
            label.color = Color.clear;
            button.SetState(GameUIButton.StateType.Disabled);
            AbilityUpgradeData = null;
            gameObject.SetActive(false);
        }
        public void Set(PlayerCollectionsWrapper.AugmentWrapper augmentWrapper)
        {
            AbilityUpgradeData = augmentWrapper.abilityUpgradeData;

            bool isUnlocked = !augmentWrapper.isLocked;

            // The pip always takes the rarity colour, but it is only shown when the augment is
            // unlocked.
            pipIcon.color = rarityVisualData.GetColor(AbilityUpgradeData.Rarity);
            pipIcon.gameObject.SetActive(isUnlocked);
            label.color = isUnlocked ? unlockedColor : lockedColor;
            // The name key is looked up in the string table resolved for StatusEffectData's type,
            // not in one for AbilityUpgradeData.
            labelLocEvent.StringReference = new LocalizedString(
                LocalizationSystemHelper.GetStringTableName(typeof(StatusEffectData)),
                AbilityUpgradeData.NameKey
            );

            // A locked augment keeps its label in the locked colour and gets a disabled button.
            button.SetState(isUnlocked ? GameUIButton.StateType.Enabled : GameUIButton.StateType.Disabled, false);

            gameObject.SetActive(true);
        }
    }
}

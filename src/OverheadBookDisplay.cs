/*
 * Fills an overhead card for a stage with a banner, a localized title and description, and, when a
 * stage mutator is given, its title, description, icon and currency reward. Initialize must run
 * first so both sprite helpers have the asset and event databases. Set then starts the sprite
 * loads, and Update copies each helper's loaded sprite into its Image every frame. Clear releases
 * the helpers, blanks the text and marks the card unset.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.SharedSOs.WorldGen;

using LansaLix.EcsEventSystem;

using static LansaLix.LocalizationSystem;
using static LansaLix.LocalizationSystem.State;

using LansaLix.SharedDataLoader;

using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class OverheadBookDisplay : OverheadComponent
    {
        [SerializeField]
        private RectTransform rt;

        [SerializeField]
        private Image banner;
        [SerializeField]
        private LocalizeStringEvent titleLabelLocEvent;
        [SerializeField]
        private LocalizeStringEvent descriptionLabelLocEvent;
        [SerializeField]
        private LocalizeStringEvent mutatorTitleLabelLocEvent;
        [SerializeField]
        private LocalizeStringEvent mutatorLabelLocEvent;
        [SerializeField]
        private Image mutatorIcon;

        [SerializeField]
        private TextMeshProUGUI currencyRewardLabel;
        [SerializeField]
        private LocalizeStringEvent currencyRewardLabelLocEvent;
        [SerializeField]
        private RectTransform currencyRewardRt;
        [SerializeField]
        [AssertNotNull]
        private CurrencyVisualData currencyVisualData;
        [SerializeField]
        private Image currencyRewardIcon;

        [SerializeField]
        private GameObject mutatorOnlyArea;

        private readonly AddressableSpriteHelper bannerSpriteHelper = new AddressableSpriteHelper();

        private readonly AddressableSpriteHelper mutatorSpriteHelper = new AddressableSpriteHelper();

        /// <summary>
        /// True after Set and false after Clear, so callers can tell whether the card currently has
        /// content.
        /// </summary>
        public bool IsSet { get; private set; }

        public override float ComponentHeight
        {
            get
            {
                return this.rt.rect.height;
            }
        }

        private void Update()
        {
            // Runs every frame to push finished loads into the Images. Until a load completes, the
            // banner keeps the null that Set or Clear gave it.
            this.bannerSpriteHelper.Update(banner, null, 1f, false, 1f, false);

            this.mutatorSpriteHelper.Update(this.mutatorIcon, null, 1f, false, 1f, false);
        }

        public void Initialize(ClientAssetDB setClientAssetDb, EventDB setEventDb)
        {
            this.bannerSpriteHelper.Initialize(setClientAssetDb, setEventDb);

            this.mutatorSpriteHelper.Initialize(setClientAssetDb, setEventDb);
        }

        public override void Clear()
        {
            this.bannerSpriteHelper.Clear();

            this.mutatorSpriteHelper.Clear();

            this.banner.sprite = null;

            this.titleLabelLocEvent.SetEmptyTextOverride(true);

            this.descriptionLabelLocEvent.SetEmptyTextOverride(true);

            this.mutatorLabelLocEvent.SetEmptyTextOverride(true);

            this.mutatorIcon.gameObject.SetActive(false);

            this.IsSet = false;
        }

        public void Set(EntityHandle entityHandle, Stage stageData, StageMutatorData stageMutatorData, CurrencyType currencyRewardType, RunType runType, IReadonly localizationRo, Ares.WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            // Nulls the old banner first, so a stage with no banner address shows nothing instead
            // of the previous stage's art.
            this.banner.sprite = null;

            if (!string.IsNullOrEmpty(stageData.AssetAddressBanner))
            {
                this.bannerSpriteHelper.StartSpriteLoad(entityHandle, stageData.AssetAddressBanner);
            }

            LocalizationHelper.SetLocalization(this.titleLabelLocEvent, stageData.NameKey, stageData.GetType());

            LocalizationHelper.SetLocalization(this.descriptionLabelLocEvent, stageData.DescriptionKey, stageData.GetType());

            // Mutator fields are blanked and hidden before the null check, so a stage without a
            // mutator never keeps the last one's text or icon.
            this.mutatorIcon.gameObject.SetActive(false);

            this.mutatorTitleLabelLocEvent.SetEmptyTextOverride(true);

            this.mutatorLabelLocEvent.SetEmptyTextOverride(true);

            if (stageMutatorData != null)
            {
                LocalizationHelper.SetLocalization(this.mutatorTitleLabelLocEvent, stageMutatorData.HelperData.NameKey, stageMutatorData.HelperData.GetType());

                // The localization state goes in first and this context second, so the
                // description's placeholders can be filled from the entity, world state and asset
                // library.
                GenericLocalizationContext context = new GenericLocalizationContext(entityHandle, DamagePreviewType.StageMutator, worldStateRo, assetLibrary);
                LocalizationHelper.SetLocalization(this.mutatorLabelLocEvent, stageMutatorData.HelperData.DescriptionKey, stageMutatorData.HelperData.GetType());
                LocalizationHelper.AddArgument(this.mutatorLabelLocEvent, localizationRo, false);
                LocalizationHelper.AddArgument(this.mutatorLabelLocEvent, context, true);

                this.mutatorSpriteHelper.StartSpriteLoad(entityHandle, stageMutatorData.HelperData.AssetAddressIcon);

                Color currencyColor = this.currencyVisualData.GetCurrencyColor(currencyRewardType);

                // Gold rewards use GlyphsGainedOnSelection, and every other currency uses
                // RunCurrencyGainedOnSelection.
                int reward = currencyRewardType == CurrencyType.Gold ? stageMutatorData.GlyphsGainedOnSelection : stageMutatorData.RunCurrencyGainedOnSelection;

                // ToHtmlStringRGB gives six hex digits without a leading hash, so pure red becomes
                // FF0000 for the string's color variable.
                LocalizationHelper.SetStringVariable(this.currencyRewardLabelLocEvent, "color", ColorUtility.ToHtmlStringRGB(currencyColor));

                LocalizationHelper.SetIntVariable(this.currencyRewardLabelLocEvent, "reward", reward);

                // The width is rounded up to a whole unit from the label's preferred width, so
                // 37.2 becomes 38, and the height stays the same.
                this.currencyRewardRt.sizeDelta = new Vector2(Mathf.Ceil(this.currencyRewardLabel.preferredWidth), this.currencyRewardRt.sizeDelta.y);

                // If the currency has no visual entry, the icon keeps whatever sprite it had
                // before.
                if (this.currencyVisualData.TryGetCurrencyVisualEntry(currencyRewardType, out CurrencyVisualEntry visualEntry))
                {
                    this.currencyRewardIcon.sprite = visualEntry.Sprite32;
                }
            }

            // The mutator-only area needs both a mutator and a Ranked run. Any other run type
            // hides it even though the mutator text was filled.
            this.mutatorOnlyArea.SetActive(stageMutatorData != null && runType == RunType.Ranked);

            this.IsSet = true;
        }
    }
}

/*
 * Shows a villain's banner and name, plus either its description or a challenge-buff panel. Set
 * starts sprite loads through two AddressableSpriteHelper instances, and Update drives both
 * helpers every frame with their target images. Initialize hands both helpers the asset and event
 * databases. With a challenge buff, the panel replaces the villain description and the display
 * uses the full height; otherwise it uses the shorter height.
 */
namespace LansaLix
{
    using Ares;
    using Ares.SharedSOs;
    using EcsEventSystem;
    using static LansaLix.LocalizationSystem.State;
    using UnityEngine;
    using UnityEngine.Localization.Components;
    using UnityEngine.UI;

    /// <summary>
    /// Overhead display for villain covering their portrait and name/title
    /// </summary>
    public sealed class OverheadVillainDisplay : OverheadComponent
    {
        public bool IsSet
        {
            get;
            private set;
        }

        public override float ComponentHeight => this.rt.rect.height;

        [SerializeField]
        private RectTransform rt;

        [SerializeField]
        private RectTransform innerRt;

        [SerializeField]
        [Range(0, 500)]
        private float heightFull = 300;

        [SerializeField]
        [Range(0, 500)]
        private float heightShort = 200;

        [SerializeField]
        private Image bossGraphic;

        [SerializeField]
        private LocalizeStringEvent bossNameLabelLocEvent;

        [SerializeField]
        private LocalizeStringEvent bossDescriptionLocEvent;

        [SerializeField]
        private GameObject challengeBuffArea;

        [SerializeField]
        private LocalizeStringEvent challengeBuffTitleLocEvent;

        [SerializeField]
        private LocalizeStringEvent challengeBuffDescriptionLocEvent;

        [SerializeField]
        private Image challengeBuffIcon;

        private readonly AddressableSpriteHelper villainSpriteHelper = new AddressableSpriteHelper();

        private readonly AddressableSpriteHelper challengeBuffSpriteHelper = new AddressableSpriteHelper();

        /// <summary>
        /// Runs every frame for both helpers, whether or not a load was started.
        /// </summary>
        private void Update()
        {
            this.villainSpriteHelper.Update(this.bossGraphic, null, 1f, false, 1f, false);
            this.challengeBuffSpriteHelper.Update(this.challengeBuffIcon, null, 1f, false, 1f, false);
        }

        public void Initialize(ClientAssetDB setClientAssetDb, EventDB setEventDb)
        {
            this.villainSpriteHelper.Initialize(setClientAssetDb, setEventDb);
            this.challengeBuffSpriteHelper.Initialize(setClientAssetDb, setEventDb);
        }

        public override void Clear()
        {
            this.villainSpriteHelper.Clear();
            this.challengeBuffSpriteHelper.Clear();
            this.bossGraphic.gameObject.SetActive(false);
            this.challengeBuffIcon.gameObject.SetActive(false);
            this.IsSet = false;
        }

        public void Set(EntityHandle playerEntHandle, VillainData setVillainData, StatusEffectData setChallengeBuffData, IReadonly localizationRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            // The banner image is hidden as the new load starts; nothing in this class turns it
            // back on.
            this.bossGraphic.gameObject.SetActive(false);
            this.villainSpriteHelper.StartSpriteLoad(playerEntHandle, setVillainData.AssetAddressBanner);

            LocalizationHelper.SetLocalization(this.bossNameLabelLocEvent, setVillainData.NameKey, setVillainData.GetType(), true);

            this.challengeBuffIcon.gameObject.SetActive(false);
            // Defaults to full height, and only the no-buff branch switches to heightShort; with
            // the serialized defaults that is 300 versus 200.
            float objHeight = this.heightFull;

            if (setChallengeBuffData != null)
            {
                this.challengeBuffArea.SetActive(true);
                this.bossDescriptionLocEvent.gameObject.SetActive(false);
                this.challengeBuffSpriteHelper.StartSpriteLoad(playerEntHandle, setChallengeBuffData.AssetAddressIcon);

                // Buff strings are localized against HelperData's type, while villain strings use
                // the villain data's runtime type.
                LocalizationHelper.SetLocalization(this.challengeBuffTitleLocEvent, setChallengeBuffData.NameKey, typeof(HelperData), true);
                LocalizationHelper.SetLocalization(this.challengeBuffDescriptionLocEvent, setChallengeBuffData.DescriptionKey, typeof(HelperData), true);

                // The description receives two arguments in this order: the localization state,
                // then a context built from the buff.
                LocalizationHelper.AddArgument(this.challengeBuffDescriptionLocEvent, localizationRo, false);

                StatusEffectDataLocalizationContext context = new StatusEffectDataLocalizationContext();
                // The player handle is passed twice, as both owner and source for the buff's text
                // context.
                context.Init(setChallengeBuffData, playerEntHandle, playerEntHandle, worldStateRo, assetLibrary);
                LocalizationHelper.AddArgument(this.challengeBuffDescriptionLocEvent, context, true);
            }
            else
            {
                this.challengeBuffArea.SetActive(false);
                this.bossDescriptionLocEvent.gameObject.SetActive(true);
                LocalizationHelper.SetLocalization(this.bossDescriptionLocEvent, setVillainData.DescriptionKey, setVillainData.GetType(), true);
                objHeight = this.heightShort;
            }

            // The outer and inner rects get the same height, and the inner rect is moved down by
            // that height, for example to -300 when a buff is shown.
            this.rt.sizeDelta = new Vector2(this.rt.sizeDelta.x, objHeight);
            this.innerRt.sizeDelta = new Vector2(this.innerRt.sizeDelta.x, objHeight);
            this.innerRt.anchoredPosition = new Vector2(0, -objHeight);
            this.IsSet = true;
        }
    }
}

/*
 * Fills an overhead card for a class choice with the localized class name and icon, plus the name,
 * description and icon of its trinket. Initialize must run before Set so both sprite helpers can
 * load, and Update copies the loaded sprites into the two Images every frame. Clear only blanks
 * the three labels and marks the card unset.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;

using LansaLix.EcsEventSystem;


using LansaLix.SharedDataLoader;

using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class OverheadClassSelectDisplay : OverheadComponent
    {
        [SerializeField]
        private RectTransform rt;
        [SerializeField]
        private LocalizeStringEvent classnameLabelLocEvent;
        [SerializeField]
        private LocalizeStringEvent trinketTitleLabelLocEvent;
        [SerializeField]
        private LocalizeStringEvent trinketDescriptionLabelLocEvent;
        [SerializeField]
        private Image classIcon;
        [SerializeField]
        private Image trinketIcon;

        private readonly AddressableSpriteHelper classIconSpriteHelper = new AddressableSpriteHelper();

        private readonly AddressableSpriteHelper trinketIconSpriteHelper = new AddressableSpriteHelper();

        /// <summary>
        /// One context is reused by every Set call. Init overwrites it before it is attached to the
        /// description, so the description reads the latest trinket.
        /// </summary>
        private readonly TrinketDataLocalizationContext trinketDataLocalizationContext = new TrinketDataLocalizationContext();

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
            // Pushes finished sprite loads into the class and trinket Images each frame.
            this.classIconSpriteHelper.Update(this.classIcon, null, 1f, false, 1f, false);

            this.trinketIconSpriteHelper.Update(this.trinketIcon, null, 1f, false, 1f, false);
        }

        public void Initialize(ClientAssetDB setClientAssetDb, EventDB setEventDb)
        {
            this.classIconSpriteHelper.Initialize(setClientAssetDb, setEventDb);

            this.trinketIconSpriteHelper.Initialize(setClientAssetDb, setEventDb);
        }

        public override void Clear()
        {
            this.classnameLabelLocEvent.SetEmptyTextOverride(true);

            this.trinketTitleLabelLocEvent.SetEmptyTextOverride(true);

            this.trinketDescriptionLabelLocEvent.SetEmptyTextOverride(true);

            this.IsSet = false;
        }

        public void Set(EntityHandle entityHandle, CharacterClassData characterClassData, TrinketData trinketData, LocalizationSystem.State.IReadonly localizationRo, Ares.WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            // Runs first so the context already holds this trinket, entity and world state when it
            // is added as a localization argument below.
            this.trinketDataLocalizationContext.Init(entityHandle, trinketData, DamagePreviewType.TrinketData, worldStateRo, assetLibrary);

            LocalizationHelper.SetLocalization(this.classnameLabelLocEvent, characterClassData.NameKey, characterClassData.GetType());

            // The class icon load takes only the address, while the trinket load also passes the
            // entity handle.
            this.classIconSpriteHelper.StartSpriteLoad(characterClassData.AssetAddressIcon32);

            LocalizationHelper.SetLocalization(this.trinketTitleLabelLocEvent, trinketData.NameKey, trinketData.GetType());

            LocalizationHelper.SetLocalization(this.trinketDescriptionLabelLocEvent, trinketData.DescriptionKey, trinketData.GetType());

            // The localization state is added before the trinket context, and the description's
            // variables are resolved from these two arguments.
            LocalizationHelper.AddArgument(this.trinketDescriptionLabelLocEvent, localizationRo, false);

            LocalizationHelper.AddArgument(this.trinketDescriptionLabelLocEvent, this.trinketDataLocalizationContext, true);

            this.trinketIconSpriteHelper.StartSpriteLoad(entityHandle, trinketData.AssetAddressIcon64);

            this.IsSet = true;
        }
    }
}

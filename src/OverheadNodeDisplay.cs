/*
 * Fills an overhead card for a map node with a localized title, plain rewards text and an icon
 * loaded by address. Initialize must run before Set so the sprite helper has its databases, and
 * Update copies the loaded sprite into the icon each frame.
 */
using LansaLix.Ares;

using LansaLix.EcsEventSystem;

using static LansaLix.LocalizationSystem;
using static LansaLix.LocalizationSystem.State;

using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class OverheadNodeDisplay : OverheadComponent
    {
        [SerializeField]
        private RectTransform rt;

        [SerializeField]
        private LocalizeStringEvent titleLabelLocEvent;
        [SerializeField]
        private TextMeshProUGUI rewardsLabel;
        [SerializeField]
        private Image nodeIcon;

        [SerializeField]
        private LocalizedString multipleRewardsFormat;

        private readonly AddressableSpriteHelper addressableSpriteHelper = new AddressableSpriteHelper();

        public override float ComponentHeight
        {
            get
            {
                return this.rt.rect.height;
            }
        }

        /// <summary>
        /// Set does not use this format itself; it is only exposed for other code.
        /// </summary>
        public LocalizedString MultipleRewardsFormat
        {
            get
            {
                return this.multipleRewardsFormat;
            }
        }

        public bool IsSet { get; private set; }

        private void Update()
        {
            this.addressableSpriteHelper.Update(this.nodeIcon, null, 1f, false, 1f, false);
        }

        public void Initialize(ClientAssetDB setClientAssetDb, EventDB setEventDb)
        {
            this.addressableSpriteHelper.Initialize(setClientAssetDb, setEventDb);
        }

        public override void Clear()
        {
            this.addressableSpriteHelper.Clear();

            // Only the sprite helper and the flag are reset, so the title and rewards text stay
            // until the next Set.
            this.IsSet = false;
        }

        public void Set(EntityHandle entHandle, string titleKey, string description, string assetAddressIcon, IReadonly localizationRo)
        {
            LocalizationHelper.SetLocalization(this.titleLabelLocEvent, titleKey, localizationRo);

            // The description is written exactly as given, with no localization lookup.
            this.rewardsLabel.SetText(description, true);

            // An empty or null address skips the load entirely.
            if (!string.IsNullOrEmpty(assetAddressIcon))
            {
                this.addressableSpriteHelper.StartSpriteLoad(entHandle, assetAddressIcon);
            }

            this.IsSet = true;
        }
    }
}

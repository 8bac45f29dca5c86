/*
 * Shows a localized title, a description and an icon that loads asynchronously, and hides itself
 * when cleared. Initialize must run first to give the sprite helper its asset database and event
 * database. Set then writes the localization keys, hides the icon and starts a load, which Update
 * hands to the helper each frame together with the icon image. Each label and the icon are
 * optional, and null references are skipped. Clear blanks the labels, drops the sprite and
 * deactivates the object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization.Components;
using LansaLix.Ares;

namespace LansaLix
{
    public class TitleDescriptionIconDisplay : MonoBehaviour
    {
        readonly AddressableSpriteHelper addressableSpriteHelper = new AddressableSpriteHelper();

        [SerializeField] LocalizeStringEvent titleLabelLocEvent;
        [SerializeField] LocalizeStringEvent descriptionLabelLocEvent;
        [SerializeField] Image icon;

        public void Initialize(ClientAssetDB setClientAssetDb, EcsEventSystem.EventDB setEventDb)
        {
            addressableSpriteHelper.Initialize(setClientAssetDb, setEventDb);
        }

        public void Set(EntityHandle entityHandle, string titleKey, string descriptionKey, string iconAssetAddress,
                        LocalizationSystem.State.IReadonly localizationRo)
        {
            Log.Assert(LogGroups.UI, localizationRo != null);
            // Without localization nothing is set, and the object keeps its current active state.
            if (localizationRo == null)
            {
                return;
            }

            if (titleLabelLocEvent != null)
            {
                LocalizationHelper.SetLocalization(titleLabelLocEvent, titleKey, localizationRo);
            }

            if (descriptionLabelLocEvent != null)
            {
                LocalizationHelper.SetLocalization(descriptionLabelLocEvent, descriptionKey, localizationRo);
            }

            if (icon != null)
            {
                // Hidden here; making it visible again is left to the sprite helper, which Update
                // feeds the image each frame.
                icon.gameObject.SetActive(false);
                addressableSpriteHelper.StartSpriteLoad(entityHandle, iconAssetAddress);
            }

            gameObject.SetActive(true);
        }

        public void SetMutatorLocalization(EntityHandle playerEntityHandle, LocalizationSystem.State.IReadonly localizationRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            if (descriptionLabelLocEvent != null)
            {
                // Builds a context with the stage mutator preview type and a null third value,
                // then adds both the localization state and that context as arguments, to the
                // description label only.
                GenericLocalizationContext localizationContext =
                    new GenericLocalizationContext(playerEntityHandle, DamagePreviewType.StageMutator, null, assetLibrary);

                LocalizationHelper.AddArgument(descriptionLabelLocEvent, localizationRo);
                LocalizationHelper.AddArgument(descriptionLabelLocEvent, localizationContext, true);
            }
        }

        public void Clear()
        {
            if (icon != null)
            {
                icon.sprite = null;
            }

            if (titleLabelLocEvent != null)
            {
                titleLabelLocEvent.SetEmptyTextOverride(true);
            }

            if (descriptionLabelLocEvent != null)
            {
                descriptionLabelLocEvent.SetEmptyTextOverride(true);
            }

            addressableSpriteHelper.Clear();
            gameObject.SetActive(false);
        }

        void Update()
        {
            // Polls the helper only while an icon image exists; Set likewise starts no load
            // without one, so a display without an icon never loads a sprite.
            if (icon != null)
            {
                addressableSpriteHelper.Update(icon);
            }
        }
    }
}

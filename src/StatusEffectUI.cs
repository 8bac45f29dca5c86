/*
 * Drives one icon slot that can show a status effect, a stage mutator or a totem aura. Each of the
 * three setters records the owner, source and instance handles, stores its own data, and nulls the
 * other two data properties, so at most one is set at a time. The icon sprite is loaded by address
 * through a helper that Update polls every frame. The backing sprite and glow depend on whether
 * counter backing is used and whether the count is exactly 1. Pointer and gamepad navigation
 * signals aimed at this slot's button are reported to listeners through OnSelfHovered and
 * OnSelfUnhovered.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using Sprite = UnityEngine.Sprite;
using WorldHandle = LansaLix.Ares.WorldHandle;


namespace LansaLix
{
    public sealed class StatusEffectUI : MonoBehaviour
    {
        public EntityHandle OwnerEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle SourceEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public WorldHandle.Handle<WorldHandle.StatusEffect> InstanceHandle { get; private set; } = WorldHandle.Handle<WorldHandle.StatusEffect>.Invalid;
        public Vector3 Position => rt.position;

        public StatusEffectData StatusEffectData { get; private set; }
        public StageMutatorData StageMutatorData { get; private set; }
        public TotemAuraData TotemAuraData { get; private set; }
        public GameUIButton Button => hoverButton;

        [SerializeField] private RectTransform rt;
        [SerializeField] private Image imageObject;
        [SerializeField] private Image backingImageObject;
        [SerializeField] private Image backingGlowImage;
        [SerializeField] private LocalizeStringEvent textObjectLocEvent;
        [SerializeField] private GameUIButton hoverButton;

        [SerializeField] private Sprite originalBacking;
		[SerializeField] private Sprite counterBacking;
        [SerializeField] private Sprite counterBackingHighlight;
        [SerializeField] private Sprite counterGlow;
        [SerializeField] private Sprite defaultGlow;

        /// <summary>
        /// Lower bound and rate handed to GlowHelper.GetAlpha each frame while the glow pulses.
        /// </summary>
        [Range(0f,1f)]
        [SerializeField] private float glowAlphaMin;

        [Range(0f, 1f)]
        [SerializeField] private float glowAlphaRate = 1.0f;

        [SerializeField] private LocalizedString countStringLoc = new LocalizedString();
        [SerializeField] private LocalizedString progressStringLoc = new LocalizedString();

        /// <summary>
        /// Started by the Set methods and polled in Update, which applies the loaded sprite to
        /// imageObject when it is ready.
        /// </summary>
        private readonly AddressableSpriteHelper addressableSpriteHelper = new AddressableSpriteHelper();

        public Action<StatusEffectUI> OnSelfHovered;
        public Action OnSelfUnhovered;

        /// <summary>
        /// While true, Update rewrites the glow alpha every frame, so a fixed alpha set elsewhere
        /// is overwritten on the next frame.
        /// </summary>
        private bool isGlowing;


        private void Update()
        {
            // The sprite load must be polled each frame even when no glow is active, or a started
            // icon would never appear.
            UpdateAssetLoad();
            if(isGlowing)
            {
                SetGlowAlpha(GlowHelper.GetAlpha(glowAlphaMin, glowAlphaRate, 1f));
            }
        }

        public void UpdateAssetLoad()
        {
            addressableSpriteHelper.Update(imageObject, imageObject.gameObject, fallback: null);
        }

        public void Initialize(ClientAssetDB setClientAssetDb, LansaLix.EcsEventSystem.EventDB setEventDb)
        {
            addressableSpriteHelper.Initialize(setClientAssetDb, setEventDb);
            // Slots start with their text blanked until a Set call provides a count or progress
            // value.
            ClearText();
        }

        public void ResetDisplay()
        {
            OwnerEntityHandle = EntityHandle.InvalidEntity;
            SourceEntityHandle = EntityHandle.InvalidEntity;
            InstanceHandle = WorldHandle.Handle<WorldHandle.StatusEffect>.Invalid;
            StatusEffectData = null;
            StageMutatorData = null;
            TotemAuraData = null;
            imageObject.gameObject.SetActive(false);
            ToggleGlow(false, defaultGlow);
            backingImageObject.sprite = originalBacking;
        }

        public void ClearText()
        {
            textObjectLocEvent.SetEmptyTextOverride(true);
        }

        public void SetText(int count)
        {
            LocalizationHelper.SetIntVariable(countStringLoc, "count", count);
            textObjectLocEvent.StringReference = countStringLoc;
        }

        public void SetText(int numerator, int denominator)
        {
            LocalizationHelper.SetIntVariable(progressStringLoc, "numerator", numerator);
            LocalizationHelper.SetIntVariable(progressStringLoc, "denominator", denominator);
            textObjectLocEvent.StringReference = progressStringLoc;
        }

        public bool GetIsDisplaySet()
        {
            // Returns true only for status effects: stage mutators and totem auras leave
            // StatusEffectData null, so they report false even with valid handles.
            return OwnerEntityHandle.IsValid && SourceEntityHandle.IsValid && StatusEffectData != null;
        }

        public void SetStatusEffect(EntityHandle setOwnerUnitHandle, EntityHandle setSourceUnitHandle, WorldHandle.Handle<WorldHandle.StatusEffect> setInstanceHandle, StatusEffectData setStatusEffectData, int setCount, int? setNumerator, int? setDenominator)
        {
            Log.Assert(LogGroups.UI, setOwnerUnitHandle.IsValid, "StatusEffectUI expects owner unit handle to be valid.");
            Log.Assert(LogGroups.UI, (setCount > 0), "StatusEffectUI expects count to be at least 1.");

            // Stackable effects show their count unless the count is 1 and the effect hides the
            // numeral at one stack. A count of 3 shows "3"; a count of 1 with
            // HideNumeralWhenOneStackCount shows nothing; non-stackable effects never show a
            // count.
            if (setStatusEffectData.IsStackable && (setCount != 1 || !setStatusEffectData.HideNumeralWhenOneStackCount))
            {
                SetText(setCount);
            }
            else
            {
                ClearText();
            }

            OwnerEntityHandle = setOwnerUnitHandle;
            SourceEntityHandle = setSourceUnitHandle;
            InstanceHandle = setInstanceHandle;
            StatusEffectData = setStatusEffectData;
            TotemAuraData = null;
            StageMutatorData = null;

            // The icon object is shown but fully transparent until the addressable load completes.
            imageObject.color = Color.clear;
            imageObject.gameObject.SetActive(true);
            addressableSpriteHelper.StartSpriteLoad(setOwnerUnitHandle, setStatusEffectData.AssetAddressIcon);

            SetBackingEffects(setStatusEffectData.UseCounterBacking, setCount);

            // Progress text replaces any count text set above, and the glow is switched off with
            // its alpha at zero; it is used only when both numerator and denominator are given.
            if (setNumerator != null && setDenominator != null)
            {
                isGlowing = false;
                SetGlowAlpha(0f);
                SetText(setNumerator.Value, setDenominator.Value);
            }
        }

        public void SetStageMutatorData(ScreenAssetOwnerId screenAssetOwnerId, EntityHandle setOwnerUnitHandle, StageMutatorData setStageMutatorData)
        {
            // The slot's own owner also becomes its source, and the sprite load is keyed by the
            // screen asset owner id rather than by an entity.
            ClearText();
            OwnerEntityHandle = setOwnerUnitHandle;
            SourceEntityHandle = setOwnerUnitHandle;
            InstanceHandle = WorldHandle.Handle<WorldHandle.StatusEffect>.Invalid;
            StageMutatorData = setStageMutatorData;
            StatusEffectData = null;
            TotemAuraData = null;

            imageObject.gameObject.SetActive(false);
            addressableSpriteHelper.StartSpriteLoad(screenAssetOwnerId, setStageMutatorData.HelperData.AssetAddressIcon);

            SetBackingEffects(false, 0);
        }

        public void SetTotemAura(EntityHandle setAttachedTotemHandle, EntityHandle setSourceUnitHandle, TotemAuraData setTotemAuraData)
        {
            Log.Assert(LogGroups.UI, setAttachedTotemHandle.IsValid, "StatusEffectUI expects attached totem handle to be valid.");
            Log.Assert(LogGroups.UI, setSourceUnitHandle.IsValid, "StatusEffectUI expects source unit handle to be valid.");
            ClearText();
            OwnerEntityHandle = setAttachedTotemHandle;
            SourceEntityHandle = setSourceUnitHandle;
            InstanceHandle = WorldHandle.Handle<WorldHandle.StatusEffect>.Invalid;
            TotemAuraData = setTotemAuraData;
            StatusEffectData = null;
            StageMutatorData = null;
            imageObject.gameObject.SetActive(false);

            addressableSpriteHelper.StartSpriteLoad(setAttachedTotemHandle, setTotemAuraData.AssetAddressIcon);

            // The count is passed as 0, so a totem aura with counter backing gets the plain
            // counter backing with its glow object hidden, never the highlight.
            SetBackingEffects(setTotemAuraData.UseCounterBacking, 0);
        }

        private void SetBackingEffects(bool useCounterBacking, int setCount)
        {
            // With counter backing, a count of exactly 1 gets the highlight backing and a visible
            // counterGlow; any other count gets the plain counter backing with the glow object
            // hidden. Without it, the default backing and glow sprites are used and the glow alpha
            // is held at zero.
            if (useCounterBacking)
            {
                ToggleGlow(setCount == 1, counterGlow);
                backingImageObject.sprite = (setCount == 1) ? counterBackingHighlight : counterBacking;
            }
            else
            {
                isGlowing = false;
                SetGlowAlpha(0f);
                backingGlowImage.sprite = defaultGlow;
                backingImageObject.sprite = originalBacking;
            }
        }

        private void SetGlowAlpha(float alpha)
        {
            // Color is a struct, so the alpha is changed on a copy that is then written back to
            // the image.
            var glowColor = backingGlowImage.color;
            glowColor.a = alpha;
            backingGlowImage.color = glowColor;
        }

        private void ToggleGlow(bool setGlow, Sprite backingImage)
        {
            backingGlowImage.gameObject.SetActive(setGlow);
            isGlowing = true;
            backingGlowImage.sprite = backingImage;
        }

        public void ToggleRaycasting(bool setRaycast)
        {
            imageObject.raycastTarget = setRaycast;
        }


        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            // Signals for any other UI component are left for the other slots.
            if (hoverButton.IsGameUIComponent(inputSignal.GameUI) == false)
                return false;
            
            switch (inputSignal.InputName)
            {
                case GameInputName.PointerEnter:
                    OnSelfHovered?.Invoke(this);
                    return true;

                case GameInputName.PointerExit:
                    OnSelfUnhovered?.Invoke();
                    return true;

                case GameInputName.NavEnter:
                    OnSelfHovered?.Invoke(this);
                    // Gamepad focus shows the glow object with whatever glow sprite the slot
                    // already has, in addition to raising the hover.
                    ToggleGlow(true, backingGlowImage.sprite);
                    return true;

                case GameInputName.NavExit:
                    ToggleGlow(false, backingGlowImage.sprite);
                    OnSelfUnhovered?.Invoke();
                    return false;
            }

            return false;
        }
    }
}

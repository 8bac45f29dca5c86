/*
 * Runs a character customization screen in which four top buttons switch between preset, skin,
 * hair and decal panels, and the choices made in those panels are pushed into a character preview.
 * Initialize must run first: it stores the asset library and global data, wires the button and
 * panel callbacks, and opens the presets panel. Each frame, Update polls the panels for changed
 * colors or decals and forwards them to the preview as overrides. Picking a preset copies its
 * skin, hair, tints and decals into the panels. ApplyScreenInput passes each input along a fixed
 * priority chain, and GetVerifyHash folds the current selections into one integer.
 */
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class CharacterCustomizationScreenVisual : BaseScreenVisual
    {
        public const string SceneName = "CharacterCustomization";
        public const string ResourceName = "CharacterCustomizationScreenVisual";

        /// <summary>
        /// The four tabs of the screen. NavigateTopBar cycles them in this same sequence and wraps
        /// around, but it spells out each neighbour case by case rather than deriving it from these
        /// values.
        /// </summary>
        public enum PanelType
        {
            Presets,
            Skin,
            Hair,
            Decals
        }

        [Serializable]
        public sealed class PanelLocalizationEntry
        {
            [SerializeField]
            private PanelType panelType;
            [SerializeField]
            private LocalizedString panelLocString;

            public PanelType PanelType => panelType;
            public LocalizedString LocString => panelLocString;
        }

        /// <summary>
        /// Raised from ApplyScreenInput with null-conditional invokes, so any of these may be left
        /// unassigned.
        /// </summary>
        public Action OnXButtonSelected;
        public Action OnNameChangeButtonSelected;
        public Action OnConfirmButtonSelected;


        [SerializeField]
        private GameUIButton xButton;
        [SerializeField]
        private GameUIButton nameChangeButton;
        [SerializeField]
        private GameUIButton confirmButton;
        [SerializeField]
        private CharacterPreviewUI characterPreview;
        [SerializeField]
        private TMPro.TextMeshProUGUI playerDisplayNameLabel;

        [Header("Navigation")]
        [SerializeField]
        private InventoryItemUI presetsButton;
        [SerializeField]
        private InventoryItemUI skinButton;
        [SerializeField]
        private InventoryItemUI hairButton;
        [SerializeField]
        private InventoryItemUI decalsButton;
        [SerializeField]
        private CharacterPresetsPanel presetsPanel;
        [SerializeField]
        private CharacterSkinPanel skinPanel;
        [SerializeField]
        private CharacterHairPanel hairPanel; 
        [SerializeField]
        private CharacterDecalsPanel decalsPanel;
        [SerializeField]
        private RectTransform backgroundSelectionRt;
        [SerializeField]
        private RectTransform foregroundSelectionRt;
        [SerializeField]
        private LocalizeStringEvent foregroundSelectionLocEvent;
        [SerializeField]
        private List<PanelLocalizationEntry> panelLocalizationEntries = new List<PanelLocalizationEntry>();
        /// <summary>
        /// Added to the active button's local y when placing the background marker. For example, a
        /// button at (120, 40) with an offset of -10 puts the marker at (120, 30).
        /// </summary>
        [SerializeField]
        [Range(-100f, 100f)]
        private float backgroundSelectionOffset;
        [SerializeField]
        [Range(-100f, 100f)]
        private float foregroundSelectionOffset;

        [Header("Top Level Button States")]
        [SerializeField]
        private Sprite topLevelButtonDefaultSprite;
        [SerializeField]
        private SpriteState topLevelButtonDefaultSpriteState;
        [SerializeField]
        private Sprite topLevelButtonActiveSprite;
        [SerializeField]
        private SpriteState topLevelButtonActiveSpriteState;
        /// <summary>
        /// Icon tints used by SetTopButton: the active tab's icon gets activeNavColor and the other
        /// three get this one.
        /// </summary>
        [SerializeField]
        private Color inactiveNavColor = Color.white;
        [SerializeField]
        private Color activeNavColor = Color.white;

        /// <summary>
        /// May be null. It is read only in OnPresetSelected, to fall back to default tints when a
        /// preset carries none.
        /// </summary>
        private GlobalGameData globalGameData;
        /// <summary>
        /// Null until Initialize runs. While it is null, Update skips decal syncing and
        /// OnPresetSelected returns without changing anything.
        /// </summary>
        private AssetLibrary assetLibrary;

        /// <summary>
        /// Starts as Presets, the enum's zero value, before SetPanel ever runs.
        /// FirstGamepadSelectable, NavigateTopBar and ApplyScreenInput all branch on it.
        /// </summary>
        private PanelType currentPanel;
        private const float uiContextSelectionDeadzone = 0.25f;

        public override string GetResourceName() => ResourceName;

        /// <summary>
        /// Hands gamepad focus to the first selectable of whichever panel is open. Null is returned
        /// only for a value outside the four panels.
        /// </summary>
        public override Selectable FirstGamepadSelectable
        {
            get
            {
                switch (currentPanel)
                {
                    case PanelType.Decals:
                        return decalsPanel.FirstGamepadSelectable;
                    case PanelType.Hair:
                        return hairPanel.FirstGamepadSelectable;
                    case PanelType.Presets:
                        return presetsPanel.FirstGamepadSelectable;
                    case PanelType.Skin:
                        return skinPanel.FirstGamepadSelectable;
                    default:
                        return null;
                }
            }
        }

        public CharacterPreviewUI CharacterPreview => characterPreview;

        /// <summary>
        /// Direct read access to the internal controls. The cancel accessor returns the x button.
        /// </summary>
        public GameUIButton Autoplay_CancelButton => xButton;
        public GameUIButton Autoplay_ConfirmButton => confirmButton;
        public InventoryItemUI Autoplay_PresetsButton => presetsButton;
        public InventoryItemUI Autoplay_SkinButton => skinButton;
        public InventoryItemUI Autoplay_HairButton => hairButton;
        public InventoryItemUI Autoplay_DecalsButton => decalsButton;
        public CharacterPresetsPanel Autoplay_PresetsPanel => presetsPanel;
        public CharacterSkinPanel Autoplay_SkinPanel => skinPanel;
        public CharacterHairPanel Autoplay_HairPanel => hairPanel;
        public CharacterDecalsPanel Autoplay_DecalsPanel => decalsPanel;

        /// <summary>
        /// Polls the panels once per frame. Each Do call returns true when its panel has a value to
        /// push and hands that value back through its out parameter. Colors are converted to
        /// fixed-point before they reach the preview. The decal step needs the asset library, so it
        /// waits until Initialize has stored one.
        /// </summary>
        private void Update()
        {
            if (skinPanel.DoSkinColorUpdate(out var color))
            {
                characterPreview.SetBodyTintOverride(ColorHelper.ToFixColor3(color));
            }

            if (hairPanel.DoHairColorUpdate(out var hairColor))
            {
                characterPreview.SetHairPrimaryTintOverride(ColorHelper.ToFixColor3(hairColor));
            }

            if (hairPanel.DoAccentColorUpdate(out var accentColor))
            {
                characterPreview.SetHairSecondaryTintOverride(ColorHelper.ToFixColor3(accentColor));
            }

            if (assetLibrary != null)
            {
                if (decalsPanel.DoUpdate())
                {
                    // A fresh list is built from the decals panel, and the helper converts it
                    // against the asset library before the preview receives it.
                    List<CharacterFaceDecalPlacement> faceDecals = GetFaceDecals();
                    CharacterFaceDecalHelper.ConvertDecalUIToPlacements(faceDecals, assetLibrary);
                    characterPreview.SetFaceDecalsOverride(faceDecals);
                }
            }
        }

        /// <summary>
        /// Each panel's callback is assigned before that panel's Initialize, so the handler is in
        /// place once the panel is set up. SetPanel opens presets before the preview is
        /// initialized, and InitializeGamepadNavigation then reapplies the current panel a second
        /// time.
        /// </summary>
        public void Initialize(EntityHandle playerEntHandle,
                               IReadOnlyList<EquipmentData> hairStyles,
                               IReadOnlyList<CharacterFaceDecalData> decalDatas,
                               ClientAssetDB setClientAssetDb,
                               EventDB setEventDb,
                               ResourceRegistrySystem.State.IReadonly setResourcesRo,
                               AssetLibrary setAssetLibrary,
                               GlobalGameData setGlobalGameData)
        {
            // Stored first because OnPresetSelected and Update depend on these fields.
            globalGameData = setGlobalGameData;
            assetLibrary = setAssetLibrary;

            InitializeTopMenuButton(presetsButton, setClientAssetDb, setEventDb, PanelType.Presets);
            InitializeTopMenuButton(skinButton, setClientAssetDb, setEventDb, PanelType.Skin);
            InitializeTopMenuButton(hairButton, setClientAssetDb, setEventDb, PanelType.Hair);
            InitializeTopMenuButton(decalsButton, setClientAssetDb, setEventDb, PanelType.Decals);

            presetsPanel.OnPresetSelected = OnPresetSelected;

            presetsPanel.Initialize(setClientAssetDb, setEventDb);
            skinPanel.Initialize();
            hairPanel.OnHairButtonSelected = OnHairButtonSelected;

            hairPanel.Initialize(playerEntHandle, hairStyles, setClientAssetDb, setEventDb);
            decalsPanel.Initialize(playerEntHandle, decalDatas, setClientAssetDb, setEventDb);

            SetPanel(PanelType.Presets);

            characterPreview.Initialize(setClientAssetDb, setEventDb, setResourcesRo, setAssetLibrary);

            InitializeGamepadNavigation();
        }

        /// <summary>
        /// Gives each top button a nav-enter callback, so moving gamepad focus onto a tab switches
        /// to it without a press. Each lambda's parameter shares its field's name, which is why the
        /// fields are written with this. SetPanel(currentPanel) then restyles the buttons and
        /// re-enters the panel that is already open.
        /// </summary>
        private void InitializeGamepadNavigation()
        {
            this.presetsButton.OnSelfNavEnter = (presetsButton) => { SetPanel(PanelType.Presets); };
            this.skinButton.OnSelfNavEnter = (skinButton) => { SetPanel(PanelType.Skin); };
            this.hairButton.OnSelfNavEnter = (hairButton) => { SetPanel(PanelType.Hair); };
            this.decalsButton.OnSelfNavEnter = (decalsButton) => { SetPanel(PanelType.Decals); };

            SetPanel(currentPanel);
        }

        /// <summary>
        /// Each lambda captures its own panelType, so selecting a button opens that button's panel.
        /// </summary>
        private void InitializeTopMenuButton(InventoryItemUI button, ClientAssetDB setClientAssetDb, EventDB setEventDb, PanelType panelType)
        {
            button.Initialize(InventoryLocation.None, setClientAssetDb, setEventDb, 1f, 0.2f);

            button.OnSelfSelected = (InventoryItemUI inventoryItemUI) =>
            {
                SetPanel(panelType);
            };
        }

        public void SetPlayerDisplayName(string playerDisplayName)
        {
            TextMeshProHelper.SetTextSafe(playerDisplayNameLabel, playerDisplayName);
        }

        /// <summary>
        /// Copies a preset into the panels in a fixed order: skin, hair, hair tints, decals. With
        /// no preset tint, the global default is used when globalGameData exists; otherwise the
        /// current value stays.
        /// </summary>
        private void OnPresetSelected(CharacterPresetWrapper presetWrapper)
        {
            if (assetLibrary == null)
            {
                return;
            }

            // Display the preset values in the UI
            if (presetWrapper.characterBodyTintRawHasValue &&
                null != presetWrapper.characterBodyTintRaw)
            {
                Color presetSkinColor = ColorHelper.ToColor(FixColor3.FromFixColor3Raw(presetWrapper.characterBodyTintRaw));
                SetSkinColor(presetSkinColor);
            }
            else if (globalGameData != null)
            {
                // Use default body tint.
                SetSkinColor(ColorHelper.ToColor(globalGameData.GetDefaultCharacterBodyTint()));
            }

            EquipmentData presetHairData = null;

            // Takes the first equipment that resolves in the asset library as hair. For example,
            // with item A that has no wrapper and item B whose equipment is boots and then hair,
            // the hair comes from B. The inner break leaves the equipment loop and the check below
            // leaves the item loop. If no hair is found, null is passed on unchanged.
            foreach (InventoryItem presetItem in presetWrapper.inventoryItems)
            {
                if (presetItem.equipmentWrapper != null)
                {
                    foreach (Ares.Networking.Equipment presetEquipment in presetItem.equipmentWrapper.equipments)
                    {
                        string equipmentDataId = presetEquipment.dataId;
                        if (assetLibrary.TryGetData(equipmentDataId, out EquipmentData data) &&
                            data.EquipmentType == EquipmentType.Hair)
                        {
                            presetHairData = data;
                            break;
                        }
                    }
                }

                if (presetHairData != null)
                {
                    break;
                }
            }

            SetHair(presetHairData);
            characterPreview.SetHairOverride(presetHairData);

            // Exactly two tints are expected: index 0 is the main hair color and index 1 the
            // accent. Any other length falls through to the defaults.
            if (presetWrapper.characterHairTintsRawHasValue &&
                presetWrapper.characterHairTintsRaw.Length == 2)
            {
                Color hairColor = ColorHelper.ToColor(FixColor3.FromFixColor3Raw(presetWrapper.characterHairTintsRaw[0]));
                Color accentColor = ColorHelper.ToColor(FixColor3.FromFixColor3Raw(presetWrapper.characterHairTintsRaw[1]));
                SetHairMainColor(hairColor);
                SetHairAccentColor(accentColor);
            }
            else if (globalGameData != null)
            {
                // Use default hair tints.
                SetHairMainColor(ColorHelper.ToColor(globalGameData.GetDefaultCharacterPrimaryHairTint()));
                SetHairAccentColor(ColorHelper.ToColor(globalGameData.GetDefaultCharacterSecondaryHairTint()));
            }

            if (presetWrapper.characterFaceDecalsRawHasValue &&
                presetWrapper.characterFaceDecalsRaw.Length > 0 &&
                assetLibrary != null)
            {
                // Sized to the raw count, since every raw decal becomes one placement.
                List<CharacterFaceDecalPlacement> characterFaceDecalPlacements = new List<CharacterFaceDecalPlacement>(presetWrapper.characterFaceDecalsRaw.Length);
                foreach (CharacterFaceDecalRaw faceDecalRaw in presetWrapper.characterFaceDecalsRaw)
                {
                    characterFaceDecalPlacements.Add(CharacterFaceDecalPlacement.FromCharacterFaceDecalRaw(faceDecalRaw));
                }

                // Runs the reverse of the conversion Update uses, turning placements into UI form
                // before the decals panel receives them.
                CharacterFaceDecalHelper.ConvertDecalPlacementsToUI(characterFaceDecalPlacements, assetLibrary);
                SetFaceDecals(characterFaceDecalPlacements, assetLibrary);
            }
            else if (assetLibrary != null)
            {
                // An empty list replaces any decals left from an earlier preset.
                SetFaceDecals(Array.Empty<CharacterFaceDecalPlacement>(), assetLibrary);
            }
        }

        /// <summary>
        /// Exactly one panel object is left active. All four buttons are restyled, and only then is
        /// currentPanel recorded. EnterPanel receives the confirm button and runs on every call,
        /// even when the panel was already open.
        /// </summary>
        private void SetPanel(PanelType panelType)
        {
            presetsPanel.gameObject.SetActive(panelType == PanelType.Presets);
            skinPanel.gameObject.SetActive(panelType == PanelType.Skin);
            hairPanel.gameObject.SetActive(panelType == PanelType.Hair);
            decalsPanel.gameObject.SetActive(panelType == PanelType.Decals);

            SetTopButton(presetsButton, panelType, PanelType.Presets);
            SetTopButton(skinButton, panelType, PanelType.Skin);
            SetTopButton(hairButton, panelType, PanelType.Hair);
            SetTopButton(decalsButton, panelType, PanelType.Decals);

            currentPanel = panelType;

            switch (currentPanel)
            {
                case PanelType.Skin:
                    { 
                        skinPanel.EnterPanel(confirmButton); 
                    }
                    break;
                case PanelType.Decals:
                    {
                        decalsPanel.EnterPanel(confirmButton);
                    }
                    break;
                case PanelType.Hair:
                    { 
                        hairPanel.EnterPanel(confirmButton); 
                    }
                    break;
                case PanelType.Presets:
                    {
                        presetsPanel.EnterPanel(confirmButton); 
                    }
                    break;
            }
        }

        /// <summary>
        /// Swaps the sprite, sprite state and icon tint to match whether this button's panel is
        /// open. Only the active button moves the two selection markers and sets their label. If no
        /// localization entry matches, the label keeps its previous string.
        /// </summary>
        private void SetTopButton(InventoryItemUI button, PanelType currentPanelType, PanelType goalPanelType)
        {
            bool isActivePanel = currentPanelType == goalPanelType;

            button.GetGameUIButton().Button.image.sprite = (isActivePanel) ? topLevelButtonActiveSprite : topLevelButtonDefaultSprite;
            button.GetGameUIButton().Button.spriteState = (isActivePanel) ? topLevelButtonActiveSpriteState : topLevelButtonDefaultSpriteState;
            button.GetIcon().color = isActivePanel ? activeNavColor : inactiveNavColor;

            if (isActivePanel)
            {
                Vector3 buttonPos = button.transform.localPosition;
                // Built from x and y only, so the markers' local z becomes 0.
                backgroundSelectionRt.localPosition = new Vector3(buttonPos.x, buttonPos.y + backgroundSelectionOffset);
                foregroundSelectionRt.localPosition = new Vector3(buttonPos.x, buttonPos.y + foregroundSelectionOffset);

                // Set the localized string
                foreach (PanelLocalizationEntry panelLocalization in panelLocalizationEntries)
                {
                    if (panelLocalization.PanelType == goalPanelType)
                    {
                        foregroundSelectionLocEvent.StringReference = panelLocalization.LocString;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Advances the hash with skin, main hair, accent hair, hair guid and then decals, in that
        /// order. Changing the order or any one value changes the result. No hair contributes an
        /// empty string, and decals come from GetFaceDecals, so slots without decal data are left
        /// out.
        /// </summary>
        public int GetVerifyHash()
        {
            VerifyHash verifyHash = new VerifyHash(null);

            verifyHash.AdvanceStruct(ColorHelper.ToFixColor3(GetSkinColor()));
            verifyHash.AdvanceStruct(ColorHelper.ToFixColor3(GetHairMainColor()));
            verifyHash.AdvanceStruct(ColorHelper.ToFixColor3(GetHairAccentColor()));
            verifyHash.Advance(GetHair()?.Guid ?? string.Empty);
            verifyHash.AdvanceList(GetFaceDecals());

            return verifyHash.hash;
        }

        /// <summary>
        /// These getters and setters pass straight through to the skin and hair panels. They hold
        /// no state of their own.
        /// </summary>
        public Color GetSkinColor() => skinPanel.GetSkinColor();
        public void SetSkinColor(Color color) => skinPanel.SetSkinColor(color);

        public Color GetHairMainColor() => hairPanel.GetHairMainColor();
        public void SetHairMainColor(Color color) => hairPanel.SetHairMainColor(color);

        public Color GetHairAccentColor() => hairPanel.GetHairAccentColor();
        public void SetHairAccentColor(Color color) => hairPanel.SetHairAccentColor(color);

        public EquipmentData GetHair() => hairPanel.GetHair();
        public void SetHair(EquipmentData equipmentData) => hairPanel.SetHair(equipmentData);
        /// <summary>
        /// The as cast yields null when the item is not EquipmentData, and that null then goes to
        /// both the hair panel and the preview.
        /// </summary>
        private void OnHairButtonSelected(InventoryItemUI hairButton)
        {
            EquipmentData hairEquipmentData = hairButton.ItemData as EquipmentData;
            SetHair(hairEquipmentData);
            characterPreview.SetHairOverride(hairEquipmentData);
        }

        /// <summary>
        /// Builds a new list on every call, skipping decal settings that have no decal data. The
        /// float size, rotation and scale are converted to Fix, and the color to FixColor3. Update
        /// and GetVerifyHash both call this method.
        /// </summary>
        public List<CharacterFaceDecalPlacement> GetFaceDecals()
        {
            List<CharacterFaceDecalPlacement> currentDecalPlacements = new List<CharacterFaceDecalPlacement>();
            IReadOnlyList<CharacterDecalsPanel.DecalSetting> currentDecalSettings = decalsPanel.GetFaceDecals();

            foreach (CharacterDecalsPanel.DecalSetting decalSetting in currentDecalSettings)
            {
                if (decalSetting.decalData == null)
                {
                    continue;
                }
                string decalDataGuid = decalSetting.decalData.Guid;
                FixVec2 decalSize = new FixVec2(decalSetting.width.ToFix(), decalSetting.height.ToFix());
                Fix decalRotation = decalSetting.rotation.ToFix();
                Fix decalScale = decalSetting.scale.ToFix();
                FixColor3 decalColor = ColorHelper.ToFixColor3(decalSetting.color);
                bool decalIsMirrored = decalSetting.isMirrored;
                int decalSortIndex = decalSetting.sortIndex;
                CharacterFaceDecalPlacement decalPlacement = new CharacterFaceDecalPlacement(decalDataGuid, decalSize, decalRotation, decalScale, decalColor, decalIsMirrored, decalSortIndex);
                currentDecalPlacements.Add(decalPlacement);
            }

            return currentDecalPlacements;
        }
        /// <summary>
        /// The assetLibrary parameter shadows the field, so callers choose which library is used.
        /// </summary>
        public void SetFaceDecals(IReadOnlyList<CharacterFaceDecalPlacement> currentDecalPlacements, AssetLibrary assetLibrary)
        {
            decalsPanel.SetFaceDecals(currentDecalPlacements, assetLibrary);
        }

        /// <summary>
        /// Shows or hides the close and name buttons. ApplyScreenInput checks their activeSelf, so
        /// hiding them also disables the Y shortcut and the Escape/B shortcut.
        /// </summary>
        public void SetIsInHub(bool isInHub)
        {
            xButton.gameObject.SetActive(isInHub);
            nameChangeButton.gameObject.SetActive(isInHub);
        }

        public override void SetVisible(bool visible)
        {
            base.SetVisible(visible);

            characterPreview.SetVisible(visible);
        }

        /// <summary>
        /// Moves gamepad focus to the neighbouring tab and wraps at both ends. For example, from
        /// Decals going right reaches Presets, and from Presets going left reaches Decals. It does
        /// not call SetPanel itself.
        /// </summary>
        private void NavigateTopBar(bool isIncreasingSelection)
        {
            Selectable nextSelectable = null;

            switch (currentPanel)
            {
                case PanelType.Presets:
                    {
                        nextSelectable = isIncreasingSelection ? skinButton.GetGameUIButton().GetSelectable() : decalsButton.GetGameUIButton().GetSelectable();
                    }
                    break;
                case PanelType.Skin:
                    {
                        nextSelectable = isIncreasingSelection ? hairButton.GetGameUIButton().GetSelectable() : presetsButton.GetGameUIButton().GetSelectable();
                    }
                    break;
                case PanelType.Hair:
                    {
                        nextSelectable = isIncreasingSelection ? decalsButton.GetGameUIButton().GetSelectable() : skinButton.GetGameUIButton().GetSelectable();
                    }
                    break;
                case PanelType.Decals:
                    {
                        nextSelectable = isIncreasingSelection ? presetsButton.GetGameUIButton().GetSelectable() : hairButton.GetGameUIButton().GetSelectable();
                    }
                    break;
            }
               
            if (nextSelectable != null)
            {
                NavigationHelper.SetNavigationSelectable(nextSelectable);
            }
        }

        /// <summary>
        /// Handles one input and stops at the first handler that consumes it. The order is shoulder
        /// buttons, top buttons, the open panel, the preview, name change, confirm, then close. The
        /// shoulder buttons are always consumed.
        /// </summary>
        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            if (inputSignal.InputName == GameInputName.LBGeneric)
            {
                NavigateTopBar(isIncreasingSelection: false);
                return true;
            }
            if (inputSignal.InputName == GameInputName.RBGeneric)
            {
                NavigateTopBar(isIncreasingSelection: true);
                return true;
            }

            // top level navigation
            if (presetsButton.ApplyScreenInput(inputSignal))
            {
                return true;
            }
            if (skinButton.ApplyScreenInput(inputSignal))
            {
                return true;
            }
            if (hairButton.ApplyScreenInput(inputSignal))
            {
                return true;
            }
            if (decalsButton.ApplyScreenInput(inputSignal))
            {
                return true;
            }

            // Only the open panel is offered the input. Hidden panels never see it.
            switch (currentPanel)
            {
                case PanelType.Presets:
                    {
                        if (presetsPanel.ApplyScreenInput(inputSignal))
                        {
                            return true;
                        }
                    }
                    break;
                case PanelType.Skin:
                    {
                        if (skinPanel.ApplyScreenInput(inputSignal))
                        {
                            return true;
                        }
                    }
                    break;
                case PanelType.Hair:
                    {
                        if (hairPanel.ApplyScreenInput(inputSignal))
                        {
                            return true;
                        }
                    }
                    break;
                case PanelType.Decals:
                    {
                        if (decalsPanel.ApplyScreenInput(inputSignal))
                        {
                            return true;
                        }
                    }
                    break;
            }

            if (characterPreview.ApplyScreenInput(inputSignal))
            {
                return true;
            }

            if (nameChangeButton.gameObject.activeSelf)
            {
                // Fires on the button's own trigger or on a Y press this frame.
                if (nameChangeButton.TryTrigger(inputSignal) || inputSignal.GetDidPressThisFrame(GameInputName.YGeneric))
                {
                    OnNameChangeButtonSelected?.Invoke();
                    return true;
                }
            }

            if (confirmButton.TryTrigger(inputSignal))
            {
                OnConfirmButtonSelected?.Invoke();
                return true;
            }

            if (xButton.gameObject.activeSelf)
            {
                // Escape and B act as close only while the x button is visible. The TryTrigger
                // check below is not gated by visibility.
                if ((inputSignal.InputName == GameInputName.EscapeScreen || inputSignal.InputName == GameInputName.BGeneric))
                {
                    OnXButtonSelected?.Invoke();
                    return true;
                }
            }

            if (xButton.TryTrigger(inputSignal))
            {
                OnXButtonSelected?.Invoke();
                return true;
            }

            // False tells the caller that nothing on this screen consumed the input.
            return false;
        }
    }
}

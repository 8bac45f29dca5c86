/*
 * Drives a face-decal editor with a fixed row of slots, one per nav button, each backed by a
 * DecalSetting that holds a design, tint, two position values, rotation, scale, mirroring and a
 * 1-based sort index. Initialize must run first: it builds the settings list and wires the nav
 * buttons, design buttons, sliders and text fields. SetFaceDecals loads stored placements into the
 * slots, and OnDecalNavButtonSelected copies the chosen slot into the sliders and colour area.
 * DoUpdate then copies the widgets back into that slot and refreshes the text fields and nav
 * buttons only when a hash of every setting changes or a refresh is forced. GetFaceDecals hands
 * back the live settings list, and UpdateGamepadNavigation rebuilds gamepad links whenever the set
 * of visible controls changes.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace LansaLix {
    /// <summary>
    /// Index i in decalNavButtons, decalSettings and the nav buttons' own slot index all refer to
    /// the same slot, so code that reorders one list must reorder the other state to match, as
    /// MoveCurrentDecal does.
    /// </summary>
    public sealed class CharacterDecalsPanel : MonoBehaviour {
        /// <summary>
        /// Maps a stored value range onto integer slider units: the slider runs from realMin to
        /// realMax times uiMultipler, and DoUpdate divides by it again. With realMin 0, realMax 1
        /// and uiMultipler 100, the slider spans 0..100, and a slider value of 50 is stored as 0.5.
        /// </summary>
        [Serializable]
        public sealed class SliderInfo {
            public float realMin;
            public float realMax;
            public float uiMultipler;
        }
        
        /// <summary>
        /// Editable state of one slot. It implements IVerifyHash so DoUpdate can detect any change
        /// across all slots with a single combined value.
        /// </summary>
        public sealed class DecalSetting : IVerifyHash {
            /// <summary>
            /// SetFaceDecals treats a placement SortIndex of this value as unset and falls back to
            /// the placement's list position.
            /// </summary>
            public const int UnsetSortIndex = 0;
            
            public CharacterFaceDecalData decalData;
            public Color color = Color.white;
            /// <summary>
            /// Despite the names, width and height hold the X and Y of the placement's
            /// NormalizedPosition, as Set shows.
            /// </summary>
            public float width = 0.5f;
            public float height = 0.5f;
            public float rotation;
            public float scale = 1.0f;
            /// <summary>
            /// Nothing in this panel's widgets changes isMirrored; it only carries through from
            /// Set.
            /// </summary>
            public bool isMirrored;
            /// <summary>
            /// Kept equal to the slot's list index plus one: Initialize assigns i+1, and
            /// MoveCurrentDecal rewrites it on each swap.
            /// </summary>
            public int sortIndex;
            
            /// <summary>
            /// Feeds every field into the given hash and returns its running value. The four floats
            /// are packed into a FixColor4 only as a four-value container, and the bool is hashed
            /// as 1 or 0.
            /// </summary>
            public int GetVerifyHash(VerifyHash hash) {
                hash.Advance(this.decalData?.Guid);
                hash.AdvanceStruct(this.color.ToFixColor3());
                hash.AdvanceStruct(new FixColor4(this.width, this.height, this.rotation, this.scale));
                hash.Advance(this.isMirrored ? 1 : 0);
                hash.Advance(this.sortIndex);
                return hash.hash;
            }
            
            /// <summary>
            /// Copies a stored placement into this slot, with NormalizedPosition X going to width
            /// and Y going to height. The design is passed separately, so it may be null when the
            /// placement's DataId did not resolve.
            /// </summary>
            public void Set(CharacterFaceDecalPlacement decalInfo, CharacterFaceDecalData setDecalData) {
                this.decalData = setDecalData;
                this.color = decalInfo.DecalTint.ToColor();
                this.width = decalInfo.NormalizedPosition.X.ToFloat();
                this.height = decalInfo.NormalizedPosition.Y.ToFloat();
                this.rotation = decalInfo.RotationInDegrees.ToFloat();
                this.scale = decalInfo.NormalizedScale.ToFloat();
                this.isMirrored = decalInfo.IsMirrored;
                this.sortIndex = decalInfo.SortIndex;
            }

            public override string ToString()
            {
                // Uses an empty name when no design is set, so the output still has all eight
                // dash-separated parts.
                return $"{this.decalData?.NameKey ?? string.Empty}-{this.color}-{this.width}-{this.height}-{this.rotation}-{this.scale}-{this.isMirrored}-{this.sortIndex}";
            }
        }

        /// <summary>
        /// The number of entries here fixes how many decal slots exist.
        /// </summary>
        [SerializeField] private List<DecalNavButton> decalNavButtons = new List<DecalNavButton> ();
        [SerializeField] private ColorPreviewArea colorPreviewArea;
        [SerializeField] private Sprite defaultButtonSprite;
        [SerializeField] private SpriteState defaultButtonSpriteState;
        [SerializeField] private Sprite activeButtonSprite;
        [SerializeField] private SpriteState activeButtonSpriteState;
        
        [Header("Decal Buttons")]
        [SerializeField] private List<InventoryItemUI> decalDesignButtons = new List<InventoryItemUI>();
        
        [Header("Sliders")]
        [SerializeField] private GameUISlider widthSlider;
        [SerializeField] private InputFieldContainer widthInputField;
        [SerializeField] private SliderInfo widthSliderInfo = new SliderInfo();
        [SerializeField] private GameUISlider heightSlider;
        [SerializeField] private InputFieldContainer heightInputField;
        [SerializeField] private SliderInfo heightSliderInfo = new SliderInfo();
        [SerializeField] private GameUISlider scaleSlider;
        [SerializeField] private InputFieldContainer scaleInputField;
        [SerializeField] private SliderInfo scaleSliderInfo = new SliderInfo();
        [SerializeField] private GameUISlider rotationSlider;
        [SerializeField] private InputFieldContainer rotationInputField;
        [SerializeField] private SliderInfo rotationSliderInfo = new SliderInfo();
        [SerializeField] private GameObject rotationSliderContainer;
        
        [SerializeField] private ScrollRect scrollRect;
        
        /// <summary>
        /// Design button currently drawn with the active sprite. It is null when no design button
        /// matches the slot's design.
        /// </summary>
        private InventoryItemUI activeDecalButton;
        private readonly List<DecalSetting> decalSettings = new();
        
        /// <summary>
        /// Stays at -1 until a slot is selected, and DoUpdate does nothing until then.
        /// </summary>
        private int currentNavIndex = -1;
        /// <summary>
        /// Hash of all settings at the last refresh. DoUpdate compares against it to decide whether
        /// to rewrite the text fields and nav buttons.
        /// </summary>
        private int lastDecalHash = -1;
        /// <summary>
        /// Set after a selection or a load. It makes the next DoUpdate refresh even when the hash
        /// is unchanged, and it lets OnDecalNavButtonSelected reapply the slot that is already
        /// current.
        /// </summary>
        private bool forceUpdate;
        /// <summary>
        /// Last seen visibility of the rotation slider container. Gamepad navigation is rebuilt
        /// only when this flips.
        /// </summary>
        private bool isRotationSliderActive;

        public Selectable FirstGamepadSelectable {
            get {
                // Returns null when there are no nav buttons, rather than indexing an empty list.
                if (this.decalNavButtons.Count > 0) {
                    return this.decalNavButtons[0].Autoplay_MainButton.GetSelectable();
                }
                return null;
            }
        }

        public IReadOnlyList<DecalNavButton> Autoplay_DecalNavButtons
        {
            get
            {
                // Returns the serialized list itself through a read-only interface, so callers see
                // later changes.
                return this.decalNavButtons;
            }
        }

        public IReadOnlyList<InventoryItemUI> Autoplay_DecalDesignButtons
        {
            get
            {
                return this.decalDesignButtons;
            }
        }

        public ColorPreviewArea Autoplay_ColorPreviewArea
        {
            get
            {
                return this.colorPreviewArea;
            }
        }

        public InputFieldContainer Autoplay_WidthInputField
        {
            get
            {
                return this.widthInputField;
            }
        }

        public InputFieldContainer Autoplay_HeightInputField
        {
            get
            {
                return this.heightInputField;
            }
        }

        public InputFieldContainer Autoplay_ScaleInputField
        {
            get
            {
                return this.scaleInputField;
            }
        }

        public InputFieldContainer Autoplay_RotationInputField
        {
            get
            {
                return this.rotationInputField;
            }
        }

        /// <summary>
        /// Appends one setting per nav button with sortIndex i+1, so four nav buttons give slots 1
        /// to 4. The list must hold at least one design button, because entry 0 is indexed directly
        /// below.
        /// </summary>
        public void Initialize(EntityHandle playerEntHandle,
                               IReadOnlyList<CharacterFaceDecalData> decalDatas,
                               ClientAssetDB setClientAssetDb,
                               EventDB setEventDb) {
            for (int i = 0; i < this.decalNavButtons.Count; i++) {
                this.decalSettings.Add(new DecalSetting {
                    sortIndex = i+1
                });
                // Each nav button is told its own index and the total count.
                this.decalNavButtons[i].Initialize(playerEntHandle, setClientAssetDb, setEventDb, i, this.decalNavButtons.Count);
                this.decalNavButtons[i].OnMainButtonSelected = this.OnDecalNavButtonSelected;
                // A nav button's move request arrives as a delta and swaps its decal with a
                // neighbouring slot.
                this.decalNavButtons[i].OnNavButtonSelected = this.MoveCurrentDecal;
            }
            
            // The four sliders are set up the same way, each with its own range and a text handler
            // that writes back into that slider.
            this.colorPreviewArea.Initialize();
            
            // initialize sliders 
            this.InitializeSlider(this.widthSlider.Slider, 
                                  this.widthInputField,
                                  this.widthSliderInfo, 
                                  this.OnWidthFieldChanged);
            
            this.InitializeSlider(this.heightSlider.Slider, 
                                  this.heightInputField,
                                  this.heightSliderInfo, 
                                  this.OnHeightFieldChanged);
            
            this.InitializeSlider(this.scaleSlider.Slider, 
                                  this.scaleInputField,
                                  this.scaleSliderInfo, 
                                  this.OnScaleFieldChanged);
            
            this.InitializeSlider(this.rotationSlider.Slider, 
                                  this.rotationInputField,
                                  this.rotationSliderInfo, 
                                  this.OnRotationFieldChanged);
            
            // initialize decals buttons 
            foreach (var decalButton in this.decalDesignButtons) {
                decalButton.Initialize(InventoryLocation.None, setClientAssetDb, setEventDb);
                decalButton.ResetItem();
                // Choosing a design assigns it to the currently selected slot, so a slot must
                // already be selected when this fires.
                decalButton.OnSelfSelected = ui => this.SetDecalDataForActiveSelection(ui.DecalData);
                decalButton.OnSelfNavEnter = this.OnDecalButtonNavEnter;
                // Every design button is hidden first. The loop below then reveals only the none
                // slot and one button per decal data.
                decalButton.gameObject.SetActive(false);
            }
            
            this.decalDesignButtons[0].gameObject.SetActive(true);
            
            // Set the none slot to be active
            this.decalDesignButtons[0].SetButtonState(true);

            // Data i goes to button i+1. With 3 datas and 5 buttons, buttons 1 to 3 appear and
            // button 4 stays hidden; with 10 datas and 5 buttons, only the first 4 datas are used.
            for (int i = 0; i < decalDatas.Count && i+1 < this.decalDesignButtons.Count; i++) {
                var button = this.decalDesignButtons[i+1];
                button.SetDecal(playerEntHandle, decalDatas[i]);
                button.gameObject.SetActive(true);
            }
            
            // Runs after activation because navigation only links buttons that are active and
            // enabled.
            this.UpdateGamepadNavigation();
        }

        /// <summary>
        /// Rounds the scaled range to whole slider units; realMin 0.104 with multiplier 100 gives a
        /// minimum of 10. Removing the old listeners first keeps repeated setup from stacking
        /// handlers, and a virtual keyboard submit goes through the same handler as typing.
        /// </summary>
        private void InitializeSlider(Slider slider, 
                                      InputFieldContainer inputFieldContainer, 
                                      SliderInfo info,
                                      UnityEngine.Events.UnityAction<string> onValueChange) {
            slider.minValue = Mathf.RoundToInt(info.realMin * info.uiMultipler);
            slider.maxValue = Mathf.RoundToInt(info.realMax * info.uiMultipler);

            inputFieldContainer.OnValueChanged.RemoveAllListeners();
            inputFieldContainer.OnValueChanged.AddListener(onValueChange);
            inputFieldContainer.OnVirtualKeyboardSubmit = val => onValueChange?.Invoke(val);
        }

        /// <summary>
        /// Returns true only on calls that refreshed the text fields and nav buttons. Every call
        /// writes the current widget values into the selected slot, so the widgets must already
        /// hold that slot's values; OnDecalNavButtonSelected makes sure of this.
        /// </summary>
        public bool DoUpdate() {
            if (this.currentNavIndex == -1) {
                return false;
            }

            var decalConfig = this.decalSettings[this.currentNavIndex];
            
            colorPreviewArea.DoUpdate(out Color newColor);
            
            {
                decalConfig.decalData = this.activeDecalButton != null ? this.activeDecalButton.DecalData : null;
                decalConfig.color = newColor;
                // Converts slider units back to stored values; a width slider at 75 with
                // multiplier 100 stores 0.75.
                decalConfig.width = this.widthSlider.Slider.value / this.widthSliderInfo.uiMultipler;
                decalConfig.height = this.heightSlider.Slider.value / this.heightSliderInfo.uiMultipler;
                decalConfig.rotation = this.rotationSlider.Slider.value / this.rotationSliderInfo.uiMultipler;
                decalConfig.scale = this.scaleSlider.Slider.value / this.scaleSliderInfo.uiMultipler;
                // Rotation is offered only when the slot has a design. The container's visibility
                // changes the slider navigation grid, so navigation is rebuilt when it flips.
                this.rotationSliderContainer.SetActive(decalConfig.decalData != null);
                var newRotationState = this.rotationSliderContainer.activeSelf;
                if (newRotationState != this.isRotationSliderActive) {
                    this.isRotationSliderActive = newRotationState;
                    this.UpdateGamepadNavigation();
                }
            }
            
            // The hash covers every slot in list order, so a swap by MoveCurrentDecal changes it
            // as well as any value edit.
            var changeHash = new VerifyHash(null);
            foreach (var setting in this.decalSettings) {
                changeHash.Advance(setting);
            }
            
            var curHash = changeHash.hash;
            if (this.lastDecalHash != curHash || this.forceUpdate) {
                // Text fields show slider units, not stored values, rounded to whole numbers by
                // the "0" format.
                this.widthInputField.Text = this.widthSlider.Slider.value.ToString("0");
                this.heightInputField.Text = this.heightSlider.Slider.value.ToString("0");
                this.scaleInputField.Text = this.scaleSlider.Slider.value.ToString("0");
                this.rotationInputField.Text = this.rotationSlider.Slider.value.ToString("0");
                for (int i = 0; i < this.decalNavButtons.Count; i++) {
                    // Guards against a nav button that has no matching setting, which would show
                    // as an empty slot.
                    var data = i < this.decalSettings.Count ? this.decalSettings[i] : null;
                    var decalData = data?.decalData ?? null;
                    this.decalNavButtons[i].Set(decalData, i == this.currentNavIndex);
                }

                this.forceUpdate = false;
                this.lastDecalHash = curHash;
                return true;
            }
            return false;            
        }

        /// <summary>
        /// Only decalData is cleared beforehand. A slot that no placement targets keeps its
        /// previous tint, position, rotation and scale, but with no design.
        /// </summary>
        public void SetFaceDecals(IReadOnlyList<CharacterFaceDecalPlacement> currentDecalPlacements, 
                                  SharedDataLoader.AssetLibrary assetLibrary) {
            // Clear them all
            foreach (var decalSetting in this.decalSettings) {
                decalSetting.decalData = null;
            }

            for (int i = 0; i < currentDecalPlacements.Count; i++) {
                var curDecalPlacement = currentDecalPlacements[i];
                // Sort index is 1-based, but not validated for both sides being identical.
                int navIndex = curDecalPlacement.SortIndex;
                // A SortIndex of 0 falls back to list position, and any other value is turned into
                // a 0-based index. Placements [{SortIndex 3}, {SortIndex 0}] fill slots 2 and 1,
                // and indices outside both lists are dropped.
                if (navIndex == 0) {
                    navIndex = i;
                }
                else {
                    navIndex--;
                }
                
                if (navIndex >= 0 && navIndex < this.decalSettings.Count && navIndex < this.decalNavButtons.Count){
                    var decalSetting = this.decalSettings[navIndex];

                    var dataId = curDecalPlacement.DataId;
                    CharacterFaceDecalData data = null;
                    // An empty or unknown DataId still applies the placement's values, but leaves
                    // the slot with a null design.
                    if (!String.IsNullOrEmpty(dataId) && assetLibrary.TryGetData(dataId, out CharacterFaceDecalData setData)) {
                        data = setData;
                    }
                    decalSetting.Set(curDecalPlacement, data);
                }
            }
            
            // Forcing first makes the selection of slot 0 reload the widgets even if slot 0 is
            // already current.
            this.forceUpdate = true;
            this.OnDecalNavButtonSelected(0);
        }

        /// <summary>
        /// Returns the live list in slot order. DoUpdate keeps changing its entries in place.
        /// </summary>
        public IReadOnlyList<DecalSetting> GetFaceDecals() {
            return this.decalSettings;
        }

        /// <summary>
        /// Restores the default sprite on the previous button, then marks the first design button
        /// whose DecalData equals the given data. currentNavIndex must be a valid slot, because it
        /// is indexed at the end.
        /// </summary>
        private void SetDecalDataForActiveSelection(CharacterFaceDecalData setDecalData) {
            if (this.activeDecalButton != null) {
                var activeSelectable = this.activeDecalButton.GetGameUIButton().Button;
                activeSelectable.image.sprite = this.defaultButtonSprite;
                activeSelectable.spriteState = this.defaultButtonSpriteState;
            }
            
            this.activeDecalButton = null;

            foreach (var decalButton in this.decalDesignButtons) {
                if (decalButton.DecalData == setDecalData) {
                    this.activeDecalButton = decalButton;
                    var newSelectable = this.activeDecalButton.GetGameUIButton().Button;
                    newSelectable.image.sprite = this.activeButtonSprite;
                    newSelectable.spriteState = this.activeButtonSpriteState;
                    break;
                }
            }

            this.decalNavButtons[this.currentNavIndex].Set(setDecalData, true);
        }

        /// <summary>
        /// Ignores a repeat selection unless a refresh is forced. The index is stored before
        /// SetDecalDataForActiveSelection runs, because that method writes to the nav button at
        /// currentNavIndex.
        /// </summary>
        private void OnDecalNavButtonSelected(int navIndex) {
            if (!this.forceUpdate && this.currentNavIndex == navIndex) {
                return;
            }

            this.currentNavIndex = navIndex;
            var decalConfig = this.decalSettings[this.currentNavIndex];

            this.colorPreviewArea.SetColor(decalConfig.color);
            // Stored values are scaled to slider units before DoUpdate reads them back; a width of
            // 0.5 with multiplier 100 puts the slider at 50.
            this.widthSlider.Slider.value = decalConfig.width * this.widthSliderInfo.uiMultipler;
            this.heightSlider.Slider.value = decalConfig.height * this.heightSliderInfo.uiMultipler;
            this.scaleSlider.Slider.value = decalConfig.scale * this.scaleSliderInfo.uiMultipler;
            this.rotationSlider.Slider.value = decalConfig.rotation * this.rotationSliderInfo.uiMultipler;

            this.SetDecalDataForActiveSelection(decalConfig.decalData);
            
            // Makes the next DoUpdate rewrite the text fields and nav buttons for the new slot
            // even when no value changed.
            this.forceUpdate = true;
        }
        
        /// <summary>
        /// Gamepad target below the lowest sliders. While it is null, no downward link to it is
        /// made.
        /// </summary>
        private GameUIButton cachedConfirmButton = null;
        /// <summary>
        /// Stores the confirm button before rebuilding navigation so the bottom sliders can link to
        /// it, then focuses the first nav button and selects slot 0.
        /// </summary>
        public void EnterPanel(GameUIButton confirmButton) {
            this.cachedConfirmButton = confirmButton;
            this.UpdateGamepadNavigation();
            NavigationHelper.SetNavigationSelectable(this.decalNavButtons[0].Autoplay_MainButton.GetSelectable());
            
            this.OnDecalNavButtonSelected(0);
        }

        /// <summary>
        /// Strips every non-digit, keeps at most three digits and parses the result. It returns
        /// true only when the value is inside the rounded bounds and the input was already in that
        /// clean form. Examples: "12a" gives "12" and false; "007" gives "7" and false; "" gives
        /// the minimum and false; "1234" gives "123"; "-5" gives "5", so negatives cannot be typed.
        /// </summary>
        private bool SanitizeIntegerInput(string currentText, out string outputText, float minValueFloat, float maxValueFloat, out int value) {
            outputText = CharacterDecalsPanel.numericOnlyRegex.Replace(currentText, string.Empty);

            if (outputText.Length > 3) {
                outputText = outputText[..3];
            }

            var minValue = Mathf.RoundToInt(minValueFloat);
            var maxValue = Mathf.RoundToInt(maxValueFloat);

            bool inBounds = false;
            if (int.TryParse(outputText, out value)) {
                outputText = value.ToString();
                if (value >= minValue && value <= maxValue) {
                    inBounds = true;
                }
            }
            else {
                value = minValue;
                outputText = value.ToString("0");
            }

            return inBounds && currentText == outputText;
        }

        /// <summary>
        /// On a false result the cleaned text is written back and the slider is left alone.
        /// Out-of-range digits such as "500" against a maximum of 100 stay in the field unchanged.
        /// Only clean, in-range values move the slider, and only when they differ from it.
        /// </summary>
        private void OnWidthFieldChanged(string currentText) {
            if (!this.SanitizeIntegerInput(currentText, out string outputText, this.widthSlider.Slider.minValue,
                    this.widthSlider.Slider.maxValue, out int value)) {
                this.widthInputField.Text = outputText;
                return;
            }

            if (this.widthSlider.Slider.value != value) {
                this.widthSlider.Slider.value = value;
            }
        }

        /// <summary>
        /// Same flow as the width handler, against the height slider's range.
        /// </summary>
        private void OnHeightFieldChanged(string currentText) {
            if (!this.SanitizeIntegerInput(currentText, out string outputText, this.heightSlider.Slider.minValue,
                    this.heightSlider.Slider.maxValue, out int value)) {
                this.heightInputField.Text = outputText;
                return;
            }

            if (this.heightSlider.Slider.value != value) {
                this.heightSlider.Slider.value = value;
            }
        }
        
        /// <summary>
        /// Same flow as the width handler, against the scale slider's range.
        /// </summary>
        private void OnScaleFieldChanged(string currentText) {
            if (!this.SanitizeIntegerInput(currentText, out string outputText, this.scaleSlider.Slider.minValue,
                    this.scaleSlider.Slider.maxValue, out int value)) {
                this.scaleInputField.Text = outputText;
                return;
            }

            if (this.scaleSlider.Slider.value != value) {
                this.scaleSlider.Slider.value = value;
            }
        }

        /// <summary>
        /// Same flow as the width handler, against the rotation slider's range.
        /// </summary>
        private void OnRotationFieldChanged(string currentText) {
            if (!this.SanitizeIntegerInput(currentText, out string outputText, this.rotationSlider.Slider.minValue,
                    this.rotationSlider.Slider.maxValue, out int value)) {
                this.rotationInputField.Text = outputText;
                return;
            }

            if (this.rotationSlider.Slider.value != value) {
                this.rotationSlider.Slider.value = value;
            }
        }

        /// <summary>
        /// Swaps the current slot with the one delta positions away and ignores moves past either
        /// end. Each entry's sortIndex is rewritten to its new position plus one. With current slot
        /// 1 and delta +1, the entry moved to index 2 gets sortIndex 3, and the entry moved to
        /// index 1 gets sortIndex 2.
        /// </summary>
        private void MoveCurrentDecal(int delta) {
            var navIndex = this.currentNavIndex + delta;
            if (navIndex >= this.decalSettings.Count) {
                return;
            }

            if (navIndex < 0) {
                return;
            }
            var curData = this.decalSettings[this.currentNavIndex];
            curData.sortIndex = navIndex + 1;
            
            var nextData = this.decalSettings[navIndex];
            nextData.sortIndex = this.currentNavIndex + 1;

            this.decalSettings[navIndex] = curData;
            this.decalSettings[this.currentNavIndex] = nextData;

            this.decalNavButtons[navIndex].Set(curData.decalData, true);
            this.decalNavButtons[this.currentNavIndex].Set(nextData.decalData, false);
            
            // Selection follows the moved decal to its new index, which reloads the widgets from
            // that slot.
            this.OnDecalNavButtonSelected(navIndex);
        }

        private void OnDecalButtonNavEnter(InventoryItemUI button)
        {
            // Scrolls the design list so the gamepad-focused button is visible. It does nothing
            // without a scroll rect or when the button has no RectTransform.
            if (this.scrollRect != null && button.transform is RectTransform rectTransform)
            {
                this.scrollRect.FrameElementInViewportForGamepad(rectTransform);
            }
        }

        /// <summary>
        /// Needs at least one active, enabled nav button and one active, enabled design button,
        /// because both lists are read at [^1].
        /// </summary>
        private void UpdateGamepadNavigation()
        {
            // The pooled list goes back to the pool when the method's scope ends.
            using var _ = GenericPools.GetList<GameUIButton>(out var gameUIButtons);
            
            foreach (var item in this.decalNavButtons)
            {
                if (item.gameObject.activeSelf && item.Autoplay_MainButton.State == GameUIButton.StateType.Enabled)
                {
                    gameUIButtons.Add(item.Autoplay_MainButton);
                }
            }
            
            // After the reversal, the last entry is the first usable nav button in list order,
            // which is why firstDecalButton reads [^1].
            gameUIButtons.Reverse();
            
            NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Horizontal, gameUIButtons);
            var firstDecalButton = gameUIButtons[^1];
            
            var firstColorButton = this.decalDesignButtons[0].GetGameUIButton().GetSelectable();
            // Pressing down from any nav button goes to design button 0, the none slot.
            NavigationHelper.SetNavigationOverrideForList(gameUIButtons, null, firstColorButton, null, null);
            
            gameUIButtons.Clear();
            
            foreach (var item in this.decalDesignButtons)
            {
                if (item.gameObject.activeSelf && item.GetGameUIButton().State == GameUIButton.StateType.Enabled)
                {
                    gameUIButtons.Add(item.GetGameUIButton());
                }
            }

            // Taken before the grid call changes the list, so it is the last real design button.
            var lastDesignButton = gameUIButtons[^1];

            // The design grid alternates rows of 6 and 7. The first 6 link up to the nav buttons
            // and the last row links down to the colour sliders; the grid call pads the list to
            // whole rows of 7, so GetRange always has 7 entries.
            NavigationHelper.SetGridButtonAlternatingRows(gameUIButtons, 6, 7);
            
            if (firstDecalButton != null)
            {
                NavigationHelper.SetNavigationOverrideForList(gameUIButtons.GetRange(0, 6), firstDecalButton.GetSelectable(), null, null, null);
                // The padding can end in a row of nulls; the last row that starts with a button is
                // the real last row.
                var lastRowStart = gameUIButtons.Count - 7;
                while (lastRowStart > 0 && gameUIButtons[lastRowStart] == null)
                {
                    lastRowStart -= 7;
                }
                NavigationHelper.SetNavigationOverrideForList(gameUIButtons.GetRange(lastRowStart, 7), null, this.colorPreviewArea.RSlider.GetSelectable(), null, null);
            }
            
            using var __ = GenericPools.GetList<GameUIButton>(out var gameSliders);

            // Each colour slider is paired with a decal slider. With rotation shown the pairs are
            // R/height, G/scale and B/rotation, and width is linked in separately below. Without
            // rotation the pairs are R/width, G/height and B/scale.
            var showRotation = this.rotationSliderContainer.activeSelf;

            gameSliders.Add(this.colorPreviewArea.RSlider);
            gameSliders.Add(showRotation ? this.heightSlider : this.widthSlider);
            gameSliders.Add(this.colorPreviewArea.GSlider);
            gameSliders.Add(showRotation ? this.scaleSlider : this.heightSlider);
            gameSliders.Add(this.colorPreviewArea.BSlider);
            gameSliders.Add(showRotation ? this.rotationSlider : this.scaleSlider);

            NavigationHelper.SetGridButtonNavigationRowFirst(gameSliders, 3);

            if (showRotation) {
                // With rotation shown, width sits above height and is linked to it by hand: height
                // goes up to width, and width goes down to height and left to the R slider.
                this.heightSlider.SetOverrideNavigation(this.widthSlider.GetSelectable(), null, null, null);
                this.widthSlider.SetOverrideNavigation(null, this.heightSlider.GetSelectable(), this.colorPreviewArea.RSlider.GetSelectable(), null);
            }

            if (lastDesignButton != null) {
                // Up from the R slider or the width slider returns to the last real design button.
                this.colorPreviewArea.RSlider.SetOverrideNavigation(lastDesignButton.GetSelectable(), null, null, null);
                this.widthSlider.SetOverrideNavigation(lastDesignButton.GetSelectable(), null, null, null);
            }
            
            if (this.cachedConfirmButton != null)
            {
                // Links the bottom of the slider block to the confirm button and back. The lowest
                // decal slider, rotation or scale depending on what is shown, also leads down to
                // confirm.
                this.colorPreviewArea.BSlider.SetOverrideNavigation(null, this.cachedConfirmButton.GetSelectable(), null, null);
                this.cachedConfirmButton.SetOverrideNavigation(this.colorPreviewArea.BSlider.GetSelectable(), null, null, null);
                if (showRotation) {
                    this.rotationSlider.SetOverrideNavigation(null, this.cachedConfirmButton.GetSelectable(), null, null);
                }
                else {
                    this.scaleSlider.SetOverrideNavigation(null, this.cachedConfirmButton.GetSelectable(), null, null);
                }
            }
        }

        /// <summary>
        /// Offers the signal to each control in a fixed order: nav buttons, design buttons, colour
        /// area, sliders, then text fields. The first control that consumes it ends the search, and
        /// false means no control used it.
        /// </summary>
        public bool ApplyScreenInput(InputSignal inputSignal) {
            foreach (var navButton in this.decalNavButtons) {
                var navConsumed = navButton.ApplyScreenInput(inputSignal);
                if (navConsumed) {
                    return true;
                }
            }
            
            foreach (var decalButton in this.decalDesignButtons) {
                if (decalButton.ApplyScreenInput(inputSignal)) {
                    return true;
                }
            }
            
            var consumed = this.colorPreviewArea.ApplyScreenInput(inputSignal);
            if (consumed) {
                return true;
            }
            if (this.widthSlider.ApplyScreenInput(inputSignal)) {
                return true;
            }
            if (this.heightSlider.ApplyScreenInput(inputSignal)) {
                return true;
            }
            if (this.scaleSlider.ApplyScreenInput(inputSignal)) {
                return true;
            }
            if (this.rotationSlider.ApplyScreenInput(inputSignal)) {
                return true;
            }

            if (this.widthInputField.ApplyScreenInput(inputSignal)) {
                return true;
            }
            if (this.heightInputField.ApplyScreenInput(inputSignal)) {
                return true;
            }
            if (this.scaleInputField.ApplyScreenInput(inputSignal)) {
                return true;
            }
            if (this.rotationInputField.ApplyScreenInput(inputSignal)) {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Matches any character other than the ASCII digits 0 to 9, so Replace strips everything
        /// but digits.
        /// </summary>
        private static readonly Regex numericOnlyRegex = new Regex("[^0-9]");
    }
}

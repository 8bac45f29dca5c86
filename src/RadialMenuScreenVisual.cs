/*
 * Draws the radial menu and maps input to its entries. Each entry ties a button to a screen name
 * stored as a symbol hash, and at most one entry at a time has its selected flag set by
 * SetSelectedEntry. Stick input chooses an entry by direction through RadialDisplayHelper, and
 * only enabled entries can be selected. A button trigger reports the entry's screen through
 * OnScreenSelected. An allowInputs gate, set by the screen on open and close and cleared on any
 * close or pick, blocks all input while it is off. A video helper plays the intro and outro clips.
 */
using LansaLix;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Video;
using System;
using System.Collections.Generic;
using TMPro;
using System.Linq;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using FMODUnity;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.Logging;
using LansaLix.UI;
using UnityEngine.InputSystem;

namespace LansaLix
{
    public sealed class RadialMenuScreenVisual : BaseScreenVisual
    {
        public const string ResourceName = "RadialMenuScreenVisual";

        /// <summary>
        /// The screen name is serialized as an int symbol hash and converted with
        /// SymbolHashToScreenName, which falls back to None. The selected and useAltLocString flags
        /// are runtime-only and are not saved.
        /// </summary>
        [System.Serializable]
        public sealed class RadialMenuEntry
        {
            [SerializeField] public GameUIButton button;
            [CoreSymbolEnum(typeof(ScreenName), typeof(ScreenNameExtensions))]
            [SerializeField] public int screenName;
            [SerializeField] public LocalizedString locString;
            [SerializeField] public LocalizedString altLocString;
            [NonSerialized] public bool selected;
            [NonSerialized] public bool useAltLocString;
        }

        [Header("Canvas")]
        [SerializeField] List<RadialMenuEntry> radialMenuEntries = new List<RadialMenuEntry>();

        [Header("Video")]
        [SerializeField] private VideoPlayer videoPlayer;
        [SerializeField] private CanvasGroup tweenableCanvas;
        [SerializeField] private Animation videoAnimation;
        [SerializeField] private VideoClip introVideo;
        [SerializeField] private VideoClip outroVideo;

        [SerializeField] private LocalizeStringEvent screenLocEvent;

        /// <summary>
        /// This radius is passed to GetSelectedStickInput together with the inner indicator when
        /// stick input is resolved.
        /// </summary>
        [Range(0,500)] [SerializeField] private float innerRadius = 128;

        [Header("Gamepad Navigation")]
        [SerializeField] private RectTransform innerIndicator;

        [Header("Editor-only settings")]
        [Range(0,500)][SerializeField] private float radius = 128;

        public Action OnCloseScreen;
        public Action<ScreenName> OnScreenSelected;
        readonly VideoPlayerHelper videoPlayerHelper = new VideoPlayerHelper();
        bool allowInputs = false;

        public override string GetResourceName()
        {
            return ResourceName;
        }

        /// <summary>
        /// The visual is marked hidden whenever the tweenable canvas object is inactive, and the
        /// inner indicator shows only while a gamepad is in use.
        /// </summary>
        private void Update()
        {
            if (!tweenableCanvas.gameObject.activeSelf)
            {
                SetVisible(false);
            }

            innerIndicator.gameObject.SetActive(NavigationHelper.IsUsingGamepad);
        }

        /// <summary>
        /// The canvas is activated before the video helper is initialized with it, and the
        /// selection and alt-label flags are reset.
        /// </summary>
        public void Initialize()
        {
            tweenableCanvas.gameObject.SetActive(true);
            
            videoPlayerHelper.Initialize(videoPlayer, tweenableCanvas, outroVideo);
            SetSelectedEntry(null);
            foreach(RadialMenuEntry entry in radialMenuEntries)
            {
                entry.selected = false;
                entry.useAltLocString = false;
            }
        }

        void InternalSetButtonState(RadialMenuEntry entry, bool enabled)
        {
            entry.button.SetState(enabled ? GameUIButton.StateType.Enabled : GameUIButton.StateType.Disabled);
            entry.button.Button.interactable = enabled;
        }

        /// <summary>
        /// Entries are found by screen name on each call. The party entry uses its alt label in the
        /// hub, which matches the screen's redirect from PartyDetails to PartyInvite, and it is
        /// enabled in a party or in the hub. Cosmetics, the level pass and chat all depend on the
        /// prologue.
        /// </summary>
        public void SetState(bool hasUnlockedLogbook, bool hasCompletedPrologue, bool inParty, bool inHub)
        {
            RadialMenuEntry LogbookEntry = radialMenuEntries.FirstOrDefault(e => e.screenName.SymbolHashToScreenName(ScreenName.None) == ScreenName.Logbook);
            RadialMenuEntry CosmeticEntry = radialMenuEntries.FirstOrDefault(e => e.screenName.SymbolHashToScreenName(ScreenName.None) == ScreenName.Cosmetics);
            RadialMenuEntry BattlePassEntry = radialMenuEntries.FirstOrDefault(e => e.screenName.SymbolHashToScreenName(ScreenName.None) == ScreenName.LevelPassStore);
            RadialMenuEntry PartyEntry = radialMenuEntries.FirstOrDefault(e => e.screenName.SymbolHashToScreenName(ScreenName.None) == ScreenName.PartyDetails);
            RadialMenuEntry ChatEntry = radialMenuEntries.FirstOrDefault(e => e.screenName.SymbolHashToScreenName(ScreenName.None) == ScreenName.Chat);

            PartyEntry.useAltLocString = inHub;

            InternalSetButtonState(LogbookEntry, hasUnlockedLogbook);
            InternalSetButtonState(CosmeticEntry, hasCompletedPrologue);
            InternalSetButtonState(BattlePassEntry, hasCompletedPrologue);
            InternalSetButtonState(PartyEntry, inParty || inHub);
            InternalSetButtonState(ChatEntry, hasCompletedPrologue);
        }

        public void SetAllowInputs(bool setAllowInputs)
        {
            allowInputs = setAllowInputs;
        }

        public void PlayVideo()
        {
            // The selection is cleared before the visual is shown, so the intro starts with no
            // entry highlighted.
            SetSelectedEntry(null);
            SetVisible(true);
            videoPlayerHelper.PlayVideo(introVideo, videoAnimation, "EmotePlayScreen_Intro");
        }

        public void StopVideo()
        {
            videoPlayerHelper.PlayVideo(outroVideo, videoAnimation, "EmotePlayScreen_Outro");
        }

        /// <summary>
        /// The label object's visibility is set before the early return, so it tracks the argument
        /// even when the selection does not change. A repeated selection returns early and leaves
        /// navigation alone.
        /// </summary>
        private void SetSelectedEntry(RadialMenuEntry setRadialMenuEntry)
        {
            screenLocEvent.gameObject.SetActive(setRadialMenuEntry != null);
            RadialMenuEntry curSelectedEntry = null;
            foreach(RadialMenuEntry entry in radialMenuEntries)
            {
                if(entry.selected)
                {
                    curSelectedEntry = entry;
                    break;
                }
            }
            if(setRadialMenuEntry == curSelectedEntry)
            {
                return;
            }
            foreach(RadialMenuEntry entry in radialMenuEntries)
            {
                entry.selected = (entry == setRadialMenuEntry);
                if(entry.selected)
                {
                    NavigationHelper.SetNavigationSelectable(entry.button.GetSelectable());
                    // The label shows the alt string when the entry's useAltLocString flag is set.
                    screenLocEvent.StringReference = entry.useAltLocString ? entry.altLocString : entry.locString;
                }
            }

            // Clearing the selection also clears the navigation selectable, so gamepad focus does
            // not stay on a deselected button.
            if(setRadialMenuEntry == null)
            {
                NavigationHelper.ClearNavigationSelectable();
            }
        }

        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            if (!allowInputs)
            {
                return false;
            }

            // Inputs are disabled before the close callback runs, so later signals are ignored
            // until the screen enables them again on open.
            if (inputSignal.InputName == GameInputName.RadialMenu || inputSignal.InputName == GameInputName.BGeneric)
            {
                SetAllowInputs(false);
                OnCloseScreen?.Invoke();
                return true;
            }
            else if (inputSignal.InputName == GameInputName.LeftStickGeneric || inputSignal.InputName == GameInputName.RightStickGeneric)
            {
                // A null result leaves the selection as it was, while an entry that is not enabled
                // clears it. Either way the stick signal is consumed.
                RadialMenuEntry stickSelection = RadialDisplayHelper.GetSelectedStickInput(radialMenuEntries, inputSignal.ValueVector2, innerIndicator, innerRadius);
                if (stickSelection != null)
                {
                    if (stickSelection.button.State == GameUIButton.StateType.Enabled)
                    {
                        SetSelectedEntry(stickSelection);
                    }
                    else
                    {
                        SetSelectedEntry(null);
                    }
                }
                return true;
            }
            else
            {
                foreach(RadialMenuEntry entry in radialMenuEntries)
                {
                    if(entry.button.TryTrigger(inputSignal))
                    {
                        // Inputs are turned off before the pick is reported, so a second trigger
                        // cannot fire before the close takes effect.
                        SetAllowInputs(false);
                        OnScreenSelected?.Invoke(entry.screenName.SymbolHashToScreenName(ScreenName.None));
                        return true;
                    }
                }
            }

            return false;
        }
    }

}

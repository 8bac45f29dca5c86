/*
 * View for the offline modal: two mode buttons, a description whose text explains why online is
 * unavailable, and a region dropdown. Initialize sets button states and the description from the
 * offline state, then fills the dropdown. ApplyScreenInput checks the close inputs, the two
 * buttons and the dropdown in that order, and reports results through the three Action fields the
 * screen assigns. availableRegionKeys matches the dropdown options index for index, with index 0
 * as the empty "use default" key, so a selected index maps back to a region key.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares.Networking;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class OfflineModalScreenVisual : BaseScreenVisual
    {
        public const string ResourceName = "OfflineModalScreenVisual";

        [SerializeField] GameUIButton xButton = default;
        [SerializeField] ArtemisTextButton onlineButton = default;
        [SerializeField] ArtemisTextButton offlineButton = default;
        [SerializeField] LocalizeStringEvent onlineDescLocEvent = default;
        [SerializeField] LocalizedString onlineDescNormalLocString = default;
        [SerializeField] LocalizedString onlineDescMaintenanceLocString = default;
        [SerializeField] LocalizedString onlineDescNoInternetLocString = default;
        [SerializeField] TextMeshProUGUI regionOverrideLabel = default;
        [SerializeField] ArtemisDropdown regionsDropdown = default;

        /// <summary>
        /// Kept parallel to the dropdown options; entry 0 is empty, meaning no override.
        /// </summary>
        readonly List<string> availableRegionKeys = new List<string>();
        /// <summary>
        /// Reused for every region to produce each option's text.
        /// </summary>
        readonly LocalizedString tempRegionLocString = new LocalizedString();

        public Action OnXButtonPressed;
        public Action OnOnlineOrOfflineButtonPressed;
        public Action<string> OnRegionOverrideSelected;

        public override string GetResourceName() => ResourceName;

        /// <summary>
        /// Gamepad focus starts on the online button when it is enabled, otherwise on the offline
        /// button.
        /// </summary>
        public override Selectable FirstGamepadSelectable =>
            onlineButton.State == GameUIButton.StateType.Enabled
                ? onlineButton.GetSelectable()
                : offlineButton.GetSelectable();

        public void Initialize(OfflineModeSystem.State.IReadonly offlineRo, PreferencesSystem.State.IReadonly preferences, LocalizationSystem.State.IReadonly localizationRo, IReadOnlyList<HttpRequestBase.LatencyRegion> latencyRegions)
        {
            var offlineMode = offlineRo.IsOfflineMode();
            // Online is only possible with the backend up and an internet connection at startup.
            var online = offlineRo.IsBackendOnline && offlineRo.InternetConnectionAtStartup == OnlineStatus.Online;
            // Only the button for the opposite mode is enabled, and online also needs
            // connectivity, so when offline without a connection both buttons are disabled.
            onlineButton.SetState(offlineMode && online ? GameUIButton.StateType.Enabled : GameUIButton.StateType.Disabled, false);
            offlineButton.SetState(offlineMode ? GameUIButton.StateType.Disabled : GameUIButton.StateType.Enabled, false);
            onlineDescLocEvent.StringReference = onlineDescNormalLocString;
            // Normal text by default. In offline mode, a missing connection takes precedence over
            // backend maintenance.
            if (offlineMode)
            {
                if (offlineRo.InternetConnectionAtStartup != OnlineStatus.Online)
                {
                    onlineDescLocEvent.StringReference = onlineDescNoInternetLocString;
                }
                else if (!offlineRo.IsBackendOnline)
                {
                    onlineDescLocEvent.StringReference = onlineDescMaintenanceLocString;
                }
            }

            // Region controls are hidden in offline mode.
            regionOverrideLabel.gameObject.SetActive(!offlineMode);
            regionsDropdown.gameObject.SetActive(!offlineMode);
            PopulateAvailableRegionsDropdown(latencyRegions, preferences.PreferredRegionOverrideCode, localizationRo);

            NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Vertical, onlineButton, regionsDropdown, offlineButton);
        }

        public void PopulateAvailableRegionsDropdown(IReadOnlyList<HttpRequestBase.LatencyRegion> latencyRegions, string regionOverrideKey, LocalizationSystem.State.IReadonly localizationRo)
        {
            using (GenericPools.GetList(out List<string> options))
            using (GenericPools.GetList(out List<HttpRequestBase.LatencyRegion> sortedLatencyRegions, latencyRegions))
            {
                availableRegionKeys.Clear();
                // The first option is the default, paired with an empty key.
                options.Add(localizationRo.Localize("UI_MainMenu_RegionsUseDefault"));
                availableRegionKeys.Add(string.Empty);
                // Stays -1 when there is no override or it matches no region, and in that case the
                // current option is not set here.
                var previousRegionIndex = -1;
                // Regions are listed in ascending round-trip time.
                sortedLatencyRegions.Sort((a, b) => a.rtt.CompareTo(b.rtt));
                for (var i = 0; i < sortedLatencyRegions.Count; i++)
                {
                    var latencyRegion = sortedLatencyRegions[i];
                    // The round-trip time is truncated to whole units for display.
                    LocalizationHelper.SetRegionRttLocalization(tempRegionLocString, false, latencyRegion.key, (int)latencyRegion.rtt);
                    var option = tempRegionLocString.GetLocalizedString();
                    options.Add(option);
                    availableRegionKeys.Add(latencyRegion.key);
                    // Keys match case-insensitively, and i + 1 skips the default entry; a match at
                    // sorted index 2 selects option 3.
                    if (!string.IsNullOrEmpty(regionOverrideKey) && latencyRegion.key.Equals(regionOverrideKey, StringComparison.OrdinalIgnoreCase))
                    {
                        previousRegionIndex = i + 1;
                    }
                }

                regionsDropdown.SetOptions(options);
                if (previousRegionIndex > -1 && previousRegionIndex < availableRegionKeys.Count)
                {
                    regionsDropdown.SetCurrentOption(previousRegionIndex);
                }
            }
        }

        public string GetRegionOverrideKey()
        {
            // An index past the key list yields an empty key; with 4 keys and index 4 the result
            // is "".
            return availableRegionKeys.Count <= regionsDropdown.CurrentOptionIndex ? "" : availableRegionKeys[regionsDropdown.CurrentOptionIndex];
        }

        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            // Escape and the generic B input close the modal just like the X button.
            if (xButton.TryTrigger(inputSignal) || inputSignal.InputName == GameInputName.EscapeScreen || inputSignal.InputName == GameInputName.BGeneric)
            {
                OnXButtonPressed?.Invoke();
                return true;
            }

            if (onlineButton.TryTrigger(inputSignal))
            {
                OnOnlineOrOfflineButtonPressed?.Invoke();
                return true;
            }

            if (offlineButton.TryTrigger(inputSignal))
            {
                OnOnlineOrOfflineButtonPressed?.Invoke();
                return true;
            }

            if (availableRegionKeys != null)
            {
                // Captured before the input is applied, so a change from open to closed can be
                // detected.
                var wasOpen = regionsDropdown.Open;
                // Input that closes the dropdown here is consumed without reporting a region.
                if (regionsDropdown.TryClose(inputSignal))
                {
                    return true;
                }

                if (regionsDropdown.ApplyScreenInput(inputSignal))
                {
                    // A region is reported only when this input closed the dropdown with an index
                    // inside the key list.
                    if (wasOpen && !regionsDropdown.Open && regionsDropdown.CurrentOptionIndex >= 0 && regionsDropdown.CurrentOptionIndex < availableRegionKeys.Count)
                    {
                        var regionOverrideKey = GetRegionOverrideKey();
                        OnRegionOverrideSelected?.Invoke(regionOverrideKey);
                    }
                    return true;
                }
            }

            // Unhandled input falls through to the caller.
            return false;
        }
    }
}

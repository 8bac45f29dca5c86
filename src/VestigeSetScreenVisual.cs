/*
 * Drives a fixed, inspector-assigned set of icons. Initialize routes each icon's hover callbacks
 * to this screen's two actions and hides every icon, so it must run before Set. Set then shows one
 * icon per state in order, and the highlight methods toggle glows by comparing each icon's set
 * data.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    /// <summary>
    /// The row of the local player's active vestige sets: one icon per set, in the order the
    /// screen hands them over. Hovering an icon asks the screen for its tooltip; highlights come
    /// from hovered items and gamepad focus.
    /// </summary>
    public sealed class VestigeSetScreenVisual : BaseScreenVisual
    {
        public const string ResourceName = "VestigeSetScreenVisual";

        [SerializeField] private VestigeSetVisualData vestigeSetVisualData;
        /// <summary>
        /// The icon count caps how many sets can be shown.
        /// </summary>
        [SerializeField] private List<VestigeIconUI> vestigeIcons = new List<VestigeIconUI>();

        /// <summary>
        /// The position is that of the hovered icon's transform, read when the hover happens.
        /// </summary>
        public Action<VestigeSetState, Vector3> OnVestigeIconHovered;
        public Action OnVestigeIconUnhovered;

        public override string GetResourceName()
        {
            return ResourceName;
        }

        /// <summary>
        /// The first icon that shows a set, or null when none does.
        /// </summary>
        public override Selectable FirstGamepadSelectable
        {
            get
            {
                foreach (VestigeIconUI icon in vestigeIcons)
                {
                    // activeInHierarchy is also false when a parent object is inactive, so icons
                    // under a hidden parent are skipped.
                    if (icon.VestigeSetState != null && icon.gameObject.activeInHierarchy)
                    {
                        return icon.Button.GetSelectable();
                    }
                }
                return null;
            }
        }

        public VestigeSetVisualData GetVestigeSetVisualData()
        {
            return vestigeSetVisualData;
        }

        public void Initialize(EntityHandle playerEntHandle, ClientAssetDB clientAssetDb, EcsEventSystem.EventDB eventDb)
        {
            foreach (VestigeIconUI icon in vestigeIcons)
            {
                icon.Initialize(playerEntHandle, clientAssetDb, eventDb);
                VestigeIconUI hoveredIcon = icon;
                // Each icon's callback captures its own icon, so the screen reports the position
                // of the icon actually hovered.
                icon.OnHovered = vestigeSetState => OnVestigeIconHovered?.Invoke(vestigeSetState, hoveredIcon.transform.position);
                // The icon's argument is dropped; listeners only learn that hovering ended.
                icon.OnUnhovered = _ => OnVestigeIconUnhovered?.Invoke();
                // Every icon starts hidden until Set assigns it a state.
                icon.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Shows the sets in the given order; sets beyond the number of icons are not shown.
        /// </summary>
        public void Set(IReadOnlyList<VestigeSetState> vestigeSetStates, LocalizationSystem.State.IReadonly localizationRo)
        {
            // The loop runs over the icons, not the states. With 5 icons and 3 states, icons 0–2
            // show states 0–2 and icons 3–4 are cleared and hidden. With 7 states, states 5 and 6
            // are not shown.
            for (int i = 0; i < vestigeIcons.Count; i++)
            {
                VestigeIconUI icon = vestigeIcons[i];
                if (i < vestigeSetStates.Count)
                {
                    icon.gameObject.SetActive(true);
                    icon.Set(vestigeSetStates[i]);
                }
                else
                {
                    // The icon is cleared before it is deactivated, so its content is reset while
                    // it is still active.
                    icon.SetEmpty();
                    icon.gameObject.SetActive(false);
                }
            }
        }

        public void HighlightVestigeSet(VestigeSetState vestigeSetState)
        {
            foreach (VestigeIconUI icon in vestigeIcons)
            {
                // Every icon's glow is set on each call, so the previous highlight turns off.
                // Icons without set data never glow.
                icon.SetGlow(icon.TryGetVestigeSetData(out VestigeSetData data) && data == vestigeSetState.vestigeSetData);
            }
        }

        public void HighlightVestigeSets(IReadOnlyList<VestigeSetData> vestigeSetDatas)
        {
            foreach (VestigeIconUI icon in vestigeIcons)
            {
                icon.SetGlow(icon.TryGetVestigeSetData(out VestigeSetData data) && Contains(vestigeSetDatas, data));
            }
        }

        public void UnhighlightVestigeSets()
        {
            foreach (VestigeIconUI icon in vestigeIcons)
            {
                icon.SetGlow(false);
            }
        }

        public void HighlightGamepadVestigeSets(IReadOnlyList<VestigeSetData> vestigeSetDatas)
        {
            foreach (VestigeIconUI icon in vestigeIcons)
            {
                // This drives the gamepad glow, which is set apart from the hover glow above.
                icon.SetGamepadGlow(icon.TryGetVestigeSetData(out VestigeSetData data) && Contains(vestigeSetDatas, data));
            }
        }

        public void SetGamepadStateInformation(bool swapScreenOpen, bool swapScreenCardFocused, bool vestigeFocusedInBottomHud)
        {
            foreach (VestigeIconUI icon in vestigeIcons)
            {
                icon.SetGamepadStateInformation(swapScreenOpen, swapScreenCardFocused, vestigeFocusedInBottomHud);
            }
        }

        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            foreach (VestigeIconUI icon in vestigeIcons)
            {
                // Hidden icons are skipped, and the first icon that consumes the input stops the
                // search.
                if (icon.gameObject.activeInHierarchy && icon.ApplyScreenInput(inputSignal))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool Contains(IReadOnlyList<VestigeSetData> vestigeSetDatas, VestigeSetData data)
        {
            // An indexed loop avoids the enumerator that foreach over the interface would
            // allocate. Matching uses == against each entry.
            for (int i = 0; i < vestigeSetDatas.Count; i++)
            {
                if (vestigeSetDatas[i] == data)
                {
                    return true;
                }
            }
            return false;
        }
    }
}

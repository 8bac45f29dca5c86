/*
 * Positions and configures a floating nameplate for one entity: a rarity-coloured name label plus
 * up to four interaction prompts. Callers set bits in the private flags field through the Set*
 * methods, and UpdatePosition turns those bits into a screen position and the active state of each
 * prompt. Proximity and ping both write the single entityWorldPosition field, so the last caller
 * decides the anchor. A proximity or ping anchor wins over mouse hover, and the superceded bit
 * overrides both by leaving the nameplate offscreen. SetNameplateLabel hides the name when its key
 * does not localize.
 */
using System;
using LansaLix.Ares;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using LansaLix.UI;

namespace LansaLix
{
    public sealed class NameplateUI : MonoBehaviour
    {
        /// <summary>
        /// The bits are independent; each setter touches only its own bits, except that clearing
        /// proximity or ping also clears its dependent bit.
        /// </summary>
        [Flags]
        public enum StateFlags
        {
            ProximityActive = 1,
            MouseHovered = 1 << 1,
            /// <summary>
            /// While this bit is set, UpdatePosition keeps the offscreen position whatever the
            /// other bits say.
            /// </summary>
            SupercededByBigDisplayOrGamepadMode = 1 << 2,
            LocalizationNotFound = 1 << 3,
            PingActive = 1 << 4,
            PingInspectActive = 1 << 5,
            /// <summary>
            /// Only takes effect together with ProximityActive, and clearing proximity clears this
            /// bit as well.
            /// </summary>
            MultipleProximityActive = 1 << 6
        }

        [SerializeField] [Range(0.0f, 100.0f)] float nameplateYOffset;
        [SerializeField] RectTransform rt;
        [SerializeField] [Header("Nameplate")] RarityVisualData rarityVisualData;
        [SerializeField] RectTransform innerNameplateRt;
        [SerializeField] TextMeshProUGUI nameplateLabel;
        [SerializeField] LocalizeStringEvent nameplateLabelLocEvent;
        [SerializeField] [Range(0.0f, 100.0f)] float nameplateWidthBuffer = 48.0f;
        [SerializeField] Vector3 nameplateAboveVectorLarge;
        [SerializeField] Vector3 nameplateAboveVectorSmall;
        [SerializeField] Vector3 nameplateAboveVectorPrologue;
        [SerializeField] Vector3 nameplateDefaultVector;
        [SerializeField] [Header("Interactions")] NameplateInteractionUI defaultInspectInteractionUi;
        [SerializeField] NameplateInteractionUI toggleInteractionUi;
        [SerializeField] NameplateInteractionUI pingInspectInteractionUi;
        [SerializeField] NameplateInteractionUI pingPingInteractionUi;

        /// <summary>
        /// All bits start cleared, so until a setter runs the nameplate stays offscreen with no
        /// prompts.
        /// </summary>
        StateFlags flags;
        /// <summary>
        /// Starts at the offscreen vector; proximity and ping both overwrite it.
        /// </summary>
        Vector3 entityWorldPosition = FixedPointyUnityExtensions.OffscreenVector;
        NameplatePositionType nameplatePositionType;

        public void UpdatePosition(Vector3 mousePosition)
        {
            // Default result. Any branch not taken, including the case with no main camera, leaves
            // the nameplate here, and that also hides the inner plate below.
            var position = FixedPointyUnityExtensions.OffscreenVector;
            if (!flags.HasFlag(StateFlags.SupercededByBigDisplayOrGamepadMode))
            {
                if (flags.HasFlag(StateFlags.ProximityActive) || flags.HasFlag(StateFlags.PingActive))
                {
                    if (Camera.main != null)
                    {
                        // Screen-space offset chosen by position type; unlisted types use
                        // nameplateDefaultVector.
                        var baseVector = nameplatePositionType switch
                        {
                            NameplatePositionType.Villain => nameplateAboveVectorSmall,
                            NameplatePositionType.VotePrologue => nameplateAboveVectorPrologue,
                            NameplatePositionType.RunStart => nameplateAboveVectorSmall,
                            NameplatePositionType.DailyClass => nameplateAboveVectorSmall,
                            NameplatePositionType.Book => nameplateAboveVectorLarge,
                            NameplatePositionType.Vote => nameplateAboveVectorSmall,
                            _ => nameplateDefaultVector
                        };
                        // Offsets are scaled per axis from a 1920x1080 reference; at 3840x2160 an
                        // offset of (0, 40) becomes (0, 80), and z is left unscaled.
                        var roughScaleFactor = new Vector3(Screen.width / 1920f, Screen.height / 1080f, 1.0f);
                        var fudgeVector = baseVector;
                        fudgeVector.x *= roughScaleFactor.x;
                        fudgeVector.y *= roughScaleFactor.y;
                        position = Camera.main.WorldToScreenPoint(entityWorldPosition) + fudgeVector;
                    }
                }
                else if (flags.HasFlag(StateFlags.MouseHovered))
                {
                    // Hover places the nameplate a fixed, unscaled pixel offset above the cursor.
                    position = mousePosition + new Vector3(0, nameplateYOffset);
                }
            }

            rt.position = position;
            // The inner plate shows only when the nameplate has a real position and its label
            // localized.
            innerNameplateRt.gameObject.SetActive(position != FixedPointyUnityExtensions.OffscreenVector && !flags.HasFlag(StateFlags.LocalizationNotFound));

            // The prompts are switched from the flags alone, without regard to the position
            // computed above.
            defaultInspectInteractionUi.gameObject.SetActive(flags.HasFlag(StateFlags.ProximityActive));
            toggleInteractionUi.gameObject.SetActive(flags.HasFlag(StateFlags.ProximityActive) && flags.HasFlag(StateFlags.MultipleProximityActive));
            pingPingInteractionUi.gameObject.SetActive(flags.HasFlag(StateFlags.PingActive));
            pingInspectInteractionUi.gameObject.SetActive(flags.HasFlag(StateFlags.PingActive) && flags.HasFlag(StateFlags.PingInspectActive));
        }

        public void SetNameplateLabel(string nameKey, RarityType rarityType, LocalizationSystem.State.IReadonly localizationRo)
        {
            // An empty key, or a key that localizes to an empty string, sets LocalizationNotFound
            // and returns before the colour and width are touched, so the previous width remains.
            if (string.IsNullOrEmpty(nameKey) || string.IsNullOrEmpty(localizationRo.Localize(nameKey)))
            {
                flags |= StateFlags.LocalizationNotFound;
                nameplateLabelLocEvent.SetEmptyTextOverride(true);
                return;
            }
            // A successful key clears the bit, so the plate shows again on the next
            // UpdatePosition.
            flags &= ~StateFlags.LocalizationNotFound;

            LocalizationHelper.SetLocalization(nameplateLabelLocEvent, nameKey, localizationRo);
            nameplateLabel.color = rarityVisualData.GetColor(rarityType);
            // With the default buffer of 48, a label measuring 100 gives a width of 100 + 96 =
            // 196.
            var nameplateWidth = nameplateLabel.preferredWidth + 2.0f * nameplateWidthBuffer;
            innerNameplateRt.sizeDelta = new Vector2(Mathf.CeilToInt(nameplateWidth), innerNameplateRt.sizeDelta.y);
        }

        public void SetMultipleInteractions(bool hasMultipleInteractions)
        {
            if (hasMultipleInteractions)
            {
                flags |= StateFlags.MultipleProximityActive;
            }
            else
            {
                flags &= ~StateFlags.MultipleProximityActive;
            }
        }

        /// <summary>
        /// Both prompts are refreshed even on deactivation. The toggle prompt always shows the
        /// change-interaction text with its own keybind.
        /// </summary>
        public void SetProximityActive(Vector3 setEntityWorldPosition, NameplatePositionType setNameplatePositionType, string interactionKeybindText, string toggleKeybindText, NameplateInteractionUI.InteractionType interactionType)
        {
            defaultInspectInteractionUi.Set(interactionKeybindText, interactionType);
            toggleInteractionUi.Set(toggleKeybindText, NameplateInteractionUI.InteractionType.ChangeInteraction);
            nameplatePositionType = setNameplatePositionType;
            if (interactionType != NameplateInteractionUI.InteractionType.None)
            {
                entityWorldPosition = setEntityWorldPosition;
                flags |= StateFlags.ProximityActive;
            }
            else
            {
                // None turns proximity off and resets the shared anchor, and it also clears the
                // multiple-interaction bit so the toggle prompt hides.
                entityWorldPosition = FixedPointyUnityExtensions.OffscreenVector;
                flags &= ~StateFlags.ProximityActive;
                flags &= ~StateFlags.MultipleProximityActive;
            }
        }

        /// <summary>
        /// Both ping prompts get an empty keybind, so NameplateInteractionUI.Update keeps their
        /// keybind boxes hidden.
        /// </summary>
        public void SetPingActive(Vector3 setEntityWorldPosition, NameplateInteractionUI.InteractionType interactionType, bool canInspectPing)
        {
            pingInspectInteractionUi.Set(string.Empty, NameplateInteractionUI.InteractionType.Inspect);
            pingPingInteractionUi.Set(string.Empty, NameplateInteractionUI.InteractionType.Ping);
            if (interactionType != NameplateInteractionUI.InteractionType.None)
            {
                entityWorldPosition = setEntityWorldPosition;
                flags |= StateFlags.PingActive;
                // The inspect prompt appears alongside the ping prompt only when the caller allows
                // inspecting.
                if (canInspectPing)
                {
                    flags |= StateFlags.PingInspectActive;
                }
                else
                {
                    flags &= ~StateFlags.PingInspectActive;
                }
            }
            else
            {
                // None turns ping off and resets the anchor that proximity also reads.
                entityWorldPosition = FixedPointyUnityExtensions.OffscreenVector;
                flags &= ~StateFlags.PingActive;
                flags &= ~StateFlags.PingInspectActive;
            }
        }

        public void SetMouseHovered(bool mouseHovered)
        {
            if (mouseHovered)
            {
                flags |= StateFlags.MouseHovered;
            }
            else
            {
                flags &= ~StateFlags.MouseHovered;
            }
        }

        /// <summary>
        /// The bit is checked first in UpdatePosition, so setting it hides the nameplate on the
        /// next update.
        /// </summary>
        public void SetSupercededByBigDisplayOrGamepadMode(bool setSupercededByBigDisplayOrGamepadMode)
        {
            if (setSupercededByBigDisplayOrGamepadMode)
            {
                flags |= StateFlags.SupercededByBigDisplayOrGamepadMode;
            }
            else
            {
                flags &= ~StateFlags.SupercededByBigDisplayOrGamepadMode;
            }
        }
    }
}

/*
 * Displays a row of status-effect icons and a separate row of challenge-buff icons, drawn from
 * fixed lists of serialized slots. Initialize wires each slot's hover callbacks, hides the slot
 * and links all slot buttons for horizontal gamepad navigation. SetStatusEffects or SetTotemAuras
 * then fill slots in order, hide the rest and resize the container to the number of icons shown.
 * Hover events become a tooltip position and anchor forwarded through OnStatusHovered, and
 * isHoveringAnyElement records whether an unhover is still owed.
 */
namespace LansaLix
{
    using Ares;
    using Ares.SharedSOs;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using EcsEventSystem;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Overhead display on target in battle for status buff/debuffs
    /// </summary>
    public sealed class OverheadStatusEffectDisplay : OverheadComponent
    {
        /// <summary>
        /// Returns the button of the first slot holding any data, checking status slots before
        /// challenge-buff slots. It returns null when every slot is empty.
        /// </summary>
        public UnityEngine.UI.Selectable FirstGamepadSelectable
        {
            get
            {
                foreach (StatusEffectUI ui in this.statusEffectDisplays)
                {
                    if (ui.StatusEffectData != null ||
                        ui.StageMutatorData != null ||
                        ui.TotemAuraData != null)
                    {
                        return ui.Button.GetSelectable();
                    }
                }

                foreach (StatusEffectUI ui in this.challengeBuffDisplays)
                {
                    if (ui.StatusEffectData != null ||
                        ui.StageMutatorData != null ||
                        ui.TotemAuraData != null)
                    {
                        return ui.Button.GetSelectable();
                    }
                }

                return null;
            }
        }

        public override float ComponentHeight => this.rt.rect.height;

        public void Initialize(ClientAssetDB setClientAssetDb, EventDB setEventDb)
        {
            // Seeds the active flag from the GameObject's own active state.
            this.active = this.gameObject.activeSelf;

            foreach (StatusEffectUI ui in this.statusEffectDisplays)
            {
                ui.OnSelfHovered = this.InnerOnStatusHovered;
                ui.OnSelfUnhovered = this.InnerOnStatusUnhovered;
                ui.Initialize(setClientAssetDb, setEventDb);
                // Slots start hidden and are shown only when a Set call fills them.
                ui.gameObject.SetActive(false);
            }

            foreach (StatusEffectUI ui in this.challengeBuffDisplays)
            {
                ui.OnSelfHovered = this.InnerOnStatusHovered;
                ui.OnSelfUnhovered = this.InnerOnStatusUnhovered;
                ui.Initialize(setClientAssetDb, setEventDb);
                ui.gameObject.SetActive(false);
            }

            // The buttons list comes from a pool scoped to this using block, so ToList passes the
            // navigation helper its own copy.
            using (var gameUiButtonType = GenericPools.GetList(out List<GameUIButton> buttons))
            {
                // Challenge-buff buttons are added before status buttons, so navigation order runs
                // through the challenge row first.
                buttons.AddRange(this.challengeBuffDisplays.Select((ui) => ui.Button));
                buttons.AddRange(this.statusEffectDisplays.Select((ui) => ui.Button));

                NavigationHelper.SetButtonNavigation(
                    NavigationHelper.Axis.Horizontal,
                    buttons.ToList(),
                    true);
            }
        }

        public override void Clear()
        {
            foreach (StatusEffectUI ui in this.statusEffectDisplays)
            {
                ui.ResetDisplay();
                ui.gameObject.SetActive(false);
            }

            foreach (StatusEffectUI ui in this.challengeBuffDisplays)
            {
                ui.ResetDisplay();
                ui.gameObject.SetActive(false);
            }

            this.IsActive = false;
        }

        public void SetStatusEffects(EntityHandle ownerEntHandle, IReadOnlyList<ClientUnitState.ClientUnitStatusEffectStateData> statusEffectStates, IReadOnlyList<ClientUnitState.ClientUnitStatusEffectStateData> challengeBuffStates)
        {
            int numStatusEffectsActive = 0;
            for (int i = 0; i < this.statusEffectDisplays.Count; i++)
            {
                StatusEffectUI ui = this.statusEffectDisplays[i];
                // Slot i shows state i. States beyond the slot count are not shown, and leftover
                // slots are reset and hidden.
                if (i < statusEffectStates.Count)
                {
                    ClientUnitState.ClientUnitStatusEffectStateData stateData = statusEffectStates[i];
                    ui.SetStatusEffect(
                        ownerEntHandle,
                        stateData.sourceEntHandle,
                        stateData.statusEffectHandle,
                        stateData.statusEffectData,
                        stateData.stacks,
                        stateData.numeratorCount,
                        stateData.denominatorCount);
                    ui.gameObject.SetActive(true);
                    ++numStatusEffectsActive;
                }
                else
                {
                    ui.ResetDisplay();
                    ui.gameObject.SetActive(false);
                }
            }

            // Width is n icons plus n-1 gaps. For example, 3 icons with width 40 and padding 2
            // give 3*40 + 2*2 = 124. With zero icons the formula gives -2, which Max clamps to 0.
            float sizeX = Mathf.Max(numStatusEffectsActive * this.statusWidth + (numStatusEffectsActive - 1) * this.statusPadding, 0);
            this.container.sizeDelta = new Vector2(sizeX, this.container.sizeDelta.y);

            // Only the status row decides the active flag, so challenge buffs alone leave IsActive
            // false.
            this.IsActive = numStatusEffectsActive > 0;

            bool shouldIncludeChallengeBuffs = false;
            for (int i = 0; i < this.challengeBuffDisplays.Count; i++)
            {
                StatusEffectUI ui = this.challengeBuffDisplays[i];
                if (i < challengeBuffStates.Count)
                {
                    ClientUnitState.ClientUnitStatusEffectStateData stateData = challengeBuffStates[i];
                    ui.SetStatusEffect(
                        ownerEntHandle,
                        stateData.sourceEntHandle,
                        stateData.statusEffectHandle,
                        stateData.statusEffectData,
                        stateData.stacks,
                        stateData.numeratorCount,
                        stateData.denominatorCount);
                    ui.gameObject.SetActive(true);
                    shouldIncludeChallengeBuffs = true;
                }
                else
                {
                    ui.ResetDisplay();
                    ui.gameObject.SetActive(false);
                }
            }

            // The HP display is optional. When it is assigned, it is told whether any
            // challenge-buff slot is showing.
            if (this.optionalOverheadHpDisplay != null)
            {
                this.optionalOverheadHpDisplay.SetChallengeBuffsActive(shouldIncludeChallengeBuffs);
            }
        }

        /// <summary>
        /// Fills the same status slots with totem auras, replacing any status effects shown there.
        /// It resizes the container like SetStatusEffects but changes neither IsActive nor the
        /// challenge-buff row.
        /// </summary>
        public void SetTotemAuras(EntityHandle ownerEntHandle, IReadOnlyList<ClientTotemState.ClientTotemInnerAuraStateData> totemAuraStates)
        {
            int numStatusEffectsActive = 0;
            for (int i = 0; i < this.statusEffectDisplays.Count; i++)
            {
                StatusEffectUI ui = this.statusEffectDisplays[i];
                if (i < totemAuraStates.Count)
                {
                    ClientTotemState.ClientTotemInnerAuraStateData stateData = totemAuraStates[i];
                    ui.SetTotemAura(
                        ownerEntHandle,
                        stateData.sourceEntHandle,
                        stateData.totemAuraData);
                    ui.gameObject.SetActive(true);
                    ++numStatusEffectsActive;
                }
                else
                {
                    ui.ResetDisplay();
                    ui.gameObject.SetActive(false);
                }
            }

            float sizeX = Mathf.Max(numStatusEffectsActive * this.statusWidth + (numStatusEffectsActive - 1) * this.statusPadding, 0);
            this.container.sizeDelta = new Vector2(sizeX, this.container.sizeDelta.y);
        }

        /// <summary>
        /// Returns true when every visible status slot holds a totem aura, and also when no slot is
        /// visible. Challenge-buff slots are not checked.
        /// </summary>
        public bool GetOnlyContainsTotems()
        {
            foreach (StatusEffectUI ui in this.statusEffectDisplays)
            {
                if (ui.gameObject.activeSelf &&
                    ui.TotemAuraData == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// By default the tooltip sits one icon width to the left with a RightTop anchor, and its
        /// background one width to the right. The loop finds the last visible status slot. If that
        /// slot is the hovered one and not at index 0, the sides swap. A hovered challenge-buff
        /// slot is never in this list, so it keeps the default placement.
        /// </summary>
        private void InnerOnStatusHovered(StatusEffectUI ui)
        {
            Vector3 uiPos = ui.transform.position;
            // The two-argument Vector3 constructor leaves z at 0, so the slot's depth is dropped.
            Vector3 offset = new Vector3(uiPos.x - this.statusWidth, uiPos.y);
            Vector3 backgroundPos = new Vector3(uiPos.x + this.statusWidth, uiPos.y);
            TooltipAnchor anchor = TooltipAnchor.RightTop;

            for (int i = this.statusEffectDisplays.Count - 1; i >= 0; i--)
            {
                StatusEffectUI childUI = this.statusEffectDisplays[i];
                if (childUI.gameObject.activeSelf)
                {
                    if (childUI == ui &&
                        i > 0)
                    {
                        anchor = TooltipAnchor.LeftTop;
                        offset = new Vector3(uiPos.x + this.statusWidth, uiPos.y);
                        backgroundPos = new Vector3(uiPos.x - this.statusWidth, uiPos.y);
                    }
                    break;
                }
            }

            this.OnStatusHovered?.Invoke(
                ui,
                offset,
                backgroundPos,
                anchor);

            // Set after invoking so that TryTriggerUnhover knows a tooltip is open.
            this.isHoveringAnyElement = true;
        }

        private void InnerOnStatusUnhovered()
        {
            this.isHoveringAnyElement = false;
            this.OnStatusUnhovered?.Invoke();
        }

        /// <summary>
        /// Lets outside code close a tooltip opened from this display. Does nothing when no hover
        /// is recorded.
        /// </summary>
        public void TryTriggerUnhover()
        {
            if (this.isHoveringAnyElement)
            {
                this.InnerOnStatusUnhovered();
            }
        }

        /// <summary>
        /// Only status slots are toggled; challenge-buff slots keep their raycast setting.
        /// </summary>
        public void ToggleRaycasting(bool setRaycast)
        {
            foreach (StatusEffectUI ui in this.statusEffectDisplays)
            {
                ui.ToggleRaycasting(setRaycast);
            }
        }

        /// <summary>
        /// Offers the input to filled slots in order, status row first, and stops at the first slot
        /// that consumes it. Unlike FirstGamepadSelectable, stage-mutator data alone does not
        /// qualify a slot.
        /// </summary>
        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            foreach (StatusEffectUI ui in this.statusEffectDisplays)
            {
                if (ui.StatusEffectData != null ||
                    ui.TotemAuraData != null)
                {
                    if (ui.ApplyScreenInput(inputSignal))
                    {
                        return true;
                    }
                }
            }

            foreach (StatusEffectUI ui in this.challengeBuffDisplays)
            {
                if (ui.StatusEffectData != null ||
                    ui.TotemAuraData != null)
                {
                    if (ui.ApplyScreenInput(inputSignal))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        [SerializeField]
        private RectTransform rt;

        [SerializeField]
        private List<StatusEffectUI> statusEffectDisplays = new List<StatusEffectUI>();

        [SerializeField]
        private List<StatusEffectUI> challengeBuffDisplays = new List<StatusEffectUI>();

        [SerializeField]
        private OverheadHpDisplay optionalOverheadHpDisplay;

        /// <summary>
        /// Used both as the layout width of one icon and as the tooltip's horizontal offset from
        /// the hovered icon.
        /// </summary>
        [SerializeField]
        [Range(0, 100)]
        private float statusWidth = 40;

        [SerializeField]
        [Range(0, 100)]
        private float statusPadding = 2;

        [SerializeField]
        private RectTransform container;

        private bool isHoveringAnyElement;

        /// <summary>
        /// Arguments are the hovered slot, tooltip position, background position and anchor.
        /// </summary>
        public Action<StatusEffectUI, Vector3, Vector3, TooltipAnchor> OnStatusHovered;

        public Action OnStatusUnhovered;
    }
}

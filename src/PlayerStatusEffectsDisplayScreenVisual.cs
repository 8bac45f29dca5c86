/*
 * Lays out a fixed, serialized set of status effect slots for the player screen. Initialize wires
 * each slot's hover callbacks to this visual and passes the asset database and event database down
 * to the slot. SetStatusEffects fills the slots in list order, hides the unused ones, and rebuilds
 * gamepad navigation over all slot buttons. Screen input is offered to the slots in order until
 * one handles it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using LansaLix.Ares;

namespace LansaLix
{
    public sealed class PlayerStatusEffectsDisplayScreenVisual : BaseScreenVisual
    {
        public const string ResourceName = nameof(PlayerStatusEffectsDisplayScreenVisual);

        [SerializeField] private Vector3 tooltipOffset = Vector3.zero;
        [SerializeField] private List<StatusEffectUI> statusEffectDisplays = new List<StatusEffectUI>();

        public Action<StatusEffectUI, Vector3> OnStatusIconHovered;
        public Action OnStatusIconUnhovered;

        public override string GetResourceName()
        {
            return ResourceName;
        }

        // gamepad selectables
        public override Selectable FirstGamepadSelectable
        {
            get
            {
                // Returns null when the first slot holds no status effect, which leaves gamepad
                // focus with no starting point on this screen.
                if (statusEffectDisplays[0].StatusEffectData != null)
                {
                    return statusEffectDisplays[0].Button.GetSelectable();
                }
                return null;
            }
        }

        public void Initialize(ClientAssetDB clientAssetDb, EcsEventSystem.EventDB eventDb)
        {
            foreach (var display in statusEffectDisplays)
            {
                // The method group is bound here, so a handler given to OnStatusIconHovered later
                // is still seen because it is read when the hover happens.
                display.OnSelfHovered = InnerOnStatusIconHovered;
                // This copies the delegate's current value, so OnStatusIconUnhovered must be set
                // before Initialize runs; the screen assigns it first for this reason.
                display.OnSelfUnhovered = OnStatusIconUnhovered;
                display.Initialize(clientAssetDb, eventDb);
            }
        }

        private void InnerOnStatusIconHovered(StatusEffectUI ui)
        {
            if (ui.StatusEffectData != null)
            {
                // Slots without status effect data raise no hover. The tooltip position is the
                // slot's world position shifted by tooltipOffset.
                OnStatusIconHovered?.Invoke(ui, ui.Position + tooltipOffset);
            }
        }

        public void SetStatusEffects(EntityHandle ownerEntHandle, IReadOnlyList<ClientUnitState.ClientUnitStatusEffectStateData> statusEffects)
        {
            for (int i = 0; i < statusEffectDisplays.Count; ++i)
            {
                var display = statusEffectDisplays[i];
                // Slot i shows effect i. With 6 slots and 2 effects, slots 0 and 1 are filled and
                // shown, and slots 2 to 5 are reset and hidden; any effects beyond the slot count
                // are not shown.
                if (i < statusEffects.Count)
                {
                    var statusEffectStateData = statusEffects[i];
                    display.SetStatusEffect(ownerEntHandle, statusEffectStateData.sourceEntHandle, statusEffectStateData.statusEffectHandle, statusEffectStateData.statusEffectData, statusEffectStateData.stacks, statusEffectStateData.numeratorCount, statusEffectStateData.denominatorCount);
                    display.gameObject.SetActive(true);
                }
                else
                {
                    display.ResetDisplay();
                    display.gameObject.SetActive(false);
                }
            }
            // Navigation is rebuilt from every slot's button, the hidden ones included, each time
            // the list changes.
            NavigationHelper.SetGridButtonNavigationColumnFirst(statusEffectDisplays.Select(i => i.Button).ToList(), 4, true);
        }

        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            foreach (var ui in statusEffectDisplays)
            {
                // The first slot that claims the signal stops the loop, so one input never reaches
                // two slots.
                if (ui.ApplyScreenInput(inputSignal))
                    return true;
            }
            return false;
        }
    }
}

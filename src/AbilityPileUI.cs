/*
 * Owns the list of ability slot widgets, fans commands such as deselect, highlight, keybind
 * refresh and slot updates out to each slot, and funnels each slot's callbacks into one set of
 * pile-level events. Slot index i in every method is the position in abilityUIs, which
 * AbilityHandScreenVisual treats as the ability location index. Hover and details events from
 * slots with an invalid handle are dropped here. Input is offered to slots in list order, and the
 * first one that consumes it ends the search.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using LansaLix.Ares.WorldHandle;
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace LansaLix
{
    public sealed class AbilityPileUI : MonoBehaviour
    {
        /// <summary>
        /// Slot order here defines location indices; any index passed to the methods below must be
        /// less than Count.
        /// </summary>
        [SerializeField] List<AbilityUI> abilityUIs = new();

        public Action<AbilityUI, bool> OnAbilitySelected;
        public Action<AbilityUI> OnAbilityDetailsRequested;
        public Action<Handle<AbilityInUse>> OnAbilityPinged;
        public Action<AbilityUI, Handle<AbilityInUse>> OnAbilityHovered;
        public Action OnAbilityUnhovered;

        public IReadOnlyList<AbilityUI> AbilityUIs => abilityUIs;

        public void Initialize(ClientAssetDB setClientAssetDb, EventDB setEventDb)
        {
            foreach (AbilityUI ui in abilityUIs)
            {
                ui.Initialize(setClientAssetDb, setEventDb);
                // Every slot reports through the same handlers, which pass the slot itself along,
                // so listeners can tell which slot fired.
                ui.OnSelfSelected = AbilitySelected;
                ui.OnSelfDetailsRequested = AbilityDetailsRequested;
                ui.OnSelfHovered = AbilityHovered;
                ui.OnSelfUnhovered = AbilityUnhovered;
            }
        }

        public void RefreshKeybindDisplay()
        {
            foreach (AbilityUI ui in abilityUIs)
            {
                ui.RefreshKeybindDisplay();
            }
        }

        public int GetNumAbilityUIs()
        {
            return abilityUIs.Count;
        }

        public void SetEmptyAbility(int abilityIndex)
        {
            abilityUIs[abilityIndex].SetEmptyAbility(abilityIndex, true);
        }

        public void SetAbilityInfo(EntityHandle ownerEntHandle,
            int abilityIndex,
            bool isGamepadHighlighted,
            Handle<AbilityInUse> abilityHandle,
            AbilityData abilityData,
            AbilityDB.IReadonly abilityDbRo,
            StatusEffectDB.IReadonly statusEffectDbRo,
            UnitCombatDB.IReadonly unitCombatDbRo,
            UnitResourceDB.IReadonly unitResourceDbRo,
            bool isAlive,
            bool isInCombat,
            bool isTutorialBlockingPlay)
        {
            // Playable only if the unit is alive, in combat, not blocked by the tutorial, and the
            // resource check passes; the && chain skips the resource check as soon as an earlier
            // condition fails.
            bool canPlay = isAlive && isInCombat 
                && !isTutorialBlockingPlay 
                && UnitResourceDBHelper.CanPlayAbility(abilityData,
                    abilityHandle, 
                    abilityDbRo, 
                    unitResourceDbRo,
                    unitCombatDbRo,
                    ownerEntHandle,
                    out IEnumerable<AbilityAdjustedResourceCost> resourceCostResults);
            abilityUIs[abilityIndex].SetAbility(ownerEntHandle, abilityHandle, abilityIndex,
                isGamepadHighlighted, abilityData, abilityDbRo, statusEffectDbRo, unitCombatDbRo,
                canPlay, isInCombat, true);
        }

        public void SetSwapHighlighted(bool setSwapHighlighted)
        {
            foreach(AbilityUI ui in abilityUIs)
            {
                ui.SetSwapHighlighted(setSwapHighlighted);
            }
        }

        public void DeselectAll()
        {
            foreach (AbilityUI ui in abilityUIs)
            {
                ui.Deselect();
            }
        }

        public void DeselectAllExcept(AbilityUI activeUi)
        {
            foreach (AbilityUI ui in abilityUIs)
            {
                // Compares by reference, so only that exact slot instance keeps its selection.
                if(ui != activeUi)
                {
                    ui.Deselect();
                }
            }
        }

        void AbilitySelected(AbilityUI abilityUI, bool isSelected)
        {
            OnAbilitySelected?.Invoke(abilityUI, isSelected);
        }

        void AbilityDetailsRequested(AbilityUI abilityUI)
        {
            // Empty slots never request details, so listeners always receive a slot with a valid
            // handle.
            if(abilityUI.AbilityHandle.IsInvalid)
            {
                return;
            }
            
            OnAbilityDetailsRequested?.Invoke(abilityUI);
        }

        void AbilityHovered(AbilityUI abilityUI)
        {
            if(abilityUI.AbilityHandle.IsInvalid)
            {
                return;
            }
            OnAbilityHovered?.Invoke(abilityUI, abilityUI.AbilityHandle);
        }

        void AbilityUnhovered()
        {
            OnAbilityUnhovered?.Invoke();
        }

        public bool IsTargeting()
        {
            foreach (AbilityUI ui in abilityUIs)
            {
                if (ui.IsTargeting())
                {
                    return true;
                }
            }

            return false;
        }

        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            // The first slot that consumes the input ends the loop, so later slots never see it.
            foreach (AbilityUI ui in abilityUIs)
            {
                if (ui.ApplyScreenInput(inputSignal))
                {
                    return true;
                }

                // A ping click over a hovered slot is consumed even when the slot is empty, but
                // the ping event fires only for a valid ability.
                if (ui.IsHovered() && inputSignal.InputName == GameInputName.PingClickDown)
                {
                    Handle<AbilityInUse> handle = ui.AbilityHandle;
                    if (handle.IsValid)
                    {
                        OnAbilityPinged?.Invoke(handle);
                    }

                    return true;
                }
            }

            return false;
        }
    }
}

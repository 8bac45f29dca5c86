/*
 * Drives the ability hand on screen: it passes the ability state of one entity to an AbilityPileUI
 * of slot widgets and turns the pile's per-widget callbacks into handle-based events for its
 * owner. UpdateAbilities folds every input that affects the display into a hash and rebuilds the
 * slots only when that hash changes. Lock state, swap mode and a one-frame-delayed keybind refresh
 * are kept here and used to gate input, selection and details requests. Initialize must run before
 * any other call, because it wires the pile's callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using LansaLix.Ares.WorldHandle;
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using Object = UnityEngine.Object;

namespace LansaLix
{
    public sealed class AbilityHandScreenVisual : BaseScreenVisual
    {
        /// <summary>
        /// Returned by GetResourceName as this screen's resource name.
        /// </summary>
        public const string ResourceName = "AbilityHandScreenVisual";
        /// <summary>
        /// Hash of the inputs of the last slot rebuild, starting at -1, so the first
        /// UpdateAbilities call normally rebuilds.
        /// </summary>
        private int lastHash = -1;

        [SerializeField] private AbilityPileUI handPileUI;
        [AssertNotNull]
        [SerializeField] private Transform tooltipPos;
        [SerializeField] private InputIconUI inputIconUI;
        
        /// <summary>
        /// Arguments are the ability handle, its slot index and whether it is now selected.
        /// </summary>
        public Action<Handle<AbilityInUse>, int, bool> OnAbilitySelected;
        public Action<Handle<AbilityInUse>> OnAbilityDetailsRequested;
        public Action<Handle<AbilityInUse>> OnAbilityPinged;
        public Action<Handle<AbilityInUse>, Vector3> OnAbilityHovered;
        public Action OnAbilityUnhovered;

        /// <summary>
        /// Details requests go through only in Default mode, and ApplyScreenInput ignores all input
        /// while in SwappingOther mode.
        /// </summary>
        SwapInteractionType swapInteractionType = SwapInteractionType.Default;
        /// <summary>
        /// While set, ApplyScreenInput drops most input; it is also hashed, so locking or unlocking
        /// forces a slot rebuild on the next update.
        /// </summary>
        bool isLocked;
        /// <summary>
        /// Holds the pending delayed keybind refresh so that a new request or destruction can stop
        /// it.
        /// </summary>
        Coroutine keybindRefreshCoroutine;

        public override string GetResourceName()
        {
            return ResourceName;
        }

        protected override void OnDestroyInternal()
        {
            // Stops a pending keybind refresh so it cannot run against a destroyed pile.
            KillKeybindCoroutine();
        }

        public void Initialize(ClientAssetDB setClientAssetDb, EventDB setEventDb)
        {
            // The pile initializes its slots first; the callback assignments below then replace
            // each hook on the pile.
            handPileUI.Initialize(setClientAssetDb, setEventDb);
            gameObject.SetActive(true);
            handPileUI.OnAbilitySelected = InnerOnAbilitySelected;
            handPileUI.OnAbilityDetailsRequested = InnerOnAbilityDetailsRequested;
            // Pinged and unhovered are passed through as the delegate values held right now, and
            // delegates are immutable, so handlers added to these events after Initialize do not
            // reach the pile.
            handPileUI.OnAbilityPinged = OnAbilityPinged;
            handPileUI.OnAbilityHovered = InnerOnAbilityHovered;
            handPileUI.OnAbilityUnhovered = OnAbilityUnhovered;
        }

        void KillKeybindCoroutine()
        {
            if (keybindRefreshCoroutine != null)
            {
                StopCoroutine(keybindRefreshCoroutine);
                keybindRefreshCoroutine = null;
            }
        }

        public void RefreshKeybindDisplay()
        {
            // Cancels any earlier pending refresh, so at most one delayed refresh is waiting at a
            // time.
            KillKeybindCoroutine();
            keybindRefreshCoroutine = StartCoroutine(RefreshKeybindsAfterOneFrame());
        }
        IEnumerator RefreshKeybindsAfterOneFrame()
        {
            yield return null; // wait one frame to allow keybinds to update (keybindings can update the next frame)
            handPileUI.RefreshKeybindDisplay();
        }

        void InnerOnAbilitySelected(AbilityUI ui, bool isSelected)
        {
            // Keeps a single selection: selecting one slot deselects all others, while a deselect
            // leaves the rest as they are.
            if (isSelected)
            {
                handPileUI.DeselectAllExcept(ui);
            }
            OnAbilitySelected?.Invoke(ui.AbilityHandle, ui.AbilityLocationIndex, isSelected);
        }
        void InnerOnAbilityDetailsRequested(AbilityUI ui)
        {
            Handle<AbilityInUse> handle = ui.AbilityHandle;
            // Empty slots and requests made during any swap mode are ignored; after the details
            // request the unhovered event is raised too.
            if (handle.IsValid && swapInteractionType == SwapInteractionType.Default)
            {
                OnAbilityDetailsRequested?.Invoke(handle);
                OnAbilityUnhovered?.Invoke();
            }
        }
        private void InnerOnAbilityHovered(AbilityUI ui, Handle<AbilityInUse> handle)
        {
            // The hover point takes x from the hovered slot and y from the tooltip anchor, and the
            // Vector2 becomes a Vector3 with z = 0.
            OnAbilityHovered?.Invoke(handle, new Vector2(ui.transform.position.x, tooltipPos.position.y));
        }

        public bool IsTargeting()
        {
            return handPileUI.IsTargeting();
        }

        public void DeselectAll()
        {
            handPileUI.DeselectAll();
        }

        public override void SetLocked(bool setLocked)
        {
            isLocked = setLocked;
            // Locking clears any selection; unlocking leaves the selection as it is.
            if(isLocked)
            {
                DeselectAll();
            }
        }

        public void UpdateAbilities(EntityHandle entHandle,
            bool isAlive,
            bool isInCombat,
            int tutorialAbilityBlockMask,
            BottomHudLocation currentBottomHudLocation,
            AbilityDB.IReadonly abilityDbRo,
            UnitCombatDB.IReadonly unitCombatDbRo,
            UnitResourceDB.IReadonly unitResourceDbRo,
            StatusEffectDB.IReadonly statusEffectDbRo,
            AssetLibrary assetLibrary)
        {
            // Every value that can change what the slots show is folded into one hash, so an
            // unchanged hand costs only this pass and no slot updates.
            VerifyHash verifyHash = new(null);
            verifyHash.Advance(isAlive);
            verifyHash.Advance(isInCombat);
            verifyHash.Advance(tutorialAbilityBlockMask);
            verifyHash.Advance(abilityDbRo.GetVerifyHash(entHandle));
            verifyHash.Advance(unitCombatDbRo.GetVerifyHashWithoutInputAndMissingFrameState(verifyHash));
            verifyHash.Advance(unitResourceDbRo);
            verifyHash.Advance(statusEffectDbRo);
            verifyHash.Advance((int)currentBottomHudLocation);
            verifyHash.Advance(isLocked);
            // The visual-override result of each ability found in the asset library is also
            // hashed, so a status effect that changes an ability's look triggers a rebuild.
            foreach (Handle<AbilityInUse> abilityInUse in abilityDbRo.GetAllAbilitiesInUse(entHandle))
            {
                string abilityDataId = abilityDbRo.GetAbilityInUseDataId(entHandle, abilityInUse);
                if (assetLibrary.TryGetData(abilityDataId, out AbilityData abilityData))
                {
                    verifyHash.Advance(AbilityDBHelper.TryGetAbilityVisualOverride(entHandle, abilityData, statusEffectDbRo, out AbilityDataVisualStateOverride visualOverride));
                }
            }

            int newHash = verifyHash.hash;
            // Equal hashes skip the rebuild, so any new input that affects the slots must also be
            // advanced above, or its changes will not show.
            if (lastHash != newHash)
            {
                lastHash = newHash;
                UpdatePile(handPileUI, isAlive, isInCombat, tutorialAbilityBlockMask, currentBottomHudLocation, assetLibrary, abilityDbRo, unitCombatDbRo, unitResourceDbRo, statusEffectDbRo, entHandle);
            }
        }

        void UpdatePile(AbilityPileUI pile, 
            bool isAlive,
            bool isInCombat,
            int tutorialAbilityBlockMask,
            BottomHudLocation currentBottomHudLocation,
            AssetLibrary assetLibrary, 
            AbilityDB.IReadonly abilityDbRo,
            UnitCombatDB.IReadonly unitCombatDbRo,
            UnitResourceDB.IReadonly unitResourceDbRo,
            StatusEffectDB.IReadonly statusEffectDbRo,
            EntityHandle entHandle)
        {
            using UsingGenericPoolObject<GenericPools.BitArrayPoolWrapper> bitArrayPool = GenericPools.GetBitArray(out System.Collections.BitArray abilityLocationMask, pile.GetNumAbilityUIs());
            // One bit per pile slot records which slots were filled in this pass, so the loop
            // after this one can blank the rest.
            foreach (var abilityInUse in abilityDbRo.GetAllAbilitiesInUse(entHandle))
            {
                int abilityLocationIndex = abilityDbRo.GetAbilityInUseLocationIndex(entHandle, abilityInUse);
                bool gamepadIsHighlighted = false;
                // When the gamepad HUD location is an ability, the slot whose location index
                // matches that sort index is drawn highlighted.
                if (BottomHudLocationHelper.IsAbility(currentBottomHudLocation, out int gamepadHighlightedSortIndex))
                {
                    gamepadIsHighlighted = abilityLocationIndex == gamepadHighlightedSortIndex;
                }
                    
                // Location indices past the pile's slot count are silently skipped; negative ones
                // are logged and skipped.
                if (abilityLocationIndex < pile.GetNumAbilityUIs())
                {
                    if (abilityLocationIndex < 0)
                    {
                        Log.Warning(LogGroups.UI, $"Ability {abilityInUse} is at an invalid location: {abilityLocationIndex}");
                        continue;
                    }
                    // Bit N of the tutorial mask blocks slot N; for example, a mask of 5 (binary
                    // 101) blocks slots 0 and 2.
                    bool isTutorialBlocking = (tutorialAbilityBlockMask & (1 << abilityLocationIndex)) != 0;
                    string abilityDataId = abilityDbRo.GetAbilityInUseDataId(entHandle, abilityInUse);
                    if (assetLibrary.TryGetData(abilityDataId, out AbilityData abilityData))
                    {
                        pile.SetAbilityInfo(entHandle, abilityLocationIndex, gamepadIsHighlighted, abilityInUse,
                            abilityData,
                            abilityDbRo, statusEffectDbRo, unitCombatDbRo, unitResourceDbRo, isAlive,
                            isInCombat, isTutorialBlocking);
                    }
                    else
                    {
                        // An ability whose data id is not in the asset library is shown as empty,
                        // but its slot is still marked as filled.
                        pile.SetEmptyAbility(abilityLocationIndex);
                    }

                    abilityLocationMask.SetSafe(abilityLocationIndex, true);
                }
            }
            // Slots that no ability claimed, such as a slot whose ability was removed, are reset
            // to empty.
            for (int i = 0; i < pile.GetNumAbilityUIs(); i++)
            {
                if (!abilityLocationMask.GetSafe(i))
                {
                    pile.SetEmptyAbility(i);
                }
            }
        }

        public void SetSwapInteractionType(SwapInteractionType setSwapInteractionType)
        {
            swapInteractionType = setSwapInteractionType;
            // Slots are highlighted only during ActivelySwapping; Default and SwappingOther both
            // clear the highlight.
            handPileUI.SetSwapHighlighted(setSwapInteractionType == SwapInteractionType.ActivelySwapping);
        }

        public AbilityUI GetFirstAbility()
        {
            // Returns the first slot in list order that holds a valid ability, or null when every
            // slot is empty.
            foreach (AbilityUI ui in handPileUI.AbilityUIs)
            {
                if (ui.AbilityHandle.IsValid)
                {
                    return ui;
                }
            }
            return null;
        }

        public AbilityUI GetNextAbility(AbilityUI ui, int delta)
        {
            AbilityUI nextUi;
            int index = IEnumerableUtility.IndexOf(handPileUI.AbilityUIs, ui);
            int numAbilityUis = handPileUI.GetNumAbilityUIs();
            do
            {
                index += delta;
                // Wraps at both ends: with 4 slots, index 3 plus 1 becomes 0, and index 0 minus 1
                // becomes 3.
                index = index < 0 ? numAbilityUis - 1 : index >= numAbilityUis ? 0 : index;
                nextUi = handPileUI.AbilityUIs[index];
            }
            while (!nextUi.AbilityHandle.IsValid && nextUi != ui);
            return nextUi;
        }

        public void SetGamepadIconAvailabilityFromCharacterClass(bool isAvailable)
        {
            inputIconUI.gameObject.SetActive(isAvailable);
        }

        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            // No input is consumed while another element is swapping, which leaves the input to
            // other screens.
            if (swapInteractionType == SwapInteractionType.SwappingOther)
            {
                return false;
            }
            // While locked, only pointer enter and exit and an XGeneric press this frame pass
            // through, so hover feedback keeps working.
            if (isLocked
                && inputSignal.InputName != GameInputName.PointerEnter
                && inputSignal.InputName != GameInputName.PointerExit
                && !inputSignal.GetDidPressThisFrame(GameInputName.XGeneric))
            {
                return false;
            }

            bool didConsumeInput = false;
            if (inputSignal.InputName == GameInputName.Info)
            {
                // An Info input clears the selection before the pile gets the same input.
                DeselectAll();
            }
            if (handPileUI.ApplyScreenInput(inputSignal))
            {
                didConsumeInput = true;
            }

            return didConsumeInput;
        }
    }
}

/*
 * Shows one card panel for an item, ability or trinket, and refills it only when a hash of the
 * inputs changes. Initialize links the inner card's hover and press callbacks to this screen's
 * public actions, then hides the screen. Each Set overload hashes its inputs with VerifyHash and
 * returns false when the hash matches lastHash. Otherwise it moves the card to the left or right
 * anchor and fills it. Hiding the screen clears the card and resets lastHash. ApplyScreenInput
 * lets the card handle input first and raises OnCloseScreen for presses that are left over.
 */
using System;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using UnityEngine.UI;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using System.Collections.Generic;

namespace LansaLix
{
    public sealed class CardScreenVisual : BaseScreenVisual
    {
        public const string ResourceName = "CardScreenVisual";
        [SerializeField] private CardUI card;
        [SerializeField] private RectTransform rtLeft;
        [SerializeField] private RectTransform rtRight;

        /// <summary>
        /// Holds the hash of the inputs the card last showed. A Set call whose hash equals this
        /// value leaves the card untouched. Clear puts it back to -1.
        /// </summary>
        private int lastHash = -1;

        public Action<VestigeSetState, CardUI> OnVestigeIconHovered;
        public Action OnVestigeIconUnhovered;
        public Action<CardUI> OnVestigeIconGamepadCloseInputPressed;
        public Action<CardUI> OnCardHovered;
        public Action OnCardUnhovered;
        public Action<CardUI> OnCardXGenericPressed;
        public Action OnCloseScreen;

        public override string GetResourceName() => ResourceName;

		public override Selectable FirstGamepadSelectable
		{
			get { return card.Button.GetSelectable(); }
		}

        // A card can be shown explicitly (i.e. clicking the card itself in your bag, a followup of the Artemis block being clicked)
        // or implictly (i.e. hovering  a stuffpile in the world gives you a card representing the top card)
        public bool FromExplicitClick { get; private set; }

		public void Initialize(ClientAssetDB setClientAssetDb, EventDB setEventDb, LocalizationSystem.State.IReadonly setLocalizationRo)
        {
            // The vestige callbacks are wrapped so each listener also gets this screen's card.
            card.OnVestigeIconHovered = (tempCardData) =>
            {
                OnVestigeIconHovered?.Invoke(tempCardData, card);
            };
            // After a vestige icon loses hover, OnCardHovered is raised with the card so listeners
            // treat the card as hovered again. The gamepadCanceled flag is ignored here.
            card.OnVestigeIconUnhovered = (bool gamepadCanceled) =>
            {
                OnVestigeIconUnhovered?.Invoke();
                OnCardHovered?.Invoke(card);
            };
            card.OnVestigeIconGamepadCloseInputPressed = (vestigeIcon) => { OnVestigeIconGamepadCloseInputPressed?.Invoke(card); };
            // These assignments copy the delegates as they are right now. The card never sees
            // subscribers added to these actions after Initialize, so set them before calling it.
            card.OnCardHovered = OnCardHovered;
            card.OnCardUnhovered = OnCardUnhovered;
            card.OnCardXGenericPressed = OnCardXGenericPressed;

            card.Initialize(setClientAssetDb, setEventDb, setLocalizationRo);
            // Hiding goes through the SetVisible override, which also clears the card and the
            // hash.
            SetVisible(false);
        }

        public void Clear()
        {
            card.Clear();
            lastHash = -1;
            FromExplicitClick = false;
        }

        /// <summary>
        /// Hiding always calls Clear first, so showing the same content again makes the next Set
        /// refill the card.
        /// </summary>
        public override void SetVisible(bool visible)
        {
            if (!visible)
                Clear();
            base.SetVisible(visible);
        }

        public void FocusCardNavigation()
        {
            card.FocusNavigation();
        }

        public bool Set(EntityHandle ownerEntHandle, IItemable itemable, EntityHandle itemEntHandle, IEnumerable<StatEntryData> statEntries, IEnumerable<(StatData statData, int amount)> dynamicStats, LansaLix.Ares.WorldEngine.IReadonly worldEngineRo, LansaLix.Ares.WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, ILocalizationParameterContext localizationContext)
        {
            // The hash covers the item guid, the item handle, every stat guid and value, every
            // dynamic stat guid and amount, and the owner. Both sequences are enumerated here and
            // again by card.Set, so they must yield the same items both times.
            VerifyHash vh = new VerifyHash(null);
            vh.Advance(itemable.Guid, nameof(Set));
            vh.Advance(itemEntHandle, nameof(Set));
            foreach (var statEntryData in statEntries)
            {
                vh.Advance(statEntryData.StatData.Guid, nameof(Set));
                vh.Advance(statEntryData.Value, nameof(Set));
            }
            foreach (var (statData, amount) in dynamicStats)
            {
                vh.Advance(statData.Guid, nameof(Set));
                vh.Advance(amount, nameof(Set));
            }
            vh.Advance(ownerEntHandle, nameof(Set));
            int hash = vh.hash;

            if (lastHash == hash)
                return false;
            lastHash = hash;

            bool isMastered = false;
            // Cards go to the right anchor by default. Equipment with CanConsume set goes to the
            // left instead. Items that are not equipment stay on the right and are never marked
            // mastered.
            RectTransform rt = rtRight;
            if (itemable is EquipmentData equipData)
            {
                // Mastery is looked up only while the owner entity is still in the entity DB;
                // otherwise it is false.
                isMastered = worldStateRo.GetEntityDBRo().GetHasEntity(ownerEntHandle) ? InventoryDBHelper.IsVestigeMastered(ownerEntHandle, equipData, worldEngineRo, worldStateRo, assetLibrary) : false;
                if (equipData.CanConsume)
                {
                    rt = rtLeft;
                }
            }
            card.transform.position = rt.transform.position;
            card.Set(itemable, itemEntHandle, statEntries, dynamicStats, isMastered, -1, true, false, ownerEntHandle, worldStateRo.GetUnitCombatDBRo(), localizationContext);
            card.SetGamepadHints(CardUI.GamepadHintFlags.ShowBHints | CardUI.GamepadHintFlags.ShowXHints | CardUI.GamepadHintFlags.OnlyXYHintIfVestige);
            return true;
        }

        public bool Set(AbilityData ability, EntityHandle playerEntHandle, ILocalizationParameterContext localizationContext, AbilityDataVisualStateOverride visualStateOverride = null)
        {
            VerifyHash vh = new VerifyHash(null);
            // Only the ability guid and the player handle are hashed. A call with the same pair
            // but a different visualStateOverride or localization context returns false and does
            // not refresh the card.
            vh.Advance(ability.Guid, nameof(Set));
            vh.Advance(playerEntHandle, nameof(Set));
            int hash = vh.hash;

            if (lastHash == hash)
                return false;
            lastHash = hash;

            // Ability cards are always placed at the left anchor.
            card.transform.position = rtLeft.transform.position;
            card.Set(ability, playerEntHandle, isAscension: false, isNecessaryToCompleteQuest: false, localizationContext, visualStateOverride: visualStateOverride);
            return true;
        }

        public bool Set(TrinketData trinket, EntityHandle playerEntHandle, ILocalizationParameterContext localizationContext)
        {
            VerifyHash vh = new VerifyHash(null);
            vh.Advance(trinket.Guid, nameof(Set));
            vh.Advance(playerEntHandle, nameof(Set));
            int hash = vh.hash;

            if (lastHash == hash)
                return false;
            lastHash = hash;

            // Trinket cards are placed at the right anchor and show only the B hints.
            card.transform.position = rtRight.transform.position;
            card.Set(trinket, playerEntHandle, localizationContext);
            card.SetGamepadHints(CardUI.GamepadHintFlags.ShowBHints);
            // With a gamepad, OnCardHovered is raised as soon as the trinket is shown. Otherwise
            // it waits for the card's own hover callback.
            if (NavigationHelper.IsUsingGamepad)
                OnCardHovered?.Invoke(card);
            return true;
        }

        /// <summary>
        /// The flag stays true until Clear runs, which happens when the screen is hidden.
        /// </summary>
        public void SetFromExplicitClick()
        {
            FromExplicitClick = true;
        }

        // nav movement (LeftStickNav - LeftStickRight) from the card stack, and then
        // (WindowNav - WindowNavRight) from the card itself, hooks into the
        // RaidEventsNavigationSignalConsumer
        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            // A hidden screen consumes no input.
            if (!IsVisible())
                return false;

            switch (inputSignal.InputName)
            {
                // Movement, d-pad and right-click inputs always pass through unhandled, before the
                // card sees them.
                case GameInputName.MoveInDir:
                case GameInputName.DPadLeftGeneric:
                case GameInputName.DPadRightGeneric:
                case GameInputName.DPadUpGeneric:
                case GameInputName.DPadDownGeneric:
                case GameInputName.RightClick:
                    return false;
                default:
                    break;
            }

            // The card gets the first chance at every other input.
            if (card.ApplyScreenInput(inputSignal))
                return true;

            // need to update this in anyone needs to respond to hover/unhover gamepad events
            if (inputSignal.InputName == GameInputName.PointerEnter ||
                inputSignal.InputName == GameInputName.PointerExit ||
                inputSignal.InputName == GameInputName.NavEnter ||
                inputSignal.InputName == GameInputName.NavExit ||
                inputSignal.InputName == GameInputName.Navigate ||
                inputSignal.InputName == GameInputName.LeftStickGeneric)
                return false;

            // we want to close the screen
            if (inputSignal.WasPressedThisFrame)
                OnCloseScreen?.Invoke();

            // Any other press raises OnCloseScreen, but only EscapeScreen is reported as consumed.
            // For example, an unhandled button press closes the screen and still returns false, so
            // other handlers can act on it.
            return inputSignal.InputName == GameInputName.EscapeScreen;
        }
    }
}

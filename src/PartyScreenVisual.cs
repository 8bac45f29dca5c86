/*
 * Drives a party panel made of a fixed list of character display slots plus a party details
 * button. It fills the slots from per-member data and wires gamepad navigation across them.
 * Initialize must run first: it copies the screen's callback delegates into every slot,
 * initializes each slot with the shared databases and hides it. SetPartyMemberData then hides
 * slots beyond the member count, fills and shows the rest, toggles the details button, and
 * rebuilds vertical navigation over whatever is active. ApplyScreenInput offers input to the
 * details button before the slots.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class PartyScreenVisual : BaseScreenVisual
    {
        public const string ResourceName = "PartyScreenVisual";

        [SerializeField] private GameUIButton partyDetailsButton = null;
        /// <summary>
        /// Slots in on-screen order; slot i shows partyMemberDatas[i], so the slot count caps how
        /// many members can be shown.
        /// </summary>
        [SerializeField] private List<CharacterPartyDisplayUI> characterDisplayUIs = new List<CharacterPartyDisplayUI>();

        /// <summary>
        /// Invoked directly by ApplyScreenInput, so it can be assigned at any time.
        /// </summary>
        public Action OnPartyDetailsButtonSelected;
        /// <summary>
        /// This and the four friends and player delegates below are copied into each slot by
        /// Initialize, so they must be assigned before Initialize runs; assigning them afterwards
        /// does not reach the slots.
        /// </summary>
        public Action OnMatchmakingCanceled;

        public Action OnFriendsButtonSelected;
        public Action<string, string, Vector3> OnFriendsButtonHovered;
        public Action OnFriendsButtonUnhovered;
        public Action<string, string> OnPlayerInteractButtonSelected;

        public override string GetResourceName()
        { return ResourceName; }

        /// <summary>
        /// Returns the first navigation button found in slot order. The details button is used only
        /// when no slot offers one and it is active. Returns null when neither exists.
        /// </summary>
        public override Selectable FirstGamepadSelectable
        {
            get
            {
                GameUIButton button = null;
                foreach (CharacterPartyDisplayUI characterDisplayUI in characterDisplayUIs)
                {
                    // The loop stops at the first slot that returns a button, so earlier slots
                    // take precedence.
                    button = characterDisplayUI.GetFirstNavigationButton();
                    if (button != null)
                    { break; }
                }

                if (button == null && partyDetailsButton.gameObject.activeSelf)
                { button = partyDetailsButton; }

                if (button != null)
                { return button.GetSelectable(); }

                return null;
            }
        }

        /// <summary>
        /// Every slot ends up hidden here and stays hidden until SetPartyMemberData shows it.
        /// </summary>
        public void Initialize(
            ClientAssetDB setClientAssetDb, 
            EventDB setEventDb, 
            ResourceRegistrySystem.State.IReadonly setResourcesRo, 
            AssetLibrary setAssetLibrary)
        {
            foreach (CharacterPartyDisplayUI characterDisplayUI in characterDisplayUIs)
            {
                characterDisplayUI.OnCancelSearchSelected = OnMatchmakingCanceled;
                characterDisplayUI.OnFriendsButtonSelected = OnFriendsButtonSelected;
                characterDisplayUI.OnFriendsButtonHovered = OnFriendsButtonHovered;
                characterDisplayUI.OnFriendsButtonUnhovered = OnFriendsButtonUnhovered;
                characterDisplayUI.OnPlayerInteractButtonSelected = OnPlayerInteractButtonSelected;

                characterDisplayUI.Initialize(setClientAssetDb, setEventDb, setResourcesRo, setAssetLibrary);

                characterDisplayUI.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Slots past the data count are reset and hidden, and the first slots are filled and
        /// shown. With 4 slots and 2 entries, slots 2 and 3 are hidden and slot 0 shows a party
        /// member. Slot 1 becomes a plus button if canShowPlusButton is true and no matchmaking is
        /// running.
        /// </summary>
        public void SetPartyMemberData( 
            List<PartyMemberVisualData> partyMemberDatas, 
            bool canShowPlusButton, 
            bool canShowPartyButton, 
            bool isPlayerTurn, 
            bool isMatchmakingInProgress, 
            bool displayFullPreviewInformation, 
            EntityHandle playerEntityHandle, 
            VisualEffectsSystem.State.IFxRequest vfxState, 
            PlayerAppearanceCache playerAppearanceCache, 
            WorldState.IReadonly worldStateRo, 
            AssetLibrary assetLibrary)
        {
            for (int i = 0; i < characterDisplayUIs.Count; ++i)
            {
                if (i >= partyMemberDatas.Count)
                {
                    // Hidden slots are reset to the plus-button type, so no member view remains in
                    // them.
                    characterDisplayUIs[i].SetVisualType( CharacterPartyDisplayUI.VisualType.PlusButton, isMatchmakingInProgress);
                    characterDisplayUIs[i].gameObject.SetActive(false);
                }
            }

            // Stops at whichever list is shorter, so member data beyond the slot count is ignored.
            for (int i = 0; i < partyMemberDatas.Count && i < characterDisplayUIs.Count; ++i)
            {
                CharacterPartyDisplayUI display = characterDisplayUIs[i];

                // Only the last data entry can become the plus button, and never while matchmaking
                // is in progress. Its name and stats are still applied below.
                if (i == partyMemberDatas.Count -1 && canShowPlusButton && !isMatchmakingInProgress)
                { display.SetVisualType(CharacterPartyDisplayUI.VisualType.PlusButton, isMatchmakingInProgress); }
                else
                { display.SetVisualType(CharacterPartyDisplayUI.VisualType.PartyMember, isMatchmakingInProgress); }
                
                PartyMemberVisualData memberData = partyMemberDatas[i];

                // The last argument marks the local player's own entry by comparing its entity
                // handle with playerEntityHandle.
                display.SetCharacterName(
                    memberData.characterName,
                    memberData.playerId,
                    memberData.partyLeader,
                    memberData.entityHandle == playerEntityHandle);

                // A valid entity handle is what marks the member as in the run.
                display.SetInRun(memberData.entityHandle.IsValid);

                // Without a valid appearance id, every stat, level, mana and render update is
                // skipped and only the character render is hidden.
                if (memberData.playerAppearance.Id.IsValid)
                {
                    if (memberData.hpEnergyShield.HasValue)
                    {
                        // When no prediction is present, the current value is passed again as the
                        // predicted one, so the preview matches the current value.
                        display.SetHpEnergyShield(
                            memberData.hpEnergyShield.Value,
                            memberData.predictedHpEnergyShield ?? memberData.hpEnergyShield.Value,
                            isPlayerTurn,
                            displayFullPreviewInformation);
                    }

                    // -1 marks an unknown value here and in the level and mana checks below; for
                    // such a value the setter is not called.
                    if (memberData.currentRunCurrency != -1)
                    {
                        display.SetRunCurrency(memberData.currentRunCurrency);
                    }

                    if (memberData.currentGlyphCurrency != -1)
                    {
                        display.SetGlyphCurrency(memberData.currentGlyphCurrency);
                    }

                    if (memberData.currentLevel != -1)
                    {
                        // The level is shown only when the difficulty data is set; null skips the
                        // level even when a level is known.
                        var difficultyLevelData = memberData.difficultyLevelData;

                        if (difficultyLevelData != null)
                        {
                            display.SetLevel(memberData.currentLevel, difficultyLevelData.Guid);
                        }
                    }

                    // Mana is shown only when both values are known. If current exceeds max, max
                    // is raised to match: current 12 with max 10 is shown as 12 of 12.
                    if (memberData.currentMana != -1 && memberData.maxMana != -1)
                    {
                        if (memberData.currentMana > memberData.maxMana)
                        { memberData.maxMana = memberData.currentMana; }

                        display.SetMana(memberData.currentMana, memberData.maxMana);
                    }

                    display.SetEndedTurn(memberData.hasEndedTurn);

                    // Class icon, nameplate, render and the appearance cache are refreshed only
                    // when the entry asks for it, and the flag on memberData is then cleared.
                    if (memberData.refreshCharacterRender)
                    {
                        display.SetAddressableClass(memberData.addressableClassIcon, memberData.entityHandle);
                        display.SetAddressableNameplate(memberData.addressableNameplate, memberData.entityHandle);
                        display.SetCharacterRender(memberData.playerAppearance, vfxState, worldStateRo);
                        playerAppearanceCache.UpdateEntry(memberData.playerAppearance.PlayerEntHandle, memberData.playerAppearance.IsLocalPlayer, worldStateRo, assetLibrary);
                        memberData.refreshCharacterRender = false;
                    }
                }
                else
                {
                    display.SetCharacterRenderVisibility(false);
                }

                display.gameObject.SetActive(true);
            }

            // The button's active state must be set before the navigation list below reads
            // activeSelf.
            partyDetailsButton.gameObject.SetActive(canShowPartyButton);

            // Collects the active buttons, details button first and then each active slot's
            // buttons in slot order, and links them vertically. The list is used only inside the
            // using block.
            using (GenericPools.GetList(out List<GameUIButton> buttons))
            {
                if (partyDetailsButton.gameObject.activeSelf)
                { buttons.Add(partyDetailsButton); }

                foreach (CharacterPartyDisplayUI characterDisplayUI in characterDisplayUIs)
                {
                    if (characterDisplayUI.gameObject.activeSelf)
                    { characterDisplayUI.GetNavigationButtons(buttons); }
                }

                NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Vertical, buttons, true);
            }
        }

        /// <summary>
        /// Slot 0 always shows its banner, and the flag only affects the other slots. With false
        /// and 3 slots, the result is true, false, false.
        /// </summary>
        public void SetDisplayBanner( bool setDisplayBanner )
        {
            for (int i = 0; i < characterDisplayUIs.Count; ++i)
            {
                var displayBanner = i == 0 || setDisplayBanner;
                characterDisplayUIs[i].SetDisplayBanner(displayBanner);
            }
        }

        /// <summary>
        /// Hidden slots are skipped; only active slots have their render updated.
        /// </summary>
        public void UpdateCharacterRenders(VisualEffectsSystem.State.IFxRequest vfxState, WorldState.IReadonly worldStateRo )
        {
            foreach ( CharacterPartyDisplayUI characterDisplayUI in characterDisplayUIs )
            {
                if ( characterDisplayUI.gameObject.activeSelf )
                {
                    characterDisplayUI.UpdateCharacterRender(vfxState, worldStateRo );
                }
            }
        }

        public Vector3 GetWorldPositionForPartyButton()
        { return partyDetailsButton.transform.position; }

        /// <summary>
        /// The details button has priority. It fires on its own trigger, or on D-pad up while it is
        /// active and nothing is selected. Otherwise each slot is offered the input in order, and
        /// the first one that consumes it ends the search. The method returns false when nothing
        /// used the input.
        /// </summary>
        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            if (partyDetailsButton.TryTrigger(inputSignal) || 
                (partyDetailsButton.gameObject.activeSelf && inputSignal.InputName == GameInputName.DPadUpGeneric && NavigationHelper.GetCurrentSelectedObject() == null))
            {
                OnPartyDetailsButtonSelected?.Invoke();
                return true;
            }

            foreach (CharacterPartyDisplayUI characterDisplayUI in characterDisplayUIs)
            {
                if (characterDisplayUI.ApplyScreenInput(inputSignal))
                { return true; }
            }

            return false;
        }
    }
}

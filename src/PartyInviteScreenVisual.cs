/*
 * Builds a two-tab Parties/Friends visual that shows one inner area at a time and forwards screen
 * data to those areas. Initialize copies its callback fields into the inner areas, so the owner
 * must assign the fields first. ApplyScreenInput checks tab switching (tab buttons or LB/RB)
 * first. It then offers input to the parties area and the friends area, and finally handles
 * closing through the X button or escape/B.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class PartyInviteScreenVisual : BaseScreenVisual
    {
        public const string ResourceName = "PartyInviteScreenVisual";
        [SerializeField]
        private ArtemisTextButton partiesButton = default;
        [SerializeField]
        private ArtemisTextButton friendsButton = default;
        [SerializeField]
        private GameUIButton xButton = default;
        [SerializeField]
        private PartiesInnerAreaUI partiesInnerAreaUI = default;
        [SerializeField]
        private FriendsInnerAreaUI friendsInnerAreaUI = default;
        
        // Callbacks
        public Action<FMODUnity.EventReference?> OnXButtonPressed;
        public Action<PartySystem.State.MatchmakingPool, PartySystem.State.MatchmakingPartySize> Party_OnStartMatchmaking;
        
        public Action<PlatformFriend> Friends_OnInviteButtonPressed;
        public Action Friends_OnRequestFriendListsRefresh;
        
        // Data
        private Tab lastTab = Tab.None;

        public override string GetResourceName() => ResourceName;

        /// <summary>
        /// Returns the first selectable of whichever inner area is active, with parties checked
        /// first. Returns null when neither area is active.
        /// </summary>
        public override Selectable FirstGamepadSelectable
        {
            get
            {
                if (partiesInnerAreaUI.gameObject.activeSelf)
                {
                    return partiesInnerAreaUI.FirstGamepadSelectable; 
                }
                if (friendsInnerAreaUI.gameObject.activeSelf)
                {
                    return friendsInnerAreaUI.FirstGamepadSelectable;
                }

                return null;
            }
        }
        
        public void Initialize()
        {
            // The delegate values are captured at this point, so later reassignment of these
            // fields does not reach the inner areas.
            partiesInnerAreaUI.OnStartMatchmaking = Party_OnStartMatchmaking;
            partiesInnerAreaUI.Initialize();

            friendsInnerAreaUI.OnInviteButtonPressed = Friends_OnInviteButtonPressed;
            friendsInnerAreaUI.OnRequestFriendListsRefresh = Friends_OnRequestFriendListsRefresh;
            friendsInnerAreaUI.Initialize();
        }

        public void SetFriendsArea(IReadOnlyList<PlatformFriend> platformFriends, bool isPlayerAllowedToUseInvite, string currentPartyId)
        {
            friendsInnerAreaUI.Set(platformFriends, isPlayerAllowedToUseInvite, currentPartyId);
        }

        public void SetPartiesArea(bool isMatchmakingAllowed)
        {
            partiesInnerAreaUI.Set(isMatchmakingAllowed);
        }
        
        public void SetTab(Tab tab)
        {
            // Re-selecting the current tab leaves the states and navigation focus untouched.
            if (lastTab == tab)
            {
                return;
            }

            lastTab = tab;
            
            // Party
            partiesButton.SetState(tab == Tab.Parties ? GameUIButton.StateType.Activated : GameUIButton.StateType.Enabled);
            partiesInnerAreaUI.gameObject.SetActive(tab == Tab.Parties);
            
            // Friends
            friendsButton.SetState(tab == Tab.Friends ? GameUIButton.StateType.Activated : GameUIButton.StateType.Enabled);
            friendsInnerAreaUI.gameObject.SetActive(tab == Tab.Friends);
            
            // Runs after the area toggles because FirstGamepadSelectable depends on which area is
            // now active.
            NavigationHelper.SetNavigationSelectable(FirstGamepadSelectable); // Required
        }
        
        public void SetFriendsSpinnerVisible(bool isVisible)
        {
            friendsInnerAreaUI.SetSpinnerVisible(isVisible);
        }
        
        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            // LB and RB switch tabs on any signal with that input name, regardless of button hover
            // or focus.
            if (partiesButton.TryTrigger(inputSignal) || inputSignal.InputName == GameInputName.LBGeneric)
            {
                SetTab(Tab.Parties);
                return true;
            }
            else if (friendsButton.TryTrigger(inputSignal) || inputSignal.InputName == GameInputName.RBGeneric)
            {
                SetTab(Tab.Friends);
                return true;
            }
            
            // Both areas are offered input whichever tab is shown. The friends area's call also
            // advances its refresh cooldown.
            if (partiesInnerAreaUI.ApplyScreenInput(inputSignal))
            {
                return true;
            }
            
            if (friendsInnerAreaUI.ApplyScreenInput(inputSignal))
            {
                return true;
            }
            
            // Close logic
            if (xButton.TryTrigger(inputSignal))
            {
                // A click on X passes null, so no close sound plays. Escape or B passes the X
                // button's selected-audio event.
                OnXButtonPressed?.Invoke(null);
                return true;
            }

            if (inputSignal.InputName == GameInputName.EscapeScreen || inputSignal.InputName == GameInputName.BGeneric)
            {
                OnXButtonPressed?.Invoke(xButton.GetButtonSelectedAudioEvent());
                return true;
            }
            
            return false;
        }
        
        /// <summary>
        /// None is used only as the initial lastTab value.
        /// </summary>
        public enum Tab
        {
            None,
            Parties,
            Friends
        }
    }
}

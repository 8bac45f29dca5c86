/*
 * Holds three queue options, three party-size checkboxes and a search button. Initialize checks
 * all six and builds a two-row navigation grid, with search reached downward from the size row.
 * ApplyScreenInput offers input to each control in turn. Toggling any of them re-evaluates whether
 * search is enabled, and pressing search combines the checked options into flags and raises
 * OnStartMatchmaking. Set swaps the search button for the in-party object when matchmaking is not
 * allowed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class PartiesInnerAreaUI : MonoBehaviour
    {
        [SerializeField]
        private MatchmakingFrameUI matchmakingUnranked = default;
        [SerializeField]
        private MatchmakingFrameUI matchmakingRanked = default;
        [SerializeField]
        private MatchmakingFrameUI matchmakingDaily = default;
        [SerializeField]
        private ArtemisTextButton searchButton = default;
        [SerializeField]
        private GameObject inPartyObject = default;
        [SerializeField]
        private CheckboxUI partyControl2P = default;
        [SerializeField]
        private CheckboxUI partyControl3P = default;
        [SerializeField]
        private CheckboxUI partyControl4P = default;
        /// <summary>
        /// Receives the OR of the checked pools and the OR of the checked party sizes.
        /// </summary>
        public Action<PartySystem.State.MatchmakingPool, PartySystem.State.MatchmakingPartySize> OnStartMatchmaking = default;
        
        public Selectable FirstGamepadSelectable => matchmakingUnranked.Button.GetSelectable();

        public void Initialize()
        {
            // Everything starts checked, so search begins with at least one pool and one size
            // selected.
            matchmakingUnranked.Set(true);
            matchmakingRanked.Set(true);
            matchmakingDaily.Set(true);
            partyControl2P.Set(true);
            partyControl3P.Set(true);
            partyControl4P.Set(true);
            
            // The pooled list is returned when usingList is disposed at the end of the method.
            using var usingList = GenericPools.GetList<GameUIButton>(out var buttons);
            buttons.Add(matchmakingUnranked.Button);
            buttons.Add(matchmakingRanked.Button);
            buttons.Add(matchmakingDaily.Button);
            buttons.Add(partyControl2P.Button);
            buttons.Add(partyControl3P.Button);
            buttons.Add(partyControl4P.Button);
            // Six buttons in two rows of three, row first: the three queue frames, then the three
            // party-size boxes.
            NavigationHelper.SetGridButtonNavigationRowFirst(buttons, 2, false);
            
            // Now set up default navigation for the grid between it and searchButton
            partyControl2P.Button.SetOverrideNavigation(null, searchButton.GetSelectable(), null, null);
            // Moving down from any size box lands on search.
            partyControl3P.Button.SetOverrideNavigation(null, searchButton.GetSelectable(), null, null);
            partyControl4P.Button.SetOverrideNavigation(null, searchButton.GetSelectable(), null, null);
            // Moving up from search always lands on the 2P box, whichever size box was left last.
            searchButton.SetOverrideNavigation(partyControl2P.Button.GetSelectable(), null, null, null);
        }

        public void Set(bool isMatchmakingAllowed)
        {
            // Search and the in-party object swap visibility. Only the three queue frames lose
            // interactivity; the size boxes stay interactive.
            searchButton.gameObject.SetActive(isMatchmakingAllowed);
            inPartyObject.SetActive(!isMatchmakingAllowed);
            
            matchmakingUnranked.SetInteractable(isMatchmakingAllowed);
            matchmakingRanked.SetInteractable(isMatchmakingAllowed);
            matchmakingDaily.SetInteractable(isMatchmakingAllowed);
        }

        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            // The first control that consumes the input ends handling, and later controls never
            // see it.
            if (matchmakingUnranked.ApplyScreenInput(inputSignal))
            {
                SetSearchButtonState();
                return true;
            }
            if (matchmakingRanked.ApplyScreenInput(inputSignal))
            {
                SetSearchButtonState();
                return true;
            }
            if (matchmakingDaily.ApplyScreenInput(inputSignal))
            {
                SetSearchButtonState();
                return true;
            }
            if (partyControl2P.TryTrigger(inputSignal))
            {
                SetSearchButtonState();
                return true;
            }
            if (partyControl3P.TryTrigger(inputSignal))
            {
                SetSearchButtonState();
                return true;
            }
            if (partyControl4P.TryTrigger(inputSignal))
            {
                SetSearchButtonState();
                return true;
            }
            if (searchButton.TryTrigger(inputSignal))
            {
                // Each checked option is ORed in starting from Invalid. A value that receives no
                // flag remains Invalid, and the final check tests for that.
                var pools = PartySystem.State.MatchmakingPool.Invalid;
                var sizes = PartySystem.State.MatchmakingPartySize.Invalid;
                
                if (partyControl2P.IsChecked)
                {
                    sizes |= PartySystem.State.MatchmakingPartySize.Two;
                }
                if (partyControl3P.IsChecked)
                {
                    sizes |= PartySystem.State.MatchmakingPartySize.Three;
                }
                if (partyControl4P.IsChecked)
                {
                    sizes |= PartySystem.State.MatchmakingPartySize.Four;
                }
                if (matchmakingUnranked.IsChecked)
                {
                    pools |= PartySystem.State.MatchmakingPool.Quick;
                }
                if (matchmakingRanked.IsChecked)
                {
                    pools |= PartySystem.State.MatchmakingPool.Deep;
                }
                if (matchmakingDaily.IsChecked)
                {
                    pools |= PartySystem.State.MatchmakingPool.Daily;
                }

                // Search consumes the input even when nothing is sent because no pool or no size
                // was checked.
                if (pools != PartySystem.State.MatchmakingPool.Invalid && 
                    sizes != PartySystem.State.MatchmakingPartySize.Invalid)
                {
                    OnStartMatchmaking?.Invoke(pools, sizes);
                }
                
                return true;
            }
             
            return false;
        }
        
        /// <summary>
        /// Search is enabled only with at least one pool and at least one size. Example: Ranked
        /// with 3P gives enabled, and unchecking 3P while 2P and 4P are off gives disabled.
        /// </summary>
        private void SetSearchButtonState()
        {
            bool canMatch =
                (matchmakingUnranked.IsChecked || matchmakingRanked.IsChecked || matchmakingDaily.IsChecked) &&
                (partyControl2P.IsChecked || partyControl3P.IsChecked || partyControl4P.IsChecked);
            searchButton.SetState(canMatch ? GameUIButton.StateType.Enabled : GameUIButton.StateType.Disabled, false);
        }
    }
}

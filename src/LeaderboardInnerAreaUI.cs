/*
 * Runs a paged daily-challenge leaderboard panel with filters for party size, today or yesterday,
 * and friends only, plus a results area per party size, page buttons, and spinner, error and empty
 * views. Initialize fills the filters and shows the spinner. Set draws a received page and stores
 * hashes of the filter and page state. Update then calls CheckFilterChanged every frame, which
 * compares fresh hashes with the stored ones and, on a change, shows the spinner and raises
 * OnLeaderboardRefreshPageRequested. ApplyScreenInput only edits currentPage or
 * focusPlayerNextUpdate, and the request follows on the next Update. While the spinner is visible
 * no request is sent, so Set or SetLeaderboardErrorState must answer each one.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares.Networking;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using System.Linq;
namespace LansaLix
{
    public sealed class LeaderboardInnerAreaUI : MonoBehaviour
    {
        /// <summary>
        /// Used for the date label, so a start date shows as year-month-day with no time part.
        /// </summary>
        private const string DateTimeFormat = "yyyy-MM-dd";

        [SerializeField] [Header("Filter Area")]
        private ArtemisDropdown playerCountDropdown;

        [SerializeField]
        private ArtemisDropdown timeFilterDropdown;

        [SerializeField]
        private CheckboxUI onlySteamFriendsCheckbox;

        [SerializeField] [Header("Header Area")]
        private LocalizeStringEvent playerCountLocEvent;

        [SerializeField]
        private TextMeshProUGUI currentDateLabel;

        [SerializeField] [Header("Inner Area")]
        private GameObject innerArea1P;

        [SerializeField]
        private GameObject innerArea2P;

        [SerializeField]
        private GameObject innerArea3P;

        [SerializeField]
        private GameObject innerArea4P;

        [SerializeField]
        private LeaderboardEntryUI headerEntry;

        [SerializeField]
        private List<LeaderboardEntryUI> leaderboardEntries1P = new List<LeaderboardEntryUI>();

        [SerializeField]
        private List<LeaderboardEntryUI> leaderboardEntries2P = new List<LeaderboardEntryUI>();

        [SerializeField]
        private List<LeaderboardEntryUI> leaderboardEntries3P = new List<LeaderboardEntryUI>();

        [SerializeField]
        private List<LeaderboardEntryUI> leaderboardEntries4P = new List<LeaderboardEntryUI>();

        [Header("Pagination Area")] [SerializeField]
        private GameUIButton leftAllButton;

        [SerializeField]
        private GameUIButton leftOneButton;

        [SerializeField]
        private GameUIButton playerPageButton;
        
        [SerializeField]
        private GameUIButton rightOneButton;

        [SerializeField]
        private GameUIButton rightAllButton;

        [SerializeField]
        private LocalizeStringEvent paginationLocEvent;

        [Header("Messaging Areas")] [SerializeField]
        private Spinner spinner;

        [SerializeField]
        private GameObject errorStateObject;

        [SerializeField]
        private GameObject emptyStateObject;

        /// <summary>
        /// Zero-based page index. ApplyScreenInput may push it out of range, even to int.MinValue
        /// or int.MaxValue, and CheckFilterChanged clamps it before hashing; with 5 pages,
        /// int.MaxValue becomes 4.
        /// </summary>
        private int currentPage;
        /// <summary>
        /// Page count from the last Set, the total entry count over the rows per page rounded up;
        /// it is 0 when the leaderboard has no entries.
        /// </summary>
        private int numPagesForSlice;
        /// <summary>
        /// -1 only marks that no hash has been stored yet; Set or the error state replaces it
        /// before any comparison can send a request.
        /// </summary>
        private int lastFilterHash = -1;
        /// <summary>
        /// Covers the filters plus currentPage, so a page change alone is enough to trigger a new
        /// request.
        /// </summary>
        private int lastCombinedHash = -1;
        /// <summary>
        /// Stays false until Set or the error state runs, so nothing is requested while the first
        /// answer is pending.
        /// </summary>
        private bool hasReceivedFirstSet;
        /// <summary>
        /// Raised by the player-page input; it forces page 0 and a request even when nothing else
        /// changed, and is cleared once that request is sent or a page arrives.
        /// </summary>
        private bool focusPlayerNextUpdate;

        /// <summary>
        /// Called with party size 1 to 4, the focus flag, the friends-only flag, zero-based page,
        /// rows per page and whether today is selected.
        /// </summary>
        public LogbookScreen.OnLeaderboardRefreshPageRequestedDelegate OnLeaderboardRefreshPageRequested;

        public Selectable GetFirstGamepadSelectable() => playerCountDropdown.GetSelectable();

        /// <summary>
        /// Polling each frame lets dropdown, checkbox and page input all feed one request path.
        /// </summary>
        private void Update()
        {
            if (hasReceivedFirstSet)
            {
                CheckFilterChanged(false);
            }
        }

        /// <summary>
        /// Option order matters: party-size index plus one is the party size, and time index 0
        /// means today, 1 yesterday. The spinner is shown so CheckFilterChanged sends nothing until
        /// the first Set or error arrives.
        /// </summary>
        public void Initialize(LocalizationSystem.State.IReadonly localizationRo)
        {
            playerCountDropdown.SetOptions(new List<string>
            {
                localizationRo.Localize("UI_Logbook_Leaderboard_SoloParty"),
                localizationRo.Localize("UI_Logbook_Leaderboard_TwoPlayers"),
                localizationRo.Localize("UI_Logbook_Leaderboard_ThreePlayers"),
                localizationRo.Localize("UI_Logbook_Leaderboard_FourPlayers")
            });
            playerCountDropdown.SetCurrentOption(0);
            playerCountDropdown.Close();

            timeFilterDropdown.SetOptions(new List<string>
            {
                localizationRo.Localize("UI_Logbook_LeaderboardToday"),
                localizationRo.Localize("UI_Logbook_LeaderboardYesterday")
            });
            timeFilterDropdown.SetCurrentOption(0);
            timeFilterDropdown.Close();

            onlySteamFriendsCheckbox.Set(false);
            
            SetLeaderboardSpinnerActive(active: true);

            NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Horizontal,
                playerCountDropdown, timeFilterDropdown, onlySteamFriendsCheckbox.Button);
        }

        /// <summary>
        /// Party sizes other than 2, 3 or 4, such as 0 or 5, fall back to the solo row count.
        /// </summary>
        public int GetNumUIEntriesPerPage(int numPlayers)
        {
            return numPlayers switch
            {
                4 => leaderboardEntries4P.Count,
                3 => leaderboardEntries3P.Count,
                2 => leaderboardEntries2P.Count,
                _ => leaderboardEntries1P.Count,
            };
        }

        /// <summary>
        /// Turning it on hides every results area and the error and empty views; turning it off
        /// hides only the spinner, leaving the caller to pick what to show.
        /// </summary>
        public void SetLeaderboardSpinnerActive(bool active)
        {
            if (active)
            {
                innerArea1P.SetActive(value: false);
                innerArea2P.SetActive(value: false);
                innerArea3P.SetActive(value: false);
                innerArea4P.SetActive(value: false);
                
                errorStateObject.SetActive(value: false);
                emptyStateObject.SetActive(value: false);
            }
            spinner.gameObject.SetActive(value: active);
        }

        public void SetLeaderboardErrorState()
        {
            SetLeaderboardSpinnerActive(false);

            errorStateObject.SetActive(value: true);
            // Marked as received so that Update starts checking. The error state still blocks
            // repeat requests in CheckFilterChanged until a filter or the page changes.
            hasReceivedFirstSet = true;
            // Storing the current hashes stops Update from repeating the failed request straight
            // away.
            lastFilterHash = GetFilterHash();
            lastCombinedHash = GetCombinedHash();

            LocalizationHelper.SetIntVariable(playerCountLocEvent, "count", 1);
        }

        /// <summary>
        /// playerCountOption is a party size from 1 to 4 and is also used to set the dropdown to
        /// index playerCountOption minus one.
        /// </summary>
        public void Set(DailyChallengeLeaderboardWrapper wrapper, int playerCountOption, string localPlayerId, bool isTodaysChallenge)
        {
            SetLeaderboardSpinnerActive(false);

            // The time dropdown is synced to the data shown so the stored filter hash matches it
            // and no new request fires.
            timeFilterDropdown.SetCurrentOption(isTodaysChallenge ? 0 : 1);
            
            GameObject activeInnerArea;
            List<LeaderboardEntryUI> activeLeaderboardEntries;
            switch (playerCountOption)
            {
                case 2:
                    activeInnerArea = innerArea2P;
                    activeLeaderboardEntries = leaderboardEntries2P;
                    break;
                case 3:
                    activeInnerArea = innerArea3P;
                    activeLeaderboardEntries = leaderboardEntries3P;
                    break;
                case 4:
                    activeInnerArea = innerArea4P;
                    activeLeaderboardEntries = leaderboardEntries4P;
                    break;
                default:
                    activeInnerArea = innerArea1P;
                    activeLeaderboardEntries = leaderboardEntries1P;
                    break;
            }

            if (activeInnerArea == null || activeLeaderboardEntries == null)
                return;

            // All rows are hidden first, so rows beyond the returned entries stay hidden.
            foreach (var leaderboardEntry in activeLeaderboardEntries)
            {
                leaderboardEntry.gameObject.SetActive(value: false);
            }
            activeInnerArea.SetActive(wrapper.leaderboardEntries.Length != 0);
            emptyStateObject.SetActive(wrapper.leaderboardEntries.Length == 0);
            
            for (int i = 0; i < activeLeaderboardEntries.Count && i < wrapper.leaderboardEntries.Length; i++)
            {
                LeaderboardEntryUI leaderboardEntryToUse = activeLeaderboardEntries[i];
                DailyChallengeLeaderboardEntry wrapperEntry = wrapper.leaderboardEntries[i];
                // Marks the last row slot, not the last entry: with 10 slots and 3 entries no row
                // gets it.
                bool isLast = i + 1 >= activeLeaderboardEntries.Count;
                bool isPlayerEntry = wrapperEntry.partyMemberPlayerIds.Contains(localPlayerId);
                leaderboardEntryToUse.Set(wrapperEntry.rank, 
                    wrapperEntry.partyMemberCharacterDisplayNames,
                    wrapperEntry.score, 
                    wrapperEntry.durationSeconds, 
                    isLast, 
                    isPlayerEntry);
            }
            headerEntry.Initialize();
            
            // Party Size
            LocalizationHelper.SetIntVariable(playerCountLocEvent, "count", playerCountOption);
            // Date Label
            currentDateLabel.SetText(wrapper.startDateUtc.ToUniversalTime().ToString(DateTimeFormat));

            // Syncing the dropdown before hashing keeps Update from treating the answer as a
            // filter change.
            playerCountDropdown.SetCurrentOption(playerCountOption - 1);
            // For example, 23 entries with 10 rows per page gives 2.3, rounded up to 3 pages.
            numPagesForSlice = Mathf.CeilToInt(wrapper.leaderboardEntryCount / (float)activeLeaderboardEntries.Count);
            currentPage = wrapper.currentPage;
            
            // Both left buttons follow one rule: enabled only past the first page.
            leftAllButton.SetState(currentPage > 0
                ? GameUIButton.StateType.Enabled
                : GameUIButton.StateType.Disabled);
            leftAllButton.Button.interactable = leftAllButton.State == GameUIButton.StateType.Enabled;
            
            leftOneButton.SetState(leftAllButton.State);
            leftOneButton.Button.interactable = leftOneButton.State == GameUIButton.StateType.Enabled;

            // Enabled while another page exists, for example page index 1 of 3 pages since 2 is
            // less than 3.
            rightOneButton.SetState((currentPage + 1) < numPagesForSlice
                ? GameUIButton.StateType.Enabled
                : GameUIButton.StateType.Disabled);
            rightOneButton.Button.interactable = rightOneButton.State == GameUIButton.StateType.Enabled;

            rightAllButton.SetState(rightOneButton.State);
            rightAllButton.Button.interactable = rightOneButton.State == GameUIButton.StateType.Enabled;
            
            // Shown one-based, and the page count is at least 1 so an empty board reads as page 1
            // of 1.
            LocalizationHelper.SetIntVariable(paginationLocEvent, "currentPage", currentPage + 1);
            LocalizationHelper.SetIntVariable(paginationLocEvent, "numPages", Mathf.Max(numPagesForSlice, 1));

            hasReceivedFirstSet = true;
            focusPlayerNextUpdate = false;
            // Hashes are taken after the dropdowns are synced and the focus flag is cleared,
            // matching what the next Update will compute.
            lastFilterHash = GetFilterHash();
            lastCombinedHash = GetCombinedHash();
        }

        /// <summary>
        /// Hashes only the filter choices and the focus flag, not the page, so a page change alone
        /// keeps the page instead of resetting it.
        /// </summary>
        private int GetFilterHash()
        {
            VerifyHash hashObj = new VerifyHash(null);
            hashObj.Advance(playerCountDropdown.CurrentOptionIndex);
            hashObj.Advance(timeFilterDropdown.CurrentOptionIndex);
            hashObj.Advance(onlySteamFriendsCheckbox.IsChecked);
            hashObj.Advance(focusPlayerNextUpdate);
            return hashObj.hash;
        }

        private int GetCombinedHash()
        {
            int filterHash = GetFilterHash();

            VerifyHash hashObj = new VerifyHash(null);
            hashObj.Advance(filterHash);
            hashObj.Advance(currentPage);

            return hashObj.hash;
        }

        /// <summary>
        /// forceFilterChanged skips the equality checks but not the first-answer or spinner guards.
        /// </summary>
        public void CheckFilterChanged(bool forceFilterChanged)
        {
            if (!hasReceivedFirstSet)
                return;
            // While a request is in flight, or after an error until a filter or the page changes,
            // no new request is sent; Set or a new error state ends these states.
            if (spinner.gameObject.activeSelf)
                return;
            // In the error state the same filter and page are not retried unless forced or focus
            // is requested.
            if (errorStateObject.activeSelf && lastCombinedHash == GetCombinedHash() && !focusPlayerNextUpdate && !forceFilterChanged)
                return;

            int filterHash = GetFilterHash();
            // A new filter or a focus request starts again from page 0.
            if (lastFilterHash != filterHash || focusPlayerNextUpdate)
            {
                currentPage = 0;
            }
            else
            {
                // Puts page buttons' extreme values in range; with numPagesForSlice 0 the bound is
                // Max(-1, 0), so the page becomes 0.
                currentPage = Mathf.Clamp(currentPage, 0, Mathf.Max(numPagesForSlice - 1, 0));
            }
            int combinedHash = GetCombinedHash();
            // Nothing changed since the last request or answer, so no request is sent.
            if (lastCombinedHash == combinedHash && !focusPlayerNextUpdate && !forceFilterChanged)
                return;
            
            lastFilterHash = filterHash;
            lastCombinedHash = combinedHash;

            int playerCountOption = playerCountDropdown.CurrentOptionIndex + 1;
            bool isTodayChallenge = timeFilterDropdown.CurrentOptionIndex == 0;
            bool onlySteamFriendsToggle = onlySteamFriendsCheckbox.IsChecked;
            int numEntriesPerPage = GetNumUIEntriesPerPage(playerCountOption);

            // The spinner is shown before the call so later frames see a request in flight.
            SetLeaderboardSpinnerActive(true);

            OnLeaderboardRefreshPageRequested?.Invoke(playerCountOption, focusPlayerNextUpdate, onlySteamFriendsToggle, currentPage, numEntriesPerPage, isTodayChallenge);
            // Cleared only after the call, so the handler still receives the true flag.
            focusPlayerNextUpdate = false;
        }

        /// <summary>
        /// Dropdowns are checked first so an open list takes input before the buttons. Shoulder and
        /// stick shortcuts act only when the matching button is enabled. Returns true when the
        /// input was used.
        /// </summary>
        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            if (playerCountDropdown.TryClose(inputSignal) || playerCountDropdown.ApplyScreenInput(inputSignal))
                return true;
            if (timeFilterDropdown.TryClose(inputSignal) || timeFilterDropdown.ApplyScreenInput(inputSignal))
                return true;
            if (onlySteamFriendsCheckbox.TryTrigger(inputSignal))
                return true;
            if (leftAllButton.TryTrigger(inputSignal) || (leftAllButton.State == GameUIButton.StateType.Enabled && inputSignal.InputName == GameInputName.L3Generic))
            {
                // int.MinValue is clamped to page 0 by CheckFilterChanged.
                currentPage = int.MinValue;
                return true;
            }
            if (leftOneButton.TryTrigger(inputSignal) || (leftOneButton.State == GameUIButton.StateType.Enabled && inputSignal.GetDidPressThisFrame(GameInputName.LTGeneric)))
            {
                currentPage -= 1;
                return true;
            }
            if (rightOneButton.TryTrigger(inputSignal) || (rightOneButton.State == GameUIButton.StateType.Enabled && inputSignal.GetDidPressThisFrame(GameInputName.RTGeneric)))
            {
                currentPage += 1;
                return true;
            }
            if (rightAllButton.TryTrigger(inputSignal) || (rightAllButton.State == GameUIButton.StateType.Enabled && inputSignal.InputName == GameInputName.R3Generic))
            {
                // int.MaxValue is clamped to the last page by CheckFilterChanged.
                currentPage = int.MaxValue;
                return true;
            }
            if (playerPageButton.TryTrigger(inputSignal) || (playerPageButton.State == GameUIButton.StateType.Enabled && inputSignal.GetDidPressThisFrame(GameInputName.XGeneric)))
            {
                // The request itself is sent by the next Update through CheckFilterChanged.
                focusPlayerNextUpdate = true;
                return true;
            }

            return false;
        }
    }
    
    public sealed class LeaderboardWrapper
    {
    }
}

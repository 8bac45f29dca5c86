/*
 * Shows a scrollable friends list made from pooled entry widgets. The entries are stacked downward
 * from the top of the content rect, and vertical gamepad navigation is wired through each row's
 * invite button, or its fallback button. Set rebuilds the list, re-enables the refresh button,
 * hides the spinner and records when the list arrived. ApplyScreenInput offers input to the
 * entries first and then to refresh, which disables itself, shows the spinner and raises
 * OnRequestFriendListsRefresh until the next Set. Initialize must run first, because Set and
 * ApplyScreenInput do nothing while the pool is missing.
 */
using System;
using System.Collections.Generic;
using LansaLix.ReplaySystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class FriendsInnerAreaUI : MonoBehaviour
    {
        [SerializeField]
        private Spinner joinSpinner = default;
        [SerializeField]
        private ScrollRect scrollRect = default;
        [SerializeField]
        private RectTransform viewportContentRt = default;
        [SerializeField]
        private FriendEntryUI friendEntryPrefab = default;
        [SerializeField]
        private ArtemisTextButton refreshButton = default;
        [SerializeField]
        private float padding = 6f;
        /// <summary>
        /// Returns the first cached row button that is both active and enabled. If the list is
        /// empty or every invite is disabled, gamepad focus falls back to the refresh button.
        /// </summary>
        public Selectable FirstGamepadSelectable
        {
            get
            {
                for (int i = 0; i < inviteButtons.Count; ++i)
                {
                    var inviteButton = inviteButtons[i];
                    if (inviteButton.gameObject.activeSelf && inviteButton.State == GameUIButton.StateType.Enabled)
                    {
                        return inviteButton.GetSelectable();
                    }
                }
                return refreshButton.GetSelectable();
            }
        }
        
        /// <summary>
        /// Raised with the friend whose row invite was pressed. The owning visual assigns it before
        /// Initialize.
        /// </summary>
        public Action<PlatformFriend> OnInviteButtonPressed = default;
        public Action OnRequestFriendListsRefresh = default;
        
        private PrefabPoolingHelper<FriendEntryUI> prefabPoolingHelper = default;
        /// <summary>
        /// Holds one button per shown row, in display order, so it lines up with pool indices
        /// 0..n-1. It is rebuilt on every Set and is used for navigation and for
        /// FirstGamepadSelectable.
        /// </summary>
        private readonly List<GameUIButton> inviteButtons = new List<GameUIButton>();

        private const int DefaultTimeBetweenFriendListRefresh = 1; // seconds
        /// <summary>
        /// Current refresh cooldown in seconds. AllowFriendsRefresh doubles it while input arrives
        /// too soon and resets it to the default once the window has passed.
        /// </summary>
        private int cooldownDurationFriendListRefresh = 1;

        /// <summary>
        /// Stays at DateTime.MinValue until the first Set, so the first refresh check always
        /// passes.
        /// </summary>
        private DateTime dateTimeLastReceivedFriendList = default;
        /// <summary>
        /// Offline friends are hidden only when the full list is larger than this.
        /// </summary>
        private const int MaxFriendCountShowOfflineThreshold = 100;
        
        public void Initialize()
        {
            // The pool is created once, so repeated Initialize calls reuse the instances that
            // already exist.
            if (prefabPoolingHelper == null)
            {
                prefabPoolingHelper = new PrefabPoolingHelper<FriendEntryUI>(friendEntryPrefab);
            }
            
            refreshButton.SetState(GameUIButton.StateType.Enabled, false);
            SetSpinnerVisible(false);
        }

        public void Set(IReadOnlyList<PlatformFriend> invitees, bool isPlayerAllowedToUseInvite, string currentPartyId)
        {
            if (prefabPoolingHelper == null)
            {
                return;
            }
            
            // Every pooled instance is cleared, so instances beyond the new row count stay blank.
            // Entries are reused rather than destroyed.
            foreach (var instance in prefabPoolingHelper.GetInstances())
            {
                instance.Clear();
            }
            inviteButtons.Clear();

            // Y positions run negative going down. Example: with padding 6 and two 40-high
            // entries, rows sit at -6 and -52, curHeight ends at -98, and the content becomes 98
            // tall.
            var curHeight = -padding;
            int index = 0;
            foreach (var invitee in invitees)
            {
                // By default, we don't want to show friends that are offline, unless our friends list is sufficiently
                // small (in which case having empty space at the bottom looks bad)
                if (invitees.Count > MaxFriendCountShowOfflineThreshold && !invitee.isOnline)
                {
                    continue;
                }
                
                // Grows the pool until an instance exists at the next free index.
                while (index >= prefabPoolingHelper.GetNumInstances())
                {
                    prefabPoolingHelper.InstantiateNew(viewportContentRt);
                }
                
                var entry = prefabPoolingHelper.GetAtIndex(index);
                // A null entry is skipped without advancing index or height, so no row or nav
                // button is added for that friend.
                if (entry != null)
                {
                    // Inviting is offered only when the player may invite and the friend is not
                    // already in the player's party.
                    var isInviteAllowed = isPlayerAllowedToUseInvite && invitee.partyId != currentPartyId;

                    // Each lambda captures its own invitee, because the foreach variable is fresh
                    // on each iteration.
                    entry.OnInviteButtonPressed = () =>
                    {
                        OnInviteButtonPressed?.Invoke(invitee);
                    };
                    // This registers the callback whenever the nav lands on an element. We'll use it for scrolling behaviors
                    entry.OnInviteButtonNavEnter = () =>
                    {
                        scrollRect.FrameElementInViewportForGamepad(entry.RectTransform, padding);
                    };
                    // Set runs after both callbacks are assigned, so the entry starts out with the
                    // current handlers.
                    entry.Set(invitee, isInviteAllowed, curHeight);
                    
                    // Cache our invite button for navigation
                    var inviteButton = entry.InviteButton;
                    // When a row hides its invite button, the fallback stands in, so every row
                    // stays reachable by gamepad navigation.
                    if (!inviteButton.gameObject.activeSelf)
                    {
                        inviteButton = entry.FallbackButton;
                    }
                    inviteButtons.Add(inviteButton);
                    
                    // Moves the cursor below this entry plus one padding gap.
                    curHeight -= entry.Height + padding;
                    index += 1;
                }
            }
            
            // Resize the content to fit all entries
            viewportContentRt.sizeDelta = new Vector2(viewportContentRt.sizeDelta.x, Mathf.Abs(curHeight));

            // A value of 1 scrolls back to the top after each rebuild.
            scrollRect.verticalNormalizedPosition = 1;
            refreshButton.SetState(GameUIButton.StateType.Enabled, false);
            SetSpinnerVisible(false);
            // AllowFriendsRefresh measures its cooldown from this moment.
            dateTimeLastReceivedFriendList = SystemTime.DateTime.Now;
            NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Vertical, inviteButtons, true);
        }
        
        public void SetSpinnerVisible(bool isVisible)
        {
            joinSpinner.SetVisible(isVisible);
        }

        /// <summary>
        /// Runs on every input the entries did not consume, not only on refresh presses. Each such
        /// call inside the window doubles the cooldown, up to 10 seconds. Example: inputs at 1 s
        /// steps give cooldowns of 2, 4, 8, 10, 10. Once more time than the cooldown has passed
        /// since the last Set, the cooldown drops back to 1 and refresh is allowed.
        /// </summary>
        private bool AllowFriendsRefresh()
        {
            bool allowRefresh;
            
            if ((SystemTime.DateTime.Now - dateTimeLastReceivedFriendList).TotalSeconds > cooldownDurationFriendListRefresh)
            {
                cooldownDurationFriendListRefresh = DefaultTimeBetweenFriendListRefresh;
                allowRefresh = true;
            }
            else
            {
                cooldownDurationFriendListRefresh = Mathf.Min(cooldownDurationFriendListRefresh * 2, 10);
                allowRefresh = false;
            }
            return allowRefresh;
        }

        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            if (prefabPoolingHelper == null)
            {
                return false;
            }

            foreach (var instance in prefabPoolingHelper.GetInstances())
            {
                if (instance.ApplyScreenInput(inputSignal))
                {
                    return true;
                }
            }
            
            if (AllowFriendsRefresh())
            {
                // Refresh fires from the button itself or from Y while the button is enabled. The
                // Y path is then blocked by the disable below until Set re-enables the button.
                if (refreshButton.TryTrigger(inputSignal) ||
                    refreshButton.State == GameUIButton.StateType.Enabled &&
                    inputSignal.GetDidPressThisFrame(GameInputName.YGeneric))
                {
                    refreshButton.SetState(GameUIButton.StateType.Disabled, false);
                    SetSpinnerVisible(true);

                    OnRequestFriendListsRefresh?.Invoke();

                    return true;
                }
            }
            
            // Reports input as unhandled so the caller can try other handlers.
            return false;
        }
    }
}

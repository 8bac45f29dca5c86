/*
 * Shows one friend as a row in a list. `Set` fills in the name label, the online indicator and the
 * invite button from a `PlatformFriend`, moves the row to a given vertical offset and shows it.
 * `Clear` drops the friend and hides the row. `Update` shows the gamepad highlight each frame only
 * while a gamepad is in use and the row's own button is the current navigation selection.
 * `ApplyScreenInput` works only while a friend is set, and reports input through the two public
 * Action fields.
 */
using System;
using FixedPointy;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class FriendEntryUI : MonoBehaviour
    {
        [SerializeField] private RectTransform rt;
        [SerializeField] private Image indicatorBg;
        [SerializeField] private Sprite indicatorOnlineSprite;
        [SerializeField] private Sprite indicatorOfflineSprite;
        [SerializeField] private Image onlineIndicator;
        [SerializeField] private Color offlineColor = Color.gray;
        [SerializeField] private Color onlineColor = Color.green;
        [SerializeField] private Color inArtemisColor = Color.magenta;
        [SerializeField] private TextMeshProUGUI friendLabel;
        [SerializeField] private GameUIButton inviteButton;
        [SerializeField] private LocalizedString friendNameLocString;
        [SerializeField] private GameUIButton selfButton;
        [SerializeField] private Image gamepadHighlight;
        
        public Action OnInviteButtonPressed;
        public Action OnInviteButtonNavEnter;

        public RectTransform RectTransform => rt;
        public GameUIButton InviteButton => inviteButton;
        public GameUIButton FallbackButton => selfButton;
        public float Height => rt.sizeDelta.y;
        
        /// <summary>
        /// Null after Clear; ApplyScreenInput ignores all input while this has no value.
        /// </summary>
        public PlatformFriend? Friend { get; private set; }

        public void Update()
        {
            gamepadHighlight.gameObject.SetActive(
                NavigationHelper.IsUsingGamepad && NavigationHelper.IsCurrentlySelectedInNavigation(selfButton.GetSelectable())
                );
        }

        public void Clear()
        {
            Friend = null;
            gameObject.SetActive(false);
        }

        public void Set(PlatformFriend friend, bool isPlayerAllowedToUseInvite, float yPos)
        {
            Friend = friend;
            // Friends in Artemis get a localized label built from their name and hub flag, while
            // all others show their raw display name trimmed of whitespace.
            if (friend.isPlayingArtemis)
            {
                LocalizationHelper.SetStringVariable(friendNameLocString, "playerName", friend.displayName);
                LocalizationHelper.SetBoolVariable(friendNameLocString, "isInHub", friend.isInHub);
                friendLabel.SetText(friendNameLocString.GetLocalizedString(), true);
            }
            else
            {
                friendLabel.SetText(friend.displayName.Trim(), true);
            }

            // The indicator starts as offline, and online swaps both sprite and colour. The
            // Artemis colour is applied only inside the online branch, so a friend who is offline
            // but flagged as playing Artemis still shows the offline colour.
            Color circleColor = offlineColor;
            Sprite bgSprite = indicatorOfflineSprite;
            if (friend.isOnline)
            {
                bgSprite = indicatorOnlineSprite;
                circleColor = onlineColor;
                if (friend.isPlayingArtemis)
                {
                    circleColor = inArtemisColor;
                }
            }

            onlineIndicator.color = circleColor;
            indicatorBg.sprite = bgSprite;

            // The null-conditional covers a missing party as well as a missing member array;
            // either way the invite button is hidden.
            if (friend.party?.members == null)
            {
                inviteButton.gameObject.SetActive(false);
            }
            else
            {
                bool friendCanInvite = friend.isOnline && friend.isPlayingArtemis && friend.isInHub;
                // A friend counts as partyless only when their party holds exactly one member. For
                // example, a friend online in the hub with two party members gets no invite button
                // even if the player may invite.
                bool hasNoParty = friend.party.members.Length == 1;
                bool canInvite = friendCanInvite && isPlayerAllowedToUseInvite && hasNoParty;
                inviteButton.gameObject.SetActive(canInvite);
            }
            
            // X stays at 0; the caller stacks rows by passing each row's y offset.
            rt.anchoredPosition = new Vector2(0, yPos);
            gameObject.SetActive(true);
        }
        

        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            if (!Friend.HasValue)
            {
                return false;
            }
            
            // The invite trigger is checked first, so a press on the invite button fires
            // OnInviteButtonPressed and never reaches the NavEnter check below.
            if (inviteButton.TryTrigger(inputSignal))
            {
                OnInviteButtonPressed?.Invoke();
                return true;
            }

            // A NavEnter aimed at either the invite button or the row's own button is reported the
            // same way, through OnInviteButtonNavEnter.
            if (inviteButton.IsGameUIComponent(inputSignal.GameUI) ||
                selfButton.IsGameUIComponent(inputSignal.GameUI))
            {
                if (inputSignal.InputName == GameInputName.NavEnter)
                {
                    OnInviteButtonNavEnter?.Invoke();
                    return true;
                }
            }

            return false;
        }
    }
}

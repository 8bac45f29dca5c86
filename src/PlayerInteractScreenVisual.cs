/*
 * Shows the player-interaction panel and turns its button presses into callbacks. Set stores the
 * target's name, id and blocked flag, relabels the block and invite buttons, decides whether
 * invite is usable and rebuilds vertical gamepad navigation. ApplyScreenInput passes the stored
 * target to whichever callback the input triggers; PlayerInteractScreen assigns those callbacks.
 */
using LansaLix;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using LansaLix.Ares;
using UnityEngine.Localization.Components;

namespace LansaLix{
public sealed class PlayerInteractScreenVisual : BaseScreenVisual
{
    public const string ResourceName = "PlayerInteractScreenVisual";

    [SerializeField] private GameUIButton xButton;
    [SerializeField] private TextMeshProUGUI playerNameLabel;
    [SerializeField] private ArtemisTextButton inviteButton;
    [SerializeField] private ArtemisTextButton blockButton;
    [SerializeField] private ArtemisTextButton reportButton;
    [SerializeField] private UnityEngine.Localization.LocalizedString blockLocString;
    [SerializeField] private UnityEngine.Localization.LocalizedString unblockLocString;
    [SerializeField] private UnityEngine.Localization.LocalizedString inviteLocString;
    [SerializeField] private UnityEngine.Localization.LocalizedString kickLocString;

    /// <summary>
    /// Each callback is invoked with ?., so a callback left unassigned makes a press do nothing,
    /// although the press still counts as handled.
    /// </summary>
    public Action OnXButtonSelected;
    public Action<string> OnInviteButtonSelected;
    public Action<string, string, bool> OnBlockButtonSelected;
    public Action<string, string> OnReportButtonSelected;

    /// <summary>
    /// The id stays empty until Set runs, and while it is empty ApplyScreenInput ignores the
    /// invite, block and report buttons.
    /// </summary>
    private string playerDisplayName = String.Empty;
    private string playerId = String.Empty;

    bool isBlockedPlayer = false;

    public override string GetResourceName()
    {
        return ResourceName;
    }
    /// <summary>
    /// Gamepad focus starts on invite when it is enabled and otherwise falls back to the block
    /// button.
    /// </summary>
    public override Selectable FirstGamepadSelectable => inviteButton.State == GameUIButton.StateType.Enabled ? inviteButton.GetSelectable() : blockButton.GetSelectable();

    public void Set(bool inHub, bool inParty, bool isSelfPartyLeader, string setPlayerDisplayName, string setPlayerId, bool setIsBlockedPlayer, bool showBlockButton)
    {
        playerDisplayName = setPlayerDisplayName;
        playerId = setPlayerId;
        isBlockedPlayer = setIsBlockedPlayer;

        // Only the localization event of the label is used; the text component from TryGetLabel is
        // discarded.
        if(blockButton.TryGetLabel(out TextMeshProUGUI unused, out LocalizeStringEvent blockLabel))
        {
            blockLabel.StringReference = setIsBlockedPlayer ? unblockLocString : blockLocString;
        }

        // In a party, invite or kick is allowed only for the leader; outside a party it is allowed
        // only in the hub. For example, inParty true with isSelfPartyLeader false disables the
        // button whatever inHub is, while inParty false with inHub true enables it.
        bool canInviteMembers = inParty ? isSelfPartyLeader : inHub;
        inviteButton.SetState(canInviteMembers ? GameUIButton.StateType.Enabled : GameUIButton.StateType.Disabled);
        // Both the visual state and the Unity interactable flag are set, so the look and the
        // clickability stay in step.
        inviteButton.Button.interactable = canInviteMembers;

        if(inviteButton.TryGetLabel(out unused, out LocalizeStringEvent invitePlayerLabel))
        {
            invitePlayerLabel.StringReference = inParty ? kickLocString : inviteLocString;
        }
        playerNameLabel.SetText(setPlayerDisplayName);

        // Navigation is rebuilt after the block button's visibility changes, in the order invite,
        // block, report.
        blockButton.gameObject.SetActive(showBlockButton);
        NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Vertical, new GameUIButton[] { inviteButton, blockButton, reportButton });
    }

    public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
    {
        // Close is checked before the playerId guard, so X or generic B can close the panel even
        // without a target.
        if(xButton.TryTrigger(inputSignal) || inputSignal.InputName == GameInputName.BGeneric)
        {
            OnXButtonSelected?.Invoke();
            return true;
        }

        if(!string.IsNullOrEmpty(playerId))
        {
            if(inviteButton.TryTrigger(inputSignal))
            {
                OnInviteButtonSelected?.Invoke(playerId);
                return true;
            }
            if(blockButton.TryTrigger(inputSignal))
            {
                OnBlockButtonSelected?.Invoke(playerDisplayName, playerId, isBlockedPlayer);
                return true;
            }
            if(reportButton.TryTrigger(inputSignal))
            {
                OnReportButtonSelected?.Invoke(playerDisplayName, playerId);
                return true;
            }
        }
        return false;
    }
}

} // namespace LansaLix

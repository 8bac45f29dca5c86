/*
 * Lists the message kinds that can be localized, each with a fixed integer value.
 * MsgLocKeyExtensions.GetKey builds a lookup key by putting "Msg_" before a member's name, so the
 * member names double as the endings of localization keys. Renaming a member therefore changes its
 * key, while the explicit numbers keep each member's integer value stable when others are added.
 */
namespace LansaLix
{
    /// <summary>
    /// The values run without gaps from 0 to 96 in declaration order, so a member appended at the
    /// end would take 97 to keep that pattern.
    /// </summary>
    public enum MsgLocKey
    {
        /// <summary>
        /// NONE is the enum's default value, so a default or uninitialized MsgLocKey reads as NONE,
        /// and GetKey would still produce "Msg_NONE" for it.
        /// </summary>
        NONE                            = 0,
        RawText                         = 1,
        Chatter                         = 2,
        InvitedYou                      = 3,
        JoinedParty                     = 4,
        LeftParty                       = 5,
        LeaderAbandonedRun              = 6,
        JoinedPartyRun                  = 7,
        LeveledUp                       = 8,
        ChangedTier                     = 9,
        PartyRenamed                    = 10,
        NotLoggedIntoAWorld             = 11,
        AlreadyInAnotherParty           = 12,
        AlreadyBeenInvited              = 13,
        IsInARun                        = 14,
        CannotJoinYourAtheneum          = 15,
        CannotAcceptInvite              = 16,
        DidntAcceptInvite               = 17,
        DidntJoinParty                  = 18,
        KickedPlayerFromParty           = 19,
        InvitesOnlyAllowedInHub         = 20,
        InvitesNotAllowed               = 21,
        /// <summary>
        /// GetKey(MsgLocKey.InviteSent) returns "Msg_InviteSent" because the key is built from the
        /// member name, not from the value 22.
        /// </summary>
        InviteSent                      = 22,
        PlayerNotFound                  = 23,
        YouCannotLeaveParty             = 24,
        PartyRunAvailable               = 25,
        PartyRunTerminated              = 26,
        CommandNotSupported             = 27,
        DraftedBinding                  = 28,
        UpgradedWith                    = 29,
        /// <summary>
        /// The _Shortly and _Minutes members are separate, so each gets its own key, for example
        /// "Msg_ServerShutdown_Shortly" and "Msg_ServerShutdown_Minutes".
        /// </summary>
        AscendedTo                      = 30,
        DraftedVestige                  = 31,
        PickedUpVestige                 = 32,
        DroppedVestige                  = 33,
        BattleCompleteScore             = 34,
        NewTotalScore                   = 35,
        RunQuestAbandoned               = 36,
        PlayerReported                  = 37,
        PlayerBlocked                   = 38,
        RemovingAPlayerOnlyByLeader     = 39,
        RemovingAPlayerOnlyInParty      = 40,
        PartyNameOnlySetInHub           = 41,
        PartyNameOnlySetByLeader        = 42,
        TierOnlyAdjustedByLeader        = 43,
        TierOnlyAdjustedInHub           = 44,
        TierCantBeSet                   = 45,
        TierCantRiseBeyond              = 46,
        TierOnlyWhenAbove               = 47,
        TierAlreadyDesired              = 48,
        PartyRenameFailed               = 49,
        PlayerNotInParty                = 50,
        UnavailableWhileMatchmaking     = 51,
        Unaffordable                    = 52,
        MustBeInCombat                  = 53,
        UnitDied                        = 54,
        DealsDamageWithTo               = 55,
        HealsForWith                    = 56,
        HealsFor                        = 57,
        GainsWill                       = 58,
        GainsStatusEffect               = 59,
        LosesStatusEffect               = 60,
        ActivatedPickup                 = 61,
        GainsTotem                      = 62,
        LosesTotem                      = 63,
        GainsAura                       = 64,
        LosesAura                       = 65,
        Pinged                          = 66,
        UsedEquipment                   = 67,
        FriendshipIncreased             = 68,
        MutatorActivated                = 69,
        PlayerPings                     = 70,
        ServerShutdown_Shortly          = 71,
        ServerShutdown_Minutes          = 72,
        PatchRelease_Shortly            = 73,
        PatchRelease_Minutes            = 74,
        RequiresTarget                  = 75,
        RequiresStatusEffect            = 76,
        CannotBeDropped                 = 77,
        CannotDropVestigesStatusEffects = 78,
        NotWhileInCombat                = 79,
        /// <summary>
        /// These four members differ only by suffix, so their keys are "Msg_ChatFormatDevTeam",
        /// "Msg_ChatFormatFromNameNpc", "Msg_ChatFormatFromName" and "Msg_ChatFormatNoParse".
        /// </summary>
        ChatFormatDevTeam               = 80,
        ChatFormatFromNameNpc           = 81,
        ChatFormatFromName              = 82,
        ChatFormatNoParse               = 83,
        GeneralList                     = 84,
        StatusEffectRequired            = 85,
        RecenterPlayerNotif             = 86,
        NotInRangeNotif                 = 87,
        CosmeticUnlocked                = 88,
        CosmeticBundleUnlocked          = 89,
        EquipmentUnlocked               = 90,
        VaultDustObtained               = 91,
        VaultDustRefunded               = 92,
        RateLimited                     = 93,
        ChooseValidRarity               = 94,
        InventoryFull                   = 95,
        /// <summary>
        /// Underscores in a member name are kept in the key, giving
        /// "Msg_ImpossibleVestigeAction_SlotWouldBeEmpty".
        /// </summary>
        ImpossibleVestigeAction_SlotWouldBeEmpty = 96
    }
}

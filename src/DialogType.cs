/*
 * Identifiers for dialogs, grouped by name prefix: Iap_, HttpError_, LoadWorld_, Logbook_,
 * LoginQueue_, MainMenu_, Network_, Party_, RunSim_, followed by a few single entries. Every value
 * is set explicitly and the numbers run without gaps from NONE at 0 to EndTurnWithMana at 113. A
 * member therefore keeps its number if the list is reordered, and reordering does not change any
 * stored or compared integer.
 */
namespace LansaLix
{
    public enum DialogType
    {
        /// <summary>
        /// NONE is also what default(DialogType) yields, so an unset field reads as no dialog.
        /// </summary>
        NONE = 0,
        Iap_PremiumCurrencyRequireSteamOverlay = 1,
        Iap_ItemNotFound = 2,
        Iap_ItemNotFoundForOrder = 3,
        Iap_Error = 4,
        Iap_ErrorForOrder = 5,
        /// <summary>
        /// HttpError_ entries take 6 to 29.
        /// </summary>
        HttpError_RequestTimeout = 6,
        HttpError_UnknownOrInvalidError = 7,
        HttpError_InternalError = 8,
        HttpError_RateLimit = 9,
        HttpError_ServerFull = 10,
        HttpError_InvalidCharacterName = 11,
        HttpError_NameTooLong = 12,
        HttpError_NameChangeNotAllowed = 13,
        HttpError_AuthenticationDataInvalid = 14,
        HttpError_SteamPlatformInvalid = 15,
        HttpError_SteamCommunication = 16,
        HttpError_PremiumCurrencyTransactionDuplicate = 17,
        HttpError_PremiumCurrencyTransactionFailed = 18,
        HttpError_CosmeticPurchaseDuplicate = 19,
        HttpError_CosmeticPurchaseFailedNotEnough = 20,
        HttpError_PromoCodeCampaignNotActive = 21,
        HttpError_PromoCodeCampaignCodeInvalid = 22,
        HttpError_PromoCodeCampaignAlreadyClaimed = 23,
        HttpError_PromoCodeCampaignFailed = 24,
        HttpError_PromoCodeCampaignUnknownError = 25,
        HttpError_InvalidPlacementRequest = 26,
        HttpError_PartyInvalid = 27,
        HttpError_PartyActiveRun = 28,
        HttpError_InternetConnection = 29,
        /// <summary>
        /// LoadWorld_ entries take 30 to 37; Logbook_ and LoginQueue_ follow at 38 to 41.
        /// </summary>
        LoadWorld_AtheneumJoinFail = 30,
        LoadWorld_AtheneumPartyJoinFail = 31,
        LoadWorld_InvalidParameters = 32,
        LoadWorld_MissingPartyMembers = 33,
        LoadWorld_ResumeRunMultiplayerFail = 34,
        LoadWorld_UnableToJoinExistingSession = 35,
        LoadWorld_UnableToJoinServer = 36,
        LoadWorld_WebsocketUnavailable = 37,
        Logbook_CannotObtainReward = 38,
        Logbook_QuestMaximum = 39,
        LoginQueue_InvalidParameters = 40,
        LoginQueue_UnableToJoin = 41,
        /// <summary>
        /// MainMenu_ entries take 42 to 58.
        /// </summary>
        MainMenu_RunWillBeAbandoned = 42,
        MainMenu_OfflineModeRunResume = 43,
        MainMenu_DownForMaintenance = 44,
        MainMenu_OfflineModeAnnounce = 45,
        MainMenu_DailyChallengeOnline = 46,
        MainMenu_CannotLoadPlayer = 47,
        MainMenu_CannotDeletePlayer = 48,
        MainMenu_OfflinePlayerDataNotFound = 49,
        MainMenu_TemporarySuspension = 50,
        MainMenu_PermanentSuspension = 51,
        MainMenu_CharacterCreateFail = 52,
        MainMenu_OldSaveOfflineMode = 53,
        MainMenu_SwitchToOfflineMode = 54,
        MainMenu_SwitchToOnlineMode = 55,
        MainMenu_OverwriteOnlineCharacter = 56,
        MainMenu_OverwriteOfflineCharacter = 57,
        MainMenu_OfflineOutOfDate = 58,
        /// <summary>
        /// Network_ entries take 59 to 80.
        /// </summary>
        Network_ClientOutOfDate = 59,
        Network_CommunicationError = 60,
        Network_SaveGameFileNotFound = 61,
        Network_ItemNotAvailablePurchase = 62,
        Network_PurchaseUnknownError = 63,
        Network_ConnectionLost = 64,
        Network_Disconnected = 65,
        Network_CannotConnect = 66,
        Network_ServerShutDown = 67,
        Network_ClientVersionAheadServer = 68,
        Network_DataLoadError = 69,
        Network_ClientBehindServer = 70,
        Network_RunOver = 71,
        Network_Afk = 72,
        Network_BadNetworkData = 73,
        Network_GoingOffline = 74,
        Network_SaveGameError_Development = 75,
        Network_SaveGameError_OldVersion = 76,
        Network_PartyKick = 77,
        Network_OfflineCannotSave = 78,
        Network_ConnectionTimeout = 79,
        Network_ClientFellBehind = 80,
        /// <summary>
        /// Party_ entries take 81 to 96.
        /// </summary>
        Party_UnableToCreate = 81,
        Party_CannotRemoveFromCurrentParty = 82,
        Party_CannotChangeGameSession = 83,
        Party_CannotJoinParty = 84,
        Party_PlayerInviteReceived = 85,
        Party_MembershipRateLimit = 86,
        Party_CannotOpenPartyForJoins = 87,
        Party_CannotClosePartyForJoins = 88,
        Party_FullParty = 89,
        Party_WaitingForOthers = 90,
        Party_WaitingForServer = 91,
        Party_PartyFoundForPool = 92,
        Party_ProblemGettingPartyInfo = 93,
        Party_SomeoneDeclinedRunJoin = 94,
        Party_UnableToJoin = 95,
        Party_UnableToFindParty = 96,
        RunSim_DesyncFromGameServers = 97,
        RunSim_DesyncFromGameServersOffline = 98,
        RunSim_DescribeDesyncRequest = 99,
        /// <summary>
        /// From 100 on the entries have no shared group prefix.
        /// </summary>
        Store_NoStoreItems = 100,
        Trinkets_PurchaseConfirmation = 101,
        LootPickupFailure = 102,
        UnsavedChangesConfirmation = 103,
        ServerShutdown = 104,
        ConfirmDeletePlayer = 105,
        PlayerDataDeleted = 106,
        PlayerDataDeleteFailed = 107,
        TestError = 108,
        TestDialog = 109,
        UnknownError = 110,
        DlcInstalled = 111,
        DlcInstalledWithinAtheneum = 112,
        /// <summary>
        /// A new member continues at 114. Reusing a number would make two names compare equal,
        /// because C# allows members to share a value.
        /// </summary>
        EndTurnWithMana = 113,
    }
}

/*
 * Names UI screens in groups marked by comments: never-replaced screens, replaceable ones pushed
 * by two different state machines, tutorial, combat and floating combat screens. Values are
 * implicit, counting from None at 0, so inserting a name shifts every later number.
 */
namespace LansaLix
{
    public enum ScreenName
    {
        None,

        //    NonReplaceableScreens
        Feedback,
        DebugConsole,
        FeedbackReminder,
        Graphy,
        GeneralDialogAboveLoading,

        //    ReplaceableScreens Pushed by Client App FSM
        Loading,

        /// <summary>
        /// ErrorDialog is 7, right after Loading at 6; each name adds one to the one before.
        /// </summary>
        ErrorDialog,
        DesyncDialog,

        GeneralDialog,
        PartyMatchmakingDialog,
        Credits,

        OfflineModal,
        Settings,
        NameChange,
        CodeRedeem,

        //    ReplaceableScreens Pushed by SceneSystem FSM
        Pause,

        /// <summary>
        /// PlayerInteract is 17, right after Pause at 16, which opens the SceneSystem group.
        /// </summary>
        PlayerInteract,
        Tooltip,
        UnlockNotification,

        StoreBuyItem,
        LevelPassStore,
        Store,
        LevelPassStoreDecoration,
        RunDetails,
        DailyChallengeDetails,
        Trinkets,
        Cosmetics,
        CharacterCustomization,
        ClassSelect,
        RunStart,

        Logbook,

        LoginQueue,
        MainMenu,
        Error,
        World,

        //    Tutorial
        AboveTutorial,

        Tutorial,
        
        //    Combat
        Notification,
        HudInspect,
        ChatActive,
        Card,
        PartyDetails,
        DragDrop,
        EmotePlay,
        NpcDialogue,
        PartyInvite,
        Party,
        BossProgress,
        StageName,
        RadialMenu,
        MenuBar,
        EndTurn,
        AbilityHand,
        InventoryHand,
        PlayerStatusEffectsDisplay,
        PlayerHpManaDisplay,
        WorldDecoration,
        StatDetails,
        VestigeSet,
        StatHud,
        Swap,
        UpgradeDraft,
        SeaBreach,
        Objective,
        HudRunInfo,
        Chat,
        EndRun,

        //    Combat - Floating
        CombatNotification,
        Overhead,
        OffscreenQuestIndicator,

        /// <summary>
        /// FullScreenBlocker is the last value, 71, set apart after the floating combat group.
        /// </summary>
        FullScreenBlocker,
    }
}

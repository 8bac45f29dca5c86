/*
 * Names for game inputs, from world clicks and ability keys to UI pointer events, screen
 * shortcuts, debug keys and generic gamepad buttons. Every value is set explicitly, so the numbers
 * do not depend on declaration order, and members are not listed by number.
 */
namespace LansaLix
{
    public enum GameInputName
    {
        None = 0,
        MoveInDir = 1,
        WorldClickHeld = 2,
        WorldClickDown = 3,
        /// <summary>
        /// Listed among the first click inputs but numbered 37.
        /// </summary>
        PingClickDown = 37,
        CancelTargetingHeld = 4,
        Chat = 5,
        ChatSlash = 6,
        DebugConsole = 7,
        Feedback = 8,
        Ability1 = 9,
        Ability2 = 10,
        Ability3 = 11,
        Ability4 = 12,
        Ability5 = 13,
        /// <summary>
        /// EndTurn takes 44; number 14 is not assigned to any member.
        /// </summary>
        EndTurn = 44,
        Submit = 15,
        Cancel = 16,
        Click = 17,
        RightClick = 18,
        DisplayFullInfo = 41,
        ChatTabSettings = 49,
        Info = 50,
        AdvanceDialogue = 51,
        PointerEnter = 19,
        PointerExit = 20,
        NavEnter = 21,
        NavExit = 22,
        DragBegin = 23,
        Drag = 24,
        DragEnd = 25,
        DragDropped = 26,
        Select = 27,
        Deselect = 28,
        StatDetailsScreen = 29,
        CosmeticsScreen = 30,
        LogbookScreen = 31,
        EmotePlayScreen = 32,
        LevelPassStoreScreen = 33,
        EscapeScreen = 34,
        PartyInviteScreen = 52,
        PartyDetailsScreen = 53,
        ChatPageUp = 38,
        ChatPageDown = 39,
        DebugTakeScreenshot = 42,
        DebugFreeCamera = 43,
        DebugFreeCameraBackwards = 45,
        ResetPosition = 46,
        CameraDragHeld = 47,
        CameraDragClick = 48,
        ConsumeItemClickDown = 54,
        InteractClosest = 55,
        RightStickGeneric = 56,
        LBGeneric = 57,
        RBGeneric = 58,
        BGeneric = 59,
        SelectHUD = 61,
        RTGeneric = 62,
        XGeneric = 63,
        DPadRightGeneric = 64,
        DPadLeftGeneric = 65,
        AGeneric = 66,
        YGeneric = 67,
        Navigate = 68,
        DPadUpGeneric = 69,
        DPadDownGeneric = 70,
        LTGeneric = 71,
        RadialMenu = 72,
        LeftStickGeneric = 73,
        KeyboardCycleInteractables = 74,
        R3Generic = 75,
        L3Generic = 76,
        /// <summary>
        /// The largest number in use is 78. A new member needs a number that is not already taken,
        /// because C# lets two members share a value.
        /// </summary>
        SkipCutscene = 78,
    }
}

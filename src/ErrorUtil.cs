/*
 * Puts the game into its error state by queuing events on the given EventDB. It logs where the
 * error was raised, queues a matchmaking-end event, then queues a change to GameState.Error that
 * carries the dialog options. When shouldLogOut is set, it finally queues a log-out event.
 */
using JetBrains.Annotations;
using LansaLix.EcsEventSystem;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using static LansaLix.LogGroups;

namespace LansaLix
{
    public static class ErrorUtil
    {
        public static void GoToErrorState(
            EventDB eventDB,
            DialogType dialogType,
            bool shouldLogOut = false,
            bool shouldExit = false,
            bool allowGoingDirectlyBackToGame = false,
            Action<ErrorScreen.Components> button1Callback = null,
            (string param, int value)? intParam = null,
            (string param, string value)? stringParam = null,
            [CallerMemberName] string methodName = "???",
            [CallerFilePath, NotNull] string sourceFile = "???",
            [CallerLineNumber] int lineNumber = 0,
            SimpleDialogScreenVisual.OpenParams setDialogParams = null)
        {
            // The compiler fills in methodName, sourceFile and lineNumber from the caller through
            // the Caller attributes, so callers normally leave them out. Only the file name is
            // logged, not the full path.
            Log.Warning(Engine, $"{dialogType} - {methodName} {Path.GetFileName(sourceFile)} {lineNumber}");

            // If we currently have an active matchmaking event, cancel it.
            var partyMatchmakingEndEvent = EventPartyMatchmakingEnd.Create();
            eventDB.AddEvent(partyMatchmakingEndEvent);

            var editorGameStateError = new GameStateParamsError(
                dialogType,
                shouldExit,
                allowGoingDirectlyBackToGame,
                button1Callback,
                intParam,
                stringParam,
                setDialogParams);

            // The dialog options travel inside this state-change event. shouldLogOut is not passed
            // to them; it only decides whether the separate log-out event below is queued after
            // this one.
            var eventSetGameState = EventSetGameState.Create(new GameStateAndParams(GameState.Error, editorGameStateError));
            eventDB.AddEvent(eventSetGameState);

            if (shouldLogOut)
            {
                var eventLogOut = EventLogOut.Create();
                eventDB.AddEvent(eventLogOut);
            }
        }
    }
}

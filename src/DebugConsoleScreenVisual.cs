/*
 * Wraps a QuantumConsole component as a screen visual, where visibility maps onto activating and
 * deactivating the console and activation focuses the input field a frame later. On start, console
 * command invocation is wired through a ReplayCallback registered with the replay callbacks, whose
 * handler runs the command. Each invoked command is written to a history file in persistent data,
 * and that file is loaded back into the console at the next start.
 */
using System.Collections;
using System.IO;
using System.Linq;

using QFSW.QC;

using LansaLix.ReplaySystem;

using UnityEngine;

namespace LansaLix
{
    public sealed class DebugConsoleScreenVisual : BaseScreenVisual
    {
        public const string ResourceName = nameof(DebugConsoleScreenVisual);

        /// <summary>
        /// The limit on earlier commands written back to the file; the newly invoked command comes
        /// on top of it.
        /// </summary>
        private const int MaxNumCommandHistoryFileLines = 100;

        private QuantumConsole _quantumConsole = null;

        /// <summary>
        /// Registered in StartInternal under the name "QuantumConsole.InvokeCommand".
        /// </summary>
        private readonly ReplayCallback<string> callbackInvokeCommand = new();

        //---
        //Specific Visual Attribute functions

        public ClientApplicationState AppState
        {
            private get;
            set;
        }

        //---
        //Lifetime functions

        protected override void StartInternal()
        {
            _quantumConsole = GetComponent<QuantumConsole>();
            Log.Assert(LogGroups.UI, _quantumConsole != null);
            // Unsubscribed in OnDestroyInternal so the console holds no handler into a destroyed
            // visual.
            _quantumConsole.OnInvoke += AddCommandToHistoryFile;

            callbackInvokeCommand.Register(ThreadUtil.ArtemisContext.ReplayCallbacks, command =>
            {
                _quantumConsole.InvokeCommand(command);
            }, nameof(QuantumConsole) + "." + nameof(QuantumConsole.InvokeCommand));

            // Gives the console a delegate that goes through the replay callback, whose registered
            // handler then calls InvokeCommand.
            _quantumConsole.ReplayInvokeCommand = command => callbackInvokeCommand.Invoke(command);

            // Runs once the console is found, and a missing or unreadable file leaves the history
            // empty.
            ReadCommandHistoryFile();
        }

        protected override void OnDestroyInternal()
        {
            _quantumConsole.OnInvoke -= AddCommandToHistoryFile;
        }

        //---
        //BaseScreenVisual functions

        public override string GetResourceName()
        {
            return ResourceName;
        }

        public override bool IsVisible()
        {
            return _quantumConsole != null && _quantumConsole.IsActive;
        }

        public override void SetVisible(bool visible)
        {
            // Acts only on a real state change, so a repeated SetVisible(true) neither reactivates
            // the console nor starts another focus coroutine.
            if (_quantumConsole != null && visible != _quantumConsole.IsActive)
            {
                if (visible)
                {
                    _quantumConsole.Activate(withAutocomplete: true);
                    StartCoroutine(FocusConsoleInput());
                }
                else
                {
                    _quantumConsole.Deactivate();
                }
            }
        }

        //---
        //Helpers

        private IEnumerator FocusConsoleInput()
        {
            // Waits one frame after Activate before focusing the input field.
            yield return null;
            if (_quantumConsole != null)
            {
                _quantumConsole.FocusConsoleInput();
            }
        }

        private static string GetCommandHistoryFilePath()
        {
            return Path.Combine(Application.persistentDataPath, "DebugConsoleHistory.txt");
        }

        private void ReadCommandHistoryFile()
        {
            string[] lines = System.Array.Empty<string>();
            try
            {
                // Any read failure, such as no file on first run, is logged at info level and
                // treated as empty history.
                lines = File.ReadAllLines(GetCommandHistoryFilePath());
            }
            catch (System.Exception e)
            {
                Log.Info(LogGroups.Engine, $"Debug console history file failed to read: {e.Message}");
            }

            foreach (string line in lines)
            {
                _quantumConsole.StoreCommand(line);
            }
        }

        private void WriteCommandHistoryFile(string additionalCommand)
        {
            try
            {
                // With 150 stored commands, Skip(50) keeps the last 100, and the appended command
                // makes 101 lines.
                var contents = _quantumConsole.PreviousCommands.Skip(System.Math.Max(0, _quantumConsole.PreviousCommands.Count() - MaxNumCommandHistoryFileLines));
                contents = contents.Concat(new[] { additionalCommand });
                // Rewrites the whole file on every command.
                File.WriteAllLines(GetCommandHistoryFilePath(), contents);
            }
            catch (System.Exception e)
            {
                Log.Info(LogGroups.Engine, $"Debug console history file failed to write: {e.Message}");
            }
        }

        private void AddCommandToHistoryFile(string command)
        {
            WriteCommandHistoryFile(command);
        }
    }
}

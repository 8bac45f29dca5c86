// Stand-in for Quantum Console's QFSW.QC.QuantumConsole, the console object the debug console screen
// wraps. It draws nothing; it keeps whether it is active and the commands it was given, in order.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QFSW.QC
{
    public class QuantumConsole : MonoBehaviour
    {
        /// <summary>
        /// Raised with each command invoked.
        /// </summary>
        public event Action<string> OnInvoke;

        /// <summary>
        /// Set by the owner so that commands entered in the console go through it rather than being
        /// invoked directly.
        /// </summary>
        public Action<string> ReplayInvokeCommand;

        private readonly List<string> previousCommands = new List<string>();

        public bool IsActive { get; private set; }

        public IReadOnlyList<string> PreviousCommands => previousCommands;

        public void Activate(bool withAutocomplete = true)
        {
            IsActive = true;
        }

        public void Deactivate()
        {
            IsActive = false;
        }

        /// <summary>
        /// There is no input field to focus.
        /// </summary>
        public void FocusConsoleInput()
        {
        }

        public void StoreCommand(string command)
        {
            previousCommands.Add(command);
        }

        /// <summary>
        /// The command is stored and announced through OnInvoke. No command is registered with this
        /// stand-in, so none runs and there is no result.
        /// </summary>
        public object InvokeCommand(string command)
        {
            if (string.IsNullOrWhiteSpace(command))
            {
                return null;
            }

            StoreCommand(command);
            OnInvoke?.Invoke(command);
            Debug.Log($"No command found for '{command}'.");
            return null;
        }
    }
}

using System;

namespace LansaLix
{
    public static class EditorOnlySetter
    {
        /// <summary>
        /// Intended to be used from Debug() methods to make setting up complicated data in unity editor easier.
        /// </summary>
        /// <typeparam name="T">Type of the variable</typeparam>
        /// <param name="variable">the variable to set</param>
        /// <param name="value">the value to set it to</param>
        public static void Set<T>(ref T variable, T value)
        {
            // Always logs and never assigns, so calls made outside the editor leave the variable
            // unchanged.
            Log.Error(LogGroups.Gameplay, $"Trying to manipulate a varaible only intended to be manipulated in the editor. Ignoring.");
        }
    }
}

/*
 * Maps save locations onto Unity's per-user data paths: the root and temp folders come straight
 * from Application, and two preference folders sit under the root.
 */
namespace LansaLix
{
    using System.IO;
    using UnityEngine;

    public class StandaloneSaveDirectoryUtility : ISaveDirectory
    {
        // Windows: C:\Users\<user>\AppData\LocalLow\LansaLix\Artemis
        // Linux:   ~/.config/unity3d/LansaLix/Artemis
        public string GetRootDirectory()
        {
            return Application.persistentDataPath;
        }

        public string GetTempDirectory()
        {
            return Application.temporaryCachePath;
        }

        public string GetPreferencesDirectory()
        {
            // Synced and local preferences are kept in separate folders under the same root;
            // Path.Combine adds the platform's separator.
            return Path.Combine(GetRootDirectory(), "preferences-synced");
        }

        public string GetLocalPreferencesDirectory()
        {
            return Path.Combine(GetRootDirectory(), "preferences-local");
        }
    }
}

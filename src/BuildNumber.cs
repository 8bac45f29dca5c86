/*
 * Holds a build number and commit hash and reads them from the "build_number" text asset, whose
 * text has the form "number,hash". After reading, both values go by reference through the replay
 * hooks before the object is built. WriteToFile stores the same comma-separated form as
 * build_number.txt in a given folder, and write errors are logged rather than thrown.
 */
using System;
using System.IO;
using LansaLix.ReplaySystem;
using UnityEngine;

namespace LansaLix
{
    public sealed class BuildNumber
    {
        public const string FileName = "build_number.txt";

        public readonly string buildNumber;
        public readonly string commitHash;
        
        public BuildNumber(string buildNumber, string commitHash)
        {
            this.buildNumber = buildNumber;
            this.commitHash = commitHash;
        }

        public bool HasCommitHash()
        {
            return !string.IsNullOrEmpty(commitHash);
        }

        public static BuildNumber LoadFromFile(string fileDir, string buildNumberFallback)
        {
            string fileData = LoadFileText(fileDir);
            // Text "1234,abc" gives build "1234" and commit "abc". An empty or missing asset gives
            // a single empty entry, so the fallback is used and the commit is empty.
            string[] buildArray = fileData.Split(',');

            string bNumber = buildArray.Length > 0 && !string.IsNullOrEmpty(buildArray[0]) ? buildArray[0] : buildNumberFallback;
            string commit = buildArray.Length > 1 ? buildArray[1] : string.Empty;

            // Passed by ref, so the replay hooks can replace either value before the object is
            // built.
            ReplayHelper.Replay.RecPlayBuildNumber(ref bNumber);
            ReplayHelper.Replay.RecPlayCommitHash(ref commit);

            return new BuildNumber(bNumber, commit);
        }

        public void WriteToFile(string fileDir)
        {
            WriteFileText(fileDir, buildNumber + "," + commitHash);
        }

        private static string LoadFileText(string fileDir)
        {
            string txt = string.Empty;
            // Resources.Load takes a name without an extension, so "build_number.txt" is looked up
            // as "build_number".
            TextAsset asset = Resources.Load<TextAsset>(Path.GetFileNameWithoutExtension(FileName));
            if (asset != null)
            {
                txt = asset.text;
                // The asset is unloaded once its text has been copied into a string.
                Resources.UnloadAsset(asset);
            }
            return txt;
        }

        private static void WriteFileText(string fileDir, string text)
        {
            try
            {
                File.WriteAllText(Path.GetFullPath(Path.Combine(fileDir, FileName)), text);
            }
            catch (Exception e)
            {
                Log.Error(LogGroups.Engine, $"Exception writing build number: {e}");
            }
        }
    }
}

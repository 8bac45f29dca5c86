/*
 * Runs git commands in the project's Assets folder through RunShellCmd and turns their output into
 * results. Output that contains "fatal" becomes an exception. GetStatus splits each line of
 * porcelain status into a two-character code and a path, plus the original path for renames.
 * CommitAll stages everything and commits with a message escaped so it stays one quoted argument.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using UnityEngine;

namespace LansaLix
{
    public static class GitUtil
    {
        /// <summary>
        /// One match per line: a two-character status, a space, then a path up to an optional "
        /// -&gt; " followed by the new path.
        /// </summary>
        private static readonly Regex _regexStatus = new Regex(@"^(..) ((?:(?! ->).)*)(?: -> (.*))?$", RegexOptions.Multiline);

        public static string RunGitCommand(string gitCommand)
        {
            RunShellCmd.RunCommandResult result = RunShellCmd.RunCommand("git", gitCommand, Application.dataPath, false, true, false, true, true);
            
            // Output or stderr containing "fatal", or output of exactly "no-git", throws. Any
            // other stderr is only logged, and stdout is still returned.
            if (result.output.Contains("fatal") || result.errorOutput?.Contains("fatal") == true || result.output == "no-git")
            {
                throw new Exception($"Command: git {gitCommand} Failed\n{result.output}{result.errorOutput}");
            }
            if (result.HasError())
            {
                Log.Error(LogGroups.Tools, $"Git Error: {result.errorOutput}");
            }
            return result.output;
        }

        public static string GetHeadCommitHash()
        {
            // Trim removes the trailing newline from git's output.
            return RunGitCommand("rev-parse --verify HEAD").Trim();
        }

        public static bool AreAnyModifications()
        {
            string gitCmdOutput = RunGitCommand("status --porcelain");
            // Porcelain output is empty when nothing has changed, so any non-blank text means
            // there are modifications.
            return !string.IsNullOrWhiteSpace(gitCmdOutput);
        }

        public static Modifications GetStatus()
        {
            string gitCmdOutput = RunGitCommand("status --porcelain");
            MatchCollection matches = _regexStatus.Matches(gitCmdOutput);
            Modifications mods = new Modifications();
            foreach (Match match in matches)
            {
                string statusCode = match.Groups[1].Value;
                // Example: "R  old.txt -> new.txt" gives status "R ", filePathOld "old.txt" and
                // filePath "new.txt". A line without " -> " leaves filePathOld empty.
                bool isRename = !string.IsNullOrEmpty(match.Groups[3].Value);
                string originalFilePath = isRename ? match.Groups[2].Value : string.Empty;
                string filePath = isRename ? match.Groups[3].Value : match.Groups[2].Value;

                // Handle special quoting for paths containing spaces
                originalFilePath = originalFilePath.Replace("\"", "");
                filePath = filePath.Replace("\"", "");

                mods.modifications.Add(new Modification(statusCode, originalFilePath, filePath));
            }
            return mods;
        }

        public static void CommitAll(string commitMsg)
        {
            RunGitCommand("add -A");
            // Backslashes in front of a quote are doubled and the quote gets its own backslash, so
            // a"b becomes a\"b.
            commitMsg = Regex.Replace(commitMsg, @"(\\*)""", "$1$1\\\"");
            // Trailing backslashes are doubled so they do not escape the closing quote added
            // below. For example, dir\ becomes dir\\.
            commitMsg = Regex.Replace(commitMsg, @"(\\+)$", "$1$1");
            RunGitCommand($"commit -am \"{commitMsg}\"");
        }

        public sealed class Modifications
        {
            public readonly List<Modification> modifications = new List<Modification>();
        }
        
        public sealed class Modification
        {
            public readonly string statusCode;
            public readonly string filePathOld;
            public readonly string filePath;

            public Modification(string statusCode, string filePathOld, string filePath)
            {
                this.statusCode = statusCode;
                this.filePathOld = filePathOld;
                this.filePath = filePath;
            }

            public Modification(string statusCode, string filePath) : this(statusCode, string.Empty, filePath)
            {
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LansaLix.ReplaySystem;

namespace LansaLix
{
    // Contains helper functionality for parsing command line for runtime args
    public sealed class CommandLineArgs : IReplayEntry
    {
        private Dictionary<string, string> _args = new Dictionary<string, string>();
        private List<string> _names = new List<string>();

        public CommandLineArgs(string commandLine)
        {
            Init(commandLine);
        }

        public CommandLineArgs(string[] commandLine)
        {
            Init(commandLine);
        }

        // Initializes some of the class variables
        private void Init(string commandLine)
        {
            // Splits on whitespace but keeps a double-quoted run as one token; a quote preceded by
            // a backslash does not open or close it. Both alternatives fill Group1, so Groups[1]
            // is the token without its quotes.
            MatchCollection matches = Regex.Matches(
                commandLine,
                "(?<!\\\\)\"(?<Group1>.*?)(?<!\\\\)\"|(?<Group1>\\S+)");

            Init(matches.Cast<Match>().Select(match => match.Groups[1].Value).ToArray());
        }

        // Initializes some of the class variables and parses each element of command line for runtime args
        private void Init(string[] commandLine)
        {
            _args.Clear();
            _names.Clear();

            for (int i = 0; i < commandLine.Length; ++i)
            {
                // Get the PlayerPrefName (i.e. the name of the command line argument as defined by the user (e.g. "-speed")
                string arg = commandLine[i];

                // Get the value of the command line argument (i.e. "100" for the "-speed" arg)
                string value = i + 1 < commandLine.Length ? commandLine[i + 1] : string.Empty;

                // Boolean arguments don't have specified value.  
                // If the PlayerPrefName starts with a dash ('-') then we know the user is starting a new command line argument.
                // If the value is empty or also starts with a dash ('-') then we know the current command line argument
                // doesn't have a specified value.
                if (arg.StartsWith("-") && !value.StartsWith("-"))
                {
                    _args[arg] = value;
                    // Skips the value token so it is not read again as an argument name.
                    ++i;
                }
                else
                {
                    // A token without a leading dash, or a dash token followed by another dash
                    // token, is stored as a switch with an empty value. The last token always
                    // lands here or takes an empty value.
                    _args[arg] = string.Empty;
                }

                // if it already exists, keep updating position in list
                _names.Remove(arg);
                // _names keeps each name once, ordered by its last appearance; a repeated name
                // also overwrites the earlier value in _args.
                _names.Add(arg);
            }
        }

        // ============================================================================================ module functions
        // Returns if the runtime args are empty
        public bool IsEmpty()
        {
            return _args.Count == 0;
        }

        // Returns if an argument is present or not
        public bool HasArg(string name)
        {
            return _args.ContainsKey(name);
        }

        // Returns the corresponding value for the specified argument. If no value is specified 
        // default value (or null) is returned.
        // name = argument you were to retrieve
        // failureValue = the value to return if the specified argument doesn't exist.
        // returns the value associated with the runtime argument or failureValue if the runtime
        // argument doesn't exist.
        public string GetArgValue(string name, string failureValue = null)
        {
            return _args.TryGetValue(name, out string result) ? result : failureValue;
        }

        // Gets the int value for an argument
        public int GetArgInt(string name, int failureValue = 0)
        {
            string argValue = GetArgValue(name);
            // A present but non-numeric or empty value falls back to failureValue, just like a
            // missing one.
            return argValue != null && Int32.TryParse(argValue, out int intResult) ? intResult : failureValue;
        }

        // Converts the value for the specified argument to an enum
        public T GetArgValueEnum<T>(string name, T failureValue) where T : struct
        {
            string argValue = GetArgValue(name);
            // Parsing ignores case; an empty switch value fails to parse and yields failureValue.
            if (argValue != null && Enum.TryParse(argValue, true, out T result))
            {
                return result;
            }

            return failureValue;
        }

        // Gets a boolean value for the specified argument
        public bool GetArgValueBool(string name)
        {
            string argValue = GetArgValue(name);
            // Any present argument counts as true, including an empty switch; only a
            // case-insensitive "false" turns it off. A missing argument is false.
            return argValue != null && String.Compare(argValue, "false", true) != 0;
        }

        // Sets a flag for runtime application
        public void SetArg(string name, string value = "")
        {
            Log.Assert(LogGroups.Engine, name.StartsWith("-"));
            // Values must be free of whitespace because the replay round-trips through a single
            // string that is split again on whitespace.
            Log.Assert(LogGroups.Engine, value == null || !value.Any(ch => char.IsWhiteSpace(ch)));

            if (value == null)
            {
                value = string.Empty;
            }

            _args[name] = value;
            // Unlike parsing, setting an existing name keeps its original position in _names.
            if (!_names.Contains(name))
            {
                _names.Add(name);
            }
        }

        // Remove a runtime flag & organizes the list of current flags
        public void RemoveArg(string name)
        {
            _args.Remove(name);
            _names.Remove(name);
        }

        // Returns the args as one command line, each name followed by its value when it has one
        public override string ToString()
        {
            return string.Join(" ", _names.Select(name => string.IsNullOrEmpty(_args[name]) ? name : name + " " + _args[name]));
        }

        public void WriteToReplay(BinaryWriter writer)
        {
            // The recording is the ToString form, which ReadFromReplay parses back with Init,
            // replacing all current args.
            writer.Write(ToString());
        }

        public void ReadFromReplay(BinaryReader reader)
        {
            Init(reader.ReadString());
        }
        
        /// <summary>
        /// Grabs runtime args
        /// record must be false if called from inside ReplayHelper
        /// </summary>
        public static CommandLineArgs GetRuntimeArgs(bool record = true)
        {
            CommandLineArgs runtimeArgs = GetApplicationArgs();
            if (record)
            {
                // Calling this with record true from inside ReplayHelper would record the args
                // again while the replay is handling them.
                ReplayHelper.Replay.RecPlayCmdLineArgs(runtimeArgs);
            }
            return runtimeArgs;
        }

        // Returns the whole list of runtime args
        public static CommandLineArgs GetApplicationArgs()
        {
            // Element 0 of Environment.GetCommandLineArgs is the program path, so it is parsed as
            // an argument-less entry too.
            return new CommandLineArgs(Environment.GetCommandLineArgs());
        }
    }
} // LansaLix

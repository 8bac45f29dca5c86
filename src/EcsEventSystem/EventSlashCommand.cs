/*
 * Parses typed chat text into a pooled event holding one command and its trailing argument. Create
 * splits off the first word and resolves it, first through the shortCuts table and otherwise by
 * comparing it with each command's localized name. IsValid then decides whether the pair is
 * usable. GetHelpText joins the localized help lines. The extension methods build the localization
 * keys for both lookups from the enum member name, so renaming a member changes its keys.
 */
using System;
using System.Collections.Generic;
using LocalizationSystem = LansaLix.LocalizationSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventSlashCommand : Event<EventSlashCommand>
    {
        public enum SlashCommand
        {
            /// <summary>
            /// Zero value, returned whenever no command name matches; IsValid always rejects it.
            /// </summary>
            Invalid = 0,

            Help,

            Invite,
            Kick,
            Leave,

            Block,
            Unblock,
            Report,
            PartyName
        }

        private static readonly EnumValuesCache<SlashCommand> slashCommandEnumCache = new EnumValuesCache<SlashCommand>();
        /// <summary>
        /// Checked before the localized names; lookups use the lowercased command word, so keys
        /// must be lowercase to ever match.
        /// </summary>
        private static readonly Dictionary<string, SlashCommand> shortCuts = new Dictionary<string, SlashCommand>();

        private SlashCommand _command;
        private string _argument = string.Empty;

        public SlashCommand Command
        {
            get { return _command; }
        }

        public string Argument
        {
            get { return _argument; }
        }

        /// <summary>
        /// Create sets both _command and _argument on every call, so a reused pooled instance
        /// carries no stale values. Example: "kick  p1 x" trims unchanged, the first space is at 4,
        /// the command word is "kick", and Substring(4).Trim() gives "p1 x".
        /// </summary>
        public static EventSlashCommand Create(string commandText, LocalizationSystem.State.IReadonly localizationRo)
        {
            var eventSlashCommand = Event.GetFromPool<EventSlashCommand>();

            string fullCommandText = commandText.Trim();
            int argumentIdx = fullCommandText.IndexOf(' ');
            // With no space, the whole text is the command word and Substring(Length) yields an
            // empty argument.
            if (argumentIdx < 0) { argumentIdx = fullCommandText.Length; }

            string commandArg = fullCommandText.Substring(0, argumentIdx);
            if (shortCuts.ContainsKey(commandArg.ToLower()))
            {
                eventSlashCommand._command = shortCuts[commandArg.ToLower()];
            }
            else
            {
                eventSlashCommand._command = FindSlashCommand(commandArg, localizationRo);
            }

            eventSlashCommand._argument = fullCommandText.Substring(argumentIdx).Trim();

            return eventSlashCommand;
        }

        /// <summary>
        /// Walks every enum value, Invalid included, localizing its name key and comparing
        /// ordinally without case; the first match wins, else Invalid.
        /// </summary>
        private static SlashCommand FindSlashCommand(string potentialCommand, LocalizationSystem.State.IReadonly localizationRo)
        {
            foreach (var command in slashCommandEnumCache)
            {
                string commandText = localizationRo.Localize(command.value.GetNameKey());
                if (potentialCommand.Equals(commandText, StringComparison.OrdinalIgnoreCase))
                {
                    return command.value;
                }
            }

            return SlashCommand.Invalid;
        }

        /// <summary>
        /// Invite, Kick, Block, Unblock, Report and PartyName need a non-empty argument; Help and
        /// Leave accept any argument, even an empty one.
        /// </summary>
        public bool IsValid()
        {
            switch (_command)
            {
                case SlashCommand.Invalid:
                    return false;

                case SlashCommand.Invite:
                case SlashCommand.Kick:
                case SlashCommand.Block:
                case SlashCommand.Unblock:
                case SlashCommand.Report:
                case SlashCommand.PartyName:
                    return !string.IsNullOrEmpty(_argument);

                case SlashCommand.Help:
                case SlashCommand.Leave:
                    return true;
            }

            // Reached only for values outside the listed cases, such as a cast integer.
            return false;
        }

        public bool ShouldEcho()
        {
            return false;
        }

        /// <summary>
        /// Only commands whose help key localizes contribute; lines are newline-separated with no
        /// trailing newline, and an empty string results when none localize.
        /// </summary>
        public static string GetHelpText(LocalizationSystem.State.IReadonly localizationRo)
        {
            var sb = new System.Text.StringBuilder();
            foreach(var command in slashCommandEnumCache)
            {
                if(localizationRo.TryLocalize(command.value.GetHelpKey(), out string helpText))
                {
                    if (sb.Length > 0)
                    {
                        sb.AppendLine();
                    }
                    sb.Append(helpText);
                }
            }

            return sb.ToString();
        }
    }

    public static class SlashCommandExtensions
    {
        public static string GetNameKey(this EventSlashCommand.SlashCommand command)
        {
            // For example, Kick yields "Msg_SlashCommand_Kick_Cmd"; FindSlashCommand localizes
            // this key to match typed text.
            return $"Msg_SlashCommand_{command.ToString()}_Cmd";
        }

        public static string GetHelpKey(this EventSlashCommand.SlashCommand command)
        {
            return $"Msg_SlashCommand_{command.ToString()}_Help";
        }
    }
}

/*
 * Debug event carrying one world command. Create rejects WorldCommand.None by assert and stores
 * the command in a pooled instance, which GetWorldCommand reads back.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventCheatSendWorldCommand : Event<EventCheatSendWorldCommand>
    {
        /// <summary>
        /// None is the default and is also the value that Create asserts against.
        /// </summary>
        private WorldCommand _command = WorldCommand.None;

        public WorldCommand GetWorldCommand()
        {
            return _command;
        }

        public static EventCheatSendWorldCommand Create(WorldCommand command)
        {
            Log.Assert(LogGroups.Gameplay, command != WorldCommand.None, "Expected command to be valid");

            EventCheatSendWorldCommand evtCheatSendWorldCommand = GetFromPool<EventCheatSendWorldCommand>();
            evtCheatSendWorldCommand._command = command;
            return evtCheatSendWorldCommand;
        }

        public override string ToString()
        {
            // Appends the name of the command's runtime type.
            return TypeName + "-" + _command.GetType().Name;
        }
    }
}

/*
 * Error kinds for command signals: value conflict, value not found, or null injection.
 */
namespace LansaLix
{
    public enum SignalExceptionType
    {
        COMMAND_VALUE_CONFLICT,
        COMMAND_VALUE_NOT_FOUND,
        COMMAND_NULL_INJECTION
    }
}

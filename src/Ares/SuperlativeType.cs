namespace LansaLix.Ares
{
    public enum SuperlativeType
    {
        /// <summary>
        /// The comments below state each mode's rule. Value 0 echoes the value.
        /// </summary>
        EchoPlayerRecord = 0, // every time the trigger occurs log the current value of the variable.
        Highest, // track the running highest value of this value or subtype.
        RunningCount // track the total number of times this event occurs.
    }
}

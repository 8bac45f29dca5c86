/*
 * Options a dialog can offer, such as Yes, No or Cancel; NONE is zero, the default.
 */
namespace LansaLix
{
    public enum DialogOptionType
    {
        NONE,
        Abandon,
        Accept,
        Cancel,
        Decline,
        Describe,
        No,
        Skip,
        Submit,
        Yes,
        ShutDown,
        Online,
        Offline,
        Delete,
        HowToVerify,
    }
}

/*
 * Autoplay modes, with None as the zero default value.
 */
namespace LansaLix
{
    public enum AutoplayType
    {
        None,
        BackendLoadTesting,
        HubProfiling,
    }
}

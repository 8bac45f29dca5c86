/*
 * Targeting modes for a bot brain, grouped into numbered blocks that start at 0, 10 and 20.
 */
namespace LansaLix.Ares
{
    public enum BotBrainTargetingMode
    {
        None = 0,
        LinkedEntity,
        LocalPlayer,
        NearestUnit = 10,
        NearestUnitPlayer,
        NearestInteractable = 20,
    }
}

/*
 * Ties WorldStateChangeCharacterSheetLoaded to this event type, adding no members.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnUnitCharacterSheetLoaded : EventWorldStateChange<WorldStateChangeCharacterSheetLoaded, EventOnUnitCharacterSheetLoaded>
    {
        
    }
}

using System.Collections.Generic;

namespace LansaLix.EcsEventSystem {
    /// <summary>
    /// The part of an event database a system needs to read what it has not handled yet.
    /// </summary>
    public interface IEventDB {
        IEnumerable<Event> GetUnhandledEventsForSystem(SystemId systemId, EventSystemState.IReadonly eventSystemState);
    }
}

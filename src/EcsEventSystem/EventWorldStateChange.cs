/*
 * Generic base for events that wrap exactly one world state change. TDerived names the concrete
 * event, so the static Create can fetch that exact type from the pool and set its private field.
 * CreateCopy and ToString both build on the stored change.
 */
using LansaLix;
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public abstract class EventWorldStateChange<TWorldStateChange, TDerived> : Event<TDerived>
        where TWorldStateChange : LansaLix.Ares.WorldStateChange
        where TDerived : EventWorldStateChange<TWorldStateChange, TDerived>, new()
    {
        private TWorldStateChange _worldStateChange;
        public TWorldStateChange WorldStateChange { get { return _worldStateChange; } }

        public static TDerived Create(TWorldStateChange worldStateChange)
        {
            var inst = GetFromPool<TDerived>();
            inst._worldStateChange = worldStateChange;
            return inst;
        }

        public override Event CreateCopy()
        {
            // The copy goes through Create, so it is a pooled TDerived holding the same world
            // state change this event holds.
            return Create(_worldStateChange);
        }

        public override string ToString()
        {
            // For example, an EventOnStageChanged prints as "EventOnStageChanged-" followed by its
            // world state change's own text.
            return string.Format("{0}-{1}", typeof(TDerived).Name, WorldStateChange);
        }
    }
}

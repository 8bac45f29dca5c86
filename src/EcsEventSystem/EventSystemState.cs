/*
 * Keeps, for each event type, a bit array of which SystemIds are subscribed, indexed by the
 * SystemId's integer value, and owns the shared EventDB that events are added to. EventHandlers
 * set and clear these bits, and EventSystemUtil.CleanupEvents compares them with each event's
 * handled-by bits to decide removal. A separate bit array tracks which dynamic SystemId slots are
 * taken, so RegisterDynamicSystem can hand out free ids.
 */
using System.Collections.Generic;
using LansaLix.Logging;

namespace LansaLix.EcsEventSystem {
    public sealed class EventSystemState
        : EventSystemState.IReadonly {
        public interface IReadonly {
            BitArray.IReadonly GetSubscribedSystems(System.Type eventType);
            EventDB.IReadonly GetEventDBRo();
        }

        /// <summary>
        /// Arrays are created on the first Subscribe or Unsubscribe of a type and never removed, so
        /// clearing a bit still leaves an entry.
        /// </summary>
        private Dictionary<System.Type, BitArray> _subscribedSystems = new Dictionary<System.Type, BitArray>();

        private BitArray _registeredDynamicSystems = new BitArray(SystemIdHelper.GetNumDynamic());

        private EventDB _eventDB = new EventDB();

        public EventDB GetEventDB() {
            return _eventDB;
        }

        public EventDB.IReadonly GetEventDBRo() {
            return GetEventDB();
        }

        public int AddEvent(Event eventNew) {
            return _eventDB.AddEvent(eventNew);
        }

        /// <summary>
        /// Sized to the count of SystemIdHelper.valuesCache; a SystemId's integer value is used as
        /// the bit index, so it has to fall inside that size.
        /// </summary>
        public static BitArray CreateBitArray() {
            return new BitArray(SystemIdHelper.valuesCache.Count);
        }

        /// <summary>
        /// One shared all-clear array returned for types nobody has touched; it is exposed only
        /// through IReadonly.
        /// </summary>
        private static BitArray.IReadonly _subscribedNone = CreateBitArray();

        public BitArray.IReadonly GetSubscribedSystems(System.Type eventType) {
            if (!_subscribedSystems.TryGetValue(eventType, out var subscribedEntry)) {
                return _subscribedNone;
            }
            
            return subscribedEntry;
        }

        public void Subscribe<T>(SystemId subscriberId)
            where T : Event<T>, new() {
            Subscribe<T>(subscriberId, true);
        }

        public void Unsubscribe<T>(SystemId subscriberId)
            where T : Event<T>, new() {
            Subscribe<T>(subscriberId, false);
        }

        public void Unsubscribe(SystemId subscriberId, System.Type eventType) {
            Subscribe(subscriberId, eventType, false);
        }

        private void Subscribe<T>(SystemId subscriberId, bool subscribe)
            where T : Event<T>, new() {
            Subscribe(subscriberId, typeof(T), subscribe);
        }

        private void Subscribe(SystemId subscriberId, System.Type eventType,
            bool subscribe) {
            // The explicit return also covers NONE when the assert does not halt execution.
            Log.Assert(LogGroups.Engine, subscriberId != SystemId.NONE, "");
            if (subscriberId == SystemId.NONE) {
                return;
            }

            if (!_subscribedSystems.TryGetValue(eventType, out var bitArray)) {
                bitArray = CreateBitArray();
                _subscribedSystems[eventType] = bitArray;
            }

            bitArray.Set((int) subscriberId, subscribe);
        }

        /// <summary>
        /// Clears this id's bit in every known type's array; the arrays themselves remain.
        /// </summary>
        public void UnsubscribeAll(SystemId subscriberId) {
            Log.Assert(LogGroups.Engine, subscriberId != SystemId.NONE, "");
            if (subscriberId == SystemId.NONE) {
                return;
            }

            foreach (var bitArray in _subscribedSystems.Values) {
                bitArray.Set((int) subscriberId, false);
            }
        }

        public SystemId RegisterDynamicSystem(string debugName) {
            // Takes the lowest free dynamic slot; a negative result means none are left, and NONE
            // is returned.
            var dynamicIndex = _registeredDynamicSystems.FindFirst(false);
            Log.Assert(LogGroups.Engine, dynamicIndex >= 0,
                $"EventSystemState.RegisterDynamicSystems ran out of dynamic systems when adding {debugName}.  We don't expect to run out, so either there's a bug or we need to change some aspect of the design.");
            if (dynamicIndex < 0) {
                return SystemId.NONE;
            }

            Log.Assert(LogGroups.Engine, !_registeredDynamicSystems.Get(dynamicIndex), debugName);
            _registeredDynamicSystems.Set(dynamicIndex, true);

            // The slot index becomes a SystemId, the form that subscriptions and handled-by marks
            // use.
            var systemId = SystemIdHelper.ConvertDynamicIndexToSystemId(dynamicIndex);
            Log.Info(LogGroups.Engine, $"EventSystemSystemState.RegisterDynamicSystem {debugName} {systemId}");
            return systemId;
        }

        public void UnregisterDynamicSystem(SystemId systemId) {
            Log.Assert(LogGroups.Engine, SystemIdHelper.IsDynamic(systemId), systemId.ToString());

            var dynamicIndex = SystemIdHelper.ToDynamicIndex(systemId);
            Log.Assert(LogGroups.Engine, _registeredDynamicSystems.Get(dynamicIndex), systemId.ToString());

            // Freeing the slot lets a later RegisterDynamicSystem return the same id; subscription
            // bits for it are not touched here.
            _registeredDynamicSystems.Set(dynamicIndex, false);
            Log.Info(LogGroups.Engine, $"EventSystemSystemState.UnregisterDynamicSystem {systemId}");
        }

        /// <summary>
        /// Shared scratch array, overwritten by each user such as CleanupEvents; its contents are
        /// valid only until the next use.
        /// </summary>
        public static BitArray tempBitArray = CreateBitArray();
    }
}

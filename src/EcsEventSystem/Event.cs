namespace LansaLix.EcsEventSystem {
    /// <summary>
    /// Base of every event on the bus. An event is added to the EventDB once per frame it is
    /// raised, and each subscribed system marks it handled with its SystemId; the event is removed
    /// once every subscriber has handled it, or when it gets too old (EventSystemUtil).
    /// Events are pooled: get them with GetFromPool and they go back when the EventDB drops them.
    /// </summary>
    public abstract class Event : IGenericPoolObjectMaxExpectedSize, IGenericPoolObjectOnGet {
        /// <summary>
        /// One bit per SystemId that has handled this event.
        /// </summary>
        private readonly BitArray _hasBeenHandledBy = EventSystemState.CreateBitArray();

        private int _frameWhenAdded;

        /// <summary>
        /// True while the instance sits in its pool, so a second release is ignored.
        /// </summary>
        protected bool isInPool;

        public string TypeName => GetType().Name;

        /// <summary>
        /// Whether handlers that log incoming events may log this one. Frequent events turn it off.
        /// </summary>
        public virtual bool Loggable => true;

        public static T GetFromPool<T>()
            where T : Event<T>, new() {
            return Event<T>.GetFromPoolTyped();
        }

        public abstract void ReleaseToPool();

        /// <summary>
        /// Copy put in a queue when a handler asks to handle the event later. Null means the event
        /// cannot be queued.
        /// </summary>
        public virtual Event CreateCopy() {
            return null;
        }

        /// <summary>
        /// 0 keeps the pool's default limit.
        /// </summary>
        public virtual int GetGenericPoolMaxExpectedSize() {
            return 0;
        }

        public void OnGetGenericPoolObject() {
            isInPool = false;
            _hasBeenHandledBy.SetAll(false);
            _frameWhenAdded = 0;
        }

        public void SetHandledBy(SystemId systemId) {
            _hasBeenHandledBy.Set((int) systemId, true);
        }

        public bool IsHandledBy(SystemId systemId) {
            return _hasBeenHandledBy.Get((int) systemId);
        }

        public BitArray.IReadonly GetHasBeenHandledBy() {
            return _hasBeenHandledBy;
        }

        public int GetFrameWhenAdded() {
            return _frameWhenAdded;
        }

        internal void SetFrameWhenAdded(int frame) {
            _frameWhenAdded = frame;
        }

        public override string ToString() {
            return TypeName;
        }
    }

    /// <summary>
    /// T is the concrete event class, so the pool hands out and takes back that exact type.
    /// </summary>
    public abstract class Event<T> : Event
        where T : Event<T>, new() {
        internal static T GetFromPoolTyped() {
            return GenericPools.GetPool<T>(CreatePool).Get();
        }

        private static GenericPool<T> CreatePool() {
            return new GenericPool<T>(null, null, new T().GetGenericPoolMaxExpectedSize());
        }

        public override void ReleaseToPool() {
            if (isInPool) {
                return;
            }

            isInPool = true;
            GenericPools.GetPool<T>(CreatePool).Release((T) this);
        }
    }
}

namespace LansaLix.Ares {
    /// <summary>
    /// Base class for all world state changed notifications that clients can handle.
    /// </summary>
    public abstract class WorldStateChange
    {
        /// <summary>
        /// By default a change is not pooled and writes to IsPooled are ignored, so a pooled
        /// subclass must override both getter and setter.
        /// </summary>
        public virtual bool IsPooled
        {
            get => false;
            set { }
        }

        /// <summary>
        /// -1 is the unpooled default; writes are ignored here as well.
        /// </summary>
        public virtual int ReleaseAfterFrame
        {
            get => -1;
            set { }
        }
        
        public virtual void ReleaseToPool() {
            // Nothing for now
        }

        /// <summary>
        /// A debugging string.
        /// </summary>
        public override string ToString() {
            return GetType().Name;
        }
    }
}

#define LANSALIX_LOGGING_ENABLED

using System.Collections.Generic;
using UnityEngine;

// this class is nice for easy pooling of world change state calls
// but it doesn't actually manage being thread safe on multiple threads yet

namespace LansaLix.Ares
{
    /// <summary>
    /// Creates records and, when asked, takes them from a pool and releases them a few frames
    /// later.
    /// </summary>
    public sealed class WorldStateChangeFactory
    {
        public enum PoolWhen
        {
            Never = 0,
            Always = 1,
            ServerOnly = 2,
            ClientOnly = 3,
        }

        /// <summary>
        /// Pooled instances are tracked until ReleaseExpiredFromPool returns them; unpooled ones
        /// are never tracked.
        /// </summary>
        public T Create<T>(PoolWhen poolWhen = PoolWhen.Never) where T : WorldStateChangePoolable<T>, new()
        {
            if (ShouldPool(poolWhen))
            {
                T instance = GenericPools.Get<T>();
                instance.IsPooled = true;
                // Lives for two more frames: created on frame 100, released on the first call at
                // frame 102 or later.
                instance.ReleaseAfterFrame = Time.frameCount + 2;
                pooledInUse.Add(instance);
                return instance;
            }
            else
            {
                return new T();
            }
        }

        public void ReleaseExpiredFromPool()
        {
            int currentFrame = Time.frameCount;
            // go backwards so we can re-apply things after processing... otherwise we'd be messing up the list below us while we're looping
            for (int i = pooledInUse.Count - 1; i >= 0; --i)
            {
                WorldStateChange ws = pooledInUse[i];
                if (currentFrame >= ws.ReleaseAfterFrame)
                {
                    // Removed from the list before release, so a record is never tracked after
                    // going back to the pool.
                    pooledInUse.RemoveAt(i);
                    ws.ReleaseToPool();
                }
            }
        }

        private bool ShouldPool(PoolWhen poolWhen)
        {
            switch (poolWhen)
            {
                case PoolWhen.Never:
                {
                    return false;
                }
                case PoolWhen.Always:
                {
                    return true;
                }
                case PoolWhen.ServerOnly:
                {
                    // ServerOnly pools whenever this process is not a client.
                    return !CoreUtilShared.IsClient();
                }
                case PoolWhen.ClientOnly:
                {
                    return CoreUtilShared.IsClient();
                }

                // Unknown values log an error and fall back to a plain new instance.
                default:
                    Log.Error(LogGroups.Engine, $"Unknown {nameof(PoolWhen)} type {poolWhen}");
                    return false;
            }
        }

        private List<WorldStateChange> pooledInUse = new List<WorldStateChange>();
    }
}

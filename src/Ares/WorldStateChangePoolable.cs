/*
 * Base for world state changes that are recycled through GenericPools; the marker for the release
 * frame is reset each time an instance is returned.
 */
namespace LansaLix.Ares
{
    public abstract class WorldStateChangePoolable<T> : WorldStateChange where T : WorldStateChangePoolable<T>, new()
    {
        public override bool IsPooled { get; set; }
        public override void ReleaseToPool()
        {
            if (IsPooled)
            {
                // Restores the same -1 the property starts with, so a reused instance begins as if
                // it were new.
                ReleaseAfterFrame = -1;
                GenericPools.Release(this as T);
            }
            else
            {
                Log.Error(LogGroups.Engine, $"Trying to release a non-pooled WorldStateChange {this}");
            }
        }

        public override int ReleaseAfterFrame { get; set; } = -1;
    }
}

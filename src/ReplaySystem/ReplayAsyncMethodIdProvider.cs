using System.Collections.Generic;

namespace LansaLix.ReplaySystem
{
    /// <summary>
    /// Responsible for creating <see cref="ReplayAsyncMethodId" />'s that are unique per <see cref="ReplayAsyncMethodType" />.
    /// </summary>
    public sealed class ReplayAsyncMethodIdProvider
    {
        //
        // Properties
        //

        private Dictionary<ReplayAsyncMethodType, int> nextInstIds = new Dictionary<ReplayAsyncMethodType, int>();

        //
        // Constructors
        //

        public ReplayAsyncMethodIdProvider()
        {
            // Add each ReplayAsyncMethodType to our dict so that any valid ReplayAsyncMethodType can subsequently be used
            //
            for (int i = 0; i < ReplayAsyncMethodTypeUtil.valuesCache.Count; ++i)
            {
                // Every counter starts at 1, so the first id of each type is 1. A type missing
                // from the cache makes GetNextId throw KeyNotFoundException.
                nextInstIds.Add(ReplayAsyncMethodTypeUtil.valuesCache[i].value, 1);
            }
        }

        //
        // Public Methods
        //

        public ReplayAsyncMethodId GetNextId(ReplayAsyncMethodType asyncMethodType = ReplayAsyncMethodType.Await)
        {
            int instId = nextInstIds[asyncMethodType];

            int nextInstId = instId + 1;
            // In an unchecked context int.MaxValue + 1 wraps to int.MinValue. Counting on from -1
            // would reach 0, which is skipped, so 0 is never handed out.
            while (nextInstId == 0)
            {
                ++nextInstId;
            }

            nextInstIds[asyncMethodType] = nextInstId;

            return new ReplayAsyncMethodId(asyncMethodType, instId);
        }
    }
}

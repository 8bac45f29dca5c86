/*
 * Buffers tracked events in memory and hands them to every registered provider on Flush. Track
 * appends to a pending list; Flush moves that list into a reusable batch, clears it and awaits
 * each provider in turn with the same batch; Shutdown closes and drops all providers. Only one
 * provider per runtime type is kept. Subclasses supply Init and can use the helpers for
 * timestamped files and pruning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LansaLix.ReplaySystem;
using System.Threading.Tasks;
using System.Threading;

namespace LansaLix.AnalyticsTracking
{
    public abstract class AnalyticsSystem
    {
        public abstract void Init();

        public void AddProvider(IAnalyticsProvider analyticsProvider)
        {
            // Null is ignored here, so a null result from CreateAnalyticsProviderFile for an empty
            // path can be passed straight in.
            if(ReplayHelper.Replay.IsPlaying() || analyticsProvider == null)
                return;

            // Matches on exact runtime type; because every add first removes an earlier match, at
            // most one exists and SingleOrDefault does not throw.
            IAnalyticsProvider previousProvider = providers.SingleOrDefault(p => p.GetType() == analyticsProvider.GetType());

            if(previousProvider != null)
            {
                Log.Info(LogGroups.Analytics, $"Adding {analyticsProvider.GetType()} analytics provider when one already exists - removing the existing instance.");
                previousProvider.Close();
                providers.Remove(previousProvider);
            }

            providers.Add(analyticsProvider);
            Log.Info(LogGroups.Analytics, $"{analyticsProvider.GetType()} analytics provider added");
        }

        public void Track(IAnalyticsEvent analyticsEvent)
        {
            trackedEvents.Add(analyticsEvent);
        }

        public async Task Flush()
        {
            // Continuations after the awaits below resume through this context, since await
            // captures the current SynchronizationContext.
            SynchronizationContext.SetSynchronizationContext(ThreadUtil.OutsideReplayContext);

            try
            {
                // With no providers the pending events are not cleared, so they keep accumulating
                // until a provider is added.
                if(providers.Count == 0)
                    return;

                eventsToFlush.Clear();
                // Copying before clearing means events tracked while providers are being awaited
                // go into the next batch, not this one.
                trackedEvents.ShallowCopyTo(eventsToFlush);
                trackedEvents.Clear();
                foreach(IAnalyticsProvider provider in providers)
                {
                    // Providers run one after another; an exception from one skips the rest, and
                    // the batch is already gone from trackedEvents.
                    await provider.Flush(eventsToFlush);
                }
            }
            catch(Exception e)
            {
                // If anything goes wrong, just disable analytics.
                // We don't want the game to interrupt players playing offline because we couldn't talk to a server.
                Analytics.EnableTracking(false);
            }   
        }

        public void Shutdown()
        {
            foreach(IAnalyticsProvider provider in providers)
            {
                // After the list is cleared, a later Flush returns early until a provider is added
                // again.
                provider?.Close();
            }

            providers.Clear();
        }

        protected static AnalyticsProviderFile CreateAnalyticsProviderFile(string filePath, string fileSuffix)
        {
            if(string.IsNullOrEmpty(filePath))
            {
                return null;
            }
            // The timestamp uses local time; with suffix "_x" the name is the timestamp followed
            // by "_x.txt".
            string fileName = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + fileSuffix + ".txt";
            // Environment variables such as %AppData% in the folder path are expanded before the
            // name is appended.
            return new AnalyticsProviderFile(Path.Combine(Environment.ExpandEnvironmentVariables(filePath), fileName));
        }

        protected void DeleteExcessAnalyticsFiles(string analyticsFilePath, int maxNumAnalyticsFiles)
        {
            // The *.txt pattern matches the extension CreateAnalyticsProviderFile gives its files.
            CoreUtilShared.DeleteExcessFiles(analyticsFilePath, "*.txt", maxNumAnalyticsFiles);
        }


        /// <summary>
        /// Events tracked since the last flush.
        /// </summary>
        readonly List<IAnalyticsEvent> trackedEvents = new List<IAnalyticsEvent>();
        /// <summary>
        /// Reused batch handed to providers; it is cleared at the start of each flush, so a
        /// provider must not keep a reference to the list.
        /// </summary>
        readonly List<IAnalyticsEvent> eventsToFlush = new List<IAnalyticsEvent>();
        readonly List<IAnalyticsProvider> providers = new List<IAnalyticsProvider>();
    }
}

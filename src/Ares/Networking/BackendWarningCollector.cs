/*
 * Gathers warning messages, merging repeats of the same (possibly truncated) text into one entry
 * with a count, and hands the whole batch to the backend errors service on flush. Warnings are
 * skipped while a client simulation replay plays, and at most 100 distinct messages are held
 * between flushes.
 */
using System;
using System.Collections.Generic;
using LansaLix.Logging;
using LansaLix.ReplaySystem;

namespace LansaLix.Ares.Networking
{
    public class BackendWarningCollector : IWarningCollector
    {
        private const int MaxWarningsToCollectPerFlush = 100;
        private const int MaxWarningMessageLength = 500;
        private BackendErrorsService backendErrorsService;
        private Dictionary<string, BackendErrorsService.CollectedWarning> collectedWarnings = new ();

        public BackendWarningCollector(BackendErrorsService backendErrorsService)
        {
            this.backendErrorsService = backendErrorsService;
        }

        public void CollectWarning(string message)
        {
            string source = GetSource();
            if (string.IsNullOrEmpty(source) || ReplayHelper.Replay.IsPlayingClientSimulation())
            {
                return;
            }

            // Text past 500 characters is cut, and the cut text is the dictionary key, so two long
            // messages sharing their first 500 characters count as one warning.
            string sanitizedMessage = message.Length <= MaxWarningMessageLength ? message : message.Substring(0, MaxWarningMessageLength);
            var warning = collectedWarnings.ContainsKey(sanitizedMessage) ? collectedWarnings[sanitizedMessage] : null;
            if (warning != null)
            {
                warning.count += 1;
            }
            else
            {
                // The cap only blocks new texts: once 100 are held, a new one is dropped, but
                // repeats of held ones still raise their counts.
                if (collectedWarnings.Count >= MaxWarningsToCollectPerFlush)
                {
                    return;
                }
                collectedWarnings.Add(sanitizedMessage,
                    new BackendErrorsService.CollectedWarning {source = source, message = sanitizedMessage, count = 1});
            }
        }
        
        public void FlushCollectedWarnings()
        {
            // Without a service nothing is sent or cleared, so held entries keep counting against
            // the cap.
            if (backendErrorsService == null)
            {
                return;
            }
            
            BackendErrorsService.CollectedWarning[] save = new BackendErrorsService.CollectedWarning[collectedWarnings.Count];
            collectedWarnings.Values.CopyTo(save, 0);
            backendErrorsService.SaveCollectedWarnings(save);
            collectedWarnings.Clear();
        }
        
        public string GetSource()
        {
            return "Client";
        }
    }
}

/*
 * Simulates latency and jitter. Each packet that is not bypassed is stored with a release time of
 * now plus latencyMs plus a random value from 0 to jitterMs. Every call first adds the incoming
 * packet, if there is one, and then returns at most one packet whose time has come: the one with
 * the earliest release time. If none is due, it returns null. Settings are copied on the way in,
 * so later changes to the caller's object only apply through ResetSettings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace LansaLix.Ares.Networking
{
    /// <summary>
    /// Holds each packet back for latencyMs plus a random 0 to jitterMs, so packets can also
    /// arrive out of order.
    /// </summary>
    public sealed class NetworkFilterJitter : NetworkFilter
    {
        [Serializable]
        public sealed class Settings
        {
            public bool enabled;
            public int latencyMs;
            public int jitterMs;

            public static Settings CreateZeroed()
            {
                // This is enabled with zero delay. A packet is due in the same call that adds it,
                // unless an earlier-due packet is still held.
                return new Settings { enabled = true };
            }

            public static Settings CreateLatency(int setLatencyMs)
            {
                return new Settings { enabled = true, latencyMs = setLatencyMs };
            }

            public Settings Copy()
            {
                return new Settings { enabled = enabled, latencyMs = latencyMs, jitterMs = jitterMs };
            }

            public override string ToString()
            {
                return $"enabled:{enabled} latencyMs:{latencyMs} jitterMs:{jitterMs}";
            }
        }

        private struct HeldBytes
        {
            public long releaseMs;
            public Bytes bytes;
        }

        private readonly string debugId;
        private Settings settings;
        private readonly List<HeldBytes> held = new List<HeldBytes>();
        private readonly Random random = new Random();
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        public NetworkFilterJitter(string debugId, Settings settings)
        {
            this.debugId = debugId;
            // Copying keeps later edits to the caller's Settings from changing this filter.
            this.settings = settings.Copy();
        }

        public void ResetSettings(Settings setSettings)
        {
            settings = setSettings.Copy();
        }

        public override int GetAddedLatency()
        {
            // Only the fixed part is reported, and jitter is not included.
            return settings.enabled ? settings.latencyMs : 0;
        }

        public override Bytes FilterBytes(Bytes bytes, Options options)
        {
            long nowMs = stopwatch.ElapsedMilliseconds;
            if (bytes != null)
            {
                // A bypassed or disabled packet is returned at once, ahead of any held ones.
                // Packets already held still drain on later calls.
                if (options == Options.ForceByPass || !settings.enabled)
                {
                    return bytes;
                }
                // Next(jitterMs + 1) gives 0 through jitterMs inclusive. For example, latency 100
                // with jitter 20 releases between 100 and 120 ms later.
                long delayMs = settings.latencyMs + (settings.jitterMs > 0 ? random.Next(settings.jitterMs + 1) : 0);
                held.Add(new HeldBytes { releaseMs = nowMs + delayMs, bytes = bytes });
            }

            // The earliest due packet goes on; the caller calls again with null for the rest.
            int dueIndex = -1;
            for (int i = 0; i < held.Count; i++)
            {
                // The strict < means packets with equal release times leave in the order they were
                // added.
                if (held[i].releaseMs <= nowMs && (dueIndex < 0 || held[i].releaseMs < held[dueIndex].releaseMs))
                {
                    dueIndex = i;
                }
            }
            if (dueIndex < 0)
            {
                return null;
            }
            Bytes due = held[dueIndex].bytes;
            held.RemoveAt(dueIndex);
            return due;
        }

        public override void Reset()
        {
            // Drops held packets without delivering them.
            held.Clear();
        }
    }
}

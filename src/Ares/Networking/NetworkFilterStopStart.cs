/*
 * Holds one direction's packets in a FIFO queue. While stopped, every packet is queued and each
 * call returns null. Once started, each call hands back one packet from the head, so order is
 * kept. A backlog drains one packet per call, including calls made with null.
 */
using System;
using System.Collections.Generic;

namespace LansaLix.Ares.Networking
{
    /// <summary>
    /// Cheat filter that stops the traffic of one direction and lets it all go, in order, when it
    /// is started again.
    /// </summary>
    public sealed class NetworkFilterStopStart : NetworkFilter
    {
        [Serializable]
        public sealed class Settings
        {
            public bool stopped;

            public void CopyTo(Settings dest)
            {
                dest.stopped = stopped;
            }

            public override string ToString()
            {
                return $"stopped:{stopped}";
            }
        }

        private readonly Settings settings = new Settings();
        private readonly Queue<Bytes> held = new Queue<Bytes>();

        public void ResetSettings(Settings setSettings)
        {
            // The values are copied into this filter's own Settings, so the caller's object is not
            // kept.
            setSettings.CopyTo(settings);
        }

        public override Bytes FilterBytes(Bytes bytes, Options options)
        {
            // A bypassed packet skips the queue, so it can overtake held packets.
            if (bytes != null && options == Options.ForceByPass)
            {
                return bytes;
            }
            if (bytes != null)
            {
                held.Enqueue(bytes);
            }
            if (settings.stopped || held.Count == 0)
            {
                return null;
            }
            // If a new packet arrives while others are still held, the oldest is returned and the
            // new one waits behind it. This keeps arrival order.
            return held.Dequeue();
        }

        public override void Reset()
        {
            held.Clear();
        }
    }
}

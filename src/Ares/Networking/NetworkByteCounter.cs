/*
 * Measures traffic rate for the network debug display. Bytes are summed into fixed intervals of
 * intervalMs. Each closed interval is turned into bytes per second and written into a ring buffer
 * the size of the averaging window. Average, Min and Max run over only the filled part of that
 * buffer. Intervals close only inside AddBytes, so with no traffic the figures stay as they were
 * until the next call.
 */
using System.Diagnostics;

namespace LansaLix.Ares.Networking
{
    /// <summary>
    /// Counts bytes per interval of intervalMs and keeps the last numSamplesInAverage intervals, as
    /// bytes per second, for the network debug display. Time only moves on in AddBytes.
    /// </summary>
    public sealed class NetworkByteCounter : NetworkByteCounter.IReadonly
    {
        public interface IReadonly
        {
            int IntervalMs { get; }
            int NumSamplesInAverage { get; }
            bool HasAverage { get; }
            long Average { get; }
            long Min { get; }
            long Max { get; }
        }

        private readonly int intervalMs;
        /// <summary>
        /// This is the ring buffer, with one slot per interval in the window.
        /// </summary>
        private readonly long[] samples;
        private int numSamples;
        /// <summary>
        /// This is the next slot to write. Once the buffer is full, it points at the oldest sample.
        /// </summary>
        private int nextSample;
        private long bytesThisInterval;
        /// <summary>
        /// This is the stopwatch time at which the open interval began.
        /// </summary>
        private long intervalStartMs;
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        public NetworkByteCounter(int setIntervalMs, int setNumSamplesInAverage)
        {
            intervalMs = setIntervalMs;
            samples = new long[setNumSamplesInAverage];
        }

        public int IntervalMs => intervalMs;
        public int NumSamplesInAverage => samples.Length;

        /// <summary>
        /// False until a whole window of intervals has been counted.
        /// </summary>
        public bool HasAverage => numSamples == samples.Length;

        public long Average
        {
            get
            {
                if (numSamples == 0)
                {
                    return 0;
                }
                long total = 0;
                for (int i = 0; i < numSamples; i++)
                {
                    total += samples[i];
                }
                // Integer division truncates; for example, samples 3 and 4 average to 3.
                return total / numSamples;
            }
        }

        public long Min
        {
            get
            {
                // With no samples, Min and Max return 0, just as Average does.
                long min = numSamples > 0 ? samples[0] : 0;
                for (int i = 1; i < numSamples; i++)
                {
                    if (samples[i] < min)
                    {
                        min = samples[i];
                    }
                }
                return min;
            }
        }

        public long Max
        {
            get
            {
                long max = numSamples > 0 ? samples[0] : 0;
                for (int i = 1; i < numSamples; i++)
                {
                    if (samples[i] > max)
                    {
                        max = samples[i];
                    }
                }
                return max;
            }
        }

        public void AddBytes(int numBytes)
        {
            long nowMs = stopwatch.ElapsedMilliseconds;
            // Intervals that passed with nothing counted go in as zero.
            while (nowMs - intervalStartMs >= intervalMs)
            {
                // Scales the interval's bytes to a per-second rate. With intervalMs 250, 500 bytes
                // gives 500 * 1000 / 250 = 2000.
                AddSample(bytesThisInterval * 1000 / intervalMs);
                bytesThisInterval = 0;
                // Advances by exactly one interval rather than jumping to now, so interval
                // boundaries stay evenly spaced. A long gap produces one sample per interval that
                // passed.
                intervalStartMs += intervalMs;
            }
            // The new bytes count toward the interval that contains now, after all intervals that
            // ended before it were closed.
            bytesThisInterval += numBytes;
        }

        public void Clear()
        {
            // Old samples are not zeroed. Resetting the count hides them, and they get overwritten
            // as new samples arrive.
            numSamples = 0;
            nextSample = 0;
            bytesThisInterval = 0;
            // Restarting the interval at now keeps the time before Clear from being added as a run
            // of zero samples.
            intervalStartMs = stopwatch.ElapsedMilliseconds;
        }

        private void AddSample(long bytesPerSecond)
        {
            samples[nextSample] = bytesPerSecond;
            // When the buffer is full, this overwrites the oldest sample and numSamples stays at
            // the window size.
            nextSample = (nextSample + 1) % samples.Length;
            if (numSamples < samples.Length)
            {
                numSamples++;
            }
        }
    }
}

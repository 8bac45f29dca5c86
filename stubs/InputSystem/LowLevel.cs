// Stand-in for the Input System's event trace (UnityEngine.InputSystem.LowLevel: InputEventTrace,
// InputEventPtr): no device sends events here, so a trace holds the events read into it and writes
// them back out as they were.
using System;
using System.IO;

namespace UnityEngine.InputSystem.LowLevel
{
    public struct InputEventPtr
    {
        public bool handled { get; set; }
    }

    public sealed class InputEventTrace : IDisposable
    {
        private byte[] m_Events = Array.Empty<byte>();

        public InputEventTrace(InputDevice device = null, long bufferSizeInBytes = 1024 * 1024, bool growBuffer = false)
        {
        }

        public bool enabled { get; private set; }

        public void Enable()
        {
            enabled = true;
        }

        public void Disable()
        {
            enabled = false;
        }

        public void Clear()
        {
            m_Events = Array.Empty<byte>();
        }

        public void ClearEvents()
        {
            Clear();
        }

        public void WriteTo(Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(m_Events.Length);
            writer.Write(m_Events);
            writer.Flush();
        }

        public void ReadFrom(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            int length = reader.ReadInt32();
            m_Events = reader.ReadBytes(length);
        }

        public ReplayController Replay()
        {
            return new ReplayController(this);
        }

        public void Dispose()
        {
            Clear();
        }

        /// <summary>Plays the trace's events back; with no device to feed, playing ends at once.</summary>
        public sealed class ReplayController : IDisposable
        {
            internal ReplayController(InputEventTrace trace)
            {
                this.trace = trace;
            }

            public InputEventTrace trace { get; }
            public bool finished { get; private set; }
            public int position { get; private set; }

            public ReplayController Rewind()
            {
                position = 0;
                finished = false;
                return this;
            }

            public ReplayController PlayAllEvents()
            {
                finished = true;
                return this;
            }

            public void Dispose()
            {
            }
        }
    }
}

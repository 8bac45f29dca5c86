/*
 * Tracks whether an entry type's value must be written again, using a counter instead of comparing
 * values. IncrCurId advances the counter, SetLastIdWritten remembers it, and IsMustWrite reports
 * any difference. ReadFromReplay compares an id from the stream with the local counter, so a
 * recorder and a player must advance their counters in the same steps to agree. The 8-bit and
 * 32-bit versions differ only in counter width.
 */
using System.IO;

namespace LansaLix.ReplaySystem
{
    public abstract class ReplayWriteIfChangedState
    {
        public ReplayEntryType Type { get; protected set; }

        protected ReplayWriteIfChangedState()
        {
        }

        public abstract void IncrCurId();
        public abstract void SetLastIdWritten();
        /// <summary>
        /// Returns true when the current id differs from the last id written; the effect depends on when
        /// callers increment the id and when they mark it as written.
        /// </summary>
        public abstract bool IsMustWrite();

        public abstract void WriteToReplay(BinaryWriter writer);
        public abstract bool ReadFromReplay(BinaryReader reader);
    }

    public sealed class ReplayWriteIfChangedState8 : ReplayWriteIfChangedState
    {
        /// <summary>
        /// The byte counter wraps from 255 to 0, so after exactly 256 increments without a write,
        /// IsMustWrite reports no change.
        /// </summary>
        private byte CurId { get; set; }
        private byte LastIdWritten { get; set; }

        public ReplayWriteIfChangedState8(ReplayEntryType type)
        {
            this.Type = type;
        }

        public override void IncrCurId()
        {
            CurId++;
        }

        public override void SetLastIdWritten()
        {
            LastIdWritten = CurId;
        }

        public override bool IsMustWrite()
        {
            return CurId != LastIdWritten;
        }

        public override void WriteToReplay(BinaryWriter writer)
        {
            writer.Write(CurId);
        }

        public override bool ReadFromReplay(BinaryReader reader)
        {
            // This consumes one byte even on a mismatch and never changes CurId; it only reports
            // whether the stream and this counter agree.
            return reader.ReadByte() == CurId;
        }
    }

    public sealed class ReplayWriteIfChangedState32 : ReplayWriteIfChangedState
    {
        /// <summary>
        /// The counter wraps only after 4294967296 increments, but WriteToReplay then emits four
        /// bytes per id instead of one.
        /// </summary>
        public uint CurId { get; private set; }
        public uint LastIdWritten { get; private set; }

        public ReplayWriteIfChangedState32(ReplayEntryType type)
        {
            Type = type;
        }

        public override void IncrCurId()
        {
            CurId++;
        }

        public override void SetLastIdWritten()
        {
            LastIdWritten = CurId;
        }

        public override bool IsMustWrite()
        {
            return CurId != LastIdWritten;
        }

        public override void WriteToReplay(BinaryWriter writer)
        {
            writer.Write(CurId);
        }

        public override bool ReadFromReplay(BinaryReader reader)
        {
            return reader.ReadUInt32() == CurId;
        }
    }
}

/*
 * Holds one simulation frame's network state: a frame number, the command frames recorded for it,
 * an expected verify hash and optional server debug data. It serializes in two ways: a compact
 * hand-packed binary form through WriteToMinimized and ReadFromMinimized, and a FlatBuffers table
 * through the nested FbWorldStateFrame struct with Pack and UnPack. In the compact form a leading
 * flag byte records whether the frame number is written out and how the two counts are sized, and
 * the reader must consume fields in exactly the order the writer emits them. The frame number is
 * left out when it equals the first command frame's frame, and is recovered from that command
 * frame on read.
 */
namespace LansaLix.Ares.Networking 
{
    using System;
    using System.IO;
    using System.Collections.Generic;

    using UnityEngine;

    using FlatBuffers;

    public class WorldStateFrame : WorldStateFrame.IReadonly
    {
        /// <summary>
        /// Bit 0 marks an explicitly written frame number. Bits 1–2 and bits 3–4 are size bits for
        /// the command frame count and the debug data length, as returned by
        /// BytePackUtil.GetUIntMinSizeAsBits and passed back to ReadUIntValueMinimizedAsInt.
        /// </summary>
        [Flags]
        private enum MinByte1 : byte
        {
            Frame = 1 << 0,
            NumCommandFramesSize1 = 1 << 1,
            NumCommandFramesSize2 = 1 << 2,
            ServerDebugDataByteArrayLenSize1 = 1 << 3,
            ServerDebugDataByteArrayLenSize2 = 1 << 4,
        }

        /// <summary>
        /// Stays -1 until a constructor, ReadFromMinimized or UnPackTo sets it.
        /// </summary>
        private int frame = -1;
        private List<CommandFrame> commandFrames = new List<CommandFrame>();
        private int verifyHash;
        [WsDontRand]
        private ServerDebugData serverDebugData;

        public WorldStateFrame()
        {
        }

        /// <summary>
        /// The assert keeps frame equal to the first command frame's frame, which lets
        /// WriteToMinimized omit the frame number.
        /// </summary>
        public WorldStateFrame(int setFrame, CommandFrame addCommandFrame, int setVerifyHash, ServerDebugData setServerDebugData)
        {
            Log.Assert(LogGroups.Networking, setFrame == addCommandFrame.GetFrame());
            frame = setFrame;
            commandFrames.Add(addCommandFrame);
            verifyHash = setVerifyHash;
            serverDebugData = setServerDebugData;
        }

        /// <summary>
        /// An empty list passes the assert; such a frame is then always written with its frame
        /// number explicit.
        /// </summary>
        public WorldStateFrame(int setFrame, List<CommandFrame> addCommandFrames, int setVerifyHash, ServerDebugData setServerDebugData)
        {
            Log.Assert(LogGroups.Networking, addCommandFrames.Count == 0 || setFrame == addCommandFrames[0].GetFrame());
            frame = setFrame;
            commandFrames.AddRange(addCommandFrames);
            verifyHash = setVerifyHash;
            serverDebugData = setServerDebugData;
        }

        public int GetFrame()
        {
            return frame;
        }

        /// <summary>
        /// Returns the live list, so a caller that changes it changes this frame and what is
        /// serialized next.
        /// </summary>
        public List<CommandFrame> GetCommandFrames()
        {
            return commandFrames;
        }

        public int GetExpectedVerifyHash()
        {
            return verifyHash;
        }

        public ServerDebugData GetServerDebugData()
        {
            return serverDebugData;
        }

        /// <summary>
        /// Linear scan that returns the first command frame whose owner matches, or null when the
        /// handle is invalid or nothing matches.
        /// </summary>
        public CommandFrame FindCommandFrameWithOwner(EntityHandle entityHandle)
        {
            if (entityHandle.IsInvalid)
            {
                return null;
            }

            foreach (var commandFrame in commandFrames)
            {
                if (commandFrame.GetCommandOwnerEntityHandle() == entityHandle)
                {
                    return commandFrame;
                }
            }

            return null;
        }

        public void WriteToMinimized(BinaryWriter writer, int frameReference, WorldStateFrame worldStateFramePrev)
        {
            // The frame number is written only when it can't be derived from commandFrames[0],
            // either because the list is empty or because the frames differ. Each such write logs
            // a warning.
            bool writeFrame = commandFrames.Count == 0 || commandFrames[0].GetFrame() != frame;
            if (writeFrame)
            {
                Log.Warning(LogGroups.Networking, $"Can't get WorldStateFrame.frame from commandFrames: commandFrames.Count {commandFrames.Count}, commandFrames[0].GetFrame() {(commandFrames.Count > 0 ? commandFrames[0].GetFrame() : -1)}");
            }

            // With no debug data the length is 0, so no debug bytes follow and the reader leaves
            // serverDebugData null.
            byte[] serverDebugDataBytes = Array.Empty<byte>();
            if (serverDebugData != null)
            {
                serverDebugDataBytes = serverDebugData.SerializeToBinary();
            }

            MinByte1 mb1 = 0;
            if (writeFrame)
            {
                mb1 = mb1 | MinByte1.Frame;
            }

            // The literals 1 << 1 and 1 << 2 are the NumCommandFramesSize1/2 bit values; the call
            // picks which of them to set for the count's size.
            mb1 = (MinByte1)((byte)mb1 | BytePackUtil.GetUIntMinSizeAsBits(commandFrames.Count, 1 << 1, 1 << 2, false));

            mb1 = (MinByte1)((byte)mb1 | BytePackUtil.GetUIntMinSizeAsBits(serverDebugDataBytes.Length, 1 << 3, 1 << 4, false));

            // This byte comes first because the reader needs its bits before it can read any later
            // field.
            writer.Write((byte)mb1);

            if (writeFrame)
            {
                writer.Write(frame);
            }

            // Written with the size chosen above, so it must match the bits already stored in mb1.
            BytePackUtil.WriteUIntValueMinimized(writer, commandFrames.Count);

            // The verify hash is always a full 4-byte int, whatever the flags say.
            writer.Write(verifyHash);

            BytePackUtil.WriteUIntValueMinimized(writer, serverDebugDataBytes.Length);


            foreach (var commandFrame in commandFrames)
            {
                // Each command frame gets the same frameReference and previous world state frame,
                // with InputStateAtFrame.Invalid and 0 as the other arguments.
                commandFrame.WriteToMinimized(writer, frameReference, InputStateAtFrame.Invalid, 0, worldStateFramePrev);
            }

            // Raw bytes without a prefix; the length written earlier is how the reader knows how
            // many to take.
            if (serverDebugDataBytes.Length > 0)
            {
                writer.Write(serverDebugDataBytes);
            }
        }

        public void ReadFromMinimized(BinaryReader reader, int frameReference, WorldStateFrame worldStateFramePrev)
        {
            // Mirrors WriteToMinimized field for field: flags, optional frame, count, hash, debug
            // length, command frames, then debug bytes.
            MinByte1 mb1 = (MinByte1)reader.ReadByte();

            bool writeFrame = mb1.HasFlag(MinByte1.Frame);
            if (writeFrame)
            {
                frame = reader.ReadInt32();
            }

            int commandFramesCount = BytePackUtil.ReadUIntValueMinimizedAsInt(
                reader,
                mb1.HasFlag(MinByte1.NumCommandFramesSize1),
                mb1.HasFlag(MinByte1.NumCommandFramesSize2), false
                );

            verifyHash = reader.ReadInt32();

            int serverDebugDataBytesLen = BytePackUtil.ReadUIntValueMinimizedAsInt(
                reader,
                mb1.HasFlag(MinByte1.ServerDebugDataByteArrayLenSize1),
                mb1.HasFlag(MinByte1.ServerDebugDataByteArrayLenSize2), false
                );

            // Clearing lets a reused instance be read again without adding to old command frames.
            commandFrames.Clear();
            for (int ii = 0; ii < commandFramesCount; ++ii)
            {
                var commandFrame = new CommandFrame();
                // The out value is asserted to be 0, the value the writer passes in that position.
                commandFrame.ReadFromMinimized(reader, frameReference, InputStateAtFrame.Invalid, out int unusedFrame, worldStateFramePrev);
                Log.Assert(LogGroups.Networking, unusedFrame == 0);
                commandFrames.Add(commandFrame);
            }

            // The writer clears the Frame flag only when the list is non-empty and
            // commandFrames[0] holds the frame, so index 0 exists here.
            if (!writeFrame)
            {
                frame = commandFrames[0].GetFrame();
            }

            // Note: If there is no data, serverDebugData will be null
            serverDebugData = null;
            // Reads exactly the length that was written; a length of 0 means no bytes follow.
            if (serverDebugDataBytesLen > 0)
            {
                var serverDebugDataBytes = reader.ReadBytes(serverDebugDataBytesLen);
                serverDebugData = ServerDebugData.DeserializeFromBinary(serverDebugDataBytes);
            }
        }

        /// <summary>
        /// Exposes only the frame number to callers that must not change the frame.
        /// </summary>
        public interface IReadonly
        {
            int GetFrame();
        }

        /// <summary>
        /// FlatBuffers accessor that reads fields in place from a ByteBuffer through a Table;
        /// UnPack builds a WorldStateFrame from it and Pack writes one into a builder.
        /// </summary>
        public struct FbWorldStateFrame : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldStateFrame GetRootAsFbWorldStateFrame(ByteBuffer _bb) { return GetRootAsFbWorldStateFrame(_bb, new FbWorldStateFrame()); }
            /// <summary>
            /// The int at the buffer's current position is the root table's offset from that
            /// position; adding the two gives the table start.
            /// </summary>
            public static FbWorldStateFrame GetRootAsFbWorldStateFrame(ByteBuffer _bb, FbWorldStateFrame obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldStateFrame __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// The vtable offsets 4, 6, 8 and 10 are field slots 0 to 3. A missing field reads as 0
            /// for ints and null for tables.
            /// </summary>
            public int Frame { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            /// <summary>
            /// Each vector element is a 4-byte offset, so element j sits at j * 4 and is followed
            /// indirectly to its table.
            /// </summary>
            public CommandFrame.FbCommandFrame? CommandFrames(int j) { int o = __p.__offset(6); return o != 0 ? (CommandFrame.FbCommandFrame?)(new CommandFrame.FbCommandFrame()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int CommandFramesLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }
            public int VerifyHash { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public ServerDebugData.FbServerDebugData? ServerDebugData { get { int o = __p.__offset(10); return o != 0 ? (ServerDebugData.FbServerDebugData?)(new ServerDebugData.FbServerDebugData()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }

            public static Offset<WorldStateFrame.FbWorldStateFrame> CreateFbWorldStateFrame(FlatBufferBuilder builder, IFlatBufferContext context,
                int frame = 0,
                VectorOffset commandFramesOffset = default(VectorOffset),
                int verifyHash = 0,
                Offset<ServerDebugData.FbServerDebugData> serverDebugDataOffset = default(Offset<ServerDebugData.FbServerDebugData>))
            {
                // Each Add call passes its own slot index, so the order of calls changes only the
                // byte layout, not which field a value lands in.
                builder.StartTable(4);
                AddServerDebugData(builder, serverDebugDataOffset);
                AddVerifyHash(builder, verifyHash);
                AddCommandFrames(builder, commandFramesOffset);
                AddFrame(builder, frame);
                return EndFbWorldStateFrame(builder);
            }

            public static void StartFbWorldStateFrame(FlatBufferBuilder builder) { builder.StartTable(4); }
            /// <summary>
            /// A value equal to the default 0 may be left out of the buffer, and Frame then reads
            /// back as 0 anyway.
            /// </summary>
            public static void AddFrame(FlatBufferBuilder builder, int frame) { builder.AddInt(0, frame, 0); }
            public static void AddCommandFrames(FlatBufferBuilder builder, VectorOffset commandFramesOffset) { builder.AddOffset(1, commandFramesOffset.Value, 0); }
            /// <summary>
            /// FlatBufferBuilder fills the buffer from the back, so adding elements from last to
            /// first leaves the vector in the original order.
            /// </summary>
            public static VectorOffset CreateCommandFramesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<CommandFrame.FbCommandFrame>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) { builder.AddOffset(data[i].Value); } return builder.EndVector(); }
            /// <summary>
            /// Copies the whole offset array in one call instead of adding elements one by one.
            /// </summary>
            public static VectorOffset CreateCommandFramesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<CommandFrame.FbCommandFrame>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartCommandFramesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddVerifyHash(FlatBufferBuilder builder, int verifyHash) { builder.AddInt(2, verifyHash, 0); }
            public static void AddServerDebugData(FlatBufferBuilder builder, Offset<ServerDebugData.FbServerDebugData> serverDebugDataOffset) { builder.AddOffset(3, serverDebugDataOffset.Value, 0); }
            public static Offset<WorldStateFrame.FbWorldStateFrame> EndFbWorldStateFrame(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<WorldStateFrame.FbWorldStateFrame>(o);
            }
            public WorldStateFrame UnPack()
            {
                var _o = new WorldStateFrame();
                return this.UnPackTo(_o);
            }
            /// <summary>
            /// Replaces commandFrames with a fresh list rather than adding to the target's existing
            /// one.
            /// </summary>
            public WorldStateFrame UnPackTo(WorldStateFrame _o)
            {
                _o.frame = this.Frame;
                _o.commandFrames = new List<CommandFrame>();
                for (var _j = 0; _j < this.CommandFramesLength; ++_j) { _o.commandFrames.Add((this.CommandFrames(_j) == null ? null : this.CommandFrames(_j).Value.UnPack())); }
                _o.verifyHash = this.VerifyHash;
                // Stays null when the table has no debug data field.
                _o.serverDebugData = this.ServerDebugData != null ? this.ServerDebugData.Value.UnPack() : null;
                return _o;
            }
            public static Offset<WorldStateFrame.FbWorldStateFrame> Pack(FlatBufferBuilder builder, WorldStateFrame _o, IFlatBufferContext context)
            {
                // A null object packs to the default offset with value 0.
                if (_o == null) return default(Offset<WorldStateFrame.FbWorldStateFrame>);
                var _commandFrames = default(VectorOffset);
                // Command frames and debug data are packed before CreateFbWorldStateFrame starts
                // the table, because FlatBuffers allows no other object to be built while a table
                // is open.
                if (_o.commandFrames != null) { var __commandFrames = new Offset<CommandFrame.FbCommandFrame>[_o.commandFrames.Count]; for (var _j = 0; _j < __commandFrames.Length; ++_j) { __commandFrames[_j] = CommandFrame.FbCommandFrame.Pack(builder, _o.commandFrames[_j], context); } _commandFrames = CreateCommandFramesVector(builder, context, __commandFrames); }
                var _serverDebugData = _o.serverDebugData == null ? default(Offset<ServerDebugData.FbServerDebugData>) : LansaLix.ServerDebugData.FbServerDebugData.Pack(builder, _o.serverDebugData, context);
                return CreateFbWorldStateFrame(
                  builder,
                  context,
                  _o.frame,
                  _commandFrames,
                  _o.verifyHash,
                  _serverDebugData);
            }
        }
    }
}

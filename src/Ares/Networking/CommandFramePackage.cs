/*
 * Carries one client's batch of command frames, with the world-state frame the client last
 * acknowledged and two latency-tracking ids, and encodes it in two ways. The nested FlatBuffers
 * struct copies every field, including the whole frame list, through Pack/UnPack, and
 * SerializeToBinary and DeserializeFromBinary wrap that. The minimized form writes a UDP header, a
 * flag byte, the fixed fields and a size-reduced frame count. It then writes each frame relative
 * to the previous valid input state and collapses runs of missing frames, so writer and reader
 * must start from the same inputStateAtFramePrev and advance it in the same order. Neither
 * encoding carries the player entity handle, which is set separately on the receiving side.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.IO;
using FlatBuffers;
using FixedPointy;
using LansaLix.Logging;
using LansaLix.ReplaySystem;
using LansaLix.Testing;


namespace LansaLix.Ares.Networking
{
    // Sent by client to server in a timely manner to indicate new commandframes to be processed.
    public class CommandFramePackage
    {
        // The following section defines serialization of this message using FlatBuffers.

        public struct FbCommandFramePackage : IFlatbufferObject
        {
            /// <summary>
            /// Holds the buffer and this table's position; every accessor below reads through it by
            /// vtable slot.
            /// </summary>
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbCommandFramePackage GetRootAsFbCommandFramePackage(ByteBuffer _bb) { return GetRootAsFbCommandFramePackage(_bb, default(FbCommandFramePackage)); }
            /// <summary>
            /// The root is found by reading the int at the buffer's current position and adding
            /// that position, giving the absolute start of the table.
            /// </summary>
            public static FbCommandFramePackage GetRootAsFbCommandFramePackage(ByteBuffer _bb, FbCommandFramePackage obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbCommandFramePackage __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Slot 4 is field 0. With the builder's default settings AddInt omits a value equal to
            /// 0, and such an absent field reads back as 0 here.
            /// </summary>
            public int MostRecentServerWorldStateFrameAckByClient { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            /// <summary>
            /// Each vector element is a 4-byte relative offset: __vector gives the first element, j
            /// * 4 selects one, and __indirect follows it to the frame table. j is not
            /// bounds-checked here, and the result is null only when the whole vector is absent.
            /// </summary>
            public CommandFrame.FbCommandFrame? CommandFrames(int j) { int o = __p.__offset(6); return o != 0 ? (CommandFrame.FbCommandFrame?)(new CommandFrame.FbCommandFrame()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            /// <summary>
            /// Returns 0 when the vector is absent, so UnPackTo then produces an empty list.
            /// </summary>
            public int CommandFramesLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }
            /// <summary>
            /// Slot 8 is field 2; an absent value reads as 0.
            /// </summary>
            public ushort ClientLatencyTrackingId { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetUshort(o + __p.bb_pos) : (ushort)0; } }
            /// <summary>
            /// Slot 10 is field 3; an absent value reads as 0.
            /// </summary>
            public ushort MostRecentServerLatencyTrackingId { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetUshort(o + __p.bb_pos) : (ushort)0; } }

            /// <summary>
            /// The frames vector must already be built before this is called, because no other
            /// object may be created while a table is open. Fields are added largest first (offset,
            /// int, then the two ushorts), which keeps alignment padding small.
            /// </summary>
            public static Offset<CommandFramePackage.FbCommandFramePackage> CreateFbCommandFramePackage(FlatBufferBuilder builder,
                IFlatBufferContext context,
                int mostRecentServerWorldStateFrameAckByClient = 0,
                VectorOffset commandFramesOffset = default(VectorOffset),
                ushort clientLatencyTrackingId = 0,
                ushort mostRecentServerLatencyTrackingId = 0){
                // Reserves four field slots, matching the four Add methods below.
                builder.StartTable(4);
                CommandFramePackage.FbCommandFramePackage.AddCommandFrames(builder, commandFramesOffset);
                CommandFramePackage.FbCommandFramePackage.AddMostRecentServerWorldStateFrameAckByClient(builder, mostRecentServerWorldStateFrameAckByClient);
                CommandFramePackage.FbCommandFramePackage.AddMostRecentServerLatencyTrackingId(builder, mostRecentServerLatencyTrackingId);
                CommandFramePackage.FbCommandFramePackage.AddClientLatencyTrackingId(builder, clientLatencyTrackingId);
                return CommandFramePackage.FbCommandFramePackage.EndFbCommandFramePackage(builder);
            }

            public static void StartFbCommandFramePackage(FlatBufferBuilder builder) { builder.StartTable(4); }
            public static void AddMostRecentServerWorldStateFrameAckByClient(FlatBufferBuilder builder, int mostRecentServerWorldStateFrameAckByClient) { builder.AddInt(0, mostRecentServerWorldStateFrameAckByClient, 0); }
            public static void AddCommandFrames(FlatBufferBuilder builder, VectorOffset commandFramesOffset) { builder.AddOffset(1, commandFramesOffset.Value, 0); }
            /// <summary>
            /// Offsets are added from the last element to the first because the builder writes back
            /// to front, so element 0 ends up first in the finished vector.
            /// </summary>
            public static VectorOffset CreateCommandFramesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<CommandFrame.FbCommandFrame>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            /// <summary>
            /// Copies the whole offset array in one call; Pack uses CreateCommandFramesVector
            /// instead.
            /// </summary>
            public static VectorOffset CreateCommandFramesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<CommandFrame.FbCommandFrame>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartCommandFramesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddClientLatencyTrackingId(FlatBufferBuilder builder, ushort clientLatencyTrackingId) { builder.AddUshort(2, clientLatencyTrackingId, 0); }
            public static void AddMostRecentServerLatencyTrackingId(FlatBufferBuilder builder, ushort mostRecentServerLatencyTrackingId) { builder.AddUshort(3, mostRecentServerLatencyTrackingId, 0); }
            public static Offset<CommandFramePackage.FbCommandFramePackage> EndFbCommandFramePackage(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<CommandFramePackage.FbCommandFramePackage>(o);
            }
            /// <summary>
            /// Writes the root offset that GetRootAsFbCommandFramePackage later reads at the
            /// buffer's start.
            /// </summary>
            public static void FinishFbCommandFramePackageBuffer(FlatBufferBuilder builder, Offset<CommandFramePackage.FbCommandFramePackage> offset) { builder.Finish(offset.Value); }
            /// <summary>
            /// Adds a length prefix before the root offset. DeserializeFromBinary reads the root
            /// offset at position 0, so it expects the form without this prefix.
            /// </summary>
            public static void FinishSizePrefixedFbCommandFramePackageBuffer(FlatBufferBuilder builder, Offset<CommandFramePackage.FbCommandFramePackage> offset) { builder.FinishSizePrefixed(offset.Value); }

            /// <summary>
            /// Returns a fresh object filled by UnPackTo.
            /// </summary>
            public CommandFramePackage UnPack() {
                var _o = new CommandFramePackage();
                UnPackTo(_o);
                return _o;
            }
            
            /// <summary>
            /// Replaces the target's frame list with a new one instead of merging into it. The
            /// player handle and packageOriginalUnminimized are left as they were.
            /// </summary>
            public CommandFramePackage UnPackTo(CommandFramePackage _o) {
                _o.mostRecentServerWorldStateFrameAckByClient = MostRecentServerWorldStateFrameAckByClient;
                _o.commandFrames = new List<CommandFrame>();
                for (var _j = 0; _j < this.CommandFramesLength; ++_j)
                    _o.commandFrames.Add(this.CommandFrames(_j).HasValue ? this.CommandFrames(_j).Value.UnPack() : null);
                _o.clientLatencyTrackingId = ClientLatencyTrackingId;
                _o.mostRecentServerLatencyTrackingId = MostRecentServerLatencyTrackingId;
                return _o;
            }
            /// <summary>
            /// A null package yields the default offset. A null frame list writes no vector, which
            /// reads back as an empty list. Every frame is packed before the table is opened in
            /// CreateFbCommandFramePackage.
            /// </summary>
            public static Offset<CommandFramePackage.FbCommandFramePackage> Pack(FlatBufferBuilder builder, CommandFramePackage _o, IFlatBufferContext context) {
                if (_o == null) return default(Offset<CommandFramePackage.FbCommandFramePackage>);
                var _commandFrames = default(VectorOffset);
                if (_o.commandFrames != null) {
                    var __commandFrames = new Offset<CommandFrame.FbCommandFrame>[_o.commandFrames.Count];
                    for (var _j = 0; _j < __commandFrames.Length; ++_j) { __commandFrames[_j] = CommandFrame.FbCommandFrame.Pack(builder, _o.commandFrames[_j], context); }
                    _commandFrames = CreateCommandFramesVector(builder, context, __commandFrames);
                }
                return CreateFbCommandFramePackage(
                    builder, context,
                    _o.mostRecentServerWorldStateFrameAckByClient,
                    _commandFrames,
                    _o.clientLatencyTrackingId,
                    _o.mostRecentServerLatencyTrackingId);
            }
        };


        /// <summary>
        /// Expects bytes shaped like SerializeToBinary output, with the root offset at position 0.
        /// </summary>
        public static CommandFramePackage DeserializeFromBinary(byte[] fbBuffer)
        {
            return CommandFramePackage.FbCommandFramePackage.GetRootAsFbCommandFramePackage(new ByteBuffer(fbBuffer)).UnPack();
        }

        public byte[] SerializeToBinary(IFlatBufferContext context = null)
        {
            // 65536 bytes is only the starting capacity; the builder grows its buffer when a
            // package needs more.
            FlatBufferBuilder builder = new FlatBufferBuilder(65536);
            CommandFramePackage.FbCommandFramePackage.FinishFbCommandFramePackageBuffer(builder, CommandFramePackage.FbCommandFramePackage.Pack(builder, this, context));
            // Returns only the bytes in use, from the builder's write position to the end of its
            // buffer.
            return builder.DataBuffer.ToSizedArray();
        }


        // The following section defines a minimized serialization of this message sent over UDP.

        [Flags]
        enum MinByte1 : byte
        {
            /// <summary>
            /// These two bits hold the size class BytePackUtil picks for the frame count.
            /// ReadFromMinimized passes them back so it reads the count with the same width.
            /// </summary>
            NumFramesSize1 = 1 << 0,
            NumFramesSize2 = 1 << 1,
        }

        /// <summary>
        /// Starts at -1 when built here. After a FlatBuffers round trip an absent value becomes 0.
        /// </summary>
        int                         mostRecentServerWorldStateFrameAckByClient = -1;
        /// <summary>
        /// VerifyValidity expects these frames to be consecutive. Entries may be frames marked
        /// missing, which the minimized form sends as runs.
        /// </summary>
        List<CommandFrame>          commandFrames = new List<CommandFrame>();

        /// <summary>
        /// Starts invalid and is set on the receiving side through SetPlayerEntHandle. Neither
        /// encoding writes it, and the minimized write and read assert that it is still invalid.
        /// </summary>
        [WsNotCopied]
        EntityHandle                playerEntHandle = EntityHandle.InvalidEntity;

        /// <summary>
        /// Not read or written anywhere in this class.
        /// </summary>
        [WsNotCopied]
        public CommandFramePackage  packageOriginalUnminimized;

        ushort                      clientLatencyTrackingId;
        ushort                      mostRecentServerLatencyTrackingId;


        public CommandFramePackage()
        {

        }

        /// <summary>
        /// Copies the given frames into this package's own list.
        /// </summary>
        public CommandFramePackage(int setMostRecentServerWorldStateFrameAckByClient, IEnumerable<CommandFrame> addCommandFrames)
        {
            this.mostRecentServerWorldStateFrameAckByClient = setMostRecentServerWorldStateFrameAckByClient;
            this.commandFrames.AddRange(addCommandFrames);
        }

        /// <summary>
        /// Asserts that SetPlayerEntHandle has stored a valid handle before returning it.
        /// </summary>
        public EntityHandle GetPlayerEntHandle()
        {
            Log.Assert(LogGroups.Networking, this.playerEntHandle.IsValid);
            return this.playerEntHandle;
        }

        public void SetPlayerEntHandle(EntityHandle setPlayerEntHandle)
        {
            Log.Assert(LogGroups.Networking, setPlayerEntHandle.IsValid);
            this.playerEntHandle = setPlayerEntHandle;
        }

        public int GetMostRecentServerWorldStateFrameAckByClient()
        {
            return this.mostRecentServerWorldStateFrameAckByClient;
        }

        /// <summary>
        /// Returns the internal list itself, not a copy, so any change a caller makes changes this
        /// package.
        /// </summary>
        public List<CommandFrame> GetCommandFrames()
        {
            return this.commandFrames;
        }

        /// <summary>
        /// Returns true as soon as any frame has world commands, or has an input state with a
        /// non-zero move direction, a pointer move or an activity. An empty package, or one whose
        /// frames have only null or idle input, returns false.
        /// </summary>
        public bool HasClientInput()
        {
            foreach (CommandFrame frame in this.commandFrames)
            {
                InputState inputState = frame.GetInputState();
                if (frame.GetWorldCommands().Count > 0 ||
                   (inputState != null &&
                    (inputState.GetMoveDir() != FixVec2.Zero ||
                     inputState.IsPointerMoveDir() ||
                     inputState.IsActivity())))
                {
                    return true;
                }
            }
            return false;
        }

        public void SetLatencyTrackingInfo(ushort setClientLatencyTrackingId, ushort setMostRecentServerLatencyTrackingId)
        {
            this.clientLatencyTrackingId = setClientLatencyTrackingId;
            this.mostRecentServerLatencyTrackingId = setMostRecentServerLatencyTrackingId;
        }

        public ushort GetClientLatencyTrackingId()
        {
            return this.clientLatencyTrackingId;
        }

        public ushort GetMostRecentServerLatencyTrackingId()
        {
            return this.mostRecentServerLatencyTrackingId;
        }

        /// <summary>
        /// Checks whether this package's frames are a prefix of packageB's. Example: frames 10..12
        /// against 10..15 returns true, while 11..12 against 10..15 returns false because the first
        /// frames differ. An empty package returns true before packageB is touched.
        /// </summary>
        public bool IsASubsetOf(CommandFramePackage packageB)
        {
            if (this.commandFrames.Count == 0)
            {
                return true;
            }
            if (this.commandFrames.Count > packageB.GetCommandFrames().Count)
            {
                return false;
            }
            if (this.commandFrames[0].GetFrame() != packageB.GetCommandFrames()[0].GetFrame())
            {
                return false;
            }
            // Only the last frame is asserted to match at the same index; frames in between are
            // not compared.
            Log.Assert(LogGroups.Networking, this.commandFrames[this.commandFrames.Count - 1].GetFrame() == packageB.GetCommandFrames()[this.commandFrames.Count - 1].GetFrame());
            return true;
        }

        /// <summary>
        /// Example: if the server last acked client frame 41 and the sim is at frame 45, the
        /// package must hold exactly frames 42, 43, 44 and 45.
        /// </summary>
        public void VerifyValidity(int mostRecentClientCommandFrameAckByServer, int currentSimFrame)
        {
            if (this.commandFrames.Count == 0)
            {
                return;
            }

            // The start check is skipped while a client simulation replay is playing, and also
            // when the ack is 0.
            Log.Assert(LogGroups.Networking, ReplayHelper.Replay.IsPlayingClientSimulation() || mostRecentClientCommandFrameAckByServer == 0 || mostRecentClientCommandFrameAckByServer + 1 == this.commandFrames[0].GetFrame(), $"{mostRecentClientCommandFrameAckByServer}, {this.commandFrames[0].GetFrame()}");

            Log.Assert(LogGroups.Networking, this.commandFrames[this.commandFrames.Count - 1].GetFrame() == currentSimFrame, $"{this.commandFrames[this.commandFrames.Count - 1].GetFrame()}, {currentSimFrame}");
            for (int i = 1; i < this.commandFrames.Count; ++i)
            {
                int framePrev = this.commandFrames[i - 1].GetFrame();
                int frameCur = this.commandFrames[i].GetFrame();
                Log.Assert(LogGroups.Networking, framePrev + 1 == frameCur, $"commandFrames not consecutive: i {i}/{this.commandFrames.Count}, framePrev {framePrev}, frameCur {frameCur}");
            }
        }

        /// <summary>
        /// Counts the missing frames in a row from the start index. It returns 0 when the frame at
        /// that index is not missing.
        /// </summary>
        int GetMissingFramesSequenceLength(int commandFrameStartIndex)
        {
            int missingFramesSequenceLength = 0;
            for (int commandFrameNext = commandFrameStartIndex; commandFrameNext < this.commandFrames.Count; ++commandFrameNext)
            {
                if (!this.commandFrames[commandFrameNext].IsMissing())
                {
                    break;
                }
                ++missingFramesSequenceLength;
            }
            return missingFramesSequenceLength;
        }

        /// <summary>
        /// The output is the UDP header for this message type followed by WriteToMinimized's bytes.
        /// </summary>
        public CommandFramePackageMinimized ConvertToMinimized(InputStateAtFrame inputStateAtFramePrev)
        {
            using (BinaryWriter writer = new BinaryWriter(new MemoryStream()))
            {
                UdpMessage.WriteHeader(writer, UdpMessageType.CommandFramePackage);
                this.WriteToMinimized(writer, inputStateAtFramePrev);
                return new CommandFramePackageMinimized((writer.BaseStream as MemoryStream).ToArray());
            }
        }

        /// <summary>
        /// The out package is assigned before decoding begins, so on failure it holds whatever was
        /// read so far. Only exceptions from ReadFromMinimized are caught; the header is read
        /// before the try.
        /// </summary>
        public static bool TryToConvertFromMinimized(CommandFramePackageMinimized commandFramePackageMinimized, InputStateAtFrame inputStateAtFramePrev, out CommandFramePackage commandFramePackage)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(commandFramePackageMinimized.bytes)))
            {
                UdpMessageType udpMessageType = UdpMessage.ReadHeader(reader);
                Log.Assert(LogGroups.Networking, udpMessageType == UdpMessageType.CommandFramePackage);
                commandFramePackage = new CommandFramePackage();
                try
                {
                    commandFramePackage.ReadFromMinimized(reader, inputStateAtFramePrev);
                    return true;
                }
                catch (Exception ex)
                {
                    Log.MaliciousBytesError(LogType.Error, $"Failed to inflate CommandFramePackage.  Bad bytes were sent. [DDI] {ex}");
                    return false;
                }
            }
        }

        /// <summary>
        /// Layout: flag byte, int32 ack, two uint16 latency ids, size-reduced frame count, then the
        /// frames. ReadFromMinimized must read them in exactly this order.
        /// </summary>
        public void WriteToMinimized(BinaryWriter writer, InputStateAtFrame inputStateAtFramePrev)
        {
            MinByte1 minByte1 = (MinByte1)0;
            // Stores the count's size class in the flag bits so the reader knows how many bytes
            // the count uses.
            minByte1 |= (MinByte1)BytePackUtil.GetUIntMinSizeAsBits(this.commandFrames.Count, (byte)MinByte1.NumFramesSize1, (byte)MinByte1.NumFramesSize2, false);

            writer.Write((byte)minByte1);

            Log.Assert(LogGroups.Networking, this.playerEntHandle.IsInvalid);
            // we don't send playerEntHandle, because on server we know this client's player unit.

            writer.Write(this.mostRecentServerWorldStateFrameAckByClient);

            writer.Write(this.clientLatencyTrackingId);
            writer.Write(this.mostRecentServerLatencyTrackingId);

            // The count includes every frame, even the missing frames that the loop below does not
            // write one by one.
            BytePackUtil.WriteUIntValueMinimized(writer, this.commandFrames.Count);
            for (int i = 0; i < this.commandFrames.Count; ++i)
            {
                int missingFramesSequenceLength = this.GetMissingFramesSequenceLength(i);

                CommandFrame commandFrame = this.commandFrames[i];
                // Each frame is written relative to the ack and the previous valid input state,
                // and the run length tells the reader how many missing frames to rebuild.
                commandFrame.WriteToMinimized(writer, this.mostRecentServerWorldStateFrameAckByClient, inputStateAtFramePrev, missingFramesSequenceLength, null);

                // The reference input state moves forward only on frames with a valid input state;
                // ReadFromMinimized does the same.
                inputStateAtFramePrev = commandFrame.IsInputStateValid() ? new InputStateAtFrame(commandFrame.GetFrame(), commandFrame.GetInputState()) : inputStateAtFramePrev;
                // Example: a run of 3 missing frames at index 2 writes frame 2 with length 3. i
                // becomes 4, and the loop's increment makes it 5, so frames 3 and 4 are not
                // written. A run of 0 or 1 skips nothing.
                if (missingFramesSequenceLength > 1)
                {
                    i += missingFramesSequenceLength - 1;
                }
            }
        }

        /// <summary>
        /// Mirrors WriteToMinimized field by field. Any malformed input ends in an exception, which
        /// TryToConvertFromMinimized catches.
        /// </summary>
        public void ReadFromMinimized(BinaryReader reader, InputStateAtFrame inputStateAtFramePrev)
        {
            MinByte1 minByte1 = (MinByte1)reader.ReadByte();

            Log.Assert(LogGroups.Networking, this.playerEntHandle.IsInvalid);
            // we don't read playerEntHandle, because it isn't sent.

            this.mostRecentServerWorldStateFrameAckByClient = reader.ReadInt32();

            this.clientLatencyTrackingId = reader.ReadUInt16();
            this.mostRecentServerLatencyTrackingId = reader.ReadUInt16();

            int numCommandFrames = BytePackUtil.ReadUIntValueMinimizedAsInt(reader, minByte1.HasFlag(MinByte1.NumFramesSize1), minByte1.HasFlag(MinByte1.NumFramesSize2), true);
            // Caps the declared frame count at 400 unless cheats are enabled, before any frame is
            // read.
            if (!CoreUtilShared.AreCheatsEnabled() && numCommandFrames > 400)
            {
                throw new Exception($"Too many command frames[DDI]: {numCommandFrames}");
            }

            // Clears existing frames so a reused object holds only the decoded ones.
            this.commandFrames.Clear();
            for (int i = 0; i < numCommandFrames; ++i)
            {
                CommandFrame commandFrame = new CommandFrame();
                commandFrame.ReadFromMinimized(reader, this.mostRecentServerWorldStateFrameAckByClient, inputStateAtFramePrev, out int consecutiveMissingFrames, null);
                this.commandFrames.Add(commandFrame);
                inputStateAtFramePrev = commandFrame.IsInputStateValid() ? new InputStateAtFrame(commandFrame.GetFrame(), commandFrame.GetInputState()) : inputStateAtFramePrev;

                // Rejects a run that would go past the declared count. Example: with 5 frames, i =
                // 3 and a run of 3 gives 6 > 5 and throws, while i = 2 with a run of 3 fills
                // indices 2 to 4 exactly.
                if (i + consecutiveMissingFrames > numCommandFrames)
                {
                    throw new Exception($"Too many missing command frames[DDI]: {i} + {consecutiveMissingFrames} > {numCommandFrames}");
                }

                if (consecutiveMissingFrames > 1)
                {
                    int moreFramesMissing = consecutiveMissingFrames - 1;
                    for (int j = 0; j < moreFramesMissing; ++j)
                    {
                        // Missing frames are numbered one after another following the frame just
                        // read.
                        CommandFrame missingFrame = CommandFrame.CreateMissingCommandFrame(commandFrame.GetFrame() + (j + 1), false);
                        this.commandFrames.Add(missingFrame);
                    }
                    // Moves i past the rebuilt frames, so the loop's increment lands on the next
                    // encoded frame.
                    i += moreFramesMissing;
                }
            }
        }

        public void VerifyMinimization()
        {
        }

        public static void VerifyMinimization(CommandFramePackage packageOriginal, CommandFramePackage packageFromMinimized, ITestResults results)
        {
        }
    }

    /// <summary>
    /// A FlatBuffers table with no fields, so it carries no data of its own.
    /// </summary>
    public struct FbCommandFramePackageMinimized : IFlatbufferObject
    {
        private Table __p;
        public ByteBuffer ByteBuffer { get { return __p.bb; } }
        public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
        public static FbCommandFramePackageMinimized GetRootAsFbCommandFramePackageMinimized(ByteBuffer _bb) { return GetRootAsFbCommandFramePackageMinimized(_bb, new FbCommandFramePackageMinimized()); }
        public static FbCommandFramePackageMinimized GetRootAsFbCommandFramePackageMinimized(ByteBuffer _bb, FbCommandFramePackageMinimized obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
        public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
        public FbCommandFramePackageMinimized __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

        /// <summary>
        /// Opens a table with zero field slots.
        /// </summary>
        public static void StartFbCommandFramePackageMinimized(FlatBufferBuilder builder) { builder.StartTable(0); }
        public static Offset<LansaLix.Ares.Networking.FbCommandFramePackageMinimized> EndFbCommandFramePackageMinimized(FlatBufferBuilder builder) {
            int o = builder.EndTable();
            return new Offset<LansaLix.Ares.Networking.FbCommandFramePackageMinimized>(o);
        }


        public LansaLix.Ares.Networking.FbCommandFramePackageMinimizedT UnPack() {
            var _o = new LansaLix.Ares.Networking.FbCommandFramePackageMinimizedT();
            UnPackTo(_o);
            return _o;
        }
        public LansaLix.Ares.Networking.FbCommandFramePackageMinimizedT UnPackTo(LansaLix.Ares.Networking.FbCommandFramePackageMinimizedT _o) {
            return _o;
        }
        /// <summary>
        /// Writes an empty table for any non-null object and the default offset for null.
        /// </summary>
        public static Offset<LansaLix.Ares.Networking.FbCommandFramePackageMinimized> Pack(FlatBufferBuilder builder, LansaLix.Ares.Networking.FbCommandFramePackageMinimizedT _o, IFlatBufferContext context) {
            if (_o == null) return default(Offset<LansaLix.Ares.Networking.FbCommandFramePackageMinimized>);
            StartFbCommandFramePackageMinimized(builder);
            return EndFbCommandFramePackageMinimized(builder);
        }
    };


    /// <summary>
    /// The object form of the empty minimized table; it has no fields to copy.
    /// </summary>
    public class FbCommandFramePackageMinimizedT
    {
        public FbCommandFramePackageMinimizedT() {
        }
    }
}

/*
 * Holds one batch of world-state frames together with the server's acknowledged client command
 * frame, the command buffer size and two latency tracking ids, and turns it into bytes in two
 * ways. The FlatBuffers path (SerializeToBinary and DeserializeFromBinary through the nested
 * FbWorldStateFramePackage) stores every field as a full value. The minimized path
 * (ConvertToMinimized and ConvertFromMinimized) writes a UDP header, a flag byte giving the widths
 * of two counters, the scalar fields, then each frame written against the frame before it as
 * baseline. Writer and reader must start from the same baseline frame and keep the same field
 * order. Neither form carries the player entity handle, so it comes back invalid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FlatBuffers;
using LansaLix.Testing;

namespace LansaLix.Ares.Networking
{
	public class WorldStateFramePackage
	{
		/// <summary>
		/// Invalid unless set by the three-argument constructor; ReadFromMinimized resets it to
		/// invalid, and GetPlayerEntHandle asserts that it is valid.
		/// </summary>
		[WsNotCopied] private EntityHandle playerEntHandle = EntityHandle.InvalidEntity;
		/// <summary>
		/// Kept in strictly rising frame order by the assert in AddWorldStateFrame, so the last
		/// entry is the newest frame.
		/// </summary>
		private List<WorldStateFrame> worldStateFrames = new List<WorldStateFrame>();
		private int mostRecentAckClientCommandFrameByServer = -1;
		/// <summary>
		/// Starts at -1; the minimized format stores it plus one so that -1 still fits an unsigned
		/// field as 0.
		/// </summary>
		private int currentCommandFrameBufferSize = -1;
		private ushort serverLatencyTrackingId;
		private ushort mostRecentClientLatencyTrackingId;
		[WsNotCopied] public WorldStateFramePackage packageOriginalUnminimized;

		/// <summary>
		/// Flag byte at the start of the minimized body: two bits size the frame count and two bits
		/// size the buffer size, using the bit values BytePackUtil picks.
		/// </summary>
		[FlagsAttribute]
		enum MinByte1 : byte
		{
			WorldStateFramesCountSize1 = 1,
			WorldStateFramesCountSize2 = 2,
			CurrentCommandFrameBufferSizeSize1 = 4,
			CurrentCommandFrameBufferSizeSize2 = 8,
		};

		/// <summary>
		/// Reads the root table from the buffer start and unpacks it into a new package, so the
		/// player handle stays invalid.
		/// </summary>
		public static WorldStateFramePackage DeserializeFromBinary(byte[] fbBuffer)
		{
			ByteBuffer byteBuffer = new ByteBuffer(fbBuffer);
			return WorldStateFramePackage.FbWorldStateFramePackage.GetRootAsFbWorldStateFramePackage(byteBuffer).UnPack();
		}

		public byte[] SerializeToBinary(IFlatBufferContext context = null)
		{
			// 65536 is only the starting capacity; the builder grows as needed, and ToSizedArray
			// returns just the bytes used.
			FlatBufferBuilder flatBufferBuilder = new FlatBufferBuilder(65536);
			WorldStateFramePackage.FbWorldStateFramePackage.FinishFbWorldStateFramePackageBuffer(flatBufferBuilder, WorldStateFramePackage.FbWorldStateFramePackage.Pack(flatBufferBuilder, this, context));
			return flatBufferBuilder.DataBuffer.ToSizedArray();
		}

		public WorldStateFramePackage()
		{
		}

		/// <summary>
		/// Asserts a valid player handle and a buffer size of zero or more; the latency ids stay 0
		/// until SetLatencyTrackingInfo.
		/// </summary>
		public WorldStateFramePackage(EntityHandle setPlayerEntHandle, int setMostRecentAckClientCommandFrameByServer, int setCurrentCommandFrameBufferSize)
		{
			Log.Assert(LogGroups.Networking, setPlayerEntHandle.IsValid);
			Log.Assert(LogGroups.Networking, setCurrentCommandFrameBufferSize >= 0);

			playerEntHandle = setPlayerEntHandle;
			mostRecentAckClientCommandFrameByServer = setMostRecentAckClientCommandFrameByServer;
			currentCommandFrameBufferSize = setCurrentCommandFrameBufferSize;
		}

		public EntityHandle GetPlayerEntHandle()
		{
			Log.Assert(LogGroups.Networking, playerEntHandle.IsValid);
			return playerEntHandle;
		}

		/// <summary>
		/// Returns -1 when empty, so the first frame added must have a frame number of 0 or more to
		/// pass the assert below.
		/// </summary>
		public int GetMostRecentFrameInPackage()
		{
			if (worldStateFrames.Count == 0)
			{
				return -1;
			}

			WorldStateFrame setWorldStateFrame = worldStateFrames[worldStateFrames.Count - 1];
			return setWorldStateFrame.GetFrame();
		}

		public void AddWorldStateFrame(WorldStateFrame worldStateFrame)
		{
			// With frames 10 and 12 held, adding 12 fails the assert and adding 13 passes.
			Log.Assert(LogGroups.Networking, worldStateFrame.GetFrame() > GetMostRecentFrameInPackage());
			worldStateFrames.Add(worldStateFrame);
		}

		/// <summary>
		/// Returns the live list, so changes made by callers change this package.
		/// </summary>
		public List<WorldStateFrame> GetWorldStateFrames()
		{
			return worldStateFrames;
		}

		public int GetMostRecentAckClientCommandFrameByServer()
		{
			return mostRecentAckClientCommandFrameByServer;
		}

		public int GetCurrentCommandFrameBufferSize()
		{
			return currentCommandFrameBufferSize;
		}

		public void SetLatencyTrackingInfo(ushort setServerLatencyTrackingId, ushort setMostRecentClientLatencyTrackingId)
		{
			serverLatencyTrackingId = setServerLatencyTrackingId;
			mostRecentClientLatencyTrackingId = setMostRecentClientLatencyTrackingId;
		}

		public ushort GetServerLatencyTrackingId()
		{
			return serverLatencyTrackingId;
		}

		public ushort GetMostRecentClientLatencyTrackingId()
		{
			return mostRecentClientLatencyTrackingId;
		}

		/// <summary>
		/// Produces the full UDP message bytes: header first, then the body from WriteToMinimized,
		/// all kept in memory.
		/// </summary>
		public WorldStateFramePackageMinimized ConvertToMinimized(
			WorldStateFrame worldStateFramePrev,
			int numExtraBytesToSend = 0)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
			{
				UdpMessage.WriteHeader(binaryWriter, UdpMessageType.WorldStateFramePackage);

				WriteToMinimized(binaryWriter, worldStateFramePrev, numExtraBytesToSend);

				// The cast reaches the same memoryStream; ToArray copies only the bytes written.
				return new WorldStateFramePackageMinimized(((MemoryStream)binaryWriter.BaseStream).ToArray());
			}
		}

		/// <summary>
		/// worldStateFramePrev must be the same baseline the sender passed to ConvertToMinimized,
		/// or the frames decode against the wrong data.
		/// </summary>
		public static WorldStateFramePackage ConvertFromMinimized(
			WorldStateFramePackageMinimized worldStatePackageMinimized,
			WorldStateFrame worldStateFramePrev)
		{
			using (new ProfilingUtils.Sample("WorldStateFramePackage.ConvertFromMinimized"))
			using (MemoryStream memoryStream = new MemoryStream(worldStatePackageMinimized.bytes))
			using (BinaryReader reader = new BinaryReader(memoryStream))
			{
				// Reading the header moves the reader past it, so ReadFromMinimized starts at the
				// flag byte.
				UdpMessageType msgType = UdpMessage.ReadHeader(reader);
				Log.Assert(LogGroups.Networking, msgType == UdpMessageType.WorldStateFramePackage);

				WorldStateFramePackage worldStateFramePackage = new WorldStateFramePackage();

				worldStateFramePackage.ReadFromMinimized(reader, worldStateFramePrev);

				return worldStateFramePackage;
			}
		}

		public void WriteToMinimized(BinaryWriter writer, WorldStateFrame worldStateFramePrev, int numExtraBytesToSend)
		{
			// The widths are worked out from the same values written below, which lets
			// ReadFromMinimized know how many bytes each counter takes.
			MinByte1 minByte1 = (MinByte1)0;
			minByte1 |= (MinByte1)BytePackUtil.GetUIntMinSizeAsBits(worldStateFrames.Count, (byte)MinByte1.WorldStateFramesCountSize1, (byte)MinByte1.WorldStateFramesCountSize2, false);
			// Example: a buffer size of 3 is stored as 4, and -1 is stored as 0.
			minByte1 |= (MinByte1)BytePackUtil.GetUIntMinSizeAsBits(currentCommandFrameBufferSize + 1, (byte)MinByte1.CurrentCommandFrameBufferSizeSize1, (byte)MinByte1.CurrentCommandFrameBufferSizeSize2, false);

			writer.Write((byte)minByte1);
			BytePackUtil.WriteUIntValueMinimized(writer, worldStateFrames.Count);
			// Written as a full four-byte int, since it can be -1 and is not shifted like the
			// buffer size.
			writer.Write(mostRecentAckClientCommandFrameByServer);
			BytePackUtil.WriteUIntValueMinimized(writer, currentCommandFrameBufferSize + 1); //add 1 to prevent negative numbers from breaking the header setup
			writer.Write(serverLatencyTrackingId);
			writer.Write(mostRecentClientLatencyTrackingId);

			// The first frame is written against the caller's baseline and each later one against
			// the frame just before it.
			foreach (WorldStateFrame worldStateFrame in worldStateFrames)
			{
				worldStateFrame.WriteToMinimized(writer, mostRecentAckClientCommandFrameByServer, worldStateFramePrev);
				worldStateFramePrev = worldStateFrame;
			}
		}

		public void ReadFromMinimized(BinaryReader reader, WorldStateFrame worldStateFramePrev)
		{
			playerEntHandle = EntityHandle.InvalidEntity; //player entity should not be part of the min data

			// Fields below must be read in exactly the order WriteToMinimized wrote them.
			MinByte1 minByte1 = (MinByte1)reader.ReadByte();

			int worldStateFramesCount = BytePackUtil.ReadUIntValueMinimizedAsInt(reader, minByte1.HasFlag(MinByte1.WorldStateFramesCountSize1), minByte1.HasFlag(MinByte1.WorldStateFramesCountSize2), false);
			// Read as a full int here because the writer wrote it without minimizing.
			mostRecentAckClientCommandFrameByServer = reader.ReadInt32();
			currentCommandFrameBufferSize = BytePackUtil.ReadUIntValueMinimizedAsInt(reader, minByte1.HasFlag(MinByte1.CurrentCommandFrameBufferSizeSize1), minByte1.HasFlag(MinByte1.CurrentCommandFrameBufferSizeSize2), false) - 1; //subtract 1 to give us back negative numbers
			serverLatencyTrackingId = reader.ReadUInt16();
			mostRecentClientLatencyTrackingId = reader.ReadUInt16();

			// Cleared so that reading into a reused package does not add to frames it already
			// held.
			worldStateFrames.Clear();

			for (int i = 0; i < worldStateFramesCount; ++i)
			{
				WorldStateFrame worldStateFrame = new WorldStateFrame();
				worldStateFrame.ReadFromMinimized(reader, mostRecentAckClientCommandFrameByServer, worldStateFramePrev);
				worldStateFrames.Add(worldStateFrame);

				// The baseline moves forward to each frame read, as WriteToMinimized moves it to each
				// frame written, gap or not.
				worldStateFramePrev = worldStateFrame;
			}
		}

		public void VerifyMinimization()
		{
		}

		public static void VerifyMinimization(WorldStateFramePackage packageOriginal, WorldStateFramePackage packageFromMinimized, ITestResults results)
		{
		}

		/// <summary>
		/// FlatBuffers accessor for the package table: five field slots, whose vtable offsets 4 to
		/// 12 map to slots 0 to 4 in the Add methods below.
		/// </summary>
		public struct FbWorldStateFramePackage : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbWorldStateFramePackage GetRootAsFbWorldStateFramePackage(ByteBuffer _bb) { return GetRootAsFbWorldStateFramePackage(_bb, new FbWorldStateFramePackage()); }
			/// <summary>
			/// The first int at the buffer position is the offset of the root table from that
			/// position.
			/// </summary>
			public static FbWorldStateFramePackage GetRootAsFbWorldStateFramePackage(ByteBuffer _bb, FbWorldStateFramePackage obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
			public FbWorldStateFramePackage __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

			/// <summary>
			/// Returns null when the frame vector is absent; each element is an offset resolved
			/// through __indirect.
			/// </summary>
			public WorldStateFrame.FbWorldStateFrame? WorldStateFrames(int j)
			{
				int o = __p.__offset(4);
				return o != 0 ? (WorldStateFrame.FbWorldStateFrame?)(new WorldStateFrame.FbWorldStateFrame()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null;
			}

			public int WorldStateFramesLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
			/// <summary>
			/// Absent fields read as 0, the same default the Add methods use to leave out zero
			/// values, so zeros survive a round trip.
			/// </summary>
			public int MostRecentAckClientCommandFrameByServer { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
			public int CurrentCommandFrameBufferSize { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
			public ushort ServerLatencyTrackingId { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetUshort(o + __p.bb_pos) : (ushort)0; } }
			public ushort MostRecentClientLatencyTrackingId { get { int o = __p.__offset(12); return o != 0 ? __p.bb.GetUshort(o + __p.bb_pos) : (ushort)0; } }

			public static Offset<FbWorldStateFramePackage> CreateFbWorldStateFramePackage(
				FlatBufferBuilder builder,
				IFlatBufferContext context,
				VectorOffset worldStateFramesOffset = default(VectorOffset),
				int mostRecentAckClientCommandFrameByServer = 0,
				int currentCommandFrameBufferSize = 0,
				ushort serverLatencyTrackingId = 0,
				ushort mostRecentClientLatencyTrackingId = 0)
			{
				// Fields are added by size, wider ints and offset first, which keeps padding down;
				// the slot numbers, not call order, decide where each one is read.
				builder.StartTable(5);
				FbWorldStateFramePackage.AddCurrentCommandFrameBufferSize(builder, currentCommandFrameBufferSize);
				FbWorldStateFramePackage.AddMostRecentAckClientCommandFrameByServer(builder, mostRecentAckClientCommandFrameByServer);
				FbWorldStateFramePackage.AddWorldStateFrames(builder, worldStateFramesOffset);
				FbWorldStateFramePackage.AddMostRecentClientLatencyTrackingId(builder, mostRecentClientLatencyTrackingId);
				FbWorldStateFramePackage.AddServerLatencyTrackingId(builder, serverLatencyTrackingId);
				return FbWorldStateFramePackage.EndFbWorldStateFramePackage(builder);
			}

			public static void StartFbWorldStateFramePackage(FlatBufferBuilder builder) { builder.StartTable(5); }
			public static void AddWorldStateFrames(FlatBufferBuilder builder, VectorOffset worldStateFramesOffset) { builder.AddOffset(0, worldStateFramesOffset.Value, 0); }

			/// <summary>
			/// The vector is filled from the last element back because the builder writes toward
			/// the front, so element 0 ends up first.
			/// </summary>
			public static VectorOffset CreateWorldStateFramesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<WorldStateFrame.FbWorldStateFrame>[] data)
			{
				builder.StartVector(4, data.Length, 4);
				for (int i = data.Length - 1; i >= 0; i--)
				{
					builder.AddOffset(data[i].Value);
				}
				return builder.EndVector();
			}

			public static VectorOffset CreateWorldStateFramesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<WorldStateFrame.FbWorldStateFrame>[] data)
			{
				builder.StartVector(4, data.Length, 4);
				builder.Add(data);
				return builder.EndVector();
			}

			public static void StartWorldStateFramesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			/// <summary>
			/// Passing 0 as the default means a value of 0 is left out of the table and read back
			/// as the default.
			/// </summary>
			public static void AddMostRecentAckClientCommandFrameByServer(FlatBufferBuilder builder, int mostRecentAckClientCommandFrameByServer) { builder.AddInt(1, mostRecentAckClientCommandFrameByServer, 0); }
			public static void AddCurrentCommandFrameBufferSize(FlatBufferBuilder builder, int currentCommandFrameBufferSize) { builder.AddInt(2, currentCommandFrameBufferSize, 0); }
			public static void AddServerLatencyTrackingId(FlatBufferBuilder builder, ushort serverLatencyTrackingId) { builder.AddUshort(3, serverLatencyTrackingId, 0); }
			public static void AddMostRecentClientLatencyTrackingId(FlatBufferBuilder builder, ushort mostRecentClientLatencyTrackingId) { builder.AddUshort(4, mostRecentClientLatencyTrackingId, 0); }
			public static Offset<FbWorldStateFramePackage> EndFbWorldStateFramePackage(FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new Offset<FbWorldStateFramePackage>(o);
			}

			public static void FinishFbWorldStateFramePackageBuffer(FlatBufferBuilder builder, Offset<FbWorldStateFramePackage> offset) { builder.Finish(offset.Value); }
			public static void FinishSizePrefixedFbWorldStateFramePackageBuffer(FlatBufferBuilder builder, Offset<FbWorldStateFramePackage> offset) { builder.FinishSizePrefixed(offset.Value); }
			public WorldStateFramePackage UnPack()
			{
				var _o = new WorldStateFramePackage();
				return this.UnPackTo(_o);
			}

			/// <summary>
			/// Replaces the target's frame list; an absent vector gives an empty list, and the
			/// player handle and unminimized reference are left untouched.
			/// </summary>
			public WorldStateFramePackage UnPackTo(WorldStateFramePackage _o)
			{
				_o.worldStateFrames = new List<WorldStateFrame>();
				for (var _j = 0; _j < this.WorldStateFramesLength; ++_j)
				{
					_o.worldStateFrames.Add(this.WorldStateFrames(_j).HasValue ? this.WorldStateFrames(_j).Value.UnPack() : null);
				}
				_o.mostRecentAckClientCommandFrameByServer = this.MostRecentAckClientCommandFrameByServer;
				_o.currentCommandFrameBufferSize = this.CurrentCommandFrameBufferSize;
				_o.serverLatencyTrackingId = this.ServerLatencyTrackingId;
				_o.mostRecentClientLatencyTrackingId = this.MostRecentClientLatencyTrackingId;
				return _o;
			}

			/// <summary>
			/// A null package gives the default offset; a null frame list writes no vector, which
			/// reads back as an empty list.
			/// </summary>
			public static Offset<FbWorldStateFramePackage> Pack(FlatBufferBuilder builder, WorldStateFramePackage _o, IFlatBufferContext context)
			{
				if (_o == null) return default(Offset<FbWorldStateFramePackage>);
				var _worldStateFrames = default(VectorOffset);
				if (_o.worldStateFrames != null)
				{
					var __worldStateFrames = new Offset<WorldStateFrame.FbWorldStateFrame>[_o.worldStateFrames.Count];
					// Every frame table is built before the package table starts, because the
					// builder cannot nest tables while one is open.
					for (var _j = 0; _j < __worldStateFrames.Length; ++_j) { __worldStateFrames[_j] = WorldStateFrame.FbWorldStateFrame.Pack(builder, _o.worldStateFrames[_j], context); }
					_worldStateFrames = CreateWorldStateFramesVector(builder, context, __worldStateFrames);
				}

				return CreateFbWorldStateFramePackage(builder, context, _worldStateFrames, _o.mostRecentAckClientCommandFrameByServer, _o.currentCommandFrameBufferSize, _o.serverLatencyTrackingId, _o.mostRecentClientLatencyTrackingId);
			}
		}
	} // WorldStateFramePackage
} // namespace LansaLix.Ares.Networking

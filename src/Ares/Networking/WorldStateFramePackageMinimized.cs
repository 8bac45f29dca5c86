using FlatBuffers;

namespace LansaLix.Ares.Networking
{
	/// <summary>
	/// The bytes of a WorldStateFramePackage written by ConvertToMinimized, UDP header included;
	/// they are sent as they are.
	/// </summary>
	public class WorldStateFramePackageMinimized : IUdpMessage
	{
		public byte[] bytes;

		public WorldStateFramePackageMinimized(byte[] setBytes)
		{
			bytes = setBytes;
		}

		public byte[] GetUdpMessageBytes()
		{
			return bytes;
		}
	}

	//NOTE: this is a hack implementation of a minimized package so that the code base appropriately handles all these types of big network packages
	//      the flatbuffer data is currently a minimized version of the non-flatbuffer package

	public struct FbWorldStateFramePackageMinimized : IFlatbufferObject
	{
		private Table __p;
		public ByteBuffer ByteBuffer { get { return __p.bb; } }
		public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
		public static FbWorldStateFramePackageMinimized GetRootAsFbWorldStateFramePackageMinimized(ByteBuffer _bb) { return GetRootAsFbWorldStateFramePackageMinimized(_bb, new FbWorldStateFramePackageMinimized()); }
		public static FbWorldStateFramePackageMinimized GetRootAsFbWorldStateFramePackageMinimized(ByteBuffer _bb, FbWorldStateFramePackageMinimized obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
		public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
		public FbWorldStateFramePackageMinimized __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

		/// <summary>
		/// Zero fields, so packing writes only an empty table.
		/// </summary>
		public static void StartFbWorldStateFramePackageMinimized(FlatBufferBuilder builder) { builder.StartTable(0); }
		public static Offset<FbWorldStateFramePackageMinimized> EndFbWorldStateFramePackageMinimized(FlatBufferBuilder builder)
		{
			int o = builder.EndTable();
			return new Offset<FbWorldStateFramePackageMinimized>(o);
		}
		public FbWorldStateFramePackageMinimizedT UnPack()
		{
			var _o = new FbWorldStateFramePackageMinimizedT();
			return this.UnPackTo(_o);
		}

		public FbWorldStateFramePackageMinimizedT UnPackTo(FbWorldStateFramePackageMinimizedT _o)
		{
			return _o;
		}

		public static Offset<FbWorldStateFramePackageMinimized> Pack(FlatBufferBuilder builder,
			FbWorldStateFramePackageMinimizedT _o,
			IFlatBufferContext context)
		{
			// A null input gives a default offset. Any other input packs an empty table, since
			// there is no data to copy.
			if (_o == null) return default(Offset<FbWorldStateFramePackageMinimized>);
			StartFbWorldStateFramePackageMinimized(builder);
			return EndFbWorldStateFramePackageMinimized(builder);
		}
	};

	/// <summary>
	/// Object form of the empty table, holding no state.
	/// </summary>
	public class FbWorldStateFramePackageMinimizedT
	{
		public FbWorldStateFramePackageMinimizedT() {}
	}
} // namespace LansaLix.Ares.Networking

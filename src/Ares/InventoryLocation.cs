using System;
using System.Runtime.InteropServices;
using FlatBuffers;
using Newtonsoft.Json;
using LansaLix.Ares.Networking;

namespace LansaLix.Ares
{
	/// <summary>
	/// One slot of an owner's inventory: which part of the inventory (paperdoll, bag, ...) and the
	/// slot index within it. None (type None, index -1) means no slot.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct InventoryLocation : IVerifyHash, IEquatable<InventoryLocation>
	{
		/// <summary>
		/// The type values under the names some callers use.
		/// </summary>
		public static class InventoryType
		{
			public const InventoryLocationType NONE = InventoryLocationType.None;
		}

		static readonly InventoryLocation none = new InventoryLocation(InventoryLocationType.None, -1);

		public static InventoryLocation None { get { return none; } }

		[JsonProperty]
		InventoryLocationType type;
		[JsonProperty]
		int index;

		public InventoryLocation(InventoryLocationType setType, int setIndex)
		{
			type = setType;
			index = setIndex;
		}

		public InventoryLocationType Type { get { return type; } }
		public int Index { get { return index; } }

		/// <summary>
		/// True when the index is a slot of this location type, from 0 up to its slot count. A None
		/// location has no slots, so it is never valid.
		/// </summary>
		public bool IsIndexValid()
		{
			return index >= 0 && index < type.GetMaxNumSlots();
		}

		public static bool operator ==(InventoryLocation a, InventoryLocation b)
		{
			return a.type == b.type && a.index == b.index;
		}

		public static bool operator !=(InventoryLocation a, InventoryLocation b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			if (obj is InventoryLocation location)
			{
				return this == location;
			}
			return false;
		}

		public bool Equals(InventoryLocation other)
		{
			return this == other;
		}

		/// <summary>
		/// Built from the two fields only, so it is the same on every peer.
		/// </summary>
		public override int GetHashCode()
		{
			return ((int)type << 16) ^ index;
		}

		public int GetVerifyHash(VerifyHash hash)
		{
			hash.Advance((int)type);
			hash.Advance(index);
			return hash.hash;
		}

		public override string ToString()
		{
			return $"({type}:{type.GetLocationIndexDebugName(index)})";
		}

		public struct FbInventoryLocation : IFlatbufferObject
		{
			private Struct __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			public void __init(int _i, ByteBuffer _bb) { __p = new Struct(_i, _bb); }
			public FbInventoryLocation __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

			public InventoryLocationType Type { get { return (InventoryLocationType)__p.bb.Get(__p.bb_pos + 0); } }
			public int Index { get { return __p.bb.GetInt(__p.bb_pos + 4); } }

			public static Offset<InventoryLocation.FbInventoryLocation> CreateFbInventoryLocation(FlatBufferBuilder builder, IFlatBufferContext context,
				InventoryLocationType Type,
				int Index)
			{
				// An 8-byte struct aligned to 4: the type byte at 0, three bytes of padding, the
				// index at 4. Written backwards, so the index goes in first.
				builder.Prep(4, 8);
				builder.PutInt(Index);
				builder.Pad(3);
				builder.PutByte((byte)Type);
				return new Offset<InventoryLocation.FbInventoryLocation>(builder.Offset);
			}

			public InventoryLocation UnPack()
			{
				return UnPackTo(default(InventoryLocation));
			}

			/// <summary>
			/// _o arrives by value, so only the returned copy carries the location.
			/// </summary>
			public InventoryLocation UnPackTo(InventoryLocation _o)
			{
				_o.type = this.Type;
				_o.index = this.Index;
				return _o;
			}

			public static Offset<InventoryLocation.FbInventoryLocation> Pack(FlatBufferBuilder builder, InventoryLocation _o, IFlatBufferContext context)
			{
				return CreateFbInventoryLocation(builder, context, _o.type, _o.index);
			}
		}
	}
}

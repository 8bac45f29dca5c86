/*
 * Holds one NPC friendship record: a guid string, a point total, and a level that starts at 1. The
 * record moves between a mutable object edited through setters, a copy made by CopyTo, and a
 * FlatBuffers table read and written by the nested FbFriendshipState. GetVerifyHash feeds the same
 * three fields into a VerifyHash that the caller passes in.
 */
using System;
using FlatBuffers;

namespace LansaLix.Ares
{
	public class FriendshipState : ICopyTo<FriendshipState>, IVerifyHash, FriendshipState.IReadonly
	{
		string npcGuid = string.Empty;
		int friendshipPoints = 0;
		int friendshipLevel = 1;

		public string GetNpcGuid()
		{
			return npcGuid;
		}
		
		public int GetFriendshipPoints()
		{
			return friendshipPoints;
		}
		
		public int GetFriendshipLevel()
		{
			return friendshipLevel;
		}

		public void SetNpcGuid(string setNpcGuid)
		{
			npcGuid = setNpcGuid;
		}
		
		public void SetFriendshipPoints(int setFriendshipPoints)
		{
			friendshipPoints = setFriendshipPoints;
		}
		
		public void SetFriendshipLevel(int setFriendshipLevel)
		{
			friendshipLevel = setFriendshipLevel;
		}
		
		/// <summary>
		/// Writes every field into the given target and returns that same target, so an existing
		/// instance can be reused instead of allocating a new one.
		/// </summary>
		public FriendshipState CopyTo(FriendshipState copyTo)
		{
			copyTo.npcGuid = this.npcGuid;
			copyTo.friendshipPoints = this.friendshipPoints;
			copyTo.friendshipLevel = this.friendshipLevel;

			return copyTo;
		}

		public interface IReadonly : IVerifyHash
		{
			string GetNpcGuid();
			int GetFriendshipPoints();
			int GetFriendshipLevel();
		}
		
		/// <summary>
		/// The order guid, points, level is part of the result, so reordering these calls changes
		/// the hash for the same data.
		/// </summary>
		public int GetVerifyHash(VerifyHash hash)
		{
			hash.Advance(npcGuid);
			hash.Advance(friendshipPoints);
			hash.Advance(friendshipLevel);
			return hash.hash;
		}
		
		/// <summary>
		/// Reads the table in place without copying it: guid, points and level sit in vtable slots
		/// 4, 6 and 8. A field missing from the buffer reads as null for the guid and 0 for either
		/// integer.
		/// </summary>
		public struct FbFriendshipState : IFlatbufferObject {
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbFriendshipState GetRootAsFbFriendshipState(ByteBuffer _bb) { return GetRootAsFbFriendshipState(_bb, new FbFriendshipState()); }
			/// <summary>
			/// The first int at the buffer's position is the offset from there to the root table,
			/// so the table starts at that value plus Position.
			/// </summary>
			public static FbFriendshipState GetRootAsFbFriendshipState(ByteBuffer _bb, FbFriendshipState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, ByteBuffer _bb) {
				__p = new Table(_i, _bb);
			}

			public FbFriendshipState __assign(int _i, ByteBuffer _bb) {
				__init(_i, _bb);
				return this;
			}

			public string NpcGuid { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
			public ArraySegment<byte>? GetNpcGuidBytes() { return __p.__vector_as_arraysegment(4); }
			public byte[] GetNpcGuidArray() { return __p.__vector_as_array<byte>(4); }
			public int FriendshipPoints { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
			public int FriendshipLevel { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }

			/// <summary>
			/// The guid string must already exist in the builder, because FlatBuffers does not
			/// allow creating a string while a table is open; Pack creates it first for this
			/// reason.
			/// </summary>
			public static Offset<FriendshipState.FbFriendshipState> CreateFbFriendshipState(FlatBufferBuilder builder,
				IFlatBufferContext context,
				StringOffset npcGuidOffset = default,
				int friendshipPoints = 0,
				int friendshipLevel = 0) {
				builder.StartTable(3);
				FbFriendshipState.AddFriendshipLevel(builder, friendshipLevel);
				FbFriendshipState.AddFriendshipPoints(builder, friendshipPoints);
				FbFriendshipState.AddNpcGuid(builder, npcGuidOffset);
				return FbFriendshipState.EndFbFriendshipState(builder);
			}

			public static void StartFbFriendshipState(FlatBufferBuilder builder) { builder.StartTable(3); }
			public static void AddNpcGuid(FlatBufferBuilder builder, StringOffset npcGuidOffset) { builder.AddOffset(0, npcGuidOffset.Value, 0); }
			public static void AddFriendshipPoints(FlatBufferBuilder builder, int friendshipPoints) { builder.AddInt(1, friendshipPoints, 0); }
			/// <summary>
			/// A value equal to the default 0 is not stored, and it reads back as 0 from the
			/// accessor fallback; the in-memory default of 1 differs from that default, so level 1
			/// is written.
			/// </summary>
			public static void AddFriendshipLevel(FlatBufferBuilder builder, int friendshipLevel) { builder.AddInt(2, friendshipLevel, 0); }
			public static Offset<FriendshipState.FbFriendshipState> EndFbFriendshipState(FlatBufferBuilder builder) {
				int o = builder.EndTable();
				return new Offset<FriendshipState.FbFriendshipState>(o);
			}

			public LansaLix.Ares.FriendshipState UnPack() {
				var _o = new LansaLix.Ares.FriendshipState();
				this.UnPackTo(_o);
				return _o;
			}

			public LansaLix.Ares.FriendshipState UnPackTo(LansaLix.Ares.FriendshipState _o) {
				// If the guid field was absent, npcGuid becomes null rather than the empty string
				// a new object starts with.
				_o.npcGuid = this.NpcGuid;
				_o.friendshipPoints = this.FriendshipPoints;
				_o.friendshipLevel = this.FriendshipLevel;
				return _o;
			}

			public static Offset<FriendshipState.FbFriendshipState> Pack(FlatBufferBuilder builder, LansaLix.Ares.FriendshipState _o, IFlatBufferContext context) {
				if (_o == null) return default(Offset<FriendshipState.FbFriendshipState>);
				// A null guid leaves the offset at its default value 0, which AddNpcGuid treats as
				// the default and does not write.
				var _npcGuid = _o.npcGuid == null ? default(StringOffset) : builder.CreateString(_o.npcGuid);
				return CreateFbFriendshipState(
					builder, context,
					_npcGuid,
					_o.friendshipPoints,
					_o.friendshipLevel);
			}
		}
	}
}

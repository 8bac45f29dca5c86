/*
 * Holds an item state that adds a loot level to the base entity handle and item data id, together
 * with its FlatBuffers table and a read-only interface. Setup fills the base fields and then the
 * level. CopyToInternal and GetVerifyHashInternal add the level to the base copy and hash hooks,
 * and Pack and UnPackTo carry it through table slot 2. A new field must be added in all of these
 * places, or copies, hashes and stored buffers will disagree.
 */
using System;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
	public class QuestRewardLootPackState : BaseItemState<QuestRewardLootPackState>, QuestRewardLootPackState.IReadonly
	{
		/// <summary>
		/// Defaults to 0, which is also the table default. A zero level is never written to a
		/// buffer and still reads back as 0.
		/// </summary>
		int lootLevel = 0;

		public void Setup(string itemDataId, int lootLevel)
		{
			SetupBase(itemDataId);
			this.lootLevel = lootLevel;
		}
		public int GetLootLevel() { return lootLevel; }

		/// <summary>
		/// Copies only lootLevel into the target and returns the target. The fields set by
		/// SetupBase are not handled here.
		/// </summary>
		public override QuestRewardLootPackState CopyToInternal(QuestRewardLootPackState copyTo)
		{
			copyTo.lootLevel = lootLevel;
			return copyTo;
		}
		/// <summary>
		/// Adds lootLevel to the running hash, so two states that differ only in level get
		/// different hashes.
		/// </summary>
		public override VerifyHash GetVerifyHashInternal(VerifyHash hash)
		{
			hash.Advance(lootLevel);
			return hash;
		}

		public struct FbQuestRewardLootPackState : FlatBuffers.IFlatbufferObject
		{
			private FlatBuffers.Table __p;
			public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static QuestRewardLootPackState.FbQuestRewardLootPackState GetRootAsFbQuestRewardLootPackState(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbQuestRewardLootPackState(_bb, new QuestRewardLootPackState.FbQuestRewardLootPackState()); }
			public static QuestRewardLootPackState.FbQuestRewardLootPackState GetRootAsFbQuestRewardLootPackState(FlatBuffers.ByteBuffer _bb, QuestRewardLootPackState.FbQuestRewardLootPackState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
			public QuestRewardLootPackState.FbQuestRewardLootPackState __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

			public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
			public string ItemDataId { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
			public ArraySegment<byte>? GetItemDataIdBytes() { return __p.__vector_as_arraysegment(6); }
			public byte[] GetItemDataIdArray() { return __p.__vector_as_array<byte>(6); }
			/// <summary>
			/// Offset 8 is slot 2, and an absent field reads as 0.
			/// </summary>
			public int LootLevel { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
			public static FlatBuffers.Offset<QuestRewardLootPackState.FbQuestRewardLootPackState> CreateFbQuestRewardLootPackState(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context,
				EntityHandle entityHandle = default(EntityHandle),
				FlatBuffers.StringOffset itemDataIdOffset = default(FlatBuffers.StringOffset),
				int lootLevel = 0)
			{
				// The table has three slots: entity handle (0), item data id (1) and loot level
				// (2).
				builder.StartTable(3);
				FbQuestRewardLootPackState.AddLootLevel(builder, lootLevel);
				FbQuestRewardLootPackState.AddItemDataId(builder, itemDataIdOffset);
				FbQuestRewardLootPackState.AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
				return FbQuestRewardLootPackState.EndFbQuestRewardLootPackState(builder);
			}

			public static void StartFbQuestRewardLootPackState(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(3); }
			public static void AddEntityHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<LansaLix.Ares.EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
			public static void AddItemDataId(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.StringOffset itemDataIdOffset) { builder.AddOffset(1, itemDataIdOffset.Value, 0); }
			/// <summary>
			/// Because the default is 0, AddInt skips a zero level. Level 0 takes no space, while
			/// level 5 is stored as a 4-byte int.
			/// </summary>
			public static void AddLootLevel(FlatBuffers.FlatBufferBuilder builder, int lootLevel) { builder.AddInt(2, lootLevel, 0); }
			public static FlatBuffers.Offset<QuestRewardLootPackState.FbQuestRewardLootPackState> EndFbQuestRewardLootPackState(FlatBuffers.FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new FlatBuffers.Offset<QuestRewardLootPackState.FbQuestRewardLootPackState>(o);
			}
			public QuestRewardLootPackState UnPack()
			{
				var _o = new QuestRewardLootPackState();
				return this.UnPackTo(_o);
			}
			public QuestRewardLootPackState UnPackTo(QuestRewardLootPackState _o)
			{
				_o.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : new EntityHandle();
				_o.itemDataId = this.ItemDataId;
				_o.lootLevel = this.LootLevel;
				return _o;
			}
			public static FlatBuffers.Offset<QuestRewardLootPackState.FbQuestRewardLootPackState> Pack(FlatBuffers.FlatBufferBuilder builder, QuestRewardLootPackState _o, IFlatBufferContext context)
			{
				if (_o == null) return default(FlatBuffers.Offset<QuestRewardLootPackState.FbQuestRewardLootPackState>);
				var _itemDataId = _o.itemDataId == null ? default(FlatBuffers.StringOffset) : builder.CreateString(_o.itemDataId);
				return CreateFbQuestRewardLootPackState(
					builder, context, 
					_o.entityHandle,
					_itemDataId,
					_o.lootLevel);
			}
		}	

		/// <summary>
		/// Hides the base interface name and adds the level getter, so read-only callers can reach
		/// GetLootLevel without a cast.
		/// </summary>
		public new interface IReadonly : BaseItemState<QuestRewardLootPackState>.IReadonly
		{
			int GetLootLevel();
		}
	}
}

/*
 * Holds the one stage record variable an encounter adds, and lets it be copied, hashed and
 * round-tripped through FlatBuffers. The nested FbStageRecordUpdate struct reads and writes a
 * one-field table that stores the enum as an int. Pack and UnPackTo convert between the class and
 * that table, while CopyTo and GetVerifyHash cover the same single field, so a new field must be
 * added in all four places.
 */
using System;
using FlatBuffers;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
	/// <summary>
	/// A stage record an encounter adds when it is won. Set on the encounter asset, then carried by
	/// the combat zone that world generation makes from it.
	/// </summary>
	[Serializable]
	public class StageRecordUpdate : IVerifyHash, ICopyTo<StageRecordUpdate>
	{
		[SerializeField] private StageRecordCustomVariable stageRecordVariable = default;

		public StageRecordCustomVariable StageRecordVariable => stageRecordVariable;

		public StageRecordUpdate CopyTo(StageRecordUpdate copyTo)
		{
			// Writes into the caller's instance and returns it so calls can be chained; a null
			// copyTo throws.
			copyTo.stageRecordVariable = stageRecordVariable;
			return copyTo;
		}

		public int GetVerifyHash(VerifyHash hash)
		{
			// The enum is hashed as its int value, so two updates with the same variable add the
			// same contribution to the hash.
			hash.Advance((int)stageRecordVariable);
			return hash.hash;
		}

		public struct FbStageRecordUpdate : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbStageRecordUpdate GetRootAsFbStageRecordUpdate(ByteBuffer _bb) { return GetRootAsFbStageRecordUpdate(_bb, new FbStageRecordUpdate()); }
			/// <summary>
			/// The first int at the buffer's current position is the offset from there to the root
			/// table.
			/// </summary>
			public static FbStageRecordUpdate GetRootAsFbStageRecordUpdate(ByteBuffer _bb, FbStageRecordUpdate obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
			public FbStageRecordUpdate __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

			/// <summary>
			/// Vtable offset 4 is the first field's slot; when the field is absent the getter
			/// returns 0, the same default used when writing.
			/// </summary>
			public int StageRecordVariable { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }

			public static Offset<FbStageRecordUpdate> CreateFbStageRecordUpdate(FlatBufferBuilder builder, IFlatBufferContext context,
				int stageRecordVariable = 0)
			{
				builder.StartTable(1);
				AddStageRecordVariable(builder, stageRecordVariable);
				return EndFbStageRecordUpdate(builder);
			}

			public static void StartFbStageRecordUpdate(FlatBufferBuilder builder) { builder.StartTable(1); }
			/// <summary>
			/// Field slot 0 with default 0: FlatBuffers skips writing a value equal to the default,
			/// and the reader above turns the absent field back into 0.
			/// </summary>
			public static void AddStageRecordVariable(FlatBufferBuilder builder, int stageRecordVariable) { builder.AddInt(0, stageRecordVariable, 0); }
			public static Offset<FbStageRecordUpdate> EndFbStageRecordUpdate(FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new Offset<FbStageRecordUpdate>(o);
			}

			public StageRecordUpdate UnPack()
			{
				var _o = new StageRecordUpdate();
				return UnPackTo(_o);
			}
			public StageRecordUpdate UnPackTo(StageRecordUpdate _o)
			{
				// The stored int is cast back to the enum without a range check, so an unknown
				// value survives as an undefined enum value.
				_o.stageRecordVariable = (StageRecordCustomVariable)this.StageRecordVariable;
				return _o;
			}
			public static Offset<FbStageRecordUpdate> Pack(FlatBufferBuilder builder, StageRecordUpdate _o, IFlatBufferContext context)
			{
				// A null object packs to the default offset instead of throwing.
				if (_o == null) return default(Offset<FbStageRecordUpdate>);
				return CreateFbStageRecordUpdate(builder, context, (int)_o.stageRecordVariable);
			}
		}
	}
}

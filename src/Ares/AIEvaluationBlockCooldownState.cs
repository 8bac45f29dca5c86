using FlatBuffers;
using LansaLix.Ares.SharedSOs;
using System;
using System.Collections.Generic;

namespace LansaLix.Ares
{
	// Flatbuffer related types

	public partial class AIEvaluationBlockCooldownState : IEnumerable<int>
	{
		public struct FbAIEvaluationBlockCooldownState : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbAIEvaluationBlockCooldownState GetRootAsFbAIEvaluationBlockCooldownState(ByteBuffer _bb) { return GetRootAsFbAIEvaluationBlockCooldownState(_bb, new FbAIEvaluationBlockCooldownState()); }
			public static FbAIEvaluationBlockCooldownState GetRootAsFbAIEvaluationBlockCooldownState(ByteBuffer _bb, FbAIEvaluationBlockCooldownState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
			public FbAIEvaluationBlockCooldownState __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

			public int ActionCooldowns(int j) { int o = __p.__offset(4); return o != 0 ? __p.bb.GetInt(__p.__vector(o) + j * 4) : 0; }
			public int ActionCooldownsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
#if ENABLE_SPAN_T
  public Span<int> GetActionCooldownsBytes() { return __p.__vector_as_span<int>(4); }
#else
			public Nullable<ArraySegment<byte>> GetActionCooldownsBytes() { return __p.__vector_as_arraysegment(4); }
#endif
			public int[] GetActionCooldownsArray() { return __p.__vector_as_array<int>(4); }

			public static Offset<AIEvaluationBlockCooldownState.FbAIEvaluationBlockCooldownState> CreateFbAIEvaluationBlockCooldownState(FlatBufferBuilder builder,
				IFlatBufferContext context,
				VectorOffset actionCooldownsOffset = default(VectorOffset))
			{
				builder.StartTable(1);
				AddActionCooldowns(builder, actionCooldownsOffset);
				return EndFbAIEvaluationBlockCooldownState(builder);
			}

			public static void StartFbAIEvaluationBlockCooldownState(FlatBufferBuilder builder) { builder.StartTable(1); }
			public static void AddActionCooldowns(FlatBufferBuilder builder, VectorOffset actionCooldownsOffset) { builder.AddOffset(0, actionCooldownsOffset.Value, 0); }
			public static VectorOffset CreateActionCooldownsVector(FlatBufferBuilder builder, IFlatBufferContext context, int[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddInt(data[i]); return builder.EndVector(); }
			public static VectorOffset CreateActionCooldownsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, int[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartActionCooldownsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static Offset<AIEvaluationBlockCooldownState.FbAIEvaluationBlockCooldownState> EndFbAIEvaluationBlockCooldownState(FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new Offset<AIEvaluationBlockCooldownState.FbAIEvaluationBlockCooldownState>(o);
			}

			public AIEvaluationBlockCooldownState UnPack()
			{
				var _o = new AIEvaluationBlockCooldownState();
				return UnPackTo(_o);
			}

			public AIEvaluationBlockCooldownState UnPackTo(AIEvaluationBlockCooldownState _o)
			{
				_o.actionCooldowns = new List<int>();
				for (var _j = 0; _j < this.ActionCooldownsLength; ++_j) { _o.actionCooldowns.Add(this.ActionCooldowns(_j)); }
				return _o;
			}

			public static Offset<AIEvaluationBlockCooldownState.FbAIEvaluationBlockCooldownState> Pack(FlatBufferBuilder builder, AIEvaluationBlockCooldownState _o, IFlatBufferContext context)
			{
				if (_o == null) return default(Offset<AIEvaluationBlockCooldownState.FbAIEvaluationBlockCooldownState>);
				var _actionCooldowns = default(VectorOffset);
				if (_o.actionCooldowns != null)
				{
					var __actionCooldowns = _o.actionCooldowns.ToArray();
					_actionCooldowns = CreateActionCooldownsVector(builder, context, __actionCooldowns);
				}
				return CreateFbAIEvaluationBlockCooldownState(
					builder,
					context,
					_actionCooldowns);
			}
		}
	}
}

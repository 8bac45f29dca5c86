/*
 * Holds one AI entity's cooldowns as a list of evaluation blocks, each block a list of integer
 * cooldowns indexed by action position. AIActionCooldownState owns the blocks for one entity
 * handle. AddEvaluationBlock appends a block sized to an action list and may start some slots at
 * their full cooldown. SetActionCooldown and TryGetActionCooldown address a slot by block index
 * and then action index, checking both before touching it. AIEvaluationBlockCooldownState wraps
 * the integer list with an indexer, a bounds check and enumeration, and both types support CopyTo,
 * GetVerifyHash and FlatBuffers packing through nested Fb structs.
 */
using FlatBuffers;
using LansaLix.Ares.SharedSOs;
using System;
using System.Collections.Generic;

namespace LansaLix.Ares
{
	public partial class AIEvaluationBlockCooldownState : IVerifyHash , ICopyTo<AIEvaluationBlockCooldownState>, IEnumerable<int>
	{
		/// <summary>
		/// One integer per action, at the same position the action had in the list the block was
		/// created from.
		/// </summary>
		public List<int>		actionCooldowns = new List<int>();

		public AIEvaluationBlockCooldownState(){}

		/// <summary>
		/// Fills the list with size zeros so every action index below size can be written and read;
		/// a size of 0 gives an empty block.
		/// </summary>
		public	AIEvaluationBlockCooldownState( int size )
		{
			actionCooldowns.Capacity = size;
			for( int i = 0; i < size; ++i )
			{
				actionCooldowns.Add( 0 );
			}
		}

		public AIEvaluationBlockCooldownState CopyTo( AIEvaluationBlockCooldownState copyTo )
		{
			CoreUtilShared.ShallowCopyTo( actionCooldowns, copyTo.actionCooldowns );
			return copyTo;
		}

		public int GetVerifyHash( VerifyHash hash )
		{
			hash.AdvanceList( actionCooldowns );
			return hash.hash;
		}

		/// <summary>
		/// Unchecked access: an out-of-range index throws, so callers test HasIndex first, as
		/// AIActionCooldownState does.
		/// </summary>
		public int this[ int index ]
		{
			get => actionCooldowns[ index ];
			set => actionCooldowns[ index ] = value;
		}
		public bool HasIndex( int index )
		{
			return IEnumerableUtility.HasIndex( actionCooldowns, index );
		}
		public IEnumerator<int> GetEnumerator()
		{
			return actionCooldowns.GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return ((System.Collections.IEnumerable)actionCooldowns).GetEnumerator();
		}
	}

	public partial class AIActionCooldownState : IVerifyHash , ICopyTo< AIActionCooldownState >, AIActionCooldownState.IReadonly
	{
		/// <summary>
		/// Exposes the blocks as nested integer sequences; each block enumerates its own cooldown
		/// list.
		/// </summary>
		public IEnumerable<IEnumerable<int>> ActionCooldownsRo => evaluationBlockCooldowns;

		public	interface	IReadonly
		{
			EntityHandle												GetEntityHandle();
			IEnumerable<IEnumerable<int>>								ActionCooldownsRo{ get; }
		}

		/// <summary>
		/// Starts as InvalidEntity until the owning DB calls SetEntityHandle; the DB finds entries
		/// by comparing this handle.
		/// </summary>
		private EntityHandle entityHandle = EntityHandle.InvalidEntity;
		//	we need to keep track of each evaluation block the entity uses
		private List<AIEvaluationBlockCooldownState> evaluationBlockCooldowns = new List<AIEvaluationBlockCooldownState>();

		public AIActionCooldownState(){}

		/// <summary>
		/// Overwrites the target's handle and passes the block list to CoreUtilShared.CopyTo, then
		/// returns the target.
		/// </summary>
		public AIActionCooldownState CopyTo( AIActionCooldownState copyTo )
		{
			copyTo.entityHandle = entityHandle;
			CoreUtilShared.CopyTo( evaluationBlockCooldowns, copyTo.evaluationBlockCooldowns );
			return copyTo;
		}

		/// <summary>
		/// Hashes the handle first and then each block in list order.
		/// </summary>
		public int GetVerifyHash( VerifyHash hash )
		{
			hash.Advance( entityHandle );
			hash.AdvanceList( evaluationBlockCooldowns );
			return hash.hash;
		}

		public EntityHandle GetEntityHandle()
		{
			return entityHandle;
		}

		public void SetEntityHandle( EntityHandle setEntHandle )
		{
			entityHandle = setEntHandle;
		}

		/// <summary>
		/// Removes the blocks entirely, so indices handed out earlier stop resolving and the next
		/// block added gets index 0.
		/// </summary>
		public void ClearCooldowns()
		{
			evaluationBlockCooldowns.Clear();
		}

		/// <summary>
		/// Appends a zeroed block sized to actions. For each action with positive odds, it draws
		/// rng.Next(0, 100) and sets the slot to the action's full cooldown when the draw is below
		/// the odds. For example, odds of 25 and a draw of 17 start the action at GetCooldown(),
		/// while a draw of 40 leaves it at 0. Actions with odds of 0 or less draw nothing, so the
		/// number of draws depends on the action data.
		/// </summary>
		public void AddEvaluationBlock( IReadOnlyList<AIActionDataWrapper> actions, RNG rng)
		{
			evaluationBlockCooldowns.Add( new AIEvaluationBlockCooldownState( actions.Count ) );
			for ( int i = 0; i < actions.Count; ++i )
			{
				int cooldownOdds = actions[ i ].GetOddsToStartOnCooldown();
				if ( cooldownOdds > 0 
					&& rng.Next( 0, 100 ) < cooldownOdds )
				{
					// Count - 1 is the block appended just above, written at the action's own
					// position.
					evaluationBlockCooldowns[ evaluationBlockCooldowns.Count - 1 ][ i ] = actions[ i ].GetCooldown();
				}
			}
		}

		/// <summary>
		/// Checks the block index first, then the action index, asserting and leaving all state
		/// unchanged if either is missing.
		/// </summary>
		public void SetActionCooldown( int evaluationBlockIndex, int actionIndex, int value )
		{
			bool blockIndexExists = IEnumerableUtility.HasIndex( evaluationBlockCooldowns, evaluationBlockIndex );
			Log.Assert( LogGroups.GameData, blockIndexExists, $"Could not set AI action cooldown. Evaluation block index for AI entity {entityHandle} did not exist - index: {evaluationBlockIndex}" );

			if( blockIndexExists )
			{
				bool actionIndexExists = evaluationBlockCooldowns[ evaluationBlockIndex ].HasIndex( actionIndex );
				Log.Assert( LogGroups.GameData, actionIndexExists, $"Could not set AI action cooldown. Action index for evaluation block: {evaluationBlockIndex} for AI entity {entityHandle} did not exist - index: {actionIndex}" );

				if( actionIndexExists )
				{
					evaluationBlockCooldowns[ evaluationBlockIndex ][ actionIndex ] = value;
				}
			}
		}

		/// <summary>
		/// Both indices are checked before the read, so out-of-range values return false with value
		/// 0 instead of throwing.
		/// </summary>
		public bool TryGetActionCooldown( int evaluationBlockIndex, int actionIndex, out int value )
		{
			bool isValid = false;
			value = 0;
			if( IEnumerableUtility.HasIndex( evaluationBlockCooldowns, evaluationBlockIndex ) && evaluationBlockCooldowns[ evaluationBlockIndex ].HasIndex( actionIndex ) )
			{
				value = evaluationBlockCooldowns[ evaluationBlockIndex ][ actionIndex ];
				isValid = true;
			}
			return isValid;
		}
	}

	// Flatbuffer related types

	public partial class AIActionCooldownState
	{
		/// <summary>
		/// Table with two fields: slot 0 is the entity handle stored inline as a struct, and slot 1
		/// is the vector of block tables.
		/// </summary>
		public struct FbAIActionCooldownState : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbAIActionCooldownState GetRootAsFbAIActionCooldownState(ByteBuffer _bb) { return GetRootAsFbAIActionCooldownState(_bb, new FbAIActionCooldownState()); }
			public static FbAIActionCooldownState GetRootAsFbAIActionCooldownState(ByteBuffer _bb, FbAIActionCooldownState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
			public FbAIActionCooldownState __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

			/// <summary>
			/// The struct sits inside the table, so the accessor adds the field offset to the table
			/// position with no indirection; it returns null when the field is absent.
			/// </summary>
			public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
			public AIEvaluationBlockCooldownState.FbAIEvaluationBlockCooldownState? EvaluationBlockCooldowns(int j) { int o = __p.__offset(6); return o != 0 ? (AIEvaluationBlockCooldownState.FbAIEvaluationBlockCooldownState?)(new AIEvaluationBlockCooldownState.FbAIEvaluationBlockCooldownState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
			public int EvaluationBlockCooldownsLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }

			public static Offset<AIActionCooldownState.FbAIActionCooldownState> CreateFbAIActionCooldownState(FlatBufferBuilder builder,
				IFlatBufferContext context,
				EntityHandle entityHandle = default(EntityHandle),
				VectorOffset evaluationBlockCooldownsOffset = default(VectorOffset))
			{
				builder.StartTable(2);
				AddEvaluationBlockCooldowns(builder, evaluationBlockCooldownsOffset);
				AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
				return EndFbAIActionCooldownState(builder);
			}

			public static void StartFbAIActionCooldownState(FlatBufferBuilder builder) { builder.StartTable(2); }
			public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
			public static void AddEvaluationBlockCooldowns(FlatBufferBuilder builder, VectorOffset evaluationBlockCooldownsOffset) { builder.AddOffset(1, evaluationBlockCooldownsOffset.Value, 0); }
			/// <summary>
			/// Adds offsets in reverse so block 0 ends up first in the finished vector.
			/// </summary>
			public static VectorOffset CreateEvaluationBlockCooldownsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<AIEvaluationBlockCooldownState.FbAIEvaluationBlockCooldownState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			public static VectorOffset CreateEvaluationBlockCooldownsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<AIEvaluationBlockCooldownState.FbAIEvaluationBlockCooldownState>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartEvaluationBlockCooldownsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static Offset<AIActionCooldownState.FbAIActionCooldownState> EndFbAIActionCooldownState(FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new Offset<AIActionCooldownState.FbAIActionCooldownState>(o);
			}

			public AIActionCooldownState UnPack()
			{
				var _o = new AIActionCooldownState();
				return UnPackTo(_o);
			}

			public AIActionCooldownState UnPackTo(AIActionCooldownState _o)
			{
				// A missing handle field unpacks as default(EntityHandle). The block list is
				// replaced, not appended to, and absent block tables become null entries.
				_o.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : default(EntityHandle);
				_o.evaluationBlockCooldowns = new List<AIEvaluationBlockCooldownState>();
				for (var _j = 0; _j < this.EvaluationBlockCooldownsLength; ++_j) { _o.evaluationBlockCooldowns.Add(this.EvaluationBlockCooldowns(_j).HasValue ? this.EvaluationBlockCooldowns(_j).Value.UnPack() : null); }
				return _o;
			}

			/// <summary>
			/// Packs every block before the parent table starts so their offsets already exist. A
			/// null block list leaves the field absent, which unpacks as an empty list.
			/// </summary>
			public static Offset<AIActionCooldownState.FbAIActionCooldownState> Pack(FlatBufferBuilder builder, AIActionCooldownState _o , IFlatBufferContext context)
			{
				if (_o == null) return default(Offset<AIActionCooldownState.FbAIActionCooldownState>);
				var _evaluationBlockCooldowns = default(VectorOffset);
				if (_o.evaluationBlockCooldowns != null)
				{
					var __evaluationBlockCooldowns = new Offset<AIEvaluationBlockCooldownState.FbAIEvaluationBlockCooldownState>[_o.evaluationBlockCooldowns.Count];
					for (var _j = 0; _j < __evaluationBlockCooldowns.Length; ++_j) { __evaluationBlockCooldowns[_j] = AIEvaluationBlockCooldownState.FbAIEvaluationBlockCooldownState.Pack(builder, _o.evaluationBlockCooldowns[_j], context); }
					_evaluationBlockCooldowns = CreateEvaluationBlockCooldownsVector(builder, context, __evaluationBlockCooldowns);
				}
				return CreateFbAIActionCooldownState(
					builder,
					context,
					_o.entityHandle,
					_evaluationBlockCooldowns);
			}
		}
	}
}

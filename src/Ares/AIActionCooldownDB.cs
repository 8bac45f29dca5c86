/*
 * Keeps one AI action cooldown record per registered entity in a flat list keyed by EntityHandle,
 * and serializes that list with FlatBuffers. An entity must be registered before
 * AddEvaluationBlock, SetCooldown, ClearCooldowns or TryGetCooldown can find it. Otherwise the
 * first three assert and do nothing, and TryGetCooldown returns false. Each lookup goes through
 * FindCooldownEntry, and the per-entity work is passed on to the matching AIActionCooldownState.
 */
using FlatBuffers;
using LansaLix.Ares.SharedSOs;
using System.Collections.Generic;

namespace LansaLix.Ares
{
	public partial class AIActionCooldownDB : IWorldStateSystem , IWorldStateSystemReadonly , IVerifyHash , AIActionCooldownDB.IReadonly
	{
		public	interface	IReadonly
		{ 
			bool													GetHasEntity( EntityHandle entHandle );
			bool													TryGetCooldown( EntityHandle entHandle , int evaluationBlockIndex, int actionIndex , out int value );
		}

		/// <summary>
		/// One entry per registered entity, in registration order; that order is what GetVerifyHash
		/// and Pack walk.
		/// </summary>
		private List<AIActionCooldownState> cooldownStates = new List<AIActionCooldownState>();

		public AIActionCooldownDB()
		{
		}
		

		/// <summary>
		/// Hands the entity list to CoreUtilShared.CopyTo and returns the same target so calls can
		/// be chained.
		/// </summary>
		public AIActionCooldownDB CopyTo( AIActionCooldownDB copyTo )
		{
			CoreUtilShared.CopyTo( cooldownStates , copyTo.cooldownStates );
			return copyTo;
		}

		/// <summary>
		/// Folds each entity entry into the running hash in list order via AdvanceList and returns
		/// the updated value.
		/// </summary>
		public int GetVerifyHash( VerifyHash hash )
		{
			hash.AdvanceList( cooldownStates );
			return hash.hash;
		}

		/// <summary>
		/// A new entry has no evaluation blocks, so AddEvaluationBlock must run before cooldowns
		/// can be set or read for it. A duplicate handle trips the assert, but the entry is still
		/// appended if execution continues past it.
		/// </summary>
		public void RegisterEntity( EntityHandle entHandle )
		{
			Log.Assert( LogGroups.Gameplay, !GetHasEntity( entHandle ) , "" );

			var detrEff = new AIActionCooldownState();
			detrEff.SetEntityHandle( entHandle );
			cooldownStates.Add( detrEff );
		}

		/// <summary>
		/// Returning right after Remove keeps the foreach from advancing over the list it just
		/// changed. Only the first matching entry goes, and an unknown handle is ignored.
		/// </summary>
		public void UnregisterEntity( EntityHandle entHandle )
		{
			foreach ( AIActionCooldownState cooldownDecrement in cooldownStates )
			{
				if ( cooldownDecrement.GetEntityHandle() == entHandle )
				{
					cooldownStates.Remove( cooldownDecrement ); 
					return;
				}
			}
		}

		public bool GetHasEntity( EntityHandle entHandle )
		{
			return FindCooldownEntry( entHandle , out _ );
		}

		/// <summary>
		/// The new block's index is the number of blocks the entity already had; for example, the
		/// third call after registration creates block 2, which SetCooldown and TryGetCooldown then
		/// use.
		/// </summary>
		public void AddEvaluationBlock( EntityHandle entHandle, IReadOnlyList<AIActionDataWrapper> actions, RNG rng )
		{
			bool entHandleExists = FindCooldownEntry( entHandle, out AIActionCooldownState state );
			Log.Assert( LogGroups.GameData, entHandleExists, $"Could not set AI action cooldown. AI entity {entHandle} is not registered for cooldown tracking" );

			if( entHandleExists )
			{
				state.AddEvaluationBlock( actions, rng );
			}
		}

		/// <summary>
		/// A missing entity, block or action gives false with value 0, so a 0 on its own does not
		/// tell a ready action from a missing one.
		/// </summary>
		public bool TryGetCooldown( EntityHandle entHandle, int evaluationBlockIndex, int actionIndex, out int value )
		{
			bool isValid = false;
			value = 0;
			if( FindCooldownEntry( entHandle, out AIActionCooldownState state ) && state.TryGetActionCooldown( evaluationBlockIndex, actionIndex, out value ) )
			{
				isValid = true;
			}
			return isValid;
		}

		/// <summary>
		/// Drops the entity's blocks rather than zeroing them, so block indices restart at 0 with
		/// the next AddEvaluationBlock.
		/// </summary>
		public void ClearCooldowns( EntityHandle entityHandle )
		{
			bool entHandleExists = FindCooldownEntry( entityHandle, out AIActionCooldownState state );
			Log.Assert( LogGroups.GameData, entHandleExists, $"Could not clear cooldowns. AI entity {entityHandle} is not registered for cooldown tracking" );

			if( entHandleExists )
			{
				state.ClearCooldowns();
			}
		}

		public void SetCooldown( EntityHandle entHandle, int evaluationBlockIndex , int actionIndex, int value )
		{
			bool entHandleExists = FindCooldownEntry( entHandle, out AIActionCooldownState state );
			Log.Assert( LogGroups.GameData, entHandleExists, $"Could not set AI action cooldown. AI entity {entHandle} is not registered for cooldown tracking" );

			if( entHandleExists )
			{
				state.SetActionCooldown( evaluationBlockIndex , actionIndex, value );
			}
		}

		/// <summary>
		/// The loop does not stop at a match, so if a handle were listed twice the later entry
		/// would be returned. Cost grows linearly with the number of entities.
		/// </summary>
		private bool FindCooldownEntry( EntityHandle entHandle , out AIActionCooldownState value )
		{
			bool isValid = false;
			value = null;
			foreach ( AIActionCooldownState state in cooldownStates )
			{
				if ( state.GetEntityHandle() == entHandle )
				{
					value = state;
					isValid = true;
				}
			}
			return isValid;
		}
	}
		
	// Flatbuffer related types
	
	public partial class AIActionCooldownDB
	{
		public struct FbAIActionCooldownDB : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbAIActionCooldownDB GetRootAsFbAIActionCooldownDB(ByteBuffer _bb) { return GetRootAsFbAIActionCooldownDB(_bb, new FbAIActionCooldownDB()); }
			public static FbAIActionCooldownDB GetRootAsFbAIActionCooldownDB(ByteBuffer _bb, FbAIActionCooldownDB obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
			public FbAIActionCooldownDB __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

			/// <summary>
			/// Elements are 4-byte offsets to child tables, hence j * 4 and __indirect; an absent
			/// field yields null here and a length of 0.
			/// </summary>
			public AIActionCooldownState.FbAIActionCooldownState? CooldownStates(int j) { int o = __p.__offset(4); return o != 0 ? (AIActionCooldownState.FbAIActionCooldownState?)(new AIActionCooldownState.FbAIActionCooldownState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
			public int CooldownStatesLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

			public static Offset<AIActionCooldownDB.FbAIActionCooldownDB> CreateFbAIActionCooldownDB(FlatBufferBuilder builder,
				IFlatBufferContext context,
				VectorOffset cooldownStatesOffset = default(VectorOffset))
			{
				builder.StartTable(1);
				AddCooldownStates(builder, cooldownStatesOffset);
				return EndFbAIActionCooldownDB(builder);
			}

			public static void StartFbAIActionCooldownDB(FlatBufferBuilder builder) { builder.StartTable(1); }
			public static void AddCooldownStates(FlatBufferBuilder builder, VectorOffset cooldownStatesOffset) { builder.AddOffset(0, cooldownStatesOffset.Value, 0); }
			/// <summary>
			/// Offsets are added last to first because the builder writes back to front, leaving
			/// element 0 first in the finished vector.
			/// </summary>
			public static VectorOffset CreateCooldownStatesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<AIActionCooldownState.FbAIActionCooldownState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			public static VectorOffset CreateCooldownStatesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<AIActionCooldownState.FbAIActionCooldownState>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartCooldownStatesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static Offset<AIActionCooldownDB.FbAIActionCooldownDB> EndFbAIActionCooldownDB(FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new Offset<AIActionCooldownDB.FbAIActionCooldownDB>(o);
			}

			public AIActionCooldownDB UnPack()
			{
				var _o = new AIActionCooldownDB();
				return UnPackTo(_o);
			}

			/// <summary>
			/// Replaces the target's list instead of appending to it, and absent elements become
			/// null entries.
			/// </summary>
			public AIActionCooldownDB UnPackTo(AIActionCooldownDB _o)
			{
				_o.cooldownStates = new List<AIActionCooldownState>();
				for (var _j = 0; _j < this.CooldownStatesLength; ++_j) { _o.cooldownStates.Add(this.CooldownStates(_j).HasValue ? this.CooldownStates(_j).Value.UnPack() : null); }
				return _o;
			}

			/// <summary>
			/// Child tables and the vector are built before the parent table starts, since
			/// FlatBuffers cannot nest table construction. A null list leaves the field absent,
			/// which unpacks as an empty list.
			/// </summary>
			public static Offset<AIActionCooldownDB.FbAIActionCooldownDB> Pack(FlatBufferBuilder builder, AIActionCooldownDB _o , IFlatBufferContext context)
			{
				if (_o == null) return default(Offset<AIActionCooldownDB.FbAIActionCooldownDB>);
				var _cooldownStates = default(VectorOffset);
				if (_o.cooldownStates != null)
				{
					var __cooldownStates = new Offset<AIActionCooldownState.FbAIActionCooldownState>[_o.cooldownStates.Count];
					for (var _j = 0; _j < __cooldownStates.Length; ++_j) { __cooldownStates[_j] = AIActionCooldownState.FbAIActionCooldownState.Pack(builder, _o.cooldownStates[_j], context); }
					_cooldownStates = CreateCooldownStatesVector(builder, context, __cooldownStates);
				}
				return CreateFbAIActionCooldownDB(
					builder,
					context,
					_cooldownStates);
			}
		}
	}
}

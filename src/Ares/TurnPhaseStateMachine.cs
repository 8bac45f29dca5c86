using System;
using FlatBuffers;

namespace LansaLix.Ares
{
	/// <summary>
	/// The turn clock of one combat zone: the current phase and the turn index. Phases advance in
	/// the order of TurnPhase: from INITIAL to StartEnemyTurn, through the enemy and player phases
	/// to BoardEffects, then back to StartEnemyTurn with the turn index one higher. The first turn
	/// is 0. FINAL is never reached by advancing, only set when the combat is over.
	/// </summary>
	public class TurnPhaseStateMachine : IVerifyHash, ICopyTo<TurnPhaseStateMachine>, TurnPhaseStateMachine.IReadonly
	{
		TurnPhase currentTurnPhase = TurnPhase.INITIAL;
		int currentTurn;

		public TurnPhaseStateMachine CopyTo(TurnPhaseStateMachine copyTo)
		{
			copyTo.currentTurnPhase = currentTurnPhase;
			copyTo.currentTurn = currentTurn;
			return copyTo;
		}

		public int GetVerifyHash(VerifyHash hash)
		{
			hash.Advance((int)currentTurnPhase);
			hash.Advance(currentTurn);
			return hash.hash;
		}

		public TurnPhase GetCurrentTurnPhase()
		{
			return currentTurnPhase;
		}

		public int GetCurrentTurn()
		{
			return currentTurn;
		}

		/// <summary>
		/// Moves to the next phase and reports it with the turn index it belongs to. A finished
		/// combat stays at FINAL.
		/// </summary>
		public void AdvanceTurnPhase(out TurnPhase newTurnPhase, out int turnIndex)
		{
			switch (currentTurnPhase)
			{
				case TurnPhase.FINAL:
					break;
				case TurnPhase.BoardEffects:
					currentTurnPhase = TurnPhase.StartEnemyTurn;
					currentTurn++;
					break;
				default:
					currentTurnPhase = (TurnPhase)((int)currentTurnPhase + 1);
					break;
			}

			newTurnPhase = currentTurnPhase;
			turnIndex = currentTurn;
		}

		public void SetState(TurnPhase setTurnPhase, int setTurn)
		{
			currentTurnPhase = setTurnPhase;
			currentTurn = setTurn;
		}

		/// <summary>
		/// Back to INITIAL on turn 0, as for a combat that hasn't started.
		/// </summary>
		public void ResetTurnPhase()
		{
			SetState(TurnPhase.INITIAL, 0);
		}

		public override string ToString()
		{
			return $"({nameof(TurnPhaseStateMachine)}:{currentTurnPhase} turn {currentTurn})";
		}

		// Interfaces //
		public interface IReadonly
		{
			TurnPhase GetCurrentTurnPhase();
			int GetCurrentTurn();
		}

		public struct FbTurnPhaseStateMachine : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbTurnPhaseStateMachine GetRootAsFbTurnPhaseStateMachine(ByteBuffer _bb) { return GetRootAsFbTurnPhaseStateMachine(_bb, new FbTurnPhaseStateMachine()); }
			public static FbTurnPhaseStateMachine GetRootAsFbTurnPhaseStateMachine(ByteBuffer _bb, FbTurnPhaseStateMachine obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
			public FbTurnPhaseStateMachine __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

			public TurnPhase CurrentTurnPhase { get { int o = __p.__offset(4); return o != 0 ? (TurnPhase)__p.bb.Get(o + __p.bb_pos) : TurnPhase.INITIAL; } }
			public int CurrentTurn { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }

			public static Offset<FbTurnPhaseStateMachine> CreateFbTurnPhaseStateMachine(FlatBufferBuilder builder, IFlatBufferContext context,
				TurnPhase currentTurnPhase = TurnPhase.INITIAL,
				int currentTurn = 0)
			{
				builder.StartTable(2);
				AddCurrentTurn(builder, currentTurn);
				AddCurrentTurnPhase(builder, currentTurnPhase);
				return EndFbTurnPhaseStateMachine(builder);
			}

			public static void StartFbTurnPhaseStateMachine(FlatBufferBuilder builder) { builder.StartTable(2); }
			public static void AddCurrentTurnPhase(FlatBufferBuilder builder, TurnPhase currentTurnPhase) { builder.AddByte(0, (byte)currentTurnPhase, 0); }
			public static void AddCurrentTurn(FlatBufferBuilder builder, int currentTurn) { builder.AddInt(1, currentTurn, 0); }
			public static Offset<FbTurnPhaseStateMachine> EndFbTurnPhaseStateMachine(FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new Offset<FbTurnPhaseStateMachine>(o);
			}

			public TurnPhaseStateMachine UnPack()
			{
				var _o = new TurnPhaseStateMachine();
				return UnPackTo(_o);
			}
			public TurnPhaseStateMachine UnPackTo(TurnPhaseStateMachine _o)
			{
				_o.currentTurnPhase = this.CurrentTurnPhase;
				_o.currentTurn = this.CurrentTurn;
				return _o;
			}
			public static Offset<FbTurnPhaseStateMachine> Pack(FlatBufferBuilder builder, TurnPhaseStateMachine _o, IFlatBufferContext context)
			{
				if (_o == null) return default(Offset<FbTurnPhaseStateMachine>);
				return CreateFbTurnPhaseStateMachine(builder, context,
					_o.currentTurnPhase,
					_o.currentTurn);
			}
		}
	}
}

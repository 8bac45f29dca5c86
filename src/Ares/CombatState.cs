/*
 * Wraps a single turn-phase state machine, and every operation passes through to it. CopyTo fills
 * the target's machine, the hash advances with it, and the Fb struct stores it as one nested
 * table. Writers use the public field; readers use the IReadonly getter, which returns the same
 * instance, not a copy.
 */
using System;
using FlatBuffers;

namespace LansaLix.Ares
{
	/// <summary>
	/// The running state of one combat zone's fight. Combat engine code drives the turn clock
	/// through the public field; readers get it through IReadonly.
	/// </summary>
	public class CombatState : IVerifyHash, ICopyTo<CombatState>, CombatState.IReadonly
	{
		/// <summary>
		/// UnPackTo replaces this instance, so a reference taken before unpacking no longer follows
		/// the state afterwards.
		/// </summary>
		public TurnPhaseStateMachine turnPhaseStateMachine = new TurnPhaseStateMachine();

		public CombatState()
		{
		}

		public CombatState CopyTo(CombatState copyTo)
		{
			// The target keeps its own machine instance, so later turns on one state don't move
			// the other.
			turnPhaseStateMachine.CopyTo(copyTo.turnPhaseStateMachine);
			return copyTo;
		}

		public int GetVerifyHash(VerifyHash hash)
		{
			// The machine adds its own contribution to the running hash, so anything that changes
			// that contribution changes this state's hash as well.
			hash.Advance(turnPhaseStateMachine);
			return hash.hash;
		}

		public TurnPhaseStateMachine.IReadonly GetTurnPhaseStateMachineRo()
		{
			// Returned by reference, so readers see every later change made through the public
			// field.
			return turnPhaseStateMachine;
		}

		// Interfaces //
		public interface IReadonly
		{
			TurnPhaseStateMachine.IReadonly GetTurnPhaseStateMachineRo();
		}

		public struct FbCombatState : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbCombatState GetRootAsFbCombatState(ByteBuffer _bb) { return GetRootAsFbCombatState(_bb, new FbCombatState()); }
			/// <summary>
			/// Root read: the int at Position is the table's offset counted from Position.
			/// </summary>
			public static FbCombatState GetRootAsFbCombatState(ByteBuffer _bb, FbCombatState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
			public FbCombatState __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

			/// <summary>
			/// A nested table is stored by offset, so __indirect turns the slot's relative offset
			/// into the table's absolute position before the view is assigned.
			/// </summary>
			public LansaLix.Ares.TurnPhaseStateMachine.FbTurnPhaseStateMachine? TurnPhaseStateMachine { get { int o = __p.__offset(4); return o != 0 ? (LansaLix.Ares.TurnPhaseStateMachine.FbTurnPhaseStateMachine?)(new LansaLix.Ares.TurnPhaseStateMachine.FbTurnPhaseStateMachine()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }

			public static Offset<FbCombatState> CreateFbCombatState(FlatBufferBuilder builder, IFlatBufferContext context,
				Offset<LansaLix.Ares.TurnPhaseStateMachine.FbTurnPhaseStateMachine> turnPhaseStateMachineOffset = default(Offset<LansaLix.Ares.TurnPhaseStateMachine.FbTurnPhaseStateMachine>))
			{
				builder.StartTable(1);
				AddTurnPhaseStateMachine(builder, turnPhaseStateMachineOffset);
				return EndFbCombatState(builder);
			}

			public static void StartFbCombatState(FlatBufferBuilder builder) { builder.StartTable(1); }
			/// <summary>
			/// Offset 0 equals the default and is skipped, so the field reads back as missing and
			/// UnPackTo builds a fresh machine.
			/// </summary>
			public static void AddTurnPhaseStateMachine(FlatBufferBuilder builder, Offset<LansaLix.Ares.TurnPhaseStateMachine.FbTurnPhaseStateMachine> turnPhaseStateMachineOffset) { builder.AddOffset(0, turnPhaseStateMachineOffset.Value, 0); }
			public static Offset<FbCombatState> EndFbCombatState(FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new Offset<FbCombatState>(o);
			}

			public CombatState UnPack()
			{
				var _o = new CombatState();
				return UnPackTo(_o);
			}
			/// <summary>
			/// A missing clock unpacks to a new one at INITIAL, never to null, since combat code
			/// reads the field without a check.
			/// </summary>
			public CombatState UnPackTo(CombatState _o)
			{
				_o.turnPhaseStateMachine = this.TurnPhaseStateMachine.HasValue ? this.TurnPhaseStateMachine.Value.UnPack() : new LansaLix.Ares.TurnPhaseStateMachine();
				return _o;
			}
			public static Offset<FbCombatState> Pack(FlatBufferBuilder builder, CombatState _o, IFlatBufferContext context)
			{
				// A null state packs to offset 0, the same as an absent field in a parent table.
				if (_o == null) return default(Offset<FbCombatState>);
				// The nested table is built before this one opens.
				var _turnPhaseStateMachine = LansaLix.Ares.TurnPhaseStateMachine.FbTurnPhaseStateMachine.Pack(builder, _o.turnPhaseStateMachine, context);
				return CreateFbCombatState(builder, context, _turnPhaseStateMachine);
			}
		}
	}
}

/*
 * Holds the settings for a direct-attack AI intent (ability id, target filters, distance limits
 * and movement flags) and moves them between this mutable class and a FlatBuffers table. Values
 * arrive through the full constructor, the setters, CopyTo or
 * FbAIActionDirectAttackIntentState.UnPackTo. Pack and CreateFbAIActionDirectAttackIntentState
 * write them into a FlatBufferBuilder. GetVerifyHash folds every field into a VerifyHash so two
 * instances can be compared. The nested IReadonly interface declares getters only, so callers can
 * hand the state around without exposing the setters.
 */
using FlatBuffers;
using System;
using System.Linq;
using FixedPointy;

namespace LansaLix.Ares {
	/// <summary>
	/// AI action used to move the closet enemy unit within a certain distance to this unit. 
	/// Randomly picks a target to within a certain distance and ability to target if no specific 
	/// action is given.
	/// </summary>
	public class AIActionDirectAttackIntentState : IVerifyHash, ICopyTo<AIActionDirectAttackIntentState>, AIActionDirectAttackIntentState.IReadonly {
		/// <summary>
		/// Starts as None. It is written to the buffer and to the hash as a single byte, so its
		/// underlying values must fit in 0–255 to round-trip.
		/// </summary>
		private AIActionIntentType actionIntent = AIActionIntentType.None;
		public AIActionIntentType ActionIntent => actionIntent;

		/// <summary>
		/// Ability Data dictating what the attack does. If not set will use the unit's default attack.
		/// </summary>
		private string abilityDataId = string.Empty;
		/// <summary>
		/// Starts as an empty string, not null. Pack writes any non-null value, including the empty
		/// string. A null value, for example after unpacking a buffer without this field, is left
		/// out of the table.
		/// </summary>
		public string AbilityDataId => abilityDataId;

		/// <summary>
		/// CONSTRAINT - The type of unit allowed to be targeted for this ability.
		/// </summary>
		private TeamAlignment targetUnitTeamFilter = TeamAlignment.None;
		public TeamAlignment TargetUnitTeamFilter => targetUnitTeamFilter;

		/// <summary>
		/// CONSTRAINT - The Target mode that is allowed for the target to have
		/// </summary>
		private TargetFilterMode targetUnitPositionFilter = TargetFilterMode.None;
		public TargetFilterMode TargetUnitPositionFilter => targetUnitPositionFilter;

		/// <summary>
		/// CONSTRAINT - Once ability is in range the unit will not move if they cannot reach target
		/// </summary>
		private bool abilityMustReachTarget = false;
		public bool AbilityMustReachTarget => abilityMustReachTarget;

		/// <summary>
		/// CONSTRAINT - Will play the ability even if the targets aren't in range
		/// </summary>
		private bool playAnimationIfNoTargetsHit = false;
		public bool PlayAnimationIfNoTargetsHit => playAnimationIfNoTargetsHit;

		/// <summary>
		/// CONSTRAINT - The unit will try to use ability to make the target in the attack associated in relative center till it's this far away
		/// </summary>
		private Fix maxAbilityDistance = Fix.Zero;
		public Fix MaxAbilityDistance => maxAbilityDistance;

		/// <summary>
		/// CONSTRAINT - If the unit doens't have to move, they can use the ability if target is this close
		/// </summary>
		private Fix maxAbilityDistanceWithoutMoving = Fix.Zero;
		public Fix MaxAbilityDistanceWithoutMoving => maxAbilityDistanceWithoutMoving;

		/// <summary>
		/// CONSTRAINT - If the unit does move, they will try to aim for this far away. Otherwise they will move as close as possible
		/// </summary>
		private Fix preferredDistanceFromTarget = Fix.Zero;
		public Fix PreferredDistanceFromTarget => preferredDistanceFromTarget;

		/// <summary>
		/// CONSTRAINT - If ability must reach target is true, this will alter the restriction to allow the target to be int his far out
		/// </summary>
		private Fix optionalAttackMoveDistanceCap = Fix.Zero;
		public Fix OptionalAttackMoveDistanceCap => optionalAttackMoveDistanceCap;

		/// <summary>
		/// CONSTRAINT - True if unit is allowed to move from location
		/// </summary>
		private bool canMoveToReachTarget = true;
		/// <summary>
		/// Unlike the other flags, this one starts true here. The FlatBuffers reader returns false
		/// when the field is absent, so a buffer that omits it unpacks to false.
		/// </summary>
		public bool CanMoveToReachTarget => canMoveToReachTarget;

		/// <summary>
		/// CONSTRAINT - True if unit should force aim at attacker when an ally is killed (prioritize retaliation over wild behaviors)
		/// NOTE: Should respect most constraints to attacker, such as max ability range and unit must reach targets.
		/// </summary>
		private bool aimAtAttackerOnAllyKilled = false;
		public bool AimAtAttackerOnAllyKilled => aimAtAttackerOnAllyKilled;

		/// <summary>
		/// Leaves every field at its initializer. UnPack relies on this before overwriting all
		/// fields from the buffer.
		/// </summary>
		public AIActionDirectAttackIntentState() { }
		/// <summary>
		/// Assigns all twelve fields as given, with no range or null checks, so a null
		/// abilityDataId or a negative distance is stored unchanged.
		/// </summary>
		public AIActionDirectAttackIntentState(AIActionIntentType actionIntent, string abilityDataId, TeamAlignment targetUnitTeamFilter, TargetFilterMode targetUnitPositionFilter, bool abilityMustReachTarget, bool playAnimationIfNoTargetsHit, Fix maxAbilityDistance, Fix maxAbilityDistanceWithoutMoving, Fix preferredDistanceFromTarget, Fix optionalAttackMoveDistanceCap, bool canMoveToReachTarget, bool aimAtAttackerOnAllyKilled) {
			this.actionIntent = actionIntent;
			this.abilityDataId = abilityDataId;
			this.targetUnitTeamFilter = targetUnitTeamFilter;
			this.targetUnitPositionFilter = targetUnitPositionFilter;
			this.abilityMustReachTarget = abilityMustReachTarget;
			this.playAnimationIfNoTargetsHit = playAnimationIfNoTargetsHit;
			this.maxAbilityDistance = maxAbilityDistance;
			this.maxAbilityDistanceWithoutMoving = maxAbilityDistanceWithoutMoving;
			this.preferredDistanceFromTarget = preferredDistanceFromTarget;
			this.optionalAttackMoveDistanceCap = optionalAttackMoveDistanceCap;
			this.canMoveToReachTarget = canMoveToReachTarget;
			this.aimAtAttackerOnAllyKilled = aimAtAttackerOnAllyKilled;
		}

		/// <summary>
		/// Overwrites every field of copyTo and returns that same instance, so calls can be
		/// chained. The string is shared by reference, but strings are immutable, so neither object
		/// can alter the other's id. A null copyTo throws NullReferenceException.
		/// </summary>
		public AIActionDirectAttackIntentState CopyTo(AIActionDirectAttackIntentState copyTo) {
			copyTo.actionIntent = this.actionIntent;
			copyTo.abilityDataId = this.abilityDataId;
			copyTo.targetUnitTeamFilter = this.targetUnitTeamFilter;
			copyTo.targetUnitPositionFilter = this.targetUnitPositionFilter;
			copyTo.abilityMustReachTarget = this.abilityMustReachTarget;
			copyTo.playAnimationIfNoTargetsHit = this.playAnimationIfNoTargetsHit;
			copyTo.maxAbilityDistance = this.maxAbilityDistance;
			copyTo.maxAbilityDistanceWithoutMoving = this.maxAbilityDistanceWithoutMoving;
			copyTo.preferredDistanceFromTarget = this.preferredDistanceFromTarget;
			copyTo.optionalAttackMoveDistanceCap = this.optionalAttackMoveDistanceCap;
			copyTo.canMoveToReachTarget = this.canMoveToReachTarget;
			copyTo.aimAtAttackerOnAllyKilled = this.aimAtAttackerOnAllyKilled;
			return copyTo;
		}

		/// <summary>
		/// Each Advance call mixes one value into the running hash, so the order of these calls and
		/// each cast are part of the result. Reordering them, or changing a byte cast to an int,
		/// gives a different hash for the same state. Booleans contribute 1 or 0. The value
		/// returned is the hash object's state after all twelve calls, and that object stays
		/// advanced for the caller.
		/// </summary>
		public int GetVerifyHash(VerifyHash hash) {
			hash.Advance((byte)this.actionIntent);
			hash.Advance(this.abilityDataId);
			hash.Advance((byte)this.targetUnitTeamFilter);
			hash.Advance((int)this.targetUnitPositionFilter);
			hash.Advance(this.abilityMustReachTarget ? 1 : 0);
			hash.Advance(this.playAnimationIfNoTargetsHit ? 1 : 0);
			hash.Advance(this.maxAbilityDistance);
			hash.Advance(this.maxAbilityDistanceWithoutMoving);
			hash.Advance(this.preferredDistanceFromTarget);
			hash.Advance(this.optionalAttackMoveDistanceCap);
			hash.Advance(this.canMoveToReachTarget ? 1 : 0);
			hash.Advance(this.aimAtAttackerOnAllyKilled ? 1 : 0);
			return hash.hash;
		}

		/// <summary>
		/// The setters assign directly with no validation, so out-of-range enum values or negative
		/// distances are kept as passed.
		/// </summary>
		public void SetActionIntent(AIActionIntentType actionIntent) => this.actionIntent = actionIntent;
		public void SetAbilityDataId(string abilityDataId) => this.abilityDataId = abilityDataId;
		public void SetTargetUnitTeamFilter(TeamAlignment targetUnitTeamFilter) => this.targetUnitTeamFilter = targetUnitTeamFilter;
		public void SetTargetUnitPositionFilter(TargetFilterMode targetUnitPositionFilter) => this.targetUnitPositionFilter = targetUnitPositionFilter;
		public void SetAbilityMustReachTarget(bool abilityMustReachTarget) => this.abilityMustReachTarget = abilityMustReachTarget;
		public void SetPlayAnimationIfNoTargetsHit(bool playAnimationIfNoTargetsHit) => this.playAnimationIfNoTargetsHit = playAnimationIfNoTargetsHit;
		public void SetMaxAbilityDistance(Fix maxAbilityDistance) => this.maxAbilityDistance = maxAbilityDistance;
		public void SetMaxAbilityDistanceWithoutMoving(Fix maxAbilityDistanceWithoutMoving) => this.maxAbilityDistanceWithoutMoving = maxAbilityDistanceWithoutMoving;
		public void SetPreferredDistanceFromTarget(Fix preferredDistanceFromTarget) => this.preferredDistanceFromTarget = preferredDistanceFromTarget;
		public void SetOptionalAttackMoveDistanceCap(Fix optionalAttackMoveDistanceCap) => this.optionalAttackMoveDistanceCap = optionalAttackMoveDistanceCap;
		public void SetCanMoveToReachTarget(bool canMoveToReachTarget) => this.canMoveToReachTarget = canMoveToReachTarget;

		/// <summary>
		/// A read-only view over a ByteBuffer. Each property access reads from the buffer at that
		/// moment; nothing is cached or copied out until UnPack.
		/// </summary>
		public struct FbAIActionDirectAttackIntentState : IFlatbufferObject {
			private Table __p;
			public ByteBuffer ByteBuffer => __p.bb;

			/// <summary>
			/// Only references the library's version-check method, so this code fails to build
			/// against a FlatBuffers runtime that lacks it.
			/// </summary>
			public static void ValidateVersion() => FlatBufferConstants.FLATBUFFERS_1_12_0();

			public static FbAIActionDirectAttackIntentState GetRootAsFbAIActionDirectAttackIntentState(ByteBuffer _bb) {
				return GetRootAsFbAIActionDirectAttackIntentState(_bb, new FbAIActionDirectAttackIntentState());
			}

			/// <summary>
			/// The int stored at the buffer's Position is the distance from Position to the root
			/// table. For example, with Position 0 and a stored value of 12, the table starts at
			/// byte 12.
			/// </summary>
			public static FbAIActionDirectAttackIntentState GetRootAsFbAIActionDirectAttackIntentState(ByteBuffer _bb, FbAIActionDirectAttackIntentState obj) {
				return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);
			}

			public void __init(int _i, ByteBuffer _bb) {
				__p = new Table(_i, _bb);
			}

			/// <summary>
			/// Because this is a struct, the caller must keep the returned copy, which holds the
			/// new Table.
			/// </summary>
			public FbAIActionDirectAttackIntentState __assign(int _i, ByteBuffer _bb) {
				__init(_i, _bb);
				return this;
			}

			public byte ActionIntent {
				get {
					// __offset looks up vtable slot n at byte offset 4 + 2n. Here slot 0 gives 4.
					// It returns 0 when the field was never written, and that yields the default
					// 0.
					int o = __p.__offset(4);
					return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0;
				}
			}

			public string AbilityDataId {
				get {
					int o = __p.__offset(6);
					// An absent field reads as null, not as the class's empty-string default.
					return o != 0 ? __p.__string(o + __p.bb_pos) : null;
				}
			}
			/// <summary>
			/// Returns the raw UTF-8 bytes without decoding them into a string, or null when the
			/// field is absent.
			/// </summary>
			public ArraySegment<byte>? GetAbilityDataIdBytes() => __p.__vector_as_arraysegment(6);
			public byte[] GetAbilityDataIdArray() => __p.__vector_as_array<byte>(6);

			public byte TargetUnitTeamFilter {
				get {
					int o = __p.__offset(8);
					return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0;
				}
			}

			/// <summary>
			/// Read as a single byte, although GetVerifyHash hashes this enum as an int. Values
			/// above 255 would not survive a pack and unpack.
			/// </summary>
			public byte TargetUnitPositionFilter {
				get {
					int o = __p.__offset(10);
					return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0;
				}
			}

			public bool AbilityMustReachTarget {
				get {
					int o = __p.__offset(12);
					// Any nonzero byte reads as true; an absent field reads as false.
					return o != 0 && __p.bb.Get(o + __p.bb_pos) != 0;
				}
			}

			public bool PlayAnimationIfNoTargetsHit {
				get {
					int o = __p.__offset(14);
					return o != 0 && __p.bb.Get(o + __p.bb_pos) != 0;
				}
			}

			public Fix.FbFix? MaxAbilityDistance => GetFix(16);
			public Fix.FbFix? MaxAbilityDistanceWithoutMoving => GetFix(18);
			public Fix.FbFix? PreferredDistanceFromTarget => GetFix(20);
			public Fix.FbFix? OptionalAttackMoveDistanceCap => GetFix(22);

			/// <summary>
			/// Fix values are stored inline as structs. This returns null when the slot is empty;
			/// otherwise it returns a view positioned at the struct's bytes inside the table.
			/// </summary>
			private Fix.FbFix? GetFix(int vtableOffset) {
				int o = __p.__offset(vtableOffset);
				if (o == 0) {
					return null;
				}
				return new Fix.FbFix().__assign(o + __p.bb_pos, __p.bb);
			}

			public bool CanMoveToReachTarget {
				get {
					// Slot 10, so the vtable offset is 4 + 2 × 10 = 24.
					int o = __p.__offset(24);
					return o != 0 && __p.bb.Get(o + __p.bb_pos) != 0;
				}
			}

			public bool AimAtAttackerOnAllyKilled {
				get {
					int o = __p.__offset(26);
					// Slot 11, the last one, so the vtable offset is 4 + 2 × 11 = 26, matching
					// StartTable(12).
					return o != 0 && __p.bb.Get(o + __p.bb_pos) != 0;
				}
			}

			/// <summary>
			/// The string offset must already exist before StartTable, because FlatBuffers cannot
			/// build another object while a table is open. That is why Pack creates it first. Each
			/// Fix struct is packed immediately before its Add call, as structs must be written
			/// inline. Fields go in largest first (structs, then the string offset, then single
			/// bytes), which keeps alignment padding small.
			/// </summary>
			public static Offset<FbAIActionDirectAttackIntentState> CreateFbAIActionDirectAttackIntentState(FlatBufferBuilder builder, IFlatBufferContext context, byte actionIntent = 0, StringOffset abilityDataIdOffset = default(StringOffset), byte targetUnitTeamFilter = 0, byte targetUnitPositionFilter = 0, bool abilityMustReachTarget = false, bool playAnimationIfNoTargetsHit = false, Fix maxAbilityDistance = default(Fix), Fix maxAbilityDistanceWithoutMoving = default(Fix), Fix preferredDistanceFromTarget = default(Fix), Fix optionalAttackMoveDistanceCap = default(Fix), bool canMoveToReachTarget = false, bool aimAtAttackerOnAllyKilled = false) {
				builder.StartTable(12);
				AddOptionalAttackMoveDistanceCap(builder, Fix.FbFix.Pack(builder, optionalAttackMoveDistanceCap, context));
				AddPreferredDistanceFromTarget(builder, Fix.FbFix.Pack(builder, preferredDistanceFromTarget, context));
				AddMaxAbilityDistanceWithoutMoving(builder, Fix.FbFix.Pack(builder, maxAbilityDistanceWithoutMoving, context));
				AddMaxAbilityDistance(builder, Fix.FbFix.Pack(builder, maxAbilityDistance, context));
				AddAbilityDataId(builder, abilityDataIdOffset);
				AddAimAtAttackerOnAllyKilled(builder, aimAtAttackerOnAllyKilled);
				AddCanMoveToReachTarget(builder, canMoveToReachTarget);
				AddPlayAnimationIfNoTargetsHit(builder, playAnimationIfNoTargetsHit);
				AddAbilityMustReachTarget(builder, abilityMustReachTarget);
				AddTargetUnitPositionFilter(builder, targetUnitPositionFilter);
				AddTargetUnitTeamFilter(builder, targetUnitTeamFilter);
				AddActionIntent(builder, actionIntent);
				return EndFbAIActionDirectAttackIntentState(builder);
			}

			/// <summary>
			/// Table with 12 slots. The slot numbers used in the Add methods below (0–11) must
			/// match the vtable offsets the getters read (4–26), or fields will be read from the
			/// wrong place.
			/// </summary>
			public static void StartFbAIActionDirectAttackIntentState(FlatBufferBuilder builder) => builder.StartTable(12);
			/// <summary>
			/// AddByte skips the write when the value equals the default 0, unless the builder
			/// forces defaults. The reader returns 0 for an absent field, so the value still
			/// round-trips.
			/// </summary>
			public static void AddActionIntent(FlatBufferBuilder builder, byte actionIntent) => builder.AddByte(0, actionIntent, 0);
			public static void AddAbilityDataId(FlatBufferBuilder builder, StringOffset abilityDataIdOffset) => builder.AddOffset(1, abilityDataIdOffset.Value, 0);
			public static void AddTargetUnitTeamFilter(FlatBufferBuilder builder, byte targetUnitTeamFilter) => builder.AddByte(2, targetUnitTeamFilter, 0);
			public static void AddTargetUnitPositionFilter(FlatBufferBuilder builder, byte targetUnitPositionFilter) => builder.AddByte(3, targetUnitPositionFilter, 0);
			public static void AddAbilityMustReachTarget(FlatBufferBuilder builder, bool abilityMustReachTarget) => builder.AddBool(4, abilityMustReachTarget, false);
			public static void AddPlayAnimationIfNoTargetsHit(FlatBufferBuilder builder, bool playAnimationIfNoTargetsHit) => builder.AddBool(5, playAnimationIfNoTargetsHit, false);
			/// <summary>
			/// Slot 6, read back by GetFix(16).
			/// </summary>
			public static void AddMaxAbilityDistance(FlatBufferBuilder builder, Offset<Fix.FbFix> maxAbilityDistanceOffset) => builder.AddStruct(6, maxAbilityDistanceOffset.Value, 0);
			public static void AddMaxAbilityDistanceWithoutMoving(FlatBufferBuilder builder, Offset<Fix.FbFix> maxAbilityDistanceWithoutMovingOffset) => builder.AddStruct(7, maxAbilityDistanceWithoutMovingOffset.Value, 0);
			public static void AddPreferredDistanceFromTarget(FlatBufferBuilder builder, Offset<Fix.FbFix> preferredDistanceFromTargetOffset) => builder.AddStruct(8, preferredDistanceFromTargetOffset.Value, 0);
			public static void AddOptionalAttackMoveDistanceCap(FlatBufferBuilder builder, Offset<Fix.FbFix> optionalAttackMoveDistanceCapOffset) => builder.AddStruct(9, optionalAttackMoveDistanceCapOffset.Value, 0);
			public static void AddCanMoveToReachTarget(FlatBufferBuilder builder, bool canMoveToReachTarget) => builder.AddBool(10, canMoveToReachTarget, false);
			public static void AddAimAtAttackerOnAllyKilled(FlatBufferBuilder builder, bool aimAtAttackerOnAllyKilled) => builder.AddBool(11, aimAtAttackerOnAllyKilled, false);

			/// <summary>
			/// Closes the table opened by Start or by CreateFbAIActionDirectAttackIntentState,
			/// writes its vtable and returns the table's offset.
			/// </summary>
			public static Offset<FbAIActionDirectAttackIntentState> EndFbAIActionDirectAttackIntentState(FlatBufferBuilder builder) {
				return new Offset<FbAIActionDirectAttackIntentState>(builder.EndTable());
			}

			public AIActionDirectAttackIntentState UnPack() {
				return UnPackTo(new AIActionDirectAttackIntentState());
			}

			public AIActionDirectAttackIntentState UnPackTo(AIActionDirectAttackIntentState _o) {
				// Enum values are cast straight from bytes with no check, so an unknown byte
				// becomes an undefined enum value rather than an error.
				_o.actionIntent = (AIActionIntentType)ActionIntent;
				_o.abilityDataId = AbilityDataId;
				_o.targetUnitTeamFilter = (TeamAlignment)TargetUnitTeamFilter;
				_o.targetUnitPositionFilter = (TargetFilterMode)TargetUnitPositionFilter;
				_o.abilityMustReachTarget = AbilityMustReachTarget;
				_o.playAnimationIfNoTargetsHit = PlayAnimationIfNoTargetsHit;
				// An absent Fix struct unpacks to default(Fix).
				_o.maxAbilityDistance = MaxAbilityDistance.HasValue ? MaxAbilityDistance.Value.UnPack() : default(Fix);
				_o.maxAbilityDistanceWithoutMoving = MaxAbilityDistanceWithoutMoving.HasValue ? MaxAbilityDistanceWithoutMoving.Value.UnPack() : default(Fix);
				_o.preferredDistanceFromTarget = PreferredDistanceFromTarget.HasValue ? PreferredDistanceFromTarget.Value.UnPack() : default(Fix);
				_o.optionalAttackMoveDistanceCap = OptionalAttackMoveDistanceCap.HasValue ? OptionalAttackMoveDistanceCap.Value.UnPack() : default(Fix);
				_o.canMoveToReachTarget = CanMoveToReachTarget;
				_o.aimAtAttackerOnAllyKilled = AimAtAttackerOnAllyKilled;
				return _o;
			}

			/// <summary>
			/// A null source returns the default offset and writes nothing to the builder.
			/// </summary>
			public static Offset<FbAIActionDirectAttackIntentState> Pack(FlatBufferBuilder builder, AIActionDirectAttackIntentState _o, IFlatBufferContext context) {
				if (_o == null) {
					return default(Offset<FbAIActionDirectAttackIntentState>);
				}
				// Created before the table starts, as CreateFbAIActionDirectAttackIntentState
				// requires. A null id leaves the default StringOffset, which AddOffset then skips.
				StringOffset abilityDataIdOffset = _o.abilityDataId != null ? builder.CreateString(_o.abilityDataId) : default(StringOffset);
				return CreateFbAIActionDirectAttackIntentState(builder, context, (byte)_o.actionIntent, abilityDataIdOffset, (byte)_o.targetUnitTeamFilter, (byte)_o.targetUnitPositionFilter, _o.abilityMustReachTarget, _o.playAnimationIfNoTargetsHit, _o.maxAbilityDistance, _o.maxAbilityDistanceWithoutMoving, _o.preferredDistanceFromTarget, _o.optionalAttackMoveDistanceCap, _o.canMoveToReachTarget, _o.aimAtAttackerOnAllyKilled);
			}
		}

		/// <summary>
		/// Getters only. Each member is satisfied by the matching public property of the outer
		/// class.
		/// </summary>
		public interface IReadonly {
			AIActionIntentType ActionIntent { get; }
			string AbilityDataId { get; }
			TeamAlignment TargetUnitTeamFilter { get; }
			TargetFilterMode TargetUnitPositionFilter { get; }
			bool AbilityMustReachTarget { get; }
			bool PlayAnimationIfNoTargetsHit { get; }
			Fix MaxAbilityDistance { get; }
			Fix MaxAbilityDistanceWithoutMoving { get; }
			Fix PreferredDistanceFromTarget { get; }
			Fix OptionalAttackMoveDistanceCap { get; }
			bool CanMoveToReachTarget { get; }
		}
	}
}

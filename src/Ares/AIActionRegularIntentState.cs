/*
 * Holds one AI action's regular intent settings as mutable state: timing, on-hit target behaviour,
 * intent type, ability id, target position, two flags and a use threshold. Callers read them
 * through the getters or the IReadonly view, and change them with the Set methods. CopyTo and
 * GetVerifyHash each walk all eight fields, one to duplicate state and one to fold it into a
 * running hash. The nested FlatBuffers struct serialises the same fields: Pack reads the private
 * fields into a table and UnPackTo writes them straight back, which works because it is a nested
 * type. The three enums travel as single bytes.
 */
using System;
using FixedPointy;
using FlatBuffers;

namespace LansaLix.Ares
{
public class AIActionRegularIntentState : IVerifyHash, ICopyTo<AIActionRegularIntentState>,
    AIActionRegularIntentState.IReadonly
    {
        private AIActionTimingType actionTiming;
        private AIActionIntentTargetOnHitBehavior actionIntentTargetOnHitBehavior;
        private AIActionIntentType actionIntent;
        /// <summary>
        /// Starts as an empty string, not null, so a default-built instance packs a present string.
        /// UnPackTo can still leave it null when the buffer has no string, and Pack then omits it
        /// again.
        /// </summary>
        private string abilityDataId = string.Empty;
        private FixVec2 targetPos = FixVec2.Zero;
        private bool playAnimationIfNoTargetsHit;
        private int enemyAbilityUseThreshold;
        private bool aimAtAttackerOnAllyKilled;

        public AIActionTimingType ActionTiming => this.actionTiming;
        public AIActionIntentTargetOnHitBehavior ActionIntentTargetOnHitBehavior => this.actionIntentTargetOnHitBehavior;
        public AIActionIntentType ActionIntent => this.actionIntent;
        public string AbilityDataId => this.abilityDataId;
        public FixVec2 TargetPos => this.targetPos;
        public bool PlayAnimationIfNoTargetsHit => this.playAnimationIfNoTargetsHit;
        public int EnemyAbilityUseThreshold => this.enemyAbilityUseThreshold;
        public bool AimAtAttackerOnAllyKilled => this.aimAtAttackerOnAllyKilled;

        public AIActionRegularIntentState()
        {
        }
        
        /// <summary>
        /// The threshold is the only optional parameter, so it comes last and defaults to 0. The
        /// aim-at-attacker flag must be passed before it, which differs from the field order.
        /// </summary>
        public AIActionRegularIntentState(
            AIActionTimingType actionTiming,
            AIActionIntentTargetOnHitBehavior actionIntentTargetOnHitBehavior,
            AIActionIntentType actionIntent,
            string abilityDataId,
            FixVec2 targetPos,
            bool playAnimationIfNoTargetsHit,
            bool aimAtAttackerOnAllyKilled,
            int setEnemyAbilityUseThreshold = 0)
        {
            this.actionTiming = actionTiming;
            this.actionIntentTargetOnHitBehavior = actionIntentTargetOnHitBehavior;
            this.actionIntent = actionIntent;
            this.abilityDataId = abilityDataId;
            this.targetPos = targetPos;
            this.playAnimationIfNoTargetsHit = playAnimationIfNoTargetsHit;
            this.enemyAbilityUseThreshold = setEnemyAbilityUseThreshold;
            this.aimAtAttackerOnAllyKilled = aimAtAttackerOnAllyKilled;
        }

        /// <summary>
        /// Copies field by field into an existing instance and returns that instance so calls can
        /// be chained. The string reference is shared, which is harmless because strings are
        /// immutable. copyTo must not be null.
        /// </summary>
        public AIActionRegularIntentState CopyTo(AIActionRegularIntentState copyTo)
        {
            copyTo.actionTiming = this.actionTiming;
            copyTo.actionIntentTargetOnHitBehavior = this.actionIntentTargetOnHitBehavior;
            copyTo.actionIntent = this.actionIntent;
            copyTo.abilityDataId = this.abilityDataId;
            copyTo.targetPos = this.targetPos;
            copyTo.playAnimationIfNoTargetsHit = this.playAnimationIfNoTargetsHit;
            copyTo.enemyAbilityUseThreshold = this.enemyAbilityUseThreshold;
            copyTo.aimAtAttackerOnAllyKilled = this.aimAtAttackerOnAllyKilled;
            return copyTo;
        }

        /// <summary>
        /// Advances the caller's hash in a fixed field order, so any value already in it carries
        /// through. Reordering, adding or dropping a step changes the result for every instance, so
        /// all sides that compare hashes must agree. Returns the accumulated hash.hash after the
        /// eighth advance.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            // Each enum is narrowed to a byte first. In an unchecked context a value of 300 would
            // hash as 44, the same as the byte it is serialised as.
            hash.Advance((int)(byte) this.actionTiming);
            hash.Advance((int)(byte) this.actionIntentTargetOnHitBehavior);
            hash.Advance((int)(byte) this.actionIntent);
            hash.Advance(this.abilityDataId);
            hash.Advance(this.targetPos);
            // Booleans enter the hash as 1 or 0.
            hash.Advance(this.playAnimationIfNoTargetsHit ? 1 : 0);
            hash.Advance(this.enemyAbilityUseThreshold);
            hash.Advance(this.aimAtAttackerOnAllyKilled ? 1 : 0);
            return hash.hash;
        }

        public void SetActionIntentTargetOnHitBehavior(AIActionIntentTargetOnHitBehavior actionIntentTargetOnHitBehavior)
        {
            this.actionIntentTargetOnHitBehavior = actionIntentTargetOnHitBehavior;
        }

        public void SetActionTiming(AIActionTimingType actionTiming)
        {
            this.actionTiming = actionTiming;
        }

        public void SetActionIntent(AIActionIntentType actionIntent)
        {
            this.actionIntent = actionIntent;
        }

        public void SetAbilityDataId(string abilityDataId)
        {
            this.abilityDataId = abilityDataId;
        }

        public void SetTargetPos(FixVec2 targetPos)
        {
            this.targetPos = targetPos;
        }
        
        public void SetPlayAnimationIfNoTargetsHit(bool playAnimationIfNoTargetsHit)
        {
            this.playAnimationIfNoTargetsHit = playAnimationIfNoTargetsHit;
        }
        
        public void SetEnemyAbilityUseThreshold(int setEnemyAbilityUseThreshold)
        {
            this.enemyAbilityUseThreshold = setEnemyAbilityUseThreshold;
        }

        /// <summary>
        /// A zero-copy FlatBuffers view that reads each field from the buffer on access, through
        /// the table's vtable.
        /// </summary>
        public struct FbAIActionRegularIntentState : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer => __p.bb;
            public static void ValidateVersion() => FlatBufferConstants.FLATBUFFERS_1_12_0();
            public static FbAIActionRegularIntentState GetRootAsFbAIActionRegularIntentState(ByteBuffer _bb) { return GetRootAsFbAIActionRegularIntentState(_bb, new FbAIActionRegularIntentState()); }
            /// <summary>
            /// The root int at the buffer's position is a relative offset to the table. With
            /// position 0 and a stored 12, the table starts at byte 12.
            /// </summary>
            public static FbAIActionRegularIntentState GetRootAsFbAIActionRegularIntentState(ByteBuffer _bb, FbAIActionRegularIntentState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }

            public FbAIActionRegularIntentState __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            /// <summary>
            /// Vtable slots are 4 + 2 × field index, so slots 4 to 18 map to Add indices 0 to 7. A
            /// zero offset means the field was not written, and the getter returns 0, false or null
            /// instead.
            /// </summary>
            public byte ActionTiming { get { int o = __p.__offset(4); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
            public byte ActionIntentTargetOnHitBehavior { get { int o = __p.__offset(6); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
            public byte ActionIntent { get { int o = __p.__offset(8); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
            public string AbilityDataId { get { int o = __p.__offset(10); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            public ArraySegment<byte>? GetAbilityDataIdBytes() { return __p.__vector_as_arraysegment(10); }
            public byte[] GetAbilityDataIdArray() { return __p.__vector_as_array<byte>(10); }
            /// <summary>
            /// TargetPos is an inline struct, so its accessor points into the table itself. It is
            /// null when the slot is absent.
            /// </summary>
            public FixVec2.FbFixVec2? TargetPos { get { int o = __p.__offset(12); return o != 0 ? (FixVec2.FbFixVec2?)(new FixVec2.FbFixVec2()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public bool PlayAnimationIfNoTargetsHit { get { int o = __p.__offset(14); return o != 0 && 0!=__p.bb.Get(o + __p.bb_pos); } }
            public int EnemyAbilityUseThreshold { get { int o = __p.__offset(16); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public bool AimAtAttackerOnAllyKilled { get { int o = __p.__offset(18); return o != 0 && 0!=__p.bb.Get(o + __p.bb_pos); } }

            /// <summary>
            /// Takes an already built string offset, because a string cannot be created while a
            /// table is open. Writes fields roughly largest first: the int, the struct, the offset,
            /// then the bools and bytes. A value equal to its default is normally left out of the
            /// table, and its getter then returns that default.
            /// </summary>
            public static Offset<FbAIActionRegularIntentState> CreateFbAIActionRegularIntentState(FlatBufferBuilder builder, IFlatBufferContext context,
                byte actionTiming = 0,
                byte actionIntentTargetOnHitBehavior = 0,
                byte actionIntent = 0,
                StringOffset abilityDataIdOffset = default(StringOffset),
                FixVec2 targetPos = default(FixVec2),
                bool playAnimationIfNoTargetsHit = false,
                int enemyAbilityUseThreshold = 0,
                bool aimAtAttackerOnAllyKilled = false)
            {
                // 8 is the vtable slot count and must cover every index used by the Add methods, 0
                // to 7.
                builder.StartTable(8);
                AddEnemyAbilityUseThreshold(builder, enemyAbilityUseThreshold);
                // The vector is packed inline at this point, inside the open table, and AddStruct
                // records where it landed. That is why the call must come between StartTable and
                // EndTable.
                AddTargetPos(builder, FixVec2.FbFixVec2.Pack(builder, targetPos, context));
                AddAbilityDataId(builder, abilityDataIdOffset);
                AddAimAtAttackerOnAllyKilled(builder, aimAtAttackerOnAllyKilled);
                AddPlayAnimationIfNoTargetsHit(builder, playAnimationIfNoTargetsHit);
                AddActionIntent(builder, actionIntent);
                AddActionIntentTargetOnHitBehavior(builder, actionIntentTargetOnHitBehavior);
                AddActionTiming(builder, actionTiming);
                return EndFbAIActionRegularIntentState(builder);
            }
            
            public static void StartFbAIActionRegularIntentState(FlatBufferBuilder builder) { builder.StartTable(8); }
            public static void AddActionTiming(FlatBufferBuilder builder, byte actionTiming) { builder.AddByte(0, actionTiming, 0); }
            public static void AddActionIntentTargetOnHitBehavior(FlatBufferBuilder builder, byte actionIntentTargetOnHitBehavior) { builder.AddByte(1, actionIntentTargetOnHitBehavior, 0); }
            public static void AddActionIntent(FlatBufferBuilder builder, byte actionIntent) { builder.AddByte(2, actionIntent, 0); }
            /// <summary>
            /// The offset must come from a string built before StartTable. A default offset of 0
            /// equals the default and so is not written.
            /// </summary>
            public static void AddAbilityDataId(FlatBufferBuilder builder, StringOffset abilityDataIdOffset) { builder.AddOffset(3, abilityDataIdOffset.Value, 0); }
            public static void AddTargetPos(FlatBufferBuilder builder, Offset<FixVec2.FbFixVec2> targetPosOffset) { builder.AddStruct(4, targetPosOffset.Value, 0); }
            public static void AddPlayAnimationIfNoTargetsHit(FlatBufferBuilder builder, bool playAnimationIfNoTargetsHit) { builder.AddBool(5, playAnimationIfNoTargetsHit, false); }
            public static void AddEnemyAbilityUseThreshold(FlatBufferBuilder builder, int enemyAbilityUseThreshold) { builder.AddInt(6, enemyAbilityUseThreshold, 0); }
            public static void AddAimAtAttackerOnAllyKilled(FlatBufferBuilder builder, bool aimAtAttackerOnAllyKilled) { builder.AddBool(7, aimAtAttackerOnAllyKilled, false); }
            /// <summary>
            /// Closes the table opened by StartTable and wraps the position EndTable returns as a
            /// typed offset for a parent table or Finish.
            /// </summary>
            public static Offset<FbAIActionRegularIntentState> EndFbAIActionRegularIntentState(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbAIActionRegularIntentState>(o);
            }
            /// <summary>
            /// Allocates a fresh instance. UnPackTo fills an existing one instead, so pooled
            /// objects can be reused.
            /// </summary>
            public AIActionRegularIntentState UnPack()
            {
                var _o = new AIActionRegularIntentState();
                return this.UnPackTo(_o);
            }
            public AIActionRegularIntentState UnPackTo(AIActionRegularIntentState _o)
            {
                // The bytes are cast back to enums as they are, with no range check.
                _o.actionTiming = (AIActionTimingType)this.ActionTiming;
                _o.actionIntentTargetOnHitBehavior = (AIActionIntentTargetOnHitBehavior)this.ActionIntentTargetOnHitBehavior;
                _o.actionIntent = (AIActionIntentType)this.ActionIntent;
                // An absent string yields null here, replacing the empty-string default.
                _o.abilityDataId = this.AbilityDataId;
                // A missing struct falls back to default(FixVec2).
                _o.targetPos = TargetPos.HasValue ? TargetPos.Value.UnPack() : default(FixVec2);
                _o.playAnimationIfNoTargetsHit = this.PlayAnimationIfNoTargetsHit;
                _o.enemyAbilityUseThreshold = this.EnemyAbilityUseThreshold;
                _o.aimAtAttackerOnAllyKilled = this.AimAtAttackerOnAllyKilled;
                return _o;
            }
            
            /// <summary>
            /// Builds the string first, then the table, since FlatBuffers forbids nesting object
            /// creation inside an open table.
            /// </summary>
            public static Offset<FbAIActionRegularIntentState> Pack(FlatBufferBuilder builder, AIActionRegularIntentState _o, IFlatBufferContext context)
            {
                // A null object gives a default offset of 0, which a parent table's AddOffset
                // treats as absent.
                if (_o == null) return default(Offset<FbAIActionRegularIntentState>);
                var _abilityDataId = _o.abilityDataId == null ? default(StringOffset) : builder.CreateString(_o.abilityDataId);
                return CreateFbAIActionRegularIntentState(
                    builder,
                    context,
                    (byte)_o.actionTiming,
                    (byte)_o.actionIntentTargetOnHitBehavior,
                    (byte)_o.actionIntent,
                    _abilityDataId,
                    _o.targetPos,
                    _o.playAnimationIfNoTargetsHit,
                    _o.enemyAbilityUseThreshold,
                    _o.aimAtAttackerOnAllyKilled);
            }
        }
        /// <summary>
        /// The getter-only surface the class implements, so callers can be handed this view instead
        /// of the Set methods.
        /// </summary>
        public interface IReadonly
        {
            AIActionTimingType ActionTiming { get; }
            AIActionIntentTargetOnHitBehavior ActionIntentTargetOnHitBehavior { get; }
            AIActionIntentType ActionIntent { get; }
            string AbilityDataId { get; }
            FixVec2 TargetPos { get; }
            bool PlayAnimationIfNoTargetsHit { get; }
            int EnemyAbilityUseThreshold { get; }
            bool AimAtAttackerOnAllyKilled { get; }
        }
    }
}

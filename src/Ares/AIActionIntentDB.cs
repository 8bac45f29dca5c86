/*
 * Keeps one AI action-intent entry per registered entity in a list and answers setter and query
 * calls by finding the entry whose handle matches. Callers must register an entity before setting
 * intents for it. Set calls validate their arguments, log each failed check, and then pass a new
 * intent value to the entry. An entry can hold a regular intent (timing, target position and so
 * on) and a direct-attack intent (target filters, distances and so on). Query methods give the
 * direct-attack intent priority where both can answer. The nested FlatBuffers struct writes the
 * list to a buffer and reads it back, and CopyTo and GetVerifyHash work on the same list.
 */
using System.Collections.Generic;
using FlatBuffers;
using FixedPointy;

namespace LansaLix.Ares
{
    public class AIActionIntentDB : IWorldStateSystem, IWorldStateSystemReadonly, IVerifyHash, AIActionIntentDB.IReadonly
    {
        /// <summary>
        /// FlatBuffers view of the list. It holds only a Table position over a shared ByteBuffer,
        /// so reading a field decodes it from the bytes on each call.
        /// </summary>
        public struct FbAIActionIntentDB : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            /// <summary>
            /// Calls a FlatBuffers constant so that a build against a different library version
            /// fails.
            /// </summary>
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbAIActionIntentDB GetRootAsFbAIActionIntentDB(ByteBuffer _bb) {
                return GetRootAsFbAIActionIntentDB(_bb, default(FbAIActionIntentDB));
            }
            /// <summary>
            /// The int at the buffer's current position is the root table's offset relative to that
            /// position. If Position is 8 and the int there is 16, the table starts at byte 24.
            /// </summary>
            public static FbAIActionIntentDB GetRootAsFbAIActionIntentDB(ByteBuffer _bb, FbAIActionIntentDB obj) {
                return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);
            }
            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }

            /// <summary>
            /// Points this struct at a table and returns the updated copy. Because it is a struct,
            /// callers must use the returned value rather than the original variable.
            /// </summary>
            public FbAIActionIntentDB __assign(int _i, ByteBuffer _bb) {
                __init(_i, _bb);
                return this;
            }

            /// <summary>
            /// Field slot 0 sits at vtable offset 4. Each vector element is a 4-byte relative
            /// offset, so element j is at vector start plus j*4, and __indirect follows it to the
            /// element's table. Returns null when the field is absent from the buffer.
            /// </summary>
            public LansaLix.Ares.AIActionIntentState.FbAIActionIntentState? IntentStates(int j) {
                int o = __p.__offset(4);
                return o != 0 ? new LansaLix.Ares.AIActionIntentState.FbAIActionIntentState?(new LansaLix.Ares.AIActionIntentState.FbAIActionIntentState()
                .__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb)) : null;
            }

            /// <summary>
            /// Reports 0 rather than failing when the vector field is absent, so loops over it
            /// simply do nothing.
            /// </summary>
            public int IntentStatesLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
            /// <summary>
            /// The vector offset must be built before this call, because StartTable opens a table
            /// and FlatBuffers does not allow nested objects to be built while a table is open.
            /// </summary>
            public static Offset<LansaLix.Ares.AIActionIntentDB.FbAIActionIntentDB> CreateFbAIActionIntentDB(FlatBufferBuilder builder, IFlatBufferContext context,
                VectorOffset intentStatesOffset = default) {
                builder.StartTable(1);
                AddIntentStates(builder, intentStatesOffset);
                return EndFbAIActionIntentDB(builder);
            }

            public static void StartFbAIActionIntentDB(FlatBufferBuilder builder) { builder.StartTable(1); }
            /// <summary>
            /// The default of 0 matches an unset VectorOffset, so the builder leaves the field out
            /// when no vector was made, and readers then see a length of 0.
            /// </summary>
            public static void AddIntentStates(FlatBufferBuilder builder, VectorOffset intentStatesOffset) { builder.AddOffset(0, intentStatesOffset.Value, 0); }
            /// <summary>
            /// FlatBuffers builds from the back of the buffer, so elements are added last to first
            /// to come out in their original order when read.
            /// </summary>
            public static VectorOffset CreateIntentStatesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<LansaLix.Ares.AIActionIntentState.FbAIActionIntentState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            /// <summary>
            /// Copies the offset values in one block instead of looping over them.
            /// </summary>
            public static VectorOffset CreateIntentStatesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<LansaLix.Ares.AIActionIntentState.FbAIActionIntentState>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartIntentStatesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static Offset<LansaLix.Ares.AIActionIntentDB.FbAIActionIntentDB> EndFbAIActionIntentDB(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<LansaLix.Ares.AIActionIntentDB.FbAIActionIntentDB>(o);
            }
            public AIActionIntentDB UnPack() {
                var _o = new AIActionIntentDB();
                this.UnPackTo(_o);
                return _o;
            }
            /// <summary>
            /// Replaces any existing list on the target. A slot that does not decode becomes a null
            /// entry, so the count still matches IntentStatesLength.
            /// </summary>
            public AIActionIntentDB UnPackTo(AIActionIntentDB _o) {
                _o.intentStates = new List<AIActionIntentState>();
                for (var _j = 0; _j < this.IntentStatesLength; ++_j) {_o.intentStates.Add(this.IntentStates(_j).HasValue ? this.IntentStates(_j).Value.UnPack() : null);}
                return _o;
            }
            /// <summary>
            /// A null object yields a default offset. A null list yields no vector, so the field is
            /// left out. Each child is packed before the parent table is started, as the builder
            /// requires.
            /// </summary>
            public static Offset<LansaLix.Ares.AIActionIntentDB.FbAIActionIntentDB> Pack(FlatBufferBuilder builder, AIActionIntentDB _o, IFlatBufferContext context) {
                if (_o == null) return default(Offset<LansaLix.Ares.AIActionIntentDB.FbAIActionIntentDB>);
                var _intentStates = default(VectorOffset);
                if (_o.intentStates != null) {
                    var __intentStates = new Offset<LansaLix.Ares.AIActionIntentState.FbAIActionIntentState>[_o.intentStates.Count];
                    for (var _j = 0; _j < __intentStates.Length; ++_j) { __intentStates[_j] = LansaLix.Ares.AIActionIntentState.FbAIActionIntentState.Pack(builder, _o.intentStates[_j], context); }
                    _intentStates = CreateIntentStatesVector(builder, context, __intentStates);
                }
                return CreateFbAIActionIntentDB(
                  builder, context,
                  _intentStates);
            }
        }

        /// <summary>
        /// Each registered entity has at most one entry here. Lookups scan this list in order, so
        /// their cost grows with the number of entries.
        /// </summary>
        private List<AIActionIntentState> intentStates = new List<AIActionIntentState>();

        /// <summary>
        /// Hands the list copy to a CopyTo overload that takes the target's list, then returns the
        /// target so calls can be chained.
        /// </summary>
        public AIActionIntentDB CopyTo(AIActionIntentDB copyTo)
        {
            intentStates.CopyTo(copyTo.intentStates);
            return copyTo;
        }

        /// <summary>
        /// Folds the entry list into the given hash and returns the hash's running value
        /// afterwards.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.AdvanceList(intentStates);
            return hash.hash;
        }

        /// <summary>
        /// Asserts against duplicate registration, but the add itself has no guard. A second add
        /// for the same handle would sit behind the first, and lookups would never reach it.
        /// </summary>
        public void RegisterEntity(EntityHandle entHandle)
        {
            Log.Assert(LogGroups.GameData, !GetHasEntity(entHandle));

            var state = new AIActionIntentState(entHandle);
            intentStates.Add(state);
        }

        /// <summary>
        /// Removes only the first entry with a matching handle and stops at once, so the loop never
        /// runs over the list after it has changed. An unknown handle does nothing.
        /// </summary>
        public void UnregisterEntity(EntityHandle entHandle)
        {
            for (int i = 0; i < intentStates.Count; i++)
            {
                AIActionIntentState intentState = intentStates[i];
                if (intentState.EntityHandle == entHandle)
                {
                    intentStates.Remove(intentState);
                    break;
                }
            }
        }

        public bool GetHasEntity(EntityHandle entHandle)
        {
            return FindIntentEntry(entHandle, out _);
        }

        /// <summary>
        /// An unregistered handle is ignored silently, with no assert.
        /// </summary>
        public void ClearRegularIntentsForUnit(EntityHandle ownerUnitHandle)
        {
            if (FindIntentEntry(ownerUnitHandle, out AIActionIntentState intentState))
            {
                intentState.ClearRegularIntentState();
            }
        }

        public void ClearDirectAttackIntentsForUnit(EntityHandle ownerUnitHandle)
        {
            if (FindIntentEntry(ownerUnitHandle, out AIActionIntentState intentState))
            {
                intentState.ClearDirectAttackIntentState();
            }
        }

        /// <summary>
        /// Every check runs even after one fails, so each bad argument is logged on its own. For
        /// example, OnNextTurn timing with a None hit behavior fails only the third check. The
        /// intent is stored only if all checks pass and the entity is registered. A stored intent
        /// replaces the entry's previous regular intent.
        /// </summary>
        public void SetIntent(EntityHandle entHandle, AIActionTimingType actionTiming, AIActionIntentTargetOnHitBehavior actionTargetOnHitBehavior, AIActionIntentType actionIntent, string abilityDataId, FixVec2 targetPos,
            bool playAnimationIfNoTargetsHit, bool aimAtAttackerWhenAllyKilled, int abilityUseThreshold = 0)
        {
            bool isValid = true;
            void CheckValid(bool condition, string error)
            {
                isValid &= condition;
                if (!condition)
                {
                    Log.Error(LogGroups.GameData, error);
                }
            }

            CheckValid(entHandle.IsValid, "Expected entHandle to be valid");
            CheckValid(actionTiming != AIActionTimingType.None, "Expected actionTiming to be valid");
            CheckValid(actionTiming != AIActionTimingType.OnNextTurn || actionTargetOnHitBehavior != AIActionIntentTargetOnHitBehavior.None, "Expected actionTargetOnHitBehavior to be valid for given actionTiming");
            CheckValid(!string.IsNullOrWhiteSpace(abilityDataId), "Expected abilityDataId to be valid");

            Log.Assert(LogGroups.GameData, isValid, "Expected all parameters to be valid");

            if (isValid)
            {
                bool foundState = FindIntentEntry(entHandle, out AIActionIntentState state);
                Log.Assert(LogGroups.GameData, foundState, $"Could not set AI intent. AI entity {entHandle} is not registered for intent tracking");

                if (foundState)
                {
                    state.SetRegularIntentState(new AIActionRegularIntentState(actionTiming, actionTargetOnHitBehavior, actionIntent, abilityDataId, targetPos, playAnimationIfNoTargetsHit, aimAtAttackerWhenAllyKilled, abilityUseThreshold));
                }
            }
        }

        // Allows to queue transition to another state instead of performing an ability
        public void SetAIStateTransitionIntent(EntityHandle unitHandle, string transitionToStateName)
        {
            bool isValid = true;
            void CheckValid(bool condition, string error)
            {
                isValid &= condition;
                if (!condition)
                {
                    Log.Error(LogGroups.GameData, error);
                }
            }

            CheckValid(unitHandle.IsValid, "Expected unitHandle to be valid");
            CheckValid(!string.IsNullOrWhiteSpace(transitionToStateName), "Expected transitionToStateName to be valid");

            if (isValid)
            {
                bool foundState = FindIntentEntry(unitHandle, out AIActionIntentState state);
                Log.Assert(LogGroups.GameData, foundState, $"Could not set AI intent state transition. AI entity {unitHandle} is not registered for intent tracking");

                if (foundState)
                {
                    state.SetRegularIntentAIStateTransition(transitionToStateName);
                }
            }
        }

        /// <summary>
        /// All outputs are set to neutral defaults first, so they hold defined values when false is
        /// returned. A null transition name from the entry becomes an empty string.
        /// </summary>
        public bool TryGetIntent(EntityHandle entHandle, out AIActionTimingType actionTiming, out AIActionIntentTargetOnHitBehavior actionTargetOnHitBehavior, out AIActionIntentType actionIntent, out string abilityDataId,
            out FixVec2 targetPos, out bool playAnimationIfNoTargetsHit, out string transitionToStateName, out int enemyAbilityUseThreshold, out bool aimAtAttackerOnAllyKilled)
        {
            bool found = false;
            actionTiming = AIActionTimingType.None;
            actionTargetOnHitBehavior = AIActionIntentTargetOnHitBehavior.None;
            actionIntent = AIActionIntentType.None;
            abilityDataId = null;
            targetPos = FixVec2.Zero;
            playAnimationIfNoTargetsHit = false;
            transitionToStateName = string.Empty;
            enemyAbilityUseThreshold = 0;
            aimAtAttackerOnAllyKilled = false;

            if (FindIntentEntry(entHandle, out AIActionIntentState state) && state.TryGetRegularIntentState(out AIActionRegularIntentState regularIntent, out string intentTransitionToStateName))
            {
                actionTiming = regularIntent.ActionTiming;
                actionTargetOnHitBehavior = regularIntent.ActionIntentTargetOnHitBehavior;
                actionIntent = regularIntent.ActionIntent;
                abilityDataId = regularIntent.AbilityDataId;
                targetPos = regularIntent.TargetPos;
                playAnimationIfNoTargetsHit = regularIntent.PlayAnimationIfNoTargetsHit;
                transitionToStateName = intentTransitionToStateName ?? string.Empty;
                enemyAbilityUseThreshold = regularIntent.EnemyAbilityUseThreshold;
                aimAtAttackerOnAllyKilled = regularIntent.AimAtAttackerOnAllyKilled;
                found = true;
            }

            return found;
        }

        /// <summary>
        /// A direct-attack intent takes priority over a regular one. IntentIsDirectAttack repeats
        /// the lookup that has already been done here. Returns an empty string, not null, when
        /// there is no entry or no intent.
        /// </summary>
        public string GetIntentAbilityId(EntityHandle ownerUnitHandle)
        {
            if (FindIntentEntry(ownerUnitHandle, out AIActionIntentState state))
            {
                if (IntentIsDirectAttack(ownerUnitHandle))
                {
                    if (state.TryGetDirectAttackIntentState(out AIActionDirectAttackIntentState directAttackState, out _))
                    {
                        return directAttackState.AbilityDataId;
                    }
                }
                else if (state.TryGetRegularIntentState(out AIActionRegularIntentState regularState, out _))
                {
                    return regularState.AbilityDataId;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads only the regular intent. A direct-attack intent has no target position, so it does
        /// not count here.
        /// </summary>
        public bool TryGetIntentTargetPos(EntityHandle unitHandle, out FixVec2 targetPos)
        {
            bool result = false;
            targetPos = FixVec2.Zero;
            if (FindIntentEntry(unitHandle, out AIActionIntentState state) && state.TryGetRegularIntentState(out AIActionRegularIntentState intent, out string _))
            {
                targetPos = intent.TargetPos;
                result = true;
            }

            return result;
        }

        /// <summary>
        /// A missing entry or a missing regular intent triggers an engine assert carrying the
        /// handle's text, and the method then returns the caller's fallback, which defaults to
        /// None.
        /// </summary>
        public AIActionTimingType GetActionTiming( EntityHandle entHandle, AIActionTimingType actionTimingError = AIActionTimingType.None )
        {
            bool success = FindIntentEntry(entHandle, out AIActionIntentState state);
            AIActionRegularIntentState regularState = default;
            success = success && state.TryGetRegularIntentState(out regularState, out string _);
            Log.Assert(LogGroups.Engine, success, entHandle.ToString());
            if ( !success )
            {
                return actionTimingError;
            }

            return regularState.ActionTiming;
        }

        /// <summary>
        /// Only the handle and ability id are checked. The distance values and filters are stored
        /// as given, without range checks.
        /// </summary>
        public void SetDirectAttackIntent(EntityHandle ownerUnitHandle, AIActionIntentType actionIntent, string abilityDataId, TeamAlignment targetUnitTeamFilter, TargetFilterMode targetUnitPositionFilter, bool abilityMustReachTarget, bool playAnimationIfNoTargetsHit,
            Fix maxAbilityDistance, Fix maxAbilityDistanceWithoutMoving, Fix preferredDistanceFromTarget, Fix optionalAttackMoveDistanceCap, bool canMoveToReachTarget, bool aimAtAttackerWhenAllyKilled)
        {
            bool isValid = true;
            void CheckValid(bool condition, string error)
            {
                isValid &= condition;
                if (!condition)
                {
                    Log.Error(LogGroups.GameData, error);
                }
            }

            CheckValid(ownerUnitHandle.IsValid, "Expected ownerUnitHandle to be valid");
            CheckValid(!string.IsNullOrWhiteSpace(abilityDataId), "Expected abilityDataId to be valid");

            Log.Assert(LogGroups.GameData, isValid, "Expected all parameters to be valid");

            if (isValid)
            {
                bool foundState = FindIntentEntry(ownerUnitHandle, out AIActionIntentState state);
                Log.Assert(LogGroups.GameData, foundState, $"Could not set AI direct attack intent. AI entity {ownerUnitHandle} is not registered for intent tracking");

                if (foundState)
                {
                    state.SetDirectAttackIntentState(new AIActionDirectAttackIntentState(actionIntent, abilityDataId, targetUnitTeamFilter, targetUnitPositionFilter, abilityMustReachTarget,
                        playAnimationIfNoTargetsHit, maxAbilityDistance, maxAbilityDistanceWithoutMoving, preferredDistanceFromTarget, optionalAttackMoveDistanceCap, canMoveToReachTarget, aimAtAttackerWhenAllyKilled));
                }
            }
        }

        // Allows to queue transition to another state instead of performing an ability
        public void SetAIStateTransitionDirectAttackIntent(EntityHandle unitHandle, string transitionToStateName)
        {
            bool isValid = true;
            void CheckValid(bool condition, string error)
            {
                isValid &= condition;
                if (!condition)
                {
                    Log.Error(LogGroups.GameData, error);
                }
            }

            CheckValid(unitHandle.IsValid, "Expected unitHandle to be valid");
            CheckValid(!string.IsNullOrWhiteSpace(transitionToStateName), "Expected transitionToStateName to be valid");

            if (isValid)
            {
                bool foundState = FindIntentEntry(unitHandle, out AIActionIntentState state);
                Log.Assert(LogGroups.GameData, foundState, $"Could not set AI direct attack intent state transition. AI entity {unitHandle} is not registered for intent tracking");

                if (foundState)
                {
                    state.SetDirectAttackIntentAIStateTransition(transitionToStateName);
                }
            }
        }

        /// <summary>
        /// True only when the entity is registered and its entry currently holds a direct-attack
        /// intent.
        /// </summary>
        public bool IntentIsDirectAttack(EntityHandle ownerUnitHandle)
        {
            if(FindIntentEntry(ownerUnitHandle, out AIActionIntentState state) && state.TryGetDirectAttackIntentState(out _, out _))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null when the handle is not registered, so callers must check the result before
        /// using it.
        /// </summary>
        public AIActionIntentState.IReadonly GetAIActionIntentState(EntityHandle ownerUnitHandle)
        {
            FindIntentEntry(ownerUnitHandle, out AIActionIntentState state);
            return state;
        }

        /// <summary>
        /// Uses the direct-attack flag when that intent exists and otherwise falls back to the
        /// regular intent's flag. Returns false when the entity has neither intent or is not
        /// registered.
        /// </summary>
        public bool AimsAtAttackerOnAllyKilled(EntityHandle ownerEntityHandle)
        {
            if ( FindIntentEntry(ownerEntityHandle, out AIActionIntentState state))
            {
                if (IntentIsDirectAttack(ownerEntityHandle) && state.TryGetDirectAttackIntentState(out AIActionDirectAttackIntentState directAttackState, out _) )
                {
                    return directAttackState.AimAtAttackerOnAllyKilled;
                }
                else if ( state.TryGetRegularIntentState(out AIActionRegularIntentState regularState, out _) )
                {
                    return regularState.AimAtAttackerOnAllyKilled;
                }
            }
            return false;
        }

        /// <summary>
        /// Defaults mirror TryGetIntent, except that canMoveToReachTarget defaults to true. Callers
        /// that ignore the return value will therefore see movement allowed.
        /// </summary>
        public bool TryGetDirectAttackIntent(EntityHandle ownerUnitHandle, out AIActionIntentType actionIntent, out string abilityDataId,
            out TeamAlignment targetUnitTeamFilter, out TargetFilterMode targetUnitPositionFilter, out bool abilityMustReachTarget, out bool playAnimationIfNoTargetsHit,
            out Fix maxAbilityDistance, out Fix maxAbilityDistanceWithoutMoving, out Fix preferredDistanceFromTarget, out Fix optionalAttackMoveDistanceCap, out bool canMoveToReachTarget,
            out string transitionToStateName, out bool aimAtAttackerOnAllyKilled)
        {
            bool found = false;
            actionIntent = AIActionIntentType.None;
            abilityDataId = null;
            targetUnitTeamFilter = TeamAlignment.None;
            targetUnitPositionFilter = TargetFilterMode.None;
            abilityMustReachTarget = false;
            playAnimationIfNoTargetsHit = false;
            maxAbilityDistance = Fix.Zero;
            maxAbilityDistanceWithoutMoving = Fix.Zero;
            preferredDistanceFromTarget = Fix.Zero;
            optionalAttackMoveDistanceCap = Fix.Zero;
            canMoveToReachTarget = true;
            transitionToStateName = string.Empty;
            aimAtAttackerOnAllyKilled = false;

            if (FindIntentEntry(ownerUnitHandle, out AIActionIntentState state) && state.TryGetDirectAttackIntentState(out AIActionDirectAttackIntentState directAttackIntent, out string intentTransitionToStateName))
            {
                actionIntent = directAttackIntent.ActionIntent;
                abilityDataId = directAttackIntent.AbilityDataId;
                targetUnitTeamFilter = directAttackIntent.TargetUnitTeamFilter;
                targetUnitPositionFilter = directAttackIntent.TargetUnitPositionFilter;
                abilityMustReachTarget = directAttackIntent.AbilityMustReachTarget;
                playAnimationIfNoTargetsHit = directAttackIntent.PlayAnimationIfNoTargetsHit;
                maxAbilityDistance = directAttackIntent.MaxAbilityDistance;
                maxAbilityDistanceWithoutMoving = directAttackIntent.MaxAbilityDistanceWithoutMoving;
                preferredDistanceFromTarget = directAttackIntent.PreferredDistanceFromTarget;
                optionalAttackMoveDistanceCap = directAttackIntent.OptionalAttackMoveDistanceCap;
                canMoveToReachTarget = directAttackIntent.CanMoveToReachTarget;
                transitionToStateName = intentTransitionToStateName ?? string.Empty;
                aimAtAttackerOnAllyKilled = directAttackIntent.AimAtAttackerOnAllyKilled;
                found = true;
            }

            return found;
        }

        /// <summary>
        /// Returns the first match in list order. On a miss the out value is null, which
        /// GetAIActionIntentState passes straight back to its caller.
        /// </summary>
        private bool FindIntentEntry(EntityHandle entHandle, out AIActionIntentState value)
        {
            bool found = false;
            value = null;

            foreach (var state in intentStates)
            {
                if (state.EntityHandle == entHandle)
                {
                    value = state;
                    found = true;
                    break;
                }
            }

            return found;
        }

        /// <summary>
        /// A lazy iterator: the list is read only while the caller enumerates. Each entry is
        /// exposed through its read-only interface, in the order that
        /// CoreUtilShared.IterateInReverseOrder produces.
        /// </summary>
        public IEnumerable<EntityHandle> GetAIActionIntentEntityHandles()
        {
            foreach (AIActionIntentState.IReadonly state in CoreUtilShared.IterateInReverseOrder<AIActionIntentState, AIActionIntentState.IReadonly>(intentStates) )
            {
                yield return state.EntityHandle;
            }
        }

        /// <summary>
        /// The query-only part of this class. It gives access to the setters' results without the
        /// register, set or clear methods.
        /// </summary>
        public interface IReadonly
        {
            bool GetHasEntity(EntityHandle entHandle);
            bool TryGetIntent(EntityHandle entHandle, out AIActionTimingType actionTiming, out AIActionIntentTargetOnHitBehavior actionTargetOnHitBehavior, out AIActionIntentType actionIntent, out string abilityDataId, out FixVec2 targetPos, out bool playAnimationIfNoTargetsHit, out string transitionToStateName, out int enemyAbilityUseThreshold, out bool aimAtAttackerOnAllyKilled);
            bool TryGetIntentTargetPos(EntityHandle entHandle, out FixVec2 targetPos);
            bool TryGetDirectAttackIntent(EntityHandle ownerUnitHandle, out AIActionIntentType actionIntent, out string abilityDataId, out TeamAlignment targetUnitTeamFilter,
                                          out TargetFilterMode targetUnitPositionFilter, out bool abilityMustReachTarget, out bool playAnimationIfNoTargetsHit, out Fix maxAbilityDistance, out Fix maxAbilityDistanceWithoutMoving, out Fix preferredDistanceFromTarget,
                                          out Fix optionalAttackMoveDistanceCap, out bool canMoveToReachTarget, out string transitionToStateName, out bool aimAtAttackerOnAllyKilled);
            bool IntentIsDirectAttack(EntityHandle ownerUnitHandle);
            string GetIntentAbilityId(EntityHandle ownerUnitHandle);
            AIActionIntentState.IReadonly GetAIActionIntentState(EntityHandle ownerUnitHandle);
            IEnumerable<EntityHandle> GetAIActionIntentEntityHandles();
            bool AimsAtAttackerOnAllyKilled(EntityHandle ownerEntityHandle);
        }
    }
}

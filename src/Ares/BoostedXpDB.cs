/*
 * Keeps per-entity boosted-XP state as a list of PlayerBoostedXpContext records keyed by
 * EntityHandle, and serializes it through the nested FlatBuffers table struct. Each public getter
 * and setter goes through TryGetProperty or SetProperty, which find the record with the linear
 * TryFindContext scan and then run a lambda on it. An entity must be added with RegisterEntity
 * before Init or any setter has an effect; setters on unknown handles do nothing. Pack and UnPack
 * move the whole list to and from a buffer, and CopyTo and GetVerifyHash work on the same list.
 */
using System;
using System.Collections.Generic;
using FlatBuffers;
using Object = System.Object;

namespace LansaLix.Ares
{
    public class BoostedXpDB : IWorldStateSystem, IWorldStateSystemReadonly, IVerifyHash, BoostedXpDB.IReadonly
    {
        // Entity keys to other data
        private List<PlayerBoostedXpContext> playerBoostedXpContexts = new List<PlayerBoostedXpContext>();

        /// <summary>
        /// Delegates the list copy to CoreUtilShared and returns the destination, so calls can be
        /// chained.
        /// </summary>
        public BoostedXpDB CopyTo(BoostedXpDB copyTo)
        {
            CoreUtilShared.CopyTo(playerBoostedXpContexts, copyTo.playerBoostedXpContexts);

            return copyTo;
        }

        /// <summary>
        /// Folds the context list into the caller's running hash and returns the updated value.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.AdvanceList(playerBoostedXpContexts, nameof(GetVerifyHash));

            return hash.hash;
        }

        /// <summary>
        /// Each handle may appear once: a duplicate registration raises an assertion and leaves the
        /// list unchanged, so lookups never have to pick between two records.
        /// </summary>
        public void RegisterEntity(EntityHandle unitHandle)
        {
            if (GetHasEntity(unitHandle) == false)
            {
                var context = new PlayerBoostedXpContext();
                context.SetUnitHandle(unitHandle);
                playerBoostedXpContexts.Add(context);
            }
            else
            {
                Log.Assert(LogGroups.Gameplay, false, $"Tried to add unit {unitHandle} to DB twice");
            }
        }

        /// <summary>
        /// Passes expectToFind false, so removing a handle that was never registered does nothing
        /// and raises no assertion.
        /// </summary>
        public void UnregisterEntity(EntityHandle unitHandle)
        {
            if (TryFindContext(unitHandle, out var context, false))
            {
                playerBoostedXpContexts.Remove(context);
            }
        }

        public bool GetHasEntity(EntityHandle unitHandle)
        {
            return TryFindContext(unitHandle, out var _, false);
        }

        /// <summary>
        /// Unlike the setters, this lookup passes expectToFind true, so calling Init for an
        /// unregistered handle raises an assertion. BoostXpForDailyChallenge is not set here and
        /// keeps whatever value the context already holds.
        /// </summary>
        public void Init(EntityHandle unitHandle, int setBoostedXpEarned, int setBoostedXpLastAwardDayOfYear, int setBoostedXpAccrualPartialDayDeduction, long startTimeSecondsForLastDailyChallengeXpBoost)
        {
            if (TryFindContext(unitHandle, out var contextValue, true))
            {
                contextValue.SetBoostedXpEarned(setBoostedXpEarned);
                contextValue.SetBoostedXpLastAwardDayOfYear(setBoostedXpLastAwardDayOfYear);
                contextValue.SetBoostedXpAccrualPartialDayDeduction(setBoostedXpAccrualPartialDayDeduction);
                contextValue.SetStartTimeSecondsForLastDailyChallengeXpBoost(startTimeSecondsForLastDailyChallengeXpBoost);
            }
        }

        public bool TryGetBoostedXpEarned(EntityHandle unitHandle, out int value)
        {
            return TryGetProperty(unitHandle, context => context.BoostedXpEarned, out value);
        }

        public void SetBoostedXpEarned(EntityHandle unitHandle, int setBoostedXpEarned)
        {
            SetProperty(unitHandle, context => context.SetBoostedXpEarned(setBoostedXpEarned));
        }

        /// <summary>
        /// Uses the non-short-circuit &amp;, so both lookups always run and both out values are
        /// assigned even when the first one fails. The result is true only when the day was set and
        /// the context exists. For example, a registered entity with no recorded day returns false
        /// and dayOfYear 0, but deduction still holds its stored value.
        /// </summary>
        public bool TryGetBoostedXpLastAwardDayAndPartialDayDeduction(EntityHandle unitHandle, out int dayOfYear, out int deduction)
        {
            // The explicit int type argument, together with a lambda returning a tuple, selects
            // the overload whose getter reports its own success, so the context's TryGet result is
            // passed through.
            return TryGetProperty<int>(unitHandle, context => (context.TryGetBoostedXpLastAwardDayOfYear(out var day), day), out dayOfYear)
                & TryGetProperty(unitHandle, context => context.BoostedXpAccrualPartialDayDeduction, out deduction);
        }

        public void SetBoostedXpLastAwardDayOfYear(EntityHandle unitHandle, int setBoostedXpLastAwardDayOfYear)
        {
            SetProperty(unitHandle, context => context.SetBoostedXpLastAwardDayOfYear(setBoostedXpLastAwardDayOfYear));
        }

        public void SetBoostedXpPartialDayDeduction(EntityHandle unitHandle, int setBoostedXpAccrualPartialDayDeduction)
        {
            SetProperty(unitHandle, context => context.SetBoostedXpAccrualPartialDayDeduction(setBoostedXpAccrualPartialDayDeduction));
        }

        public bool TryGetStartTimeSecondsForLastDailyChallengeXpBoost(EntityHandle unitHandle, out long startTimeSecondsForLastDailyChallengeXpBoost)
        {
            return TryGetProperty(unitHandle, context => context.StartTimeSecondsForLastDailyChallengeXpBoost, out startTimeSecondsForLastDailyChallengeXpBoost);
        }

        public void SetStartTimeSecondsForLastDailyChallengeXpBoost(EntityHandle unitHandle, long startTimeSecondsForLastDailyChallengeXpBoost)
        {
            SetProperty(unitHandle, context => context.SetStartTimeSecondsForLastDailyChallengeXpBoost(startTimeSecondsForLastDailyChallengeXpBoost));
        }

        public bool TryGetBoostXpForDailyChallenge(EntityHandle unitHandle, out bool boostXp)
        {
            return TryGetProperty(unitHandle, context => context.BoostXpForDailyChallenge, out boostXp);
        }

        public void SetBoostXpForDailyChallenge(EntityHandle unitHandle, bool boostXp)
        {
            SetProperty(unitHandle, context => context.SetBoostXpForDailyChallenge(boostXp));
        }

        /// <summary>
        /// Wraps a plain getter as one that always succeeds, so the result depends only on whether
        /// the handle is registered.
        /// </summary>
        bool TryGetProperty<T>(EntityHandle unitHandle, Func<PlayerBoostedXpContext, T> getter, out T value)
        {
            return TryGetProperty(unitHandle, context => (true, getter(context)), out value);
        }

        /// <summary>
        /// Starts from false and default(T), so an unknown handle yields false with a zeroed out
        /// value. A found context returns whatever success flag the getter reports.
        /// </summary>
        bool TryGetProperty<T>(EntityHandle unitHandle, Func<PlayerBoostedXpContext, (bool success, T value)> getter, out T value)
        {
            bool found = false;
            value = default(T);
            if (TryFindContext(unitHandle, out var context, false))
            {
                (found, value) = getter(context);
            }

            return found;
        }

        /// <summary>
        /// Discards the found/not-found result, so public setters silently ignore handles that are
        /// not registered.
        /// </summary>
        void SetProperty(EntityHandle unitHandle, Action<PlayerBoostedXpContext> setter)
        {
            TrySetProperty(unitHandle, context =>
            {
                setter(context);
                return true;
            });
        }

        /// <summary>
        /// The result reflects only whether the context was found; the setter's own return value is
        /// not inspected.
        /// </summary>
        bool TrySetProperty(EntityHandle unitHandle, Func<PlayerBoostedXpContext, bool> setter)
        {
            bool success = false;
            if (TryFindContext(unitHandle, out PlayerBoostedXpContext context, false))
            {
                setter(context);
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Performs a linear scan and returns the first record with a matching handle.
        /// RegisterEntity's duplicate check keeps that record the only match. The assertion on a
        /// miss fires only when expectToFind is true.
        /// </summary>
        bool TryFindContext(EntityHandle unitHandle, out PlayerBoostedXpContext value, bool expectToFind = true)
        {
            var found = false;
            value = null;
            foreach (var playerBoostedXpContext in playerBoostedXpContexts)
            {
                if (playerBoostedXpContext.UnitHandle == unitHandle)
                {
                    value = playerBoostedXpContext;
                    found = true;
                    break;
                }
            }

            if (found == false && expectToFind)
            {
                Log.Assert(LogGroups.Gameplay, false, $"Could not find {unitHandle} in {nameof(BoostedXpDB)}");
            }

            return found;
        }

        /// <summary>
        /// Zero-copy view of the serialized database: a table with one field, a vector of offsets
        /// to context tables.
        /// </summary>
        public struct FbBoostedXpDB : IFlatbufferObject
        {
            private FlatBuffers.Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static BoostedXpDB.FbBoostedXpDB GetRootAsFbBoostedXpDB(ByteBuffer _bb) { return GetRootAsFbBoostedXpDB(_bb, new BoostedXpDB.FbBoostedXpDB()); }
            /// <summary>
            /// The root offset is stored as an int at the buffer's current position and is relative
            /// to it, so the two values are added to locate the table.
            /// </summary>
            public static BoostedXpDB.FbBoostedXpDB GetRootAsFbBoostedXpDB(ByteBuffer _bb, BoostedXpDB.FbBoostedXpDB obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
            public BoostedXpDB.FbBoostedXpDB __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Returns null when the vector field is absent. Each element is a 4-byte offset, so
            /// element j starts at the vector's data plus j * 4. Index j is not range-checked here.
            /// </summary>
            public LansaLix.Ares.PlayerBoostedXpContext.FbPlayerBoostedXpContext? PlayerBoostedXpContexts(int j) { int o = __p.__offset(4); return o != 0 ? (LansaLix.Ares.PlayerBoostedXpContext.FbPlayerBoostedXpContext?)(new LansaLix.Ares.PlayerBoostedXpContext.FbPlayerBoostedXpContext()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int PlayerBoostedXpContextsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

            /// <summary>
            /// All nested context tables and the vector must already be finished before StartTable,
            /// because the builder cannot build two objects at once.
            /// </summary>
            public static Offset<BoostedXpDB.FbBoostedXpDB> CreateFbBoostedXpDB(FlatBufferBuilder builder, IFlatBufferContext context,
                VectorOffset playerBoostedXpContextsOffset = default(VectorOffset))
            {
                builder.StartTable(1);
                BoostedXpDB.FbBoostedXpDB.AddPlayerBoostedXpContexts(builder, playerBoostedXpContextsOffset);
                return BoostedXpDB.FbBoostedXpDB.EndFbBoostedXpDB(builder);
            }

            public static void StartFbBoostedXpDB(FlatBufferBuilder builder) { builder.StartTable(1); }
            /// <summary>
            /// When the offset equals the default 0, as it does when Pack receives a null list, the
            /// builder omits the field. Readers then see PlayerBoostedXpContextsLength 0.
            /// </summary>
            public static void AddPlayerBoostedXpContexts(FlatBufferBuilder builder, VectorOffset playerBoostedXpContextsOffset) { builder.AddOffset(0, playerBoostedXpContextsOffset.Value, 0); }
            /// <summary>
            /// The builder writes back to front, so elements are added in reverse to leave data[0]
            /// first in the finished vector.
            /// </summary>
            public static VectorOffset CreatePlayerBoostedXpContextsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<LansaLix.Ares.PlayerBoostedXpContext.FbPlayerBoostedXpContext>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreatePlayerBoostedXpContextsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<LansaLix.Ares.PlayerBoostedXpContext.FbPlayerBoostedXpContext>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartPlayerBoostedXpContextsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static Offset<BoostedXpDB.FbBoostedXpDB> EndFbBoostedXpDB(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<BoostedXpDB.FbBoostedXpDB>(o);
            }

            public BoostedXpDB UnPack()
            {
                var _o = new BoostedXpDB();
                this.UnPackTo(_o);
                return _o;
            }
            /// <summary>
            /// Always replaces the destination list with a new one. An absent vector therefore
            /// becomes an empty list, not null.
            /// </summary>
            public BoostedXpDB UnPackTo(BoostedXpDB _o)
            {
                _o.playerBoostedXpContexts = new List<PlayerBoostedXpContext>();
                for (var _j = 0; _j < this.PlayerBoostedXpContextsLength; ++_j) { _o.playerBoostedXpContexts.Add(this.PlayerBoostedXpContexts(_j).HasValue ? this.PlayerBoostedXpContexts(_j).Value.UnPack() : null); }

                return _o;
            }

            /// <summary>
            /// A null database packs to the default offset. Each context is packed first, then the
            /// offset vector, then the table that points to it, in the order the builder requires.
            /// </summary>
            public static Offset<BoostedXpDB.FbBoostedXpDB> Pack(FlatBufferBuilder builder, BoostedXpDB _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<BoostedXpDB.FbBoostedXpDB>);

                var _playerBoostedXpContexts = default(VectorOffset);
                if (_o.playerBoostedXpContexts != null)
                {
                    var __playerBoostedXpContexts = new Offset<LansaLix.Ares.PlayerBoostedXpContext.FbPlayerBoostedXpContext>[_o.playerBoostedXpContexts.Count];
                    for (var _j = 0; _j < __playerBoostedXpContexts.Length; ++_j) { __playerBoostedXpContexts[_j] = PlayerBoostedXpContext.FbPlayerBoostedXpContext.Pack(builder, _o.playerBoostedXpContexts[_j], context); }
                    _playerBoostedXpContexts = BoostedXpDB.FbBoostedXpDB.CreatePlayerBoostedXpContextsVector(builder, context, __playerBoostedXpContexts);
                }

                return BoostedXpDB.FbBoostedXpDB.CreateFbBoostedXpDB(
                    builder,
                    context,
                    _playerBoostedXpContexts);
            }
        };

        /// <summary>
        /// Read-only surface over the same lookups; it exposes no registration or mutation.
        /// </summary>
        public interface IReadonly : IVerifyHash
        {
            bool GetHasEntity(EntityHandle unitHandle);
            bool TryGetBoostedXpEarned(EntityHandle unitHandle, out int value);
            bool TryGetBoostedXpLastAwardDayAndPartialDayDeduction(EntityHandle unitHandle, out int dayOfYear, out int deduction);
            bool TryGetStartTimeSecondsForLastDailyChallengeXpBoost(EntityHandle unitHandle, out long seconds);
            bool TryGetBoostXpForDailyChallenge(EntityHandle unitHandle, out bool boostXp);
        }

    }
}

/*
 * Keeps one PlayerVotingContext per registered player entity and routes each per-player channeling
 * query or update to the context found for a given entity handle. The contexts live in a list,
 * which is the state that gets serialized, copied and hashed. A cache keyed by handle sits beside
 * the list for lookups, and InitCache rebuilds it from the list. RegisterEntity and
 * UnregisterEntity change both containers together, while CopyTo and UnPackTo clear the cache and
 * replace the list. The nested FbPlayerVotingDB struct reads and writes the list as a FlatBuffers
 * table with a single vector field.
 */
using System;
using System.Collections.Generic;
using FlatBuffers;

namespace LansaLix.Ares {
    public class PlayerVotingDB : IVerifyHash, IWorldStateSystem, IWorldStateSystemReadonly, ICopyTo<PlayerVotingDB>, PlayerVotingDB.IReadonly {
        /// <summary>
        /// A view over a FlatBuffers table. Its only field, slot 0 at vtable offset 4, is a vector
        /// of offsets to FbPlayerVotingContext tables. The struct itself holds nothing but the
        /// Table position and its buffer.
        /// </summary>
        public struct FbPlayerVotingDB : IFlatbufferObject {
            private Table __p;

            public ByteBuffer ByteBuffer { get { return __p.bb; } }

            /// <summary>
            /// Calling this constant member binds the code to a FlatBuffers runtime that defines
            /// it, so a mismatched library fails to compile.
            /// </summary>
            public static void ValidateVersion() {
                FlatBufferConstants.FLATBUFFERS_1_12_0();
            }

            public static FbPlayerVotingDB GetRootAsFbPlayerVotingDB(ByteBuffer _bb) {
                return GetRootAsFbPlayerVotingDB(_bb, default);
            }

            public static FbPlayerVotingDB GetRootAsFbPlayerVotingDB(ByteBuffer _bb, FbPlayerVotingDB obj) {
                // The root is found through a 4-byte offset stored at the current Position,
                // relative to that Position. For example, with Position 0 and a stored int of 12,
                // the table starts at byte 12.
                return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);
            }

            public void __init(int _i, ByteBuffer _bb) {
                __p = new Table(_i, _bb);
            }

            public FbPlayerVotingDB __assign(int _i, ByteBuffer _bb) {
                __init(_i, _bb);
                return this;
            }

            /// <summary>
            /// __offset(4) looks up field slot 0 in the vtable, and a result of 0 means the vector
            /// was never written, which gives null. Otherwise element j sits at vector start + j*4,
            /// and __indirect follows that relative offset to the child table. The code does not
            /// check j, so it must lie between 0 and PlayerVotingContextsLength-1.
            /// </summary>
            public PlayerVotingContext.FbPlayerVotingContext? PlayerVotingContexts(int j) {
                int o = __p.__offset(4);
                return o != 0 ? new PlayerVotingContext.FbPlayerVotingContext?(new PlayerVotingContext.FbPlayerVotingContext()
                    .__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb)) : null;
            }

            /// <summary>
            /// A missing vector field reads as length 0, the same as an empty vector.
            /// </summary>
            public int PlayerVotingContextsLength {
                get {
                    int o = __p.__offset(4);
                    return o != 0 ? __p.__vector_len(o) : 0;
                }
            }

            /// <summary>
            /// Builds the table in a single call. When a default (0) vector offset is passed,
            /// AddOffset sees it equal to its default of 0 and omits the field, so readers get
            /// length 0.
            /// </summary>
            public static Offset<FbPlayerVotingDB> CreateFbPlayerVotingDB(FlatBufferBuilder builder,
                IFlatBufferContext context,
                VectorOffset playerVotingContextsOffset = default) {
                builder.StartTable(1);
                PlayerVotingDB.FbPlayerVotingDB.AddPlayerVotingContexts(builder, playerVotingContextsOffset);
                return PlayerVotingDB.FbPlayerVotingDB.EndFbPlayerVotingDB(builder);
            }

            public static void StartFbPlayerVotingDB(FlatBufferBuilder builder) { builder.StartTable(1); }

            public static void AddPlayerVotingContexts(FlatBufferBuilder builder, VectorOffset playerVotingContextsOffset) {
                builder.AddOffset(0, playerVotingContextsOffset.Value, 0);
            }

            /// <summary>
            /// FlatBuffers fills the buffer back to front, so adding from the last element to the
            /// first leaves data[0] first. For example, {A, B} is added as B then A and reads back
            /// as A, B. The child tables must be finished before StartVector, because the builder
            /// cannot nest objects.
            /// </summary>
            public static VectorOffset CreatePlayerVotingContextsVector(FlatBufferBuilder builder, IFlatBufferContext context,
                Offset<PlayerVotingContext.FbPlayerVotingContext>[] data) {
                builder.StartVector(4, data.Length, 4);
                for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value);
                return builder.EndVector();
            }

            /// <summary>
            /// Produces the same vector as CreatePlayerVotingContextsVector, but hands the whole
            /// array to builder.Add in one call instead of the reverse loop.
            /// </summary>
            public static VectorOffset CreatePlayerVotingContextsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context,
                Offset<PlayerVotingContext.FbPlayerVotingContext>[] data) {
                builder.StartVector(4, data.Length, 4);
                builder.Add(data);
                return builder.EndVector();
            }

            /// <summary>
            /// For building by hand: the caller adds numElems offsets from last to first and then
            /// calls builder.EndVector.
            /// </summary>
            public static void StartPlayerVotingContextsVector(FlatBufferBuilder builder, int numElems) {
                builder.StartVector(4, numElems, 4);
            }

            public static Offset<FbPlayerVotingDB> EndFbPlayerVotingDB(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbPlayerVotingDB>(o);
            }

            /// <summary>
            /// The constructor wires the cache to InitCache before UnPackTo fills the list.
            /// </summary>
            public PlayerVotingDB UnPack() {
                PlayerVotingDB _o = new PlayerVotingDB();
                UnPackTo(_o);
                return _o;
            }

            public PlayerVotingDB UnPackTo(PlayerVotingDB _o) {
                // Replaces the target's list outright, so any previous contexts in it are dropped;
                // the cache is cleared here and filled from the new list through InitCache.
                _o.playerVotingContextsCache.Clear();
                _o.playerVotingContexts = new List<PlayerVotingContext>();
                // List position j matches vector index j, so the buffer order becomes the list
                // order that GetVerifyHash and the ClearAll loops follow. HasValue is false only
                // when the field is absent, and in that case the length is 0 and this loop body
                // never runs.
                for (int _j = 0; _j < this.PlayerVotingContextsLength; ++_j) {
                    _o.playerVotingContexts.Add(this.PlayerVotingContexts(_j).HasValue
                        ? this.PlayerVotingContexts(_j).Value.UnPack()
                        : null);
                }

                return _o;
            }

            /// <summary>
            /// A null object packs to a default offset of 0. A null list leaves the vector offset
            /// at default, which CreateFbPlayerVotingDB then omits. Every child table is packed
            /// before the vector and the root table are started, because the builder allows only
            /// one open object at a time. For example, two contexts give two child tables, then a
            /// 2-element vector, then this table.
            /// </summary>
            public static Offset<PlayerVotingDB.FbPlayerVotingDB> Pack(FlatBufferBuilder builder, PlayerVotingDB _o,
                IFlatBufferContext context) {
                if (_o == null) return default(Offset<PlayerVotingDB.FbPlayerVotingDB>);
                VectorOffset playerVotingContextsOffset = default(VectorOffset);
                if (_o.playerVotingContexts != null) {
                    Offset<PlayerVotingContext.FbPlayerVotingContext>[] __playerVotingContexts =
                        new Offset<PlayerVotingContext.FbPlayerVotingContext>[_o.playerVotingContexts.Count];
                    for (int _j = 0; _j < __playerVotingContexts.Length; ++_j) {
                        __playerVotingContexts[_j] = PlayerVotingContext.FbPlayerVotingContext.Pack(builder,
                            _o.playerVotingContexts[_j], context);
                    }

                    playerVotingContextsOffset =
                        PlayerVotingDB.FbPlayerVotingDB.CreatePlayerVotingContextsVector(builder,
                            context, __playerVotingContexts);
                }

                return PlayerVotingDB.FbPlayerVotingDB.CreateFbPlayerVotingDB(builder, context,
                    playerVotingContextsOffset);
            }
        }

        [WsNotCopied]
        EntityHandleCache<PlayerVotingContext> playerVotingContextsCache;

        /// <summary>
        /// This list is the state that gets stored. Add appends and Remove deletes, so its order is
        /// registration order minus any unregistered entries.
        /// </summary>
        List<PlayerVotingContext> playerVotingContexts = new List<PlayerVotingContext>();

        /// <summary>
        /// The cache receives InitCache as its way to rebuild from the list, which is why CopyTo
        /// and UnPackTo only need to clear it after replacing the list.
        /// </summary>
        public PlayerVotingDB() {
            this.playerVotingContextsCache = new EntityHandleCache<PlayerVotingContext>(this.InitCache);
        }

        /// <summary>
        /// Each context is keyed by its owner handle, the same key RegisterEntity uses, so lookups
        /// after a rebuild match lookups after registration.
        /// </summary>
        void InitCache() {
            foreach (PlayerVotingContext playerVotingContext in this.playerVotingContexts) {
                this.playerVotingContextsCache.Add(playerVotingContext.GetOwnerEntityHandle(), playerVotingContext);
            }
        }

        // Getters for when user is channeling

        // Chunk
        public string GetChannelingChunk(EntityHandle entHandle) {
            // If the handle has no context, FindPlayerVotingContext asserts and this returns
            // string.Empty instead of throwing.
            PlayerVotingContext votingContext = this.FindPlayerVotingContext(entHandle);
            return votingContext == null ? string.Empty : votingContext.GetChannelingChunk();
        }

        public void SetChannelingChunk(EntityHandle entHandle, string chunkGuid) {
            PlayerVotingContext votingContext = this.FindPlayerVotingContext(entHandle);
            // The null-conditional call turns an unknown handle into a no-op, apart from the
            // assert inside FindPlayerVotingContext.
            votingContext?.SetChannelingChunk(chunkGuid);
        }

        public void ClearChannelingChunk(EntityHandle entHandle) {
            PlayerVotingContext votingContext = this.FindPlayerVotingContext(entHandle);
            votingContext?.ClearChannelingChunk();
        }

        public void ClearAllChannelingChunks() {
            // The ClearAll methods walk the list directly, so they reach every registered context
            // without cache lookups or asserts.
            foreach (PlayerVotingContext votingContext in this.playerVotingContexts) {
                votingContext.ClearChannelingChunk();
            }
        }

        // Generic Interactables
        public void SetChannelingInteractable(EntityHandle entHandle, EntityHandle interactableHandle) {
            PlayerVotingContext votingContext = this.FindPlayerVotingContext(entHandle);
            votingContext?.SetChannelingGenericInteractable(interactableHandle);
        }

        public EntityHandle GetChannelingGenericInteractable(EntityHandle entHandle) {
            PlayerVotingContext votingContext = this.FindPlayerVotingContext(entHandle);
            // InvalidEntity is the result for an unknown handle.
            return votingContext == null ? EntityHandle.InvalidEntity : votingContext.GetChannelingGenericInteractable();
        }

        public void ClearChannelingGenericInteractables(EntityHandle entHandle) {
            PlayerVotingContext votingContext = this.FindPlayerVotingContext(entHandle);
            votingContext?.ClearChannelingGenericInteractable();
        }

        public void ClearAllChannelingGenericInteractables() {
            foreach (PlayerVotingContext votingContext in this.playerVotingContexts) {
                votingContext.ClearChannelingGenericInteractable();
            }
        }

        // New Run Interactable
        public void SetChannelingNewRunInteractable(EntityHandle entHandle, EntityHandle newRunInteractableHandle) {
            PlayerVotingContext votingContext = this.FindPlayerVotingContext(entHandle);
            votingContext?.SetChannelingNewRunInteractable(newRunInteractableHandle);
        }

        public EntityHandle GetChannelingNewRunInteractable(EntityHandle entHandle) {
            PlayerVotingContext votingContext = this.FindPlayerVotingContext(entHandle);
            // With no context, the ?? yields InvalidEntity, the same outcome the ternary gives in
            // the other handle getters.
            return votingContext?.GetChannelingNewRunInteractable() ?? EntityHandle.InvalidEntity;
        }

        public void ClearChannelingNewRunInteractable(EntityHandle entHandle) {
            PlayerVotingContext votingContext = this.FindPlayerVotingContext(entHandle);
            votingContext?.ClearChannelingNewRunInteractable();
        }

        public void ClearAllChannelingNewRunInteractables() {
            foreach (PlayerVotingContext votingContext in this.playerVotingContexts) {
                votingContext.ClearChannelingNewRunInteractable();
            }
        }

        // Stage
        public struct ChannelingStageResult {
            public string stageGuid;
            public string mutatorGuid;
            public string bookGuid;
        }

        public ChannelingStageResult GetChannelingStage(EntityHandle entHandle) {
            PlayerVotingContext votingContext = this.FindPlayerVotingContext(entHandle);
            // The struct is declared without new, so C# requires each field to be assigned before
            // it is returned. With an unknown handle all three fields come out as String.Empty.
            ChannelingStageResult outStageResult;
            outStageResult.stageGuid = votingContext != null ? votingContext.GetChannelingStage() : String.Empty;
            outStageResult.mutatorGuid = votingContext != null ? votingContext.GetChannelingMutator() : String.Empty;
            outStageResult.bookGuid = votingContext != null ? votingContext.GetChannelingBook() : String.Empty;
            return outStageResult;
        }

        /// <summary>
        /// Stage, mutator and book are passed to the context in one call so they stay consistent
        /// with one another.
        /// </summary>
        public void SetChannelingStage(EntityHandle entHandle, string stageGuid, string mutatorGuid, string bookGuid) {
            PlayerVotingContext votingContext = this.FindPlayerVotingContext(entHandle);
            votingContext?.SetChannelingStage(stageGuid, mutatorGuid, bookGuid);
        }

        public void ClearChannelingStage(EntityHandle entHandle) {
            PlayerVotingContext votingContext = this.FindPlayerVotingContext(entHandle);
            votingContext?.ClearChannelingStage();
        }

        // villain
        public string GetChannelingVillain(EntityHandle playerHandle) {
            PlayerVotingContext votingContext = this.FindPlayerVotingContext(playerHandle);
            return votingContext == null ? string.Empty : votingContext.GetChannelingVillain();
        }

        public void SetChannelingVillain(EntityHandle playerHandle, string villain) {
            PlayerVotingContext votingContext = this.FindPlayerVotingContext(playerHandle);
            votingContext?.SetChannelingVillain(villain);
        }

        public void ClearChannelingVillain(EntityHandle playerHandle) {
            PlayerVotingContext votingContext = this.FindPlayerVotingContext(playerHandle);
            votingContext?.ClearChannelingVillain();
        }

        public void ClearAllChannelingVillains() {
            foreach (PlayerVotingContext votingContext in this.playerVotingContexts) {
                votingContext.ClearChannelingVillain();
            }
        }

        public void ClearAllChannelingStages() {
            foreach (PlayerVotingContext votingContext in this.playerVotingContexts) {
                votingContext.ClearChannelingStage();
            }
        }

        // Combat Zone
        public EntityHandle GetChannelingCombatZone(EntityHandle entHandle) {
            PlayerVotingContext votingContext = this.FindPlayerVotingContext(entHandle);
            return votingContext == null ? EntityHandle.InvalidEntity : votingContext.GetChannelingCombatZone();
        }

        public void SetChannelingCombatZone(EntityHandle entHandle, EntityHandle combatZoneHandle) {
            PlayerVotingContext votingContext = this.FindPlayerVotingContext(entHandle);
            votingContext?.SetChannelingCombatZone(combatZoneHandle);
        }

        public void ClearChannelingCombatZone(EntityHandle entHandle) {
            PlayerVotingContext votingContext = this.FindPlayerVotingContext(entHandle);
            votingContext?.ClearChannelingCombatZone();
        }

        public void ClearAllChannelingCombatZones() {
            foreach (PlayerVotingContext votingContext in this.playerVotingContexts) {
                votingContext.ClearChannelingCombatZone();
            }
        }

        // General
        public void SetIsInputLockedForChanneling(EntityHandle entHandle, bool inputLocked) {
            PlayerVotingContext votingContext = this.FindPlayerVotingContext(entHandle);
            votingContext?.SetIsInputLockedForChanneling(inputLocked);
        }

        public bool GetIsInputLockedForChanneling(EntityHandle entHandle) {
            PlayerVotingContext votingContext = this.FindPlayerVotingContext(entHandle);
            // The && short-circuits, so an unknown handle reads as not locked (false).
            return votingContext != null && votingContext.GetIsInputLockedForChanneling();
        }

        public void SetPreviousAgreedVoteHandle(EntityHandle entHandle, EntityHandle setPreviousAgreedVoteHandle) {
            PlayerVotingContext votingContext = this.FindPlayerVotingContext(entHandle);
            votingContext?.SetPreviousAgreedVoteHandle(setPreviousAgreedVoteHandle);
        }

        /// <summary>
        /// The previous agreed vote handle is stored per player, and InvalidEntity is returned when
        /// the player has no context.
        /// </summary>
        public EntityHandle GetPreviousAgreedVoteHandle(EntityHandle entHandle) {
            PlayerVotingContext votingContext = this.FindPlayerVotingContext(entHandle);
            return votingContext == null ? EntityHandle.InvalidEntity : votingContext.GetPreviousAgreedVoteHandle();
        }

        /// <summary>
        /// The assertion passes when a context is found or when expectToFind is false. The public
        /// accessors keep the default of true and so treat a missing player as an error, while
        /// GetHasEntity and UnregisterEntity pass false.
        /// </summary>
        PlayerVotingContext FindPlayerVotingContext(EntityHandle entHandle, bool expectToFind = true) {
            PlayerVotingContext context = this.playerVotingContextsCache.Get(entHandle);
            Log.Assert(LogGroups.Engine, context != null || (!expectToFind), entHandle.ToString());
            return context;
        }

        public PlayerVotingDB CopyTo(PlayerVotingDB copyTo) {
            // Both destination containers are emptied first so that no stale context survives. The
            // cache is not copied, because it is rebuilt from the copied list through InitCache.
            copyTo.playerVotingContextsCache.Clear();
            copyTo.playerVotingContexts.Clear();

            CoreUtilShared.CopyTo(this.playerVotingContexts, copyTo.playerVotingContexts);

            // Returning copyTo lets a caller use the result directly.
            return copyTo;
        }

        public bool GetHasEntity(EntityHandle entHandle) {
            // Passing expectToFind: false avoids the assert, so a missing entity reads as false.
            // RegisterEntity relies on this for its duplicate check.
            PlayerVotingContext context = FindPlayerVotingContext(entHandle, expectToFind: false);
            return context != null;
        }

        public int GetVerifyHash(VerifyHash hash) {
            // Only the list feeds the hash, in list order. The cache is derived from it and adds
            // nothing.
            hash.AdvanceList(this.playerVotingContexts);

            return hash.hash;
        }

        public void RegisterEntity(EntityHandle entHandle) {
            // Registering the same handle twice trips this assert.
            Log.Assert(LogGroups.Gameplay, !GetHasEntity(entHandle));

            PlayerVotingContext votingContext = new PlayerVotingContext(entHandle);
            this.playerVotingContexts.Add(votingContext);
            // The cache key comes from GetOwnerEntityHandle, matching InitCache, so the cache
            // stays identical to one rebuilt from the list.
            this.playerVotingContextsCache.Add(votingContext.GetOwnerEntityHandle(), votingContext);
        }

        public void UnregisterEntity(EntityHandle entHandle) {
            // An unknown handle is ignored without asserting. A known one is removed from both the
            // list and the cache so the two containers stay in step.
            PlayerVotingContext votingContext = this.FindPlayerVotingContext(entHandle, expectToFind: false);
            if (votingContext != null) {
                this.playerVotingContexts.Remove(votingContext);
                this.playerVotingContextsCache.Remove(votingContext.GetOwnerEntityHandle());
            }
        }

        /// <summary>
        /// Exposes only queries, not the Set or Clear methods. The getters still go through
        /// FindPlayerVotingContext, so reading an unregistered handle through this interface also
        /// asserts.
        /// </summary>
        public interface IReadonly {
            string GetChannelingChunk(EntityHandle entHandle);

            ChannelingStageResult GetChannelingStage(EntityHandle entHandle);

            EntityHandle GetChannelingCombatZone(EntityHandle entHandle);

            string GetChannelingVillain(EntityHandle playerHandle);

            EntityHandle GetChannelingGenericInteractable(EntityHandle entHandle);

            EntityHandle GetChannelingNewRunInteractable(EntityHandle entHandle);

            int GetVerifyHash(VerifyHash hash);

            bool GetHasEntity(EntityHandle entHandle);

            bool GetIsInputLockedForChanneling(EntityHandle entHandle);

            EntityHandle GetPreviousAgreedVoteHandle(EntityHandle entHandle);
        }
    }
}

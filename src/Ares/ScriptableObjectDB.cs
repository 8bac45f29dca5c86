/*
 * Keeps one ScriptableObjectState per registered entity handle, each holding a guid string. The
 * states live in a list, and that list is what gets hashed, copied and serialized. An
 * EntityHandleCache keyed by handle serves lookups. RegisterEntity and UnregisterEntity change the
 * list and the cache together, while SetGuid, TryGetGuid and GetHasEntity all read through
 * TryGetScriptableObject, which consults only the cache. CopyTo and the nested UnPackTo overwrite
 * the list and clear the cache instead of copying it; the cache is built with InitCache, which
 * adds each listed state by its handle.
 */
using System;
using System.Collections.Generic;
using FlatBuffers;

namespace LansaLix.Ares
{
    public class ScriptableObjectDB : IWorldStateSystem, IWorldStateSystemReadonly, IVerifyHash, ScriptableObjectDB.IReadonly
    {
        /// <summary>
        /// Lookup index from handle to state, marked WsNotCopied and left out of CopyTo,
        /// GetVerifyHash and Pack, so only the list below counts as stored state.
        /// </summary>
        [WsNotCopied]
        EntityHandleCache<ScriptableObjectState> scriptableObjectStatesCache = null;

        /// <summary>
        /// The states in registration order; RegisterEntity puts the same instance in this list and
        /// in the cache, so a guid set later is seen through both.
        /// </summary>
        private List<ScriptableObjectState> scriptableObjectStates = new List<ScriptableObjectState>();

        public ScriptableObjectDB()
        {
            // InitCache is handed to the cache so it can be filled from the list; the cache object
            // is created once here, and CopyTo and UnPackTo only clear it.
            scriptableObjectStatesCache = new EntityHandleCache<ScriptableObjectState>(InitCache);
        }

        public ScriptableObjectDB CopyTo(ScriptableObjectDB copyTo)
        {
            // The copy's cached entries were keyed to its previous list contents, so they are
            // dropped before that list is overwritten below.
            copyTo.scriptableObjectStatesCache.Clear();

            CoreUtilShared.CopyTo(scriptableObjectStates, copyTo.scriptableObjectStates);

            return copyTo;
        }

        public int GetVerifyHash(VerifyHash hash)
        {
            // Only the list feeds the hash, so two databases with the same states hash alike
            // whatever their caches hold.
            hash.AdvanceList(scriptableObjectStates);
            return hash.hash;
        }

        private void InitCache()
        {
            // Adds every listed state under its handle; with an empty list the cache stays empty.
            foreach (ScriptableObjectState state in scriptableObjectStates)
            {
                scriptableObjectStatesCache.Add(state.GetEntityHandle(), state);
            }
        }

        public void RegisterEntity(EntityHandle entHandle)
        {
            // Registering a handle that already has a state trips this assertion, whose message is
            // empty.
            Log.Assert(LogGroups.Gameplay, !GetHasEntity(entHandle), string.Empty);
            ScriptableObjectState newState = new ScriptableObjectState(entHandle);
            scriptableObjectStates.Add(newState);
            scriptableObjectStatesCache.Add(newState.GetEntityHandle(), newState);
        }

        public void UnregisterEntity(EntityHandle entHandle)
        {
            foreach (ScriptableObjectState state in scriptableObjectStates)
            {
                if (state.GetEntityHandle() == entHandle)
                {
                    // The removal is followed at once by break, so the foreach never advances
                    // after the list has changed; an unknown handle leaves both list and cache
                    // untouched.
                    scriptableObjectStates.Remove(state);
                    scriptableObjectStatesCache.Remove(state.GetEntityHandle());
                    break;
                }
            }
        }

        public bool GetHasEntity(EntityHandle entHandle)
        {
            // Answered from the cache alone, without scanning the list.
            return TryGetScriptableObject(entHandle, out _);
        }

        public void SetGuid(EntityHandle entHandle, string scriptableObjectGuid)
        {
            // A handle with no state is ignored, so SetGuid never creates an entry; RegisterEntity
            // has to come first.
            if (TryGetScriptableObject(entHandle, out ScriptableObjectState scriptableObject))
            {
                scriptableObject.SetScriptableObjectGuid(scriptableObjectGuid);
            }
        }

        public bool TryGetGuid(EntityHandle entHandle, out string value, bool expectToFind = false)
        {
            bool found = false;
            // On a miss the caller gets string.Empty and false; the assertion below fails only
            // when expectToFind is true and nothing was found, and then logs the handle.
            value = string.Empty;
            if (TryGetScriptableObject(entHandle, out ScriptableObjectState scriptableObject))
            {
                value = scriptableObject.GetScriptableObjectGuid();
                found = true;
            }
            Log.Assert(LogGroups.Gameplay, !expectToFind || found, entHandle.ToString());
            return found;
        }

        private bool TryGetScriptableObject(EntityHandle forEntHandle, out ScriptableObjectState value)
        {
            ScriptableObjectState state = scriptableObjectStatesCache.Get(forEntHandle);
            value = state;
            // A null from the cache means the handle has no state and becomes false.
            return state != null;
        }

        // Interfaces //
        public interface IReadonly
        {
            /// <summary>
            /// Read-only view offering the two lookups and no way to register entities or set
            /// guids.
            /// </summary>
            bool GetHasEntity(EntityHandle entHandle);
            bool TryGetGuid(EntityHandle entHandle, out string value, bool expectToFind = false);
        }

        #region FlatBuffers
        /// <summary>
        /// Reads a serialized table in place; its single field is a vector of per-entity state
        /// tables.
        /// </summary>
        public struct FbScriptableObjectDB : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbScriptableObjectDB GetRootAsFbScriptableObjectDB(ByteBuffer _bb) { return GetRootAsFbScriptableObjectDB(_bb, new FbScriptableObjectDB()); }
            /// <summary>
            /// The buffer starts with a 32-bit offset to the root table relative to the buffer's
            /// Position, so the table begins at that value plus Position.
            /// </summary>
            public static FbScriptableObjectDB GetRootAsFbScriptableObjectDB(ByteBuffer _bb, FbScriptableObjectDB obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbScriptableObjectDB __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public ScriptableObjectState.FbScriptableObjectState? ScriptableObjectStates(int j)
            {
                // Vtable slot 4 is field 0, and a zero offset means the vector was never written,
                // giving null. Each element is a 4-byte offset followed with __indirect, so
                // element j sits at vector start + j * 4.
                int o = __p.__offset(4);
                return o != 0 ? (ScriptableObjectState.FbScriptableObjectState?)(new ScriptableObjectState.FbScriptableObjectState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null;
            }
            /// <summary>
            /// Reads as 0 when the vector field is absent, which is what Pack writes for a null
            /// list.
            /// </summary>
            public int ScriptableObjectStatesLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

            public static Offset<FbScriptableObjectDB> CreateFbScriptableObjectDB(FlatBufferBuilder builder,
                IFlatBufferContext context,
                VectorOffset scriptableObjectStatesOffset = default(VectorOffset))
            {
                builder.StartTable(1);
                AddScriptableObjectStates(builder, scriptableObjectStatesOffset);
                return EndFbScriptableObjectDB(builder);
            }

            public static void StartFbScriptableObjectDB(FlatBufferBuilder builder) { builder.StartTable(1); }
            /// <summary>
            /// With default 0, an unset VectorOffset (value 0) is skipped and the field is left out
            /// of the table.
            /// </summary>
            public static void AddScriptableObjectStates(FlatBufferBuilder builder, VectorOffset scriptableObjectStatesOffset) { builder.AddOffset(0, scriptableObjectStatesOffset.Value, 0); }
            /// <summary>
            /// The builder writes back to front, so offsets are added from last to first, leaving
            /// element 0 first in the finished vector.
            /// </summary>
            public static VectorOffset CreateScriptableObjectStatesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<ScriptableObjectState.FbScriptableObjectState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateScriptableObjectStatesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<ScriptableObjectState.FbScriptableObjectState>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartScriptableObjectStatesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static Offset<FbScriptableObjectDB> EndFbScriptableObjectDB(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbScriptableObjectDB>(o);
            }

            public ScriptableObjectDB UnPack()
            {
                var _o = new ScriptableObjectDB();
                return UnPackTo(_o);
            }
            public ScriptableObjectDB UnPackTo(ScriptableObjectDB _o)
            {
                // Replaces the list and clears the cache.
                _o.scriptableObjectStatesCache.Clear();
                _o.scriptableObjectStates = new List<ScriptableObjectState>();
                // An absent element is stored as null, keeping list positions aligned with the
                // serialized vector.
                for (var _j = 0; _j < this.ScriptableObjectStatesLength; ++_j) { _o.scriptableObjectStates.Add(this.ScriptableObjectStates(_j).HasValue ? this.ScriptableObjectStates(_j).Value.UnPack() : null); }
                return _o;
            }

            public static Offset<FbScriptableObjectDB> Pack(FlatBufferBuilder builder, ScriptableObjectDB _o, IFlatBufferContext context)
            {
                // A null database packs to the default offset, meaning no table.
                if (_o == null) return default(Offset<FbScriptableObjectDB>);
                var _scriptableObjectStates = default(VectorOffset);
                if (_o.scriptableObjectStates != null)
                {
                    var __scriptableObjectStates = new Offset<ScriptableObjectState.FbScriptableObjectState>[_o.scriptableObjectStates.Count];
                    // Every state table is finished before the vector is started, and the vector
                    // before CreateFbScriptableObjectDB opens the outer table, since a
                    // FlatBufferBuilder cannot build one object while another is open.
                    for (var _j = 0; _j < __scriptableObjectStates.Length; ++_j) { __scriptableObjectStates[_j] = ScriptableObjectState.FbScriptableObjectState.Pack(builder, _o.scriptableObjectStates[_j], context); }
                    _scriptableObjectStates = CreateScriptableObjectStatesVector(builder, context, __scriptableObjectStates);
                }
                return CreateFbScriptableObjectDB(builder,
                    context,
                    _scriptableObjectStates);
            }
        }
        #endregion
    }
}

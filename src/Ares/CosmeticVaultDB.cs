/*
 * Keeps the cosmetic vault state of every registered unit as a list of CosmeticVaultContext
 * objects and forwards per-unit reads and writes to the matching context. Each per-unit call goes
 * through TryFindContext, a linear search on UnitHandle. A unit must therefore be registered with
 * RegisterEntity before any setter has an effect. For an unknown unit, setters do nothing and
 * getters return fixed fallbacks. The nested struct serializes the list as a FlatBuffers vector of
 * context tables, and CopyTo and GetVerifyHash cover the same list.
 */
using System;
using System.Collections.Generic;
using FlatBuffers;

namespace LansaLix.Ares
{
    public class CosmeticVaultDB : IWorldStateSystem, IWorldStateSystemReadonly, IVerifyHash, CosmeticVaultDB.IReadonly
    {
        /// <summary>
        /// Zero-copy view over a table with one field: a vector of offsets to context tables, in
        /// vtable slot 4.
        /// </summary>
        public struct FbCosmeticVaultDB : FlatBuffers.IFlatbufferObject
        {
            private Table __p;
            public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbCosmeticVaultDB GetRootAsFbCosmeticVaultDB(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbCosmeticVaultDB(_bb, new CosmeticVaultDB.FbCosmeticVaultDB()); }
            public static FbCosmeticVaultDB GetRootAsFbCosmeticVaultDB(FlatBuffers.ByteBuffer _bb, CosmeticVaultDB.FbCosmeticVaultDB obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbCosmeticVaultDB __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Elements are 4-byte offsets followed through __indirect. j is not bounds-checked, so
            /// keep it below CosmeticVaultContextsLength.
            /// </summary>
            public CosmeticVaultContext.FbCosmeticVaultContext? CosmeticVaultContexts(int j) { int o = __p.__offset(4); return o != 0 ? (CosmeticVaultContext.FbCosmeticVaultContext?)(new CosmeticVaultContext.FbCosmeticVaultContext()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int CosmeticVaultContextsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

            public static Offset<CosmeticVaultDB.FbCosmeticVaultDB> CreateFbCosmeticVaultDB(FlatBufferBuilder builder, IFlatBufferContext context,
                VectorOffset cosmeticVaultContextsOffset = default(VectorOffset))
            {
                // The contexts vector must already be finished, since nothing else may be created
                // while the table is open.
                builder.StartTable(1);
                CosmeticVaultDB.FbCosmeticVaultDB.AddCosmeticVaultContexts(builder, cosmeticVaultContextsOffset);
                return CosmeticVaultDB.FbCosmeticVaultDB.EndFbCosmeticVaultDB(builder);
            }

            public static void StartFbCosmeticVaultDB(FlatBufferBuilder builder) { builder.StartTable(1); }
            public static void AddCosmeticVaultContexts(FlatBufferBuilder builder, VectorOffset cosmeticVaultContextsOffset) { builder.AddOffset(0, cosmeticVaultContextsOffset.Value, 0); }
            
            public static VectorOffset CreateCosmeticVaultContextsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<CosmeticVaultContext.FbCosmeticVaultContext>[] data)
            {
                // Pushed in reverse because the builder writes back to front, so element 0 reads
                // back as data[0].
                builder.StartVector(4, data.Length, 4);
                for (int i = data.Length - 1; i >= 0; i--)
                {
                    builder.AddOffset(data[i].Value);
                }
                return builder.EndVector();
            }

            /// <summary>
            /// Hands the whole offset array to builder.Add in one call instead of the reversed
            /// loop.
            /// </summary>
            public static VectorOffset CreateCosmeticVaultContextsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<CosmeticVaultContext.FbCosmeticVaultContext>[] data)
            {
                builder.StartVector(4, data.Length, 4);
                builder.Add(data);
                return builder.EndVector();
            }

            public static void StartCosmeticVaultContextsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static Offset<CosmeticVaultDB.FbCosmeticVaultDB> EndFbCosmeticVaultDB(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<CosmeticVaultDB.FbCosmeticVaultDB>(o);
            }
            public CosmeticVaultDB UnPack()
            {
                var _o = new CosmeticVaultDB();
                return this.UnPackTo(_o);
            }
            public CosmeticVaultDB UnPackTo(CosmeticVaultDB _o)
            {
                // Replaces the list, dropping contexts already in a reused _o. An absent element
                // is added as null.
                _o.cosmeticVaultContexts = new List<CosmeticVaultContext>();
                for (var _j = 0; _j < this.CosmeticVaultContextsLength; ++_j) {_o.cosmeticVaultContexts.Add(this.CosmeticVaultContexts(_j).HasValue ? this.CosmeticVaultContexts(_j).Value.UnPack() : null);}
                return _o;
            }
            public static Offset<CosmeticVaultDB.FbCosmeticVaultDB> Pack(FlatBufferBuilder builder, CosmeticVaultDB _o, IFlatBufferContext context)
            {
                // A null database packs to a zero offset.
                if (_o == null) return default(Offset<CosmeticVaultDB.FbCosmeticVaultDB>);
                var _cosmeticVaultContexts = default(VectorOffset);
                // Each context is packed, with its own strings and vectors, before the outer
                // vector and table are started. This follows the FlatBuffers rule that children
                // finish first.
                if (_o.cosmeticVaultContexts != null)
                {
                    var __cosmeticVaultContexts = new Offset<CosmeticVaultContext.FbCosmeticVaultContext>[_o.cosmeticVaultContexts.Count];
                    for (var _j = 0; _j < __cosmeticVaultContexts.Length; ++_j) { __cosmeticVaultContexts[_j] = CosmeticVaultContext.FbCosmeticVaultContext.Pack(builder, _o.cosmeticVaultContexts[_j], context); }
                    _cosmeticVaultContexts = CreateCosmeticVaultContextsVector(builder, context, __cosmeticVaultContexts);
                }
                return CosmeticVaultDB.FbCosmeticVaultDB.CreateFbCosmeticVaultDB(
                  builder,
                  context,
                  _cosmeticVaultContexts);
            }
        }

        /// <summary>
        /// Read surface keyed by unit handle, with no setters.
        /// </summary>
        public interface IReadonly : IVerifyHash
        {
            bool GetHasEntity(EntityHandle unitHandle);
            int GetDayLastVaultSeen(EntityHandle unitHandle);
            bool TryGetPendingRewardGuid(EntityHandle unitHandle, out string cosmeticRewardGuid);
            int GetGuardiansFoughtSinceLastVaultSeen(EntityHandle unitHandle);
            IReadOnlyList<CosmeticVaultHistoryEntry.IReadonly> GetVaultHistory(EntityHandle unitHandle);
        }

        /// <summary>
        /// Holds one context per unit in registration order. RegisterEntity refuses duplicates, and
        /// removals keep the remaining contexts in order.
        /// </summary>
        List<CosmeticVaultContext> cosmeticVaultContexts = new();

        public CosmeticVaultDB()
        {
        }

        /// <summary>
        /// Writes into copyTo's existing list through CoreUtilShared.CopyTo and returns copyTo.
        /// </summary>
        public CosmeticVaultDB CopyTo(CosmeticVaultDB copyTo)
        {
            CoreUtilShared.CopyTo(this.cosmeticVaultContexts, copyTo.cosmeticVaultContexts);
            return copyTo;
        }
        public int GetVerifyHash(VerifyHash hash)
        {
            // Feeds the contexts in list order, so registration order is part of the input.
            hash.AdvanceList(this.cosmeticVaultContexts, "GetVerifyHash", "C:\\jenkins\\workspace\\Studio_Team_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\CosmeticVault\\CosmeticVaultDB.cs", 28);
            return hash.hash;
        }

        /// <summary>
        /// Adds a context whose only non-default field is the handle. A second call for the same
        /// unit leaves the list unchanged and raises a Gameplay assert.
        /// </summary>
        public void RegisterEntity(EntityHandle unitHandle)
        {
            // GetHasEntity searches with expectToFind false, so a normal first registration does
            // not trigger the not-found assert.
            if (!GetHasEntity(unitHandle))
            {
                var context = new CosmeticVaultContext();
                context.SetUnitHandle(unitHandle);
                cosmeticVaultContexts.Add(context);

                return;
            }
            
            Log.Assert(LogGroups.Gameplay, false, $"Tried to add unit {unitHandle} to DB twice");
        }

        /// <summary>
        /// Silently ignores units that were never registered, since the lookup passes expectToFind
        /// false.
        /// </summary>
        public void UnregisterEntity(EntityHandle unitHandle)
        {
            if (TryFindContext(unitHandle, out CosmeticVaultContext val, false))
            {
                cosmeticVaultContexts.Remove(val);
            }
        }
        
        public bool GetHasEntity(EntityHandle unitHandle) => TryFindContext(unitHandle, out CosmeticVaultContext _, false);

        /// <summary>
        /// Ignores unknown units without asserting, unlike SetDayLastVaultSeen and the other
        /// forwarding setters, which use the asserting default.
        /// </summary>
        public void SetPendingCosmeticRewardGuid(EntityHandle unitHandle, string guid)
        {
            if (TryFindContext(unitHandle, out CosmeticVaultContext context, false))
            {
                context.SetPendingCosmeticRewardGuid(guid);
            }
        }

        /// <summary>
        /// Clears by storing string.Empty, which TryGetPendingRewardGuid then reports as false.
        /// </summary>
        public void RemovePendingCosmeticRewardGuid(EntityHandle unitHandle)
        {
            if (TryFindContext(unitHandle, out CosmeticVaultContext context, false))
            {
                context.SetPendingCosmeticRewardGuid(string.Empty);
            }
        }

        /// <summary>
        /// An unknown unit asserts and yields false with string.Empty. A known unit whose guid is
        /// null or empty also yields false.
        /// </summary>
        public bool TryGetPendingRewardGuid(EntityHandle unitHandle, out string cosmeticRewardGuid)
        {
            if (TryFindContext(unitHandle, out CosmeticVaultContext context))
            {
                return context.TryGetPendingCosmeticRewardGuid(out cosmeticRewardGuid);
            }

            cosmeticRewardGuid = string.Empty;
            return false;
        }
        
        public void SetDayLastVaultSeen(EntityHandle unitHandle, int dayOfYear)
        {
            if (TryFindContext(unitHandle, out CosmeticVaultContext context))
            {
                context.SetDayLastVaultSeen(dayOfYear);
            }
        }

        /// <summary>
        /// Falls back to DayOfYearUnset (-1) for an unknown unit. A registered unit that has never
        /// seen a vault holds the same value, so this result alone cannot tell the two apart.
        /// </summary>
        public int GetDayLastVaultSeen(EntityHandle unitHandle)
        {
            if (TryFindContext(unitHandle, out CosmeticVaultContext context))
            {
                return context.GetDayLastVaultSeen();
            }

            return CosmeticVaultContext.DayOfYearUnset;
        }

        /// <summary>
        /// The 0 fallback matches the value a fresh context starts with.
        /// </summary>
        public int GetGuardiansFoughtSinceLastVaultSeen(EntityHandle unitHandle)
        {
            if (TryFindContext(unitHandle, out CosmeticVaultContext context))
            {
                return context.GetGuardiansFoughtSinceLastVaultSeen();
            }

            return 0;
        }

        /// <summary>
        /// An unknown unit gets a shared empty array, while a known unit gets its live history
        /// list.
        /// </summary>
        public IReadOnlyList<CosmeticVaultHistoryEntry.IReadonly> GetVaultHistory(EntityHandle unitHandle)
        {
            if (TryFindContext(unitHandle, out CosmeticVaultContext context))
            {
                return context.GetVaultHistory();
            }
            
            return Array.Empty<CosmeticVaultHistoryEntry.IReadonly>();
        }
        
        /// <summary>
        /// Replaces that day's history entry with the given count; see
        /// CosmeticVaultContext.LoadVaultHistoryEntry.
        /// </summary>
        public void LoadVaultHistoryEntry(EntityHandle unitHandle, int dayOfYear, int numVaultsSeen)
        {
            if (TryFindContext(unitHandle, out CosmeticVaultContext context))
            {
                context.LoadVaultHistoryEntry(dayOfYear, numVaultsSeen);
            }
        }

        /// <summary>
        /// Increments or creates the day's entry and updates the last-seen day on the unit's
        /// context.
        /// </summary>
        public void AddSeenVaultToHistory(EntityHandle unitHandle, int dayOfYear)
        {
            if (TryFindContext(unitHandle, out CosmeticVaultContext context))
            {
                context.AddSeenVaultToHistory(dayOfYear);
            }
        }

        /// <summary>
        /// Removes only the first history entry for that day on the unit's context.
        /// </summary>
        public void RemoveFromVaultHistory(EntityHandle unitHandle, int dayOfYear)
        {
            if (TryFindContext(unitHandle, out CosmeticVaultContext context))
            {
                context.RemoveFromVaultHistory(dayOfYear);
            }
        }

        public void SetGuardiansFoughtSinceLastVaultSeen(EntityHandle unitHandle, int setGuardiansFoughtSinceLastVaultSeen)
        {
            if (TryFindContext(unitHandle, out CosmeticVaultContext context))
            {
                context.SetGuardiansFoughtSinceLastVaultSeen(setGuardiansFoughtSinceLastVaultSeen);
            }
        }
        
        /// <summary>
        /// Linear search comparing UnitHandle with ==, returning the first match. When nothing
        /// matches, value is null, and unless expectToFind is false a Gameplay assert reports the
        /// missing unit. The default of true means every getter and most setters assert on unknown
        /// units.
        /// </summary>
        bool TryFindContext(EntityHandle unitHandle, out CosmeticVaultContext value, bool expectToFind = true)
        {
            foreach (CosmeticVaultContext context in this.cosmeticVaultContexts)
            {
                if (context.UnitHandle == unitHandle)
                {
                    value = context;
                    return true;
                }
            }

            value = null;
            if (expectToFind)
            {
                Log.Assert(LogGroups.Gameplay, false, $"Could not find {unitHandle} in {nameof(CosmeticVaultDB)}");
            }

            return false;
        }
    }
}

/*
 * Holds one unit's cosmetic vault state and converts it to and from a FlatBuffers table: the
 * unit's handle, a pending reward guid, a guardian counter, the last day a vault was seen, and a
 * per-day history. The nested struct reads fields lazily from a ByteBuffer, and UnPack copies them
 * into a new object. Pack goes the other way, building the history vector and guid string before
 * opening the table, because FlatBuffers forbids creating them while a table is open.
 * LoadVaultHistoryEntry and AddSeenVaultToHistory never add a second history entry for a day that
 * already has one. GetVerifyHash folds every field into a shared hash.
 */
using System;
using System.Collections.Generic;
using FlatBuffers;

namespace LansaLix.Ares
{
    public class CosmeticVaultContext : IVerifyHash, ICopyTo<CosmeticVaultContext>, CosmeticVaultContext.IReadonly
    {
        /// <summary>
        /// Zero-copy view over a serialized table. __p holds the table start and buffer, and each
        /// accessor looks up its field's vtable slot (4, 6, 8, 10, 12 for fields 0 to 4). A zero
        /// offset means the field was never written, so the accessor returns its default.
        /// </summary>
        public struct FbCosmeticVaultContext : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbCosmeticVaultContext GetRootAsFbCosmeticVaultContext(ByteBuffer _bb) { return GetRootAsFbCosmeticVaultContext(_bb, new FbCosmeticVaultContext()); }
            /// <summary>
            /// The 4 bytes at the buffer's position hold a relative offset to the root table, and
            /// adding Position gives the absolute start. For example, Position 0 with a stored 12
            /// puts the table at byte 12.
            /// </summary>
            public static FbCosmeticVaultContext GetRootAsFbCosmeticVaultContext(ByteBuffer _bb, FbCosmeticVaultContext obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbCosmeticVaultContext __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// UnitHandle is stored inline as a struct, so its position is the field offset plus
            /// the table start with no indirection. The history vector is different: its elements
            /// are offsets that __indirect must follow.
            /// </summary>
            public EntityHandle.FbEntityHandle? UnitHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public int DayLastVaultSeen { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            /// <summary>
            /// Each vector element is a 4-byte offset to a history table, hence j * 4. j is not
            /// range-checked here, so callers must keep it below VaultHistoryLength.
            /// </summary>
            public CosmeticVaultHistoryEntry.FbCosmeticVaultHistoryEntry? VaultHistory(int j) { int o = __p.__offset(8); return o != 0 ? (CosmeticVaultHistoryEntry.FbCosmeticVaultHistoryEntry?)(new CosmeticVaultHistoryEntry.FbCosmeticVaultHistoryEntry()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int VaultHistoryLength { get { int o = __p.__offset(8); return o != 0 ? __p.__vector_len(o) : 0; } }
            public int GuardiansFoughtSinceLastVaultSeen { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            /// <summary>
            /// Returns null, not string.Empty, when the guid was never written. Pack omits the
            /// string for a null guid but writes an empty string for an empty one.
            /// </summary>
            public string PendingCosmeticRewardGuid { get { int o = __p.__offset(12); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            public ArraySegment<byte>? GetPendingCosmeticRewardGuidBytes() { return __p.__vector_as_arraysegment(12); }
            public byte[] GetPendingCosmeticRewardGuidArray() { return __p.__vector_as_array<byte>(12); }

            /// <summary>
            /// The vector and string offsets must already be finished before this is called, since
            /// StartTable opens the table and FlatBuffers does not allow nested creation. The
            /// EntityHandle struct is the exception: it is packed inline inside the open table.
            /// </summary>
            public static Offset<FbCosmeticVaultContext> CreateFbCosmeticVaultContext(FlatBufferBuilder builder, IFlatBufferContext context,
                EntityHandle unitHandle = default(EntityHandle),
                int dayLastVaultSeen = 0,
                VectorOffset vaultHistoryOffset = default(VectorOffset),
                int guardiansFoughtSinceLastVaultSeen = 0,
                StringOffset pendingCosmeticRewardGuidOffset = default(StringOffset))
            {
                builder.StartTable(5);
                // Fields are added in reverse slot order. AddInt and AddOffset skip a value equal
                // to their default of 0, so a zero counter reads back through the absent-field
                // path. A day of -1 is not 0, so it is written.
                CosmeticVaultContext.FbCosmeticVaultContext.AddPendingCosmeticRewardGuid(builder, pendingCosmeticRewardGuidOffset);
                CosmeticVaultContext.FbCosmeticVaultContext.AddGuardiansFoughtSinceLastVaultSeen(builder, guardiansFoughtSinceLastVaultSeen);
                CosmeticVaultContext.FbCosmeticVaultContext.AddVaultHistory(builder, vaultHistoryOffset);
                CosmeticVaultContext.FbCosmeticVaultContext.AddDayLastVaultSeen(builder, dayLastVaultSeen);
                CosmeticVaultContext.FbCosmeticVaultContext.AddUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, unitHandle, context));
                return CosmeticVaultContext.FbCosmeticVaultContext.EndFbCosmeticVaultContext(builder);
            }

            public static void StartFbCosmeticVaultContext(FlatBufferBuilder builder) { builder.StartTable(5); }
            public static void AddUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> unitHandleOffset) { builder.AddStruct(0, unitHandleOffset.Value, 0); }
            public static void AddDayLastVaultSeen(FlatBufferBuilder builder, int dayLastVaultSeen) { builder.AddInt(1, dayLastVaultSeen, 0); }
            public static void AddVaultHistory(FlatBufferBuilder builder, VectorOffset vaultHistoryOffset) { builder.AddOffset(2, vaultHistoryOffset.Value, 0); }
            
            public static VectorOffset CreateVaultHistoryVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<CosmeticVaultHistoryEntry.FbCosmeticVaultHistoryEntry>[] data)
            {
                // Elements are pushed last to first because the builder writes back to front. This
                // way data[0] is element 0 when read.
                builder.StartVector(4, data.Length, 4);
                for (int i = data.Length - 1; i >= 0; i--)
                {
                    builder.AddOffset(data[i].Value);
                }
                return builder.EndVector();
            }

            public static VectorOffset CreateVaultHistoryVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<CosmeticVaultHistoryEntry.FbCosmeticVaultHistoryEntry>[] data)
            {
                // Hands the whole offset array to builder.Add in one call instead of looping over
                // it element by element.
                builder.StartVector(4, data.Length, 4);
                builder.Add(data);
                return builder.EndVector();
            }

            /// <summary>
            /// For manual building: after this, the caller adds numElems offsets in reverse and
            /// finishes with builder.EndVector().
            /// </summary>
            public static void StartVaultHistoryVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddGuardiansFoughtSinceLastVaultSeen(FlatBufferBuilder builder, int guardiansFoughtSinceLastVaultSeen) { builder.AddInt(3, guardiansFoughtSinceLastVaultSeen, 0); }
            public static void AddPendingCosmeticRewardGuid(FlatBufferBuilder builder, StringOffset pendingCosmeticRewardGuidOffset) { builder.AddOffset(4, pendingCosmeticRewardGuidOffset.Value, 0); }
            public static Offset<CosmeticVaultContext.FbCosmeticVaultContext> EndFbCosmeticVaultContext(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<CosmeticVaultContext.FbCosmeticVaultContext>(o);
            }
            public CosmeticVaultContext UnPack()
            {
                var _o = new CosmeticVaultContext();
                return this.UnPackTo(_o);
            }
            public CosmeticVaultContext UnPackTo(CosmeticVaultContext _o)
            {
                // An absent handle becomes default(EntityHandle) rather than the InvalidEntity
                // value the field initializer sets.
                _o.unitHandle = this.UnitHandle.HasValue ? this.UnitHandle.Value.UnPack() : default(EntityHandle);
                _o.dayLastVaultSeen = this.DayLastVaultSeen;
                // The history is replaced with a fresh list, so entries already in a reused _o are
                // dropped. A missing vector yields an empty list, and an absent element is stored
                // as null.
                _o.vaultHistory = new List<CosmeticVaultHistoryEntry>();
                for (var _j = 0; _j < this.VaultHistoryLength; ++_j) {_o.vaultHistory.Add(this.VaultHistory(_j).HasValue ? this.VaultHistory(_j).Value.UnPack() : null);}
                _o.guardiansFoughtSinceLastVaultSeen = this.GuardiansFoughtSinceLastVaultSeen;
                // An absent guid is stored as null. TryGetPendingCosmeticRewardGuid treats null
                // and empty alike.
                _o.pendingCosmeticRewardGuid = this.PendingCosmeticRewardGuid;
                return _o;
            }
            public static Offset<CosmeticVaultContext.FbCosmeticVaultContext> Pack(FlatBufferBuilder builder, CosmeticVaultContext _o, IFlatBufferContext context)
            {
                // A null context packs to a zero offset.
                if (_o == null) return default(Offset<CosmeticVaultContext.FbCosmeticVaultContext>);
                var _vaultHistory = default(VectorOffset);
                // The vector and guid string are built before CreateFbCosmeticVaultContext opens
                // the table. A null list leaves the field absent, so it unpacks as an empty list.
                if (_o.vaultHistory != null)
                {
                    var __vaultHistory = new Offset<CosmeticVaultHistoryEntry.FbCosmeticVaultHistoryEntry>[_o.vaultHistory.Count];
                    for (var _j = 0; _j < __vaultHistory.Length; ++_j) { __vaultHistory[_j] = CosmeticVaultHistoryEntry.FbCosmeticVaultHistoryEntry.Pack(builder, _o.vaultHistory[_j], context); }
                    _vaultHistory = CreateVaultHistoryVector(builder, context, __vaultHistory);
                }
                var _pendingCosmeticRewardGuid = _o.pendingCosmeticRewardGuid == null ? default(StringOffset) : builder.CreateString(_o.pendingCosmeticRewardGuid);
                return CosmeticVaultContext.FbCosmeticVaultContext.CreateFbCosmeticVaultContext(
                  builder,
                  context,
                  _o.unitHandle,
                  _o.dayLastVaultSeen,
                  _vaultHistory,
                  _o.guardiansFoughtSinceLastVaultSeen,
                  _pendingCosmeticRewardGuid);
            }
        }

        /// <summary>
        /// Read surface without setters. History is exposed only as IReadonly entries, so counts
        /// cannot be changed through it.
        /// </summary>
        public interface IReadonly : IVerifyHash
        {
            EntityHandle UnitHandle { get; }
            bool TryGetPendingCosmeticRewardGuid(out string guid);
            int GetDayLastVaultSeen();
            int GetGuardiansFoughtSinceLastVaultSeen();
            IReadOnlyList<CosmeticVaultHistoryEntry.IReadonly> GetVaultHistory();
        }
        
        /// <summary>
        /// Sentinel for dayLastVaultSeen before any vault is recorded. CosmeticVaultDB also returns
        /// it for units it does not know.
        /// </summary>
        public const int DayOfYearUnset = -1;

        private EntityHandle unitHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// Starts empty rather than null, and TryGetPendingCosmeticRewardGuid reports empty as no
        /// pending reward.
        /// </summary>
        private string pendingCosmeticRewardGuid = string.Empty;
        
        private int guardiansFoughtSinceLastVaultSeen = 0;
        private int dayLastVaultSeen = DayOfYearUnset;

        private List<CosmeticVaultHistoryEntry> vaultHistory = new();

        public CosmeticVaultContext()
        {
        }

        /// <summary>
        /// Overwrites every field of copyTo and reuses copyTo's existing history list as the target
        /// of CoreUtilShared.CopyTo. Returns copyTo for chaining.
        /// </summary>
        public CosmeticVaultContext CopyTo(CosmeticVaultContext copyTo) {
            copyTo.unitHandle = this.unitHandle;
            copyTo.pendingCosmeticRewardGuid = this.pendingCosmeticRewardGuid;
            copyTo.guardiansFoughtSinceLastVaultSeen = this.guardiansFoughtSinceLastVaultSeen;
            copyTo.dayLastVaultSeen = this.dayLastVaultSeen;
            CoreUtilShared.CopyTo(this.vaultHistory, copyTo.vaultHistory);
            return copyTo;
        }
        /// <summary>
        /// Feeds fields in a fixed order: handle, guid, guardian count, last day, then the history
        /// list. Every field copied by CopyTo is also hashed here.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash) {
            hash.Advance(this.unitHandle, "GetVerifyHash", "C:\\jenkins\\workspace\\Studio_Team_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\CosmeticVault\\CosmeticVaultContext.cs", 36);
            hash.Advance(this.pendingCosmeticRewardGuid, "GetVerifyHash", "C:\\jenkins\\workspace\\Studio_Team_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\CosmeticVault\\CosmeticVaultContext.cs", 37);
            hash.Advance(this.guardiansFoughtSinceLastVaultSeen, "GetVerifyHash", "C:\\jenkins\\workspace\\Studio_Team_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\CosmeticVault\\CosmeticVaultContext.cs", 38);
            hash.Advance(this.dayLastVaultSeen, "GetVerifyHash", "C:\\jenkins\\workspace\\Studio_Team_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\CosmeticVault\\CosmeticVaultContext.cs", 39);
            hash.AdvanceList(this.vaultHistory, "GetVerifyHash", "C:\\jenkins\\workspace\\Studio_Team_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\CosmeticVault\\CosmeticVaultContext.cs", 40);
            return hash.hash;
        }

        public EntityHandle UnitHandle => unitHandle;

        public void SetUnitHandle(EntityHandle setUnitHandle) => unitHandle = setUnitHandle;
        /// <summary>
        /// Accepts null or empty, and both read back as no pending reward.
        /// </summary>
        public void SetPendingCosmeticRewardGuid(string guid) => pendingCosmeticRewardGuid = guid;


        public bool TryGetPendingCosmeticRewardGuid(out string guid)
        {
            if (!string.IsNullOrEmpty(pendingCosmeticRewardGuid))
            {
                guid = pendingCosmeticRewardGuid;
                return true;
            }

            // On failure, guid is always set to string.Empty, never null, even when the stored
            // value is null.
            guid = string.Empty;
            return false;
        }

        /// <summary>
        /// Only sets the day; unlike AddSeenVaultToHistory, it leaves the history untouched.
        /// </summary>
        public void SetDayLastVaultSeen(int setDayLastVaultSeen) => dayLastVaultSeen = setDayLastVaultSeen;

        /// <summary>
        /// Replaces rather than increments: every entry for dayOfYear is removed, and one new entry
        /// with the given count is appended at the end. Example: history [(10,2),(11,1)] with
        /// Load(10,5) becomes [(11,1),(10,5)].
        /// </summary>
        public void LoadVaultHistoryEntry(int dayOfYear, int numVaultsSeen)
        {
            vaultHistory.RemoveAll(i => i.GetDayOfYear() == dayOfYear);
            vaultHistory.Add(new CosmeticVaultHistoryEntry(dayOfYear, numVaultsSeen));
        }
        
        /// <summary>
        /// Records one more vault seen on dayOfYear and makes it the last-seen day; the guardian
        /// counter is left as is. Example: an entry (12,2) becomes (12,3), and with no entry for
        /// day 13 a new (13,1) is appended.
        /// </summary>
        public void AddSeenVaultToHistory(int dayOfYear)
        {
            this.dayLastVaultSeen = dayOfYear;
            if (TryFindVaultHistoryEntryForDayOfYear(dayOfYear, out CosmeticVaultHistoryEntry entry))
            {
                // The entry is the object held in the list, so changing it in place updates the
                // history without re-inserting.
                entry.SetNumVaultsSeen(entry.GetNumVaultsSeen() + 1);
                return;
            }

            vaultHistory.Add(new CosmeticVaultHistoryEntry(dayOfYear, 1));
        }

        /// <summary>
        /// Removes only the first entry for the day. dayLastVaultSeen is left unchanged even if it
        /// named that day.
        /// </summary>
        public void RemoveFromVaultHistory(int dayOfYear)
        {
            if (TryFindVaultHistoryEntryForDayOfYear(dayOfYear, out CosmeticVaultHistoryEntry entry))
            {
                vaultHistory.Remove(entry);
            }
        }

        /// <summary>
        /// Returns the live list typed as read-only, so later edits to this context are visible
        /// through it.
        /// </summary>
        public IReadOnlyList<CosmeticVaultHistoryEntry.IReadonly> GetVaultHistory() => vaultHistory;
        public int GetDayLastVaultSeen() => dayLastVaultSeen;

        public void SetGuardiansFoughtSinceLastVaultSeen(int setGuardiansFoughtSinceLastVaultSeen) => guardiansFoughtSinceLastVaultSeen = setGuardiansFoughtSinceLastVaultSeen;
        public int GetGuardiansFoughtSinceLastVaultSeen() => guardiansFoughtSinceLastVaultSeen;


        /// <summary>
        /// Linear scan that returns the first entry whose day matches, or null and false. The entry
        /// returned is the stored object, so changes made through it alter the history.
        /// </summary>
        public bool TryFindVaultHistoryEntryForDayOfYear(int dayOfYear, out CosmeticVaultHistoryEntry result)
        {
            foreach (CosmeticVaultHistoryEntry vaultHistoryEntry in vaultHistory)
            {
                if (vaultHistoryEntry.GetDayOfYear() == dayOfYear)
                {
                    result = vaultHistoryEntry;
                    return true;
                }
            }

            result = null;
            return false;
        }
    }
}

using System;
using System.Collections.Generic;
using static LansaLix.LogGroups;
using FlatBuffers;



    namespace LansaLix.Ares
    {
        public class CompletedEncounterDetails : IVerifyHash, ICopyTo<CompletedEncounterDetails>, CompletedEncounterDetails.IReadonly
        {
            public struct FbCompletedEncounterDetails : IFlatbufferObject
            {
                private Table __p;
                public ByteBuffer ByteBuffer { get { return __p.bb; } }
                public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
                public static FbCompletedEncounterDetails GetRootAsFbCompletedEncounterDetails(ByteBuffer _bb) { return GetRootAsFbCompletedEncounterDetails(_bb, new FbCompletedEncounterDetails()); }
                public static FbCompletedEncounterDetails GetRootAsFbCompletedEncounterDetails(ByteBuffer _bb, FbCompletedEncounterDetails obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
                public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
                public FbCompletedEncounterDetails __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

                
                public string EncounterGuid { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
                #if ENABLE_SPAN_T
                public Span<byte> GetEncounterGuidBytes() { return __p.__vector_as_span<byte>(4, 1); }
                #else
                public ArraySegment<byte>? GetEncounterGuidBytes() { return __p.__vector_as_arraysegment(4); }
                #endif
                public byte[] GetEncounterGuidArray() { return __p.__vector_as_array<byte>(4); }
                public int Tier { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
                public int TurnsToComplete { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
                public int HealthDeltaFromCombatStart { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }

                public static Offset<FbCompletedEncounterDetails> CreateFbCompletedEncounterDetails(FlatBufferBuilder builder, IFlatBufferContext context,
                    StringOffset encounterGuidOffset = default(StringOffset),
                    int tier = 0,
                    int turnsToComplete = 0,
                    int healthDeltaFromCombatStart = 0) {
                    builder.StartTable(4);
                    FbCompletedEncounterDetails.AddHealthDeltaFromCombatStart(builder, healthDeltaFromCombatStart);
                    FbCompletedEncounterDetails.AddTurnsToComplete(builder, turnsToComplete);
                    FbCompletedEncounterDetails.AddTier(builder, tier);
                    FbCompletedEncounterDetails.AddEncounterGuid(builder, encounterGuidOffset);
                    return FbCompletedEncounterDetails.EndFbCompletedEncounterDetails(builder);
                }

                public static void StartFbCompletedEncounterDetails(FlatBufferBuilder builder) { builder.StartTable(4); }
                public static void AddEncounterGuid(FlatBufferBuilder builder, StringOffset encounterGuidOffset) { builder.AddOffset(0, encounterGuidOffset.Value, 0); }
                public static void AddTier(FlatBufferBuilder builder, int tier) { builder.AddInt(1, tier, 0); }
                public static void AddTurnsToComplete(FlatBufferBuilder builder, int turnsToComplete) { builder.AddInt(2, turnsToComplete, 0); }
                public static void AddHealthDeltaFromCombatStart(FlatBufferBuilder builder, int healthDeltaFromCombatStart) { builder.AddInt(3, healthDeltaFromCombatStart, 0); }
                public static Offset<FbCompletedEncounterDetails> EndFbCompletedEncounterDetails(FlatBufferBuilder builder) {
                    int o = builder.EndTable();
                    return new Offset<FbCompletedEncounterDetails>(o);
                }
                public CompletedEncounterDetails UnPack() {
                    var _o = new CompletedEncounterDetails();
                    this.UnPackTo(_o);
                    return _o;
                }
                public CompletedEncounterDetails UnPackTo(CompletedEncounterDetails _o) {
                    _o.encounterGuid = this.EncounterGuid;
                    _o.tier = this.Tier;
                    _o.turnsToComplete = this.TurnsToComplete;
                    _o.healthDeltaFromCombatStart = this.HealthDeltaFromCombatStart;
                    return _o;
                }
                public static Offset<FbCompletedEncounterDetails> Pack(FlatBufferBuilder builder, CompletedEncounterDetails _o, IFlatBufferContext context) {
                    if (_o == null) return default(Offset<FbCompletedEncounterDetails>);
                    var _encounterGuid = _o.encounterGuid == null ? default(StringOffset) : builder.CreateString(_o.encounterGuid);
                    return CreateFbCompletedEncounterDetails(
                        builder,
                        context,
                        _encounterGuid,
                        _o.tier,
                        _o.turnsToComplete,
                        _o.healthDeltaFromCombatStart);
                }
            }
            public interface IReadonly
            {
                string GetEncounterGuid();
                int GetTier();
                int GetTurnsToComplete();
                int GetHealthDeltaFromCombatStart();
            }

            public CompletedEncounterDetails() { }
            public CompletedEncounterDetails(string setEncounterGuid, int setTier, int setTurnsToComplete, int setHealthDeltaFromCombatStart)
            {
                Log.Assert(Gameplay, !string.IsNullOrEmpty(setEncounterGuid), string.Format("Expected {0} to be valid.", "setEncounterGuid"));
                encounterGuid = setEncounterGuid;
                tier = setTier;
                turnsToComplete = setTurnsToComplete;
                healthDeltaFromCombatStart = setHealthDeltaFromCombatStart;
            }
            public string GetEncounterGuid() { return encounterGuid; }
            public int GetTier() { return tier; }
            public int GetTurnsToComplete() { return turnsToComplete; }
            public int GetHealthDeltaFromCombatStart() { return healthDeltaFromCombatStart; }
            public CompletedEncounterDetails CopyTo(CompletedEncounterDetails copyTo)
            {
                copyTo.encounterGuid = encounterGuid;
                copyTo.tier = tier;
                copyTo.turnsToComplete = turnsToComplete;
                copyTo.healthDeltaFromCombatStart = healthDeltaFromCombatStart;
                return copyTo;
            }
            public int GetVerifyHash(VerifyHash hash)
            {
                hash.Advance(encounterGuid);
                hash.Advance(tier);
                hash.Advance(turnsToComplete);
                hash.Advance(healthDeltaFromCombatStart);

                return hash.hash;
            }

            private string encounterGuid = string.Empty;
            private int tier;
            private int turnsToComplete;
            private int healthDeltaFromCombatStart;
        }

        public class RunTrackingDB : IWorldStateSystem, IWorldStateSystemReadonly, RunTrackingDB.IReadonly
        {
            public struct FbRunTrackingDB : IFlatbufferObject
            {
                private Table __p;
                public ByteBuffer ByteBuffer { get { return __p.bb; } }
                public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
                public static FbRunTrackingDB GetRootAsFbRunTrackingDB(ByteBuffer _bb) { return GetRootAsFbRunTrackingDB(_bb, new FbRunTrackingDB()); }
                public static FbRunTrackingDB GetRootAsFbRunTrackingDB(ByteBuffer _bb, FbRunTrackingDB obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
                public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
                public FbRunTrackingDB __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

                
                public byte RunEndType { get { int o = __p.__offset(4); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
                public string DefeatedBossGuid { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
                #if ENABLE_SPAN_T
                public Span<byte> GetDefeatedBossGuidBytes() { return __p.__vector_as_span<byte>(6, 1); }
                #else
                public ArraySegment<byte>? GetDefeatedBossGuidBytes() { return __p.__vector_as_arraysegment(6); }
                #endif
                public byte[] GetDefeatedBossGuidArray() { return __p.__vector_as_array<byte>(6); }
                public CompletedEncounterDetails.FbCompletedEncounterDetails? CompletedEncounterDetails(int j) { int o = __p.__offset(8); return o != 0 ? (CompletedEncounterDetails.FbCompletedEncounterDetails?)(new CompletedEncounterDetails.FbCompletedEncounterDetails()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
                public int CompletedEncounterDetailsLength { get { int o = __p.__offset(8); return o != 0 ? __p.__vector_len(o) : 0; } }

                public static Offset<FbRunTrackingDB> CreateFbRunTrackingDB(FlatBufferBuilder builder, IFlatBufferContext context,
                    byte runEndType = 0,
                    StringOffset defeatedBossGuidOffset = default(StringOffset),
                    VectorOffset completedEncounterDetailsOffset = default(VectorOffset)) {
                    builder.StartTable(3);
                    FbRunTrackingDB.AddCompletedEncounterDetails(builder, completedEncounterDetailsOffset);
                    FbRunTrackingDB.AddDefeatedBossGuid(builder, defeatedBossGuidOffset);
                    FbRunTrackingDB.AddRunEndType(builder, runEndType);
                    return FbRunTrackingDB.EndFbRunTrackingDB(builder);
                }

                public static void StartFbRunTrackingDB(FlatBufferBuilder builder) { builder.StartTable(3); }
                public static void AddRunEndType(FlatBufferBuilder builder, byte runEndType) { builder.AddByte(0, runEndType, (byte)0); }
                public static void AddDefeatedBossGuid(FlatBufferBuilder builder, StringOffset defeatedBossGuidOffset) { builder.AddOffset(1, defeatedBossGuidOffset.Value, 0); }
                public static void AddCompletedEncounterDetails(FlatBufferBuilder builder, VectorOffset completedEncounterDetailsOffset) { builder.AddOffset(2, completedEncounterDetailsOffset.Value, 0); }
                public static VectorOffset CreateCompletedEncounterDetailsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<CompletedEncounterDetails.FbCompletedEncounterDetails>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
                public static VectorOffset CreateCompletedEncounterDetailsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<CompletedEncounterDetails.FbCompletedEncounterDetails>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
                public static void StartCompletedEncounterDetailsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
                public static Offset<FbRunTrackingDB> EndFbRunTrackingDB(FlatBufferBuilder builder) {
                    int o = builder.EndTable();
                    return new Offset<FbRunTrackingDB>(o);
                }
                public RunTrackingDB UnPack() {
                    var _o = new RunTrackingDB();
                    this.UnPackTo(_o);
                    return _o;
                }
                public RunTrackingDB UnPackTo(RunTrackingDB _o) {
                    _o.runEndType = (RunEndType)this.RunEndType;
                    _o.defeatedBossGuid = this.DefeatedBossGuid;
                    _o.completedEncounterDetails = new System.Collections.Generic.List<CompletedEncounterDetails>();
                    for (var _j = 0; _j < this.CompletedEncounterDetailsLength; ++_j) {_o.completedEncounterDetails.Add(this.CompletedEncounterDetails(_j).HasValue ? this.CompletedEncounterDetails(_j).Value.UnPack() : null);}
                    return _o;
                }
                public static Offset<FbRunTrackingDB> Pack(FlatBufferBuilder builder, RunTrackingDB _o, IFlatBufferContext context) {
                    if (_o == null) return default(Offset<FbRunTrackingDB>);
                    var _defeatedBossGuid = _o.defeatedBossGuid == null ? default(StringOffset) : builder.CreateString(_o.defeatedBossGuid);
                    var _completedEncounterDetails = default(VectorOffset);
                    if (_o.completedEncounterDetails != null) {
                        var __completedEncounterDetails = new Offset<CompletedEncounterDetails.FbCompletedEncounterDetails>[_o.completedEncounterDetails.Count];
                        for (var _j = 0; _j < __completedEncounterDetails.Length; ++_j) { __completedEncounterDetails[_j] = LansaLix.Ares.CompletedEncounterDetails.FbCompletedEncounterDetails.Pack(builder, _o.completedEncounterDetails[_j], context); }
                        _completedEncounterDetails = CreateCompletedEncounterDetailsVector(builder, context, __completedEncounterDetails);
                    }
                    return CreateFbRunTrackingDB(
                        builder,
                        context,
                        (byte)_o.runEndType,
                        _defeatedBossGuid,
                        _completedEncounterDetails);
                }
            }
            public interface IReadonly : IVerifyHash
            {
                bool GetHasEntity(EntityHandle entHandle);
                RunEndType GetRunEndType();
                string GetDefeatedBossGuid();
                IReadOnlyList<CompletedEncounterDetails.IReadonly> GetCompletedEncounterDetails();
            }

            public RunTrackingDB() { }
            public RunTrackingDB CopyTo(RunTrackingDB copyTo)
            {
                completedEncounterDetails.CopyTo(copyTo.completedEncounterDetails);
                copyTo.runEndType = runEndType;
                copyTo.defeatedBossGuid = defeatedBossGuid;
                return copyTo;
            }
            public int GetVerifyHash(VerifyHash hash)
            {
                hash.AdvanceList(completedEncounterDetails);
                hash.Advance((int)runEndType);
                hash.Advance(defeatedBossGuid);

                return hash.hash;
            }
            public void RegisterEntity(EntityHandle entHandle) { }
            public void UnregisterEntity(EntityHandle entHandle) { }
            public bool GetHasEntity(EntityHandle entHandle) { return false; }
            public void SetAllVictory() { runEndType = RunEndType.Victory; }
            public void SetDefeatedBossGuid(string setDefeatedBossGuid) { defeatedBossGuid = setDefeatedBossGuid; }
            public void SetAllDefeat() { runEndType = RunEndType.Defeat; }
            public RunEndType GetRunEndType() { return runEndType; }
            public string GetDefeatedBossGuid() { return defeatedBossGuid; }
            public IReadOnlyList<CompletedEncounterDetails.IReadonly> GetCompletedEncounterDetails() { return this.completedEncounterDetails; }
            public void AddCompletedEncounterDetails(string encounterGuid, int tier, int turnsToComplete, int healthDeltaFromCombatStart)
            {
                var newDetails = new CompletedEncounterDetails(encounterGuid, tier, turnsToComplete, healthDeltaFromCombatStart);
                this.completedEncounterDetails.Add(newDetails);
            }

            private RunEndType runEndType;
            private string defeatedBossGuid = string.Empty;
            private List<CompletedEncounterDetails> completedEncounterDetails = new List<CompletedEncounterDetails>();
        }
    }

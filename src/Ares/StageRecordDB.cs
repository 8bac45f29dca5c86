/*
 * Collects what happened during one stage: an ordered list of StageRecordEntry values, each a
 * record variable with the position it was registered from, plus flags for completed objectives, a
 * loss and a cheat win, a start time in Unix seconds and a run id. Counts and the last position
 * are derived from the entry list on demand, and elapsed time is measured against the replay
 * system's clock. The entity hooks are empty and GetHasEntity always reports false. CopyTo,
 * GetVerifyHash and FbStageRecordDB's Pack and UnPackTo must each cover all six fields.
 */
using System;
using System.Collections.Generic;

namespace LansaLix.Ares
{
    /// <summary>
    /// Stores some record of what happened during a stage (up until defeat or the completion of a stage run).
    /// Tipically used to record entities that were spawned and removed, such as for per-stage achievements.
    /// </summary>
    public class StageRecordDB : IWorldStateSystem, IWorldStateSystemReadonly, IVerifyHash, StageRecordDB.IReadonly
    {
        /// <summary>
        /// Insertion order matters: GetPositionOfLastRecordUpdater reads the final element, and
        /// duplicates are kept so each registration counts.
        /// </summary>
        List<StageRecordEntry> entries = new();
		private bool stageObjectivesCompleted = false;
		private bool stageLost = false;
		/// <summary>
		/// Unix seconds; 0 means no start time has been set, which GetSecondsSinceStageStartTime
		/// and IsStageStartTimeActive both check.
		/// </summary>
		private long stageStartTimeSeconds = 0;
		string stageRunId = "";
		bool cheatWinRun = false;
        
        /// <summary>
        /// Appends one entry per call with no duplicate check, so registering the same variable
        /// three times makes its count 3.
        /// </summary>
        public void RegisterRecordEntry(StageRecordCustomVariable stageRecordVariable, FixedPointy.FixVec2 updaterPosition)
        {
            entries.Add(new (stageRecordVariable, updaterPosition));
        }

        /// <summary>
        /// Linear scan comparing the enum values; returns 0 when none match or the list is empty.
        /// </summary>
        public int GetCountForRecordEntry(StageRecordCustomVariable variable)
        {
            int result = 0;
            foreach (var entry in entries)
            {
                if (entry.StageRecordVariable == variable)
                {
                    result++;
                }
            }
            return result;
        }
        
        /// <summary>
        /// Empties only the entry list; the objective, loss and cheat flags, start time and run id
        /// are kept.
        /// </summary>
        public void ClearRecord()
        {
            entries.Clear();
        }

        public FixedPointy.FixVec2? GetPositionOfLastRecordUpdater()
        {
            if (entries.Count == 0)
            {
                return null;
            }
            
            // ^1 indexes the last element, the most recently registered entry.
            return entries[^1].UpdaterPosition;
        }

        public StageRecordDB CopyTo(StageRecordDB copyTo)
        {
            // Entries go through the list's CopyTo helper and the five scalar fields are assigned
            // directly; a field added to the class needs a line here as well as in GetVerifyHash,
            // Pack and UnPackTo.
            entries.CopyTo(copyTo.entries);
            copyTo.stageObjectivesCompleted = stageObjectivesCompleted;
            copyTo.stageLost = stageLost;
            copyTo.stageStartTimeSeconds = stageStartTimeSeconds;
            copyTo.stageRunId = stageRunId;
            copyTo.cheatWinRun = cheatWinRun;
            return copyTo;
        }

        /// <summary>
        /// No per-entity data is kept, so this returns false for every handle; RegisterEntity and
        /// UnregisterEntity below are empty as well.
        /// </summary>
        public bool GetHasEntity(EntityHandle entHandle)
        {
            return false;
        }

        public int GetVerifyHash(VerifyHash hash) {
            // Fields feed the hash in a fixed order, so reordering these calls changes the result
            // for identical state.
            hash.AdvanceList(entries);
            hash.Advance(stageObjectivesCompleted ? 1 : 0);
            hash.Advance(stageLost ? 1 : 0);
            hash.Advance(stageStartTimeSeconds);
            hash.Advance(stageRunId);
            hash.Advance(cheatWinRun);
            return hash.hash;
        }

        public int GetRecordHash()
        {
            // A fresh VerifyHash over the entries alone, so the flags, start time and run id do
            // not affect this value.
            var hash = new VerifyHash(null);
            hash.AdvanceList(entries);
            return hash.hash;
        }

        public void RegisterEntity(EntityHandle entHandle)
        {
        }

        public void UnregisterEntity(EntityHandle entHandle)
        {
        }

        public void SetStageObjectivesRegisteredCompleted(bool complete)
		{
			stageObjectivesCompleted = complete;
		}

		public bool GetStageObjectivesRegisteredCompleted()
		{
			return stageObjectivesCompleted;
		}

		/// <summary>
		/// One-way: within this class stageLost only returns to false by copying or unpacking
		/// another state over it.
		/// </summary>
		public void SetStageLost()
		{
			stageLost = true;
		}

		public bool GetStageLost()
		{
			return stageLost;
		}

        public void SetStageStartTime(long startTimeSeconds)
        {
            stageStartTimeSeconds = startTimeSeconds;
        }

        /// <summary>
        /// Elapsed seconds against the replay system's UTC clock, e.g. a start of 1000 and a
        /// current time of 1090 give 90; an unset start of 0 returns 0.
        /// </summary>
        public long GetSecondsSinceStageStartTime()
        {
            if (stageStartTimeSeconds == 0)
            {
                return 0;
            }

            long now = LansaLix.ReplaySystem.SystemTime.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            long secondsSinceStageStart = now - stageStartTimeSeconds;
            return secondsSinceStageStart;
        }

        /// <summary>
        /// Only a strictly positive start time counts as active.
        /// </summary>
        public bool IsStageStartTimeActive()
        {
            return stageStartTimeSeconds > 0;
        }

        // This function fixes the stage start time in the situation when loading from a save game, so that the time elapsed is paused when at the title screen
        public void SetStageStartTimeFromSaveGame(long saveGameSaveTimeSeconds, long currentTimeSeconds)
        {
            // current runtime = saved data runtime + (current time - save time)
            long savedRuntimeSeconds = System.Math.Max(saveGameSaveTimeSeconds - stageStartTimeSeconds, 0);
            // Example: start 1000 and save time 1600 give 600 seconds of saved runtime; with
            // currentTimeSeconds 5000 the start becomes 4400, so elapsed time resumes at 600. A
            // save time before the start clamps the saved runtime to 0. This reads the start time
            // already held, so it runs after the saved state is restored.
            stageStartTimeSeconds = currentTimeSeconds - savedRuntimeSeconds;
        }

        public void SetStageRunId(string runId)
        {
            stageRunId = runId;
        }

        public string GetStageRunId()
        {
            return stageRunId;
        }

        public bool GetCheatWinRun()
        {
            return cheatWinRun;
        }

        public void SetCheatWinRun(bool setCheatWinRun)
        {
            cheatWinRun = setCheatWinRun;
        }

        // Interface for objects to get readonly state
        public interface IReadonly {
            int GetCountForRecordEntry(StageRecordCustomVariable variable);
            int GetRecordHash();

            FixedPointy.FixVec2? GetPositionOfLastRecordUpdater();
			bool GetStageObjectivesRegisteredCompleted();
			bool GetStageLost();
			long GetSecondsSinceStageStartTime();
			string GetStageRunId();
            bool GetCheatWinRun();
        }

		// Flatbuffer Serializable version of the owning type
		// Make sure all fields are present in both structures, and intialized in UnPackTo
		// New collection fields should only read / write using .Length, .CopyTo and other methods existing in FbPO library
        public struct FbStageRecordDB : FlatBuffers.IFlatbufferObject
        {
            private FlatBuffers.Table __p;
            public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
        
            public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbStageRecordDB GetRootAsFbStageRecordDB(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbStageRecordDB(_bb, new FbStageRecordDB()); }
            public static FbStageRecordDB GetRootAsFbStageRecordDB(FlatBuffers.ByteBuffer _bb, FbStageRecordDB obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
            public FbStageRecordDB __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }
            
            /// <summary>
            /// Fields sit at vtable offsets 4 to 14 in steps of 2, matching builder slots 0 to 5:
            /// entries, objectives completed, lost, start time, run id and cheat win.
            /// </summary>
            public StageRecordEntry.FbStageRecordEntry? Entries(int j)
            {
                int o = __p.__offset(4);
                // Vector elements are 4-byte offsets followed through __indirect; j must stay
                // below EntriesLength.
                return o != 0 ? (StageRecordEntry.FbStageRecordEntry?)(new StageRecordEntry.FbStageRecordEntry()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null;
            }
            
            public int EntriesLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
            
            public bool StageObjectivesCompleted {
                get { 
                    int o = __p.__offset(6); 
                    // Bools are stored as one byte; an absent field, which is how a false value is
                    // written, reads as false.
                    return o != 0 && 0!=__p.bb.Get(o + __p.bb_pos); 
                }
            }
            
            public bool StageLost {
                get { 
                    int o = __p.__offset(8); 
                    return o != 0 && 0!=__p.bb.Get(o + __p.bb_pos); 
                }
            }
            
            public long StageStartTimeSeconds {
                get { 
                    int o = __p.__offset(10); 
                    // An absent field reads as 0, matching the unset start time.
                    return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; 
                }
            }
            
            /// <summary>
            /// An absent string reads as null, which is what Pack produces for a null stageRunId.
            /// </summary>
            public string StageRunId { get { int o = __p.__offset(12); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            
            /// <summary>
            /// Raw UTF-8 bytes of the run id, without building a string.
            /// </summary>
            public ArraySegment<byte>? GetStageRunIdBytes() { return __p.__vector_as_arraysegment(12); }
            public byte[] GetStageRunIdArray() { return __p.__vector_as_array<byte>(12); }
            
            public bool CheatWinRun {
                get { 
                    int o = __p.__offset(14); 
                    return o != 0 && 0!=__p.bb.Get(o + __p.bb_pos); 
                }
            }
            
            
            public static FlatBuffers.Offset<FbStageRecordDB> CreateFbStageRecordDB(
                FlatBuffers.FlatBufferBuilder builder,
				IFlatBufferContext context,
                FlatBuffers.VectorOffset entriesOffset = default,
                bool stageObjectivesCompleted = false,
                bool stageLost = false,
                long stageStartTimeSeconds = 0,
                FlatBuffers.StringOffset stageRunIdOffset = default,
                bool cheatWinRun = false)
            {
                // Fields are added largest first: the 8-byte long, then the 4-byte offsets, then
                // the 1-byte bools, which keeps padding in the table small.
                builder.StartTable(6);
                AddStageStartTimeSeconds(builder, stageStartTimeSeconds);
                AddStageRunId(builder, stageRunIdOffset);
                AddEntries(builder, entriesOffset);
                AddCheatWinRun(builder, cheatWinRun);
                AddStageLost(builder, stageLost);
                AddStageObjectivesCompleted(builder, stageObjectivesCompleted);
                return EndFbStageRecordDB(builder);
            }
            
            public static void StartFbStageRecordDB(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(6); }
            public static void AddEntries(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset entriesOffset) { builder.AddOffset(0, entriesOffset.Value, 0); }
            public static FlatBuffers.VectorOffset CreateEntriesVector(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.Offset<StageRecordEntry.FbStageRecordEntry>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static FlatBuffers.VectorOffset CreateEntriesVectorBlock(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.Offset<StageRecordEntry.FbStageRecordEntry>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartEntriesVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            /// <summary>
            /// AddBool with default false writes nothing for false, so only true flags take space.
            /// </summary>
            public static void AddStageObjectivesCompleted(FlatBuffers.FlatBufferBuilder builder, bool stageObjectivesCompleted) { builder.AddBool(1, stageObjectivesCompleted, false); }
            public static void AddStageLost(FlatBuffers.FlatBufferBuilder builder, bool stageLost) { builder.AddBool(2, stageLost, false); }
            public static void AddStageStartTimeSeconds(FlatBuffers.FlatBufferBuilder builder, long stageStartTimeSeconds) { builder.AddLong(3, stageStartTimeSeconds, 0); }
            public static void AddStageRunId(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.StringOffset stageRunIdOffset) { builder.AddOffset(4, stageRunIdOffset.Value, 0); }
            public static void AddCheatWinRun(FlatBuffers.FlatBufferBuilder builder, bool cheatWinRun) { builder.AddBool(5, cheatWinRun, false); }
            public static FlatBuffers.Offset<FbStageRecordDB> EndFbStageRecordDB(FlatBuffers.FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new FlatBuffers.Offset<FbStageRecordDB>(o);
            }
            
            public StageRecordDB UnPack()
            {
                var _o = new StageRecordDB();
                return UnPackTo(_o);
            }

            public StageRecordDB UnPackTo(StageRecordDB _o)
            {
				// Every field is assigned, absent ones included, so unpacking into a reused object
				// leaves none of its old values; entries get a new list.
				_o.entries = new List<StageRecordEntry>();
				for (var _j = 0; _j < this.EntriesLength; ++_j) {_o.entries.Add(Entries(_j).HasValue ? Entries(_j).Value.UnPack() : null);}
				_o.stageObjectivesCompleted = this.StageObjectivesCompleted;
				_o.stageLost = this.StageLost;
				_o.stageStartTimeSeconds = this.StageStartTimeSeconds;
				_o.stageRunId = this.StageRunId;
				_o.cheatWinRun = this.CheatWinRun;
				return _o;
            }

            public static FlatBuffers.Offset<FbStageRecordDB> Pack(FlatBuffers.FlatBufferBuilder builder, StageRecordDB _o, IFlatBufferContext context)
            {
                // A null source packs as offset 0.
                if (_o == null) return default(FlatBuffers.Offset<FbStageRecordDB>);
                var _entries = default(FlatBuffers.VectorOffset);
				if (_o.entries != null) {
					var __entries = new FlatBuffers.Offset<StageRecordEntry.FbStageRecordEntry>[_o.entries.Count];
					// Entries and the run id string are created before CreateFbStageRecordDB opens
					// the table, since FlatBuffers cannot build them while a table is in progress.
					for (var _j = 0; _j < __entries.Length; ++_j) { __entries[_j] = StageRecordEntry.FbStageRecordEntry.Pack(builder, _o.entries[_j], context); }
					_entries = CreateEntriesVector(builder, context, __entries);
				}
				var _stageRunId = _o.stageRunId == null ? default(FlatBuffers.StringOffset) : builder.CreateString(_o.stageRunId);
				return CreateFbStageRecordDB(builder, context,
					_entries,
					_o.stageObjectivesCompleted,
					_o.stageLost,
					_o.stageStartTimeSeconds,
					_stageRunId,
					_o.cheatWinRun
				);
            }
        }    
    }
}

/*
 * Defines a command a client can send to abandon the run its party is in, along with its
 * FlatBuffers table form. The nested struct reads and writes one optional entity-handle field, and
 * Pack and UnPack move that handle between the table and the command object.
 * IsValidCommandFromClient accepts the command only for a valid player whose combat zone handle is
 * valid. Resolve then ends that zone's run as lost, marks defeat in run tracking, updates
 * end-of-run rank deltas and appends an abandon state change.
 */
using LansaLix.Ares;
using LansaLix.SharedDataLoader;
using UnityEngine;
using static LansaLix.Ares.EntityHandle;
using FlatBuffers;
using LansaLix;

namespace LansaLix.Ares
{
    public class WorldCommandAbandonRunParty : WorldCommand
    {
        /// <summary>
        /// The struct is a read-only view over serialized bytes. It holds only a buffer reference
        /// and a table position, so every property read goes straight to the buffer, and reads are
        /// only meaningful while that buffer's contents stay unchanged.
        /// </summary>
        public struct FbWorldCommandAbandonRunParty : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return this.__p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandAbandonRunParty GetRootAsFbWorldCommandAbandonRunParty(ByteBuffer _bb) { return GetRootAsFbWorldCommandAbandonRunParty(_bb, new FbWorldCommandAbandonRunParty()); }
            /// <summary>
            /// The first int at the buffer's current position is the root table offset, relative to
            /// that position. For example, Position 0 holding 12 places the table at byte 12.
            /// </summary>
            public static FbWorldCommandAbandonRunParty GetRootAsFbWorldCommandAbandonRunParty(ByteBuffer _bb, FbWorldCommandAbandonRunParty obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { this.__p = new Table(_i, _bb); }
            public FbWorldCommandAbandonRunParty __assign(int _i, ByteBuffer _bb) { this.__init(_i, _bb); return this; }

            /// <summary>
            /// Vtable offset 4 is field slot 0, the slot AddPlayerEntHandle writes. A returned
            /// offset of 0 means the field was never written, so the property yields null.
            /// </summary>
            public FbEntityHandle? PlayerEntHandle { get { int o = this.__p.__offset(4); return o != 0 ? (FbEntityHandle?)(new FbEntityHandle()).__assign(o + this.__p.bb_pos, this.__p.bb) : null; } }

            public static void StartFbWorldCommandAbandonRunParty(FlatBufferBuilder builder) { builder.StartTable(1); }
            /// <summary>
            /// FlatBuffers requires a struct to be written inline just before the slot that refers
            /// to it. That is why Pack builds the handle struct as the argument of this call.
            /// </summary>
            public static void AddPlayerEntHandle(FlatBufferBuilder builder, Offset<FbEntityHandle> playerEntHandleOffset) { builder.AddStruct(0, playerEntHandleOffset.Value, 0); }
            public static Offset<FbWorldCommandAbandonRunParty> EndFbWorldCommandAbandonRunParty(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandAbandonRunParty>(o);
            }
            public WorldCommandAbandonRunParty UnPack()
            {
                var _o = new WorldCommandAbandonRunParty();
                this.UnPackTo(_o);
                return _o;
            }
            public WorldCommandAbandonRunParty UnPackTo(WorldCommandAbandonRunParty _o)
            {
                // A missing field overwrites the InvalidEntity field initializer with
                // default(EntityHandle).
                _o.playerEntHandle = this.PlayerEntHandle.HasValue ? this.PlayerEntHandle.Value.UnPack() : default(EntityHandle);
                return _o;
            }
            public static Offset<FbWorldCommandAbandonRunParty> Pack(FlatBufferBuilder builder, WorldCommandAbandonRunParty _o, IFlatBufferContext context)
            {
                // A null command returns offset 0 and never opens a table on the builder.
                if (_o == null) return default(Offset<FbWorldCommandAbandonRunParty>);
                StartFbWorldCommandAbandonRunParty(builder);
                AddPlayerEntHandle(builder, FbEntityHandle.Pack(builder, _o.playerEntHandle, context));
                return EndFbWorldCommandAbandonRunParty(builder);
            }
        }

        /// <summary>
        /// Stays InvalidEntity after the parameterless constructor until UnPackTo fills it.
        /// Validation rejects that value.
        /// </summary>
        private EntityHandle playerEntHandle = EntityHandle.InvalidEntity;

        public WorldCommandAbandonRunParty()
        { }

        public WorldCommandAbandonRunParty(EntityHandle playerEntHandle)
        {
            this.playerEntHandle = playerEntHandle;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandAbandonRunParty;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
        {
            return this.playerEntHandle;
        }

        /// <summary>
        /// The invalid player handle is rejected first, so the combat DB is only queried for a
        /// valid handle. A player whose combat zone handle is invalid is rejected next.
        /// </summary>
        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            if (!this.playerEntHandle.IsValid)
            {
                return false;
            }

            var combatDB = worldStateRo.GetUnitCombatDBRo();
            EntityHandle combatZoneHandle = combatDB.GetCombatZoneEntityHandle(this.playerEntHandle);
            if (!combatZoneHandle.IsValid)
            {
                return false;
            }

            return true;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var combatDB = worldState.GetUnitCombatDBRo();
            RunTrackingDB runTrackingDB = worldState.GetRunTrackingDB();
            // The zone handle is passed on without a validity check here. IsValidCommandFromClient
            // is where an invalid zone rejects the command.
            EntityHandle combatZoneHandle = combatDB.GetCombatZoneEntityHandle(this.playerEntHandle);
            
            // The zone's run is ended as a loss first. Defeat is then set through the run tracking
            // DB, and rank deltas are updated only after that.
            WorldEngineHelper.HandleRunLost(combatZoneHandle, worldEngine, worldState, assetLibrary, worldStateChanges, true);

            runTrackingDB.SetAllDefeat();
            DifficultyHelper.UpdateEndOfRunRankDeltasForAllPlayersInRun(worldEngine, worldState, assetLibrary, worldStateChanges);

            // The abandon change is appended after the run-ending steps, so it follows any changes
            // those steps record.
            worldStateChanges.Add(new WorldStateChangeAbandonRunParty());            
        }
    }
}

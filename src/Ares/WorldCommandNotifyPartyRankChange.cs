/*
 * Lets a client announce that a player's party rank changed, carrying only that player's entity
 * handle in a one-field FlatBuffers table. The nested struct's Pack and UnPack move the handle
 * between the table and the command object. Resolving the command touches no database. It only
 * appends a rank-changed state change that carries the same handle.
 */
using LansaLix.Ares;
using LansaLix.SharedDataLoader;
using UnityEngine;
using static LansaLix.Ares.EntityHandle;
using FlatBuffers;
using LansaLix;

namespace LansaLix.Ares
{
    public class WorldCommandNotifyPartyRankChange : WorldCommand
    {
        /// <summary>
        /// The struct is a read-only view over the serialized table; each property read goes to the
        /// buffer.
        /// </summary>
        public struct FbWorldCommandNotifyPartyRankChange : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return this.__p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandNotifyPartyRankChange GetRootAsFbWorldCommandNotifyPartyRankChange(ByteBuffer _bb) { return GetRootAsFbWorldCommandNotifyPartyRankChange(_bb, new FbWorldCommandNotifyPartyRankChange()); }
            /// <summary>
            /// The first int at the buffer position gives the root table offset relative to that
            /// position.
            /// </summary>
            public static FbWorldCommandNotifyPartyRankChange GetRootAsFbWorldCommandNotifyPartyRankChange(ByteBuffer _bb, FbWorldCommandNotifyPartyRankChange obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { this.__p = new Table(_i, _bb); }
            public FbWorldCommandNotifyPartyRankChange __assign(int _i, ByteBuffer _bb) { this.__init(_i, _bb); return this; }

            /// <summary>
            /// Offset 4 is slot 0. A missing field reads as null instead of a handle.
            /// </summary>
            public FbEntityHandle? PlayerEntHandle { get { int o = this.__p.__offset(4); return o != 0 ? (FbEntityHandle?)(new FbEntityHandle()).__assign(o + this.__p.bb_pos, this.__p.bb) : null; } }

            public static void StartFbWorldCommandNotifyPartyRankChange(FlatBufferBuilder builder) { builder.StartTable(1); }
            /// <summary>
            /// The handle struct must be written inline just before this slot, which is why Pack
            /// builds it as the argument.
            /// </summary>
            public static void AddPlayerEntHandle(FlatBufferBuilder builder, Offset<FbEntityHandle> playerEntHandleOffset) { builder.AddStruct(0, playerEntHandleOffset.Value, 0); }
            public static Offset<FbWorldCommandNotifyPartyRankChange> EndFbWorldCommandNotifyPartyRankChange(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandNotifyPartyRankChange>(o);
            }
            public WorldCommandNotifyPartyRankChange UnPack()
            {
                var _o = new WorldCommandNotifyPartyRankChange();
                this.UnPackTo(_o);
                return _o;
            }
            public WorldCommandNotifyPartyRankChange UnPackTo(WorldCommandNotifyPartyRankChange _o)
            {
                // A missing handle unpacks as default(EntityHandle), overwriting the InvalidEntity
                // initializer.
                _o.playerEntHandle = this.PlayerEntHandle.HasValue ? this.PlayerEntHandle.Value.UnPack() : default(EntityHandle);
                return _o;
            }
            public static Offset<FbWorldCommandNotifyPartyRankChange> Pack(FlatBufferBuilder builder, WorldCommandNotifyPartyRankChange _o, IFlatBufferContext context)
            {
                // A null command returns offset 0 without opening a table on the builder.
                if (_o == null) return default(Offset<FbWorldCommandNotifyPartyRankChange>);
                StartFbWorldCommandNotifyPartyRankChange(builder);
                AddPlayerEntHandle(builder, FbEntityHandle.Pack(builder, _o.playerEntHandle, context));
                return EndFbWorldCommandNotifyPartyRankChange(builder);
            }
        }

        /// <summary>
        /// Starts as InvalidEntity. The constructor below stores the given handle without a
        /// validity check or assert.
        /// </summary>
        private EntityHandle playerEntHandle = EntityHandle.InvalidEntity;

        public WorldCommandNotifyPartyRankChange()
        { }

        public WorldCommandNotifyPartyRankChange(EntityHandle playerEntHandle)
        {
            this.playerEntHandle = playerEntHandle;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandNotifyPartyRankChange;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Records the change with the stored handle as it is. An InvalidEntity left by the
            // parameterless constructor is passed along unchanged.
            worldStateChanges.Add(new WorldStateChangePartyRankChanged(playerEntHandle));
        }
    }
}

/*
 * Carries a client-sent cheat that changes one player's friendship with one NPC by a signed number
 * of points, and moves it over the wire as a three-field FlatBuffers table. A sender builds the
 * command with the full constructor and Pack writes it into a table. The receiver reads that table
 * through the nested struct, and UnPack copies the fields into a fresh command. Resolve then
 * passes the three stored values unchanged to FriendshipHelper.AddFriendshipPoints along with the
 * world objects.
 */
using LansaLix.Logging;

namespace LansaLix.Ares
{
    public class WorldCommandCheatAddFriendshipPoints : WorldCommand
    {
        /// <summary>
        /// These defaults hold only until UnPackTo overwrites them on a command made by the
        /// parameterless constructor. UnPackTo can set npcGuid to null when the table has no guid.
        /// </summary>
        private EntityHandle playerHandle = EntityHandle.InvalidEntity;
        private string npcGuid = string.Empty;
        /// <summary>
        /// Nothing here checks the range, so any int, including zero or a negative amount, reaches
        /// FriendshipHelper as given.
        /// </summary>
        private int points;

        /// <summary>
        /// UnPack needs this constructor to get an empty instance whose private fields it can then
        /// fill.
        /// </summary>
        public WorldCommandCheatAddFriendshipPoints() { }

        public WorldCommandCheatAddFriendshipPoints(EntityHandle setEntHandle, string setNpcGuid, int setPoints)
        {
            Log.Assert(LogGroups.Gameplay, setEntHandle.IsValid, "Expected setEntHandle to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(setNpcGuid), "Expected setNpcGuid to be valid");

            this.playerHandle = setEntHandle;
            this.npcGuid = setNpcGuid;
            this.points = setPoints;
        }

        public override FbWorldCommandType GetFbType() => FbWorldCommandType.FbWorldCommandCheatAddFriendshipPoints;

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        public override bool IsCheatFromClient()
        {
            return true;
        }

        /// <summary>
        /// The three fields go straight through without checks here. What the helper does with an
        /// invalid handle, a null guid or a zero amount decides the outcome.
        /// </summary>
        public override void Resolve(WorldEngine worldEngine, WorldState worldState, LansaLix.SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            FriendshipHelper.AddFriendshipPoints(playerHandle, npcGuid, points, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        public struct FbWorldCommandCheatAddFriendshipPoints : FlatBuffers.IFlatbufferObject
        {
            private FlatBuffers.Table __p;
            public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static WorldCommandCheatAddFriendshipPoints.FbWorldCommandCheatAddFriendshipPoints GetRootAsFbWorldCommandCheatAddFriendshipPoints(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatAddFriendshipPoints(_bb, new WorldCommandCheatAddFriendshipPoints.FbWorldCommandCheatAddFriendshipPoints()); }
            /// <summary>
            /// The first int at the buffer's current position is an offset relative to that
            /// position, so adding Position gives the root table's absolute start.
            /// </summary>
            public static WorldCommandCheatAddFriendshipPoints.FbWorldCommandCheatAddFriendshipPoints GetRootAsFbWorldCommandCheatAddFriendshipPoints(FlatBuffers.ByteBuffer _bb, WorldCommandCheatAddFriendshipPoints.FbWorldCommandCheatAddFriendshipPoints obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
            public WorldCommandCheatAddFriendshipPoints.FbWorldCommandCheatAddFriendshipPoints __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// FlatBuffers vtable entries start at byte 4 and step by 2, so offsets 4, 6 and 8 are
            /// fields 0, 1 and 2. __offset returns 0 for a field that was never written, which
            /// sends each getter to its null or 0 fallback.
            /// </summary>
            public EntityHandle.FbEntityHandle? PlayerHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public string NpcGuid { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            public System.Nullable<System.ArraySegment<byte>> GetNpcGuidBytes() { return __p.__vector_as_arraysegment(6); }
            public byte[] GetNpcGuidArray() { return __p.__vector_as_array<byte>(6); }
            /// <summary>
            /// AddPoints declares 0 as the default, so the builder leaves a zero amount out of the
            /// buffer and it reads back as 0 through the absent-field branch.
            /// </summary>
            public int Points { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }

            public static FlatBuffers.Offset<WorldCommandCheatAddFriendshipPoints.FbWorldCommandCheatAddFriendshipPoints> CreateFbWorldCommandCheatAddFriendshipPoints(FlatBuffers.FlatBufferBuilder builder,
                IFlatBufferContext context,
                EntityHandle playerHandle = default(EntityHandle),
                FlatBuffers.StringOffset npcGuidOffset = default(FlatBuffers.StringOffset),
                int points = 0)
            {
                // The npc guid string must already exist before StartTable, because the builder
                // cannot create a string while a table is open; Pack does this first. The player
                // handle is a struct written inline, so its Pack call can sit between Start and
                // End.
                builder.StartTable(3);
                FbWorldCommandCheatAddFriendshipPoints.AddPoints(builder, points);
                FbWorldCommandCheatAddFriendshipPoints.AddNpcGuid(builder, npcGuidOffset);
                FbWorldCommandCheatAddFriendshipPoints.AddPlayerHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, playerHandle, context));
                return FbWorldCommandCheatAddFriendshipPoints.EndFbWorldCommandCheatAddFriendshipPoints(builder);
            }

            public static void StartFbWorldCommandCheatAddFriendshipPoints(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(3); }
            public static void AddPlayerHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> playerHandleOffset) { builder.AddStruct(0, playerHandleOffset.Value, 0); }
            public static void AddNpcGuid(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.StringOffset npcGuidOffset) { builder.AddOffset(1, npcGuidOffset.Value, 0); }
            public static void AddPoints(FlatBuffers.FlatBufferBuilder builder, int points) { builder.AddInt(2, points, 0); }
            public static FlatBuffers.Offset<WorldCommandCheatAddFriendshipPoints.FbWorldCommandCheatAddFriendshipPoints> EndFbWorldCommandCheatAddFriendshipPoints(FlatBuffers.FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new FlatBuffers.Offset<WorldCommandCheatAddFriendshipPoints.FbWorldCommandCheatAddFriendshipPoints>(o);
            }

            public WorldCommandCheatAddFriendshipPoints UnPack()
            {
                var _o = new WorldCommandCheatAddFriendshipPoints();
                this.UnPackTo(_o);
                return _o;
            }

            public WorldCommandCheatAddFriendshipPoints UnPackTo(WorldCommandCheatAddFriendshipPoints _o)
            {
                _o.playerHandle = this.PlayerHandle.HasValue ? this.PlayerHandle.Value.UnPack() : new EntityHandle();
                // When the table has no guid, the command ends up with null here rather than the
                // field initializer's value.
                _o.npcGuid = this.NpcGuid;
                _o.points = this.Points;
                return _o;
            }

            public static FlatBuffers.Offset<WorldCommandCheatAddFriendshipPoints.FbWorldCommandCheatAddFriendshipPoints> Pack(FlatBuffers.FlatBufferBuilder builder, WorldCommandCheatAddFriendshipPoints _o, IFlatBufferContext context)
            {
                // A null command packs to the default offset, whose value is 0, instead of a
                // table.
                if (_o == null) return default(FlatBuffers.Offset<WorldCommandCheatAddFriendshipPoints.FbWorldCommandCheatAddFriendshipPoints>);
                // A null guid maps to the default StringOffset. Its value 0 equals AddNpcGuid's
                // default, so the field is omitted and NpcGuid reads back as null on the other
                // side.
                var _npcGuid = _o.npcGuid == null ? default(FlatBuffers.StringOffset) : builder.CreateString(_o.npcGuid);
                return CreateFbWorldCommandCheatAddFriendshipPoints(
                    builder,
                    context,
                    _o.playerHandle,
                    _npcGuid,
                    _o.points);
            }
        }
    }
}

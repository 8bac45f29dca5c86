/*
 * Passes a cheat request to shift season time by a number of hours for one entity. It is a cheat
 * command that clients may send, and it carries its own FlatBuffers form. Resolve forwards
 * entityHandle and hours unchanged to the season database's cheat method. It does no range check
 * and adds nothing to worldStateChanges itself. The nested struct serializes the handle and the
 * hour count, and UnPack builds an empty command that UnPackTo fills.
 */
using FlatBuffers;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public class WorldCommandCheatSetSeasonTimeShiftHours : WorldCommand
    {
        EntityHandle entityHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// The hour count is passed on exactly as given. Nothing in this class limits its sign or
        /// size.
        /// </summary>
        int hours;

        public WorldCommandCheatSetSeasonTimeShiftHours() { }

        /// <summary>
        /// Only the handle is asserted. Any int is accepted for hours, including 0 and negative
        /// values.
        /// </summary>
        public WorldCommandCheatSetSeasonTimeShiftHours(EntityHandle setEntHandle, int setHours) 
        {
            Log.Assert(LogGroups.Gameplay, setEntHandle.IsValid, message: "Expected setEntHandle to be valid");
            entityHandle = setEntHandle;
            hours = setHours;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatSetSeasonTimeShiftHours;
        }
        public override bool CanBeSentFromClient()
        {
            return true;
        }
        public override bool IsCheatFromClient() { return true; }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // This call is the whole effect of the command. Any validation or change reporting
            // must happen in the season database.
            worldState.GetSeasonDB().CheatSetSeasonTimeShiftHours(entityHandle, hours);
        }

        public struct FbWorldCommandCheatSetSeasonTimeShiftHours : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static WorldCommandCheatSetSeasonTimeShiftHours.FbWorldCommandCheatSetSeasonTimeShiftHours GetRootAsFbWorldCommandCheatSetSeasonTimeShiftHours(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatSetSeasonTimeShiftHours(_bb, new WorldCommandCheatSetSeasonTimeShiftHours.FbWorldCommandCheatSetSeasonTimeShiftHours()); }
            public static WorldCommandCheatSetSeasonTimeShiftHours.FbWorldCommandCheatSetSeasonTimeShiftHours GetRootAsFbWorldCommandCheatSetSeasonTimeShiftHours(ByteBuffer _bb, WorldCommandCheatSetSeasonTimeShiftHours.FbWorldCommandCheatSetSeasonTimeShiftHours obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public WorldCommandCheatSetSeasonTimeShiftHours.FbWorldCommandCheatSetSeasonTimeShiftHours __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// Slot 6 is field 1. A missing field reads as 0, which matches the default used when
            /// writing.
            /// </summary>
            public int Hours { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }

            /// <summary>
            /// If called without the optional arguments, this writes default(EntityHandle) and 0
            /// hours.
            /// </summary>
            public static Offset<WorldCommandCheatSetSeasonTimeShiftHours.FbWorldCommandCheatSetSeasonTimeShiftHours> CreateFbWorldCommandCheatSetSeasonTimeShiftHours(FlatBufferBuilder builder, IFlatBufferContext context,
                EntityHandle entityHandle = default(EntityHandle),
                int hours = 0)
            {
                builder.StartTable(2);
                // The int is written before the struct because the struct must be packed
                // immediately before AddStruct attaches it.
                AddHours(builder, hours);
                AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
                return EndFbWorldCommandCheatSetSeasonTimeShiftHours(builder);
            }

            public static void StartFbWorldCommandCheatSetSeasonTimeShiftHours(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
            /// <summary>
            /// With default 0, a zero hour count is left out of the buffer and still reads back as
            /// 0 through Hours.
            /// </summary>
            public static void AddHours(FlatBufferBuilder builder, int hours) { builder.AddInt(1, hours, 0); }
            public static Offset<WorldCommandCheatSetSeasonTimeShiftHours.FbWorldCommandCheatSetSeasonTimeShiftHours> EndFbWorldCommandCheatSetSeasonTimeShiftHours(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<WorldCommandCheatSetSeasonTimeShiftHours.FbWorldCommandCheatSetSeasonTimeShiftHours>(o);
            }

            public WorldCommandCheatSetSeasonTimeShiftHours UnPack()
            {
                var _o = new WorldCommandCheatSetSeasonTimeShiftHours();
                return this.UnPackTo(_o);
            }

            public WorldCommandCheatSetSeasonTimeShiftHours UnPackTo(WorldCommandCheatSetSeasonTimeShiftHours _o)
            {
                WorldCommandCheatSetSeasonTimeShiftHours __obj = _o;
                // A missing handle becomes default(EntityHandle), overwriting the InvalidEntity
                // initializer.
                __obj.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : default(EntityHandle);
                _o.hours = this.Hours;
                return _o;
            }

            public static Offset<WorldCommandCheatSetSeasonTimeShiftHours.FbWorldCommandCheatSetSeasonTimeShiftHours> Pack(FlatBufferBuilder builder, WorldCommandCheatSetSeasonTimeShiftHours _o, IFlatBufferContext context)
            {
                // A null command yields the default offset and writes nothing to the builder.
                if (_o == null) return default(Offset<WorldCommandCheatSetSeasonTimeShiftHours.FbWorldCommandCheatSetSeasonTimeShiftHours>);
                return CreateFbWorldCommandCheatSetSeasonTimeShiftHours(builder, context, _o.entityHandle, _o.hours);
            }
        }
    }
}

/*
 * Carries whether a unit is using a gamepad and, on resolve, writes that flag onto the unit in the
 * UnitCombatDB. The nested FlatBuffers struct reads the handle and flag from a buffer. UnPackTo
 * sets the command's properties through their private setters, and Pack rebuilds the table with
 * CreateFbWorldCommandChangeInputSchema.
 */
using FlatBuffers;
using LansaLix.Ares;
using LansaLix.Logging;

namespace LansaLix.Ares
{
    public class WorldCommandChangeInputSchema : WorldCommand
    {
        public WorldCommandChangeInputSchema()
        {
        }

        /// <summary>
        /// Asserts that the handle is valid; IsUsingGamepad has no constraint.
        /// </summary>
        public WorldCommandChangeInputSchema(EntityHandle entityHandle, bool isUsingGamepad)
        {            
            Log.Assert(LogGroups.Gameplay, entityHandle.IsValid, "Expected EntityHandle to be valid");
            EntityHandle = entityHandle;
            IsUsingGamepad = isUsingGamepad;
        }
    
        public bool IsUsingGamepad { get; private set; }
        public EntityHandle EntityHandle { get; private set; } = LansaLix.Ares.EntityHandle.InvalidEntity;       

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandChangeInputSchema;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        /// <summary>
        /// Sets the flag directly on the UnitCombatDB instead of adding to worldStateChanges. A
        /// handle with no entry in that DB is skipped without logging.
        /// </summary>
        public override void Resolve(WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            UnitCombatDB unitCombatDb = worldState.GetUnitCombatDB();
            if (unitCombatDb.GetHasEntity(EntityHandle))
            {
                unitCombatDb.SetIsUsingGamepad(EntityHandle, IsUsingGamepad);
            }
        }

        public struct FbWorldCommandChangeInputSchema : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandChangeInputSchema GetRootAsFbWorldCommandChangeInputSchema(ByteBuffer _bb) { return GetRootAsFbWorldCommandChangeInputSchema(_bb, new FbWorldCommandChangeInputSchema()); }
            public static FbWorldCommandChangeInputSchema GetRootAsFbWorldCommandChangeInputSchema(ByteBuffer _bb, FbWorldCommandChangeInputSchema obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandChangeInputSchema __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public LansaLix.Ares.EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (LansaLix.Ares.EntityHandle.FbEntityHandle?)(new LansaLix.Ares.EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// A missing field reads as false. AddIsUsingGamepad passes false as the default, so a
            /// false value may be left out of the buffer and still read back as false.
            /// </summary>
            public bool IsUsingGamepad { get { int o = __p.__offset(6); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }

            /// <summary>
            /// Both fields go into one open table of two slots. The handle is packed as an inline
            /// struct into slot 0 and the flag into slot 1, matching the vtable offsets 4 and 6
            /// read above.
            /// </summary>
            public static Offset<FbWorldCommandChangeInputSchema> CreateFbWorldCommandChangeInputSchema(FlatBufferBuilder builder, IFlatBufferContext context, LansaLix.Ares.EntityHandle EntityHandle = default, bool IsUsingGamepad = false)
            {
                builder.StartTable(2);
                FbWorldCommandChangeInputSchema.AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, EntityHandle, context));
                FbWorldCommandChangeInputSchema.AddIsUsingGamepad(builder, IsUsingGamepad);
                return FbWorldCommandChangeInputSchema.EndFbWorldCommandChangeInputSchema(builder);
            }

            public static void StartFbWorldCommandChangeInputSchema(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddEntityHandle(FlatBufferBuilder builder, Offset<LansaLix.Ares.EntityHandle.FbEntityHandle> EntityHandleOffset) { builder.AddStruct(0, EntityHandleOffset.Value, 0); }
            public static void AddIsUsingGamepad(FlatBufferBuilder builder, bool IsUsingGamepad) { builder.AddBool(1, IsUsingGamepad, false); }
            public static Offset<FbWorldCommandChangeInputSchema> EndFbWorldCommandChangeInputSchema(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandChangeInputSchema>(o);
            }
            public WorldCommandChangeInputSchema UnPack()
            {
                var _o = new WorldCommandChangeInputSchema();
                this.UnPackTo(_o);
                return _o;
            }
            /// <summary>
            /// An absent handle becomes default(EntityHandle), not the EntityHandle.InvalidEntity
            /// set by the property initializer.
            /// </summary>
            public WorldCommandChangeInputSchema UnPackTo(WorldCommandChangeInputSchema _o)
            {
                _o.EntityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : default(LansaLix.Ares.EntityHandle);
                _o.IsUsingGamepad = this.IsUsingGamepad;
                return _o;
            }

            /// <summary>
            /// A null command returns a default offset without starting a table.
            /// </summary>
            public static Offset<LansaLix.Ares.WorldCommandChangeInputSchema.FbWorldCommandChangeInputSchema> Pack(FlatBufferBuilder builder, WorldCommandChangeInputSchema _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<LansaLix.Ares.WorldCommandChangeInputSchema.FbWorldCommandChangeInputSchema>);
                return CreateFbWorldCommandChangeInputSchema(builder
                    , context
                    , _o.EntityHandle
                    , _o.IsUsingGamepad);
            }
        }
    }
}

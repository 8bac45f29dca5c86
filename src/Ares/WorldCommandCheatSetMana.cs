/*
 * Sets one entity's mana to a fixed amount and records the change. It is a cheat command that
 * clients may send, and it carries its own FlatBuffers form. Resolve reads the current ManaPoints
 * count from the unit resource database and overwrites it with amount. It then adds a resource
 * change entry that carries the old and new values and is tagged with the cheat context. The
 * nested struct serializes the handle and the amount, and UnPack builds an empty command that
 * UnPackTo fills.
 */
using FlatBuffers;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public class WorldCommandCheatSetMana : WorldCommand
    {
        EntityHandle entityHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// This is an absolute value, not a delta. For example, amount 5 with current mana 12
        /// stores 5, and the change entry carries 12 as the old value and 5 as the new one.
        /// </summary>
        int amount;

        public WorldCommandCheatSetMana() { }

        public WorldCommandCheatSetMana(EntityHandle setEntHandle, int setAmount) 
        {
            Log.Assert(LogGroups.Gameplay, setEntHandle.IsValid, message: "Expected setEntHandle to be valid");
            entityHandle = setEntHandle;
            amount = setAmount;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatSetMana;
        }
        public override bool CanBeSentFromClient()
        {
            return true;
        }
        public override bool IsCheatFromClient() { return true; }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            UnitResourceDB unitResourceDB = worldState.GetUnitResourceDB();
            // The count is read before the write so the change entry holds the value being
            // replaced. Reading it after SetResourceCount would report amount as both the old and
            // the new value.
            int previousValue = unitResourceDB.GetResourceCount(entityHandle, ResourceType.ManaPoints);
            unitResourceDB.SetResourceCount(entityHandle, ResourceType.ManaPoints, amount);
            // The recorded new value is amount itself, as it was just stored. No clamping happens
            // here, so negative or large values pass through unchanged.
            worldStateChanges.Add(new WorldStateChangeModifyResource(entityHandle, ResourceType.ManaPoints, previousValue, amount, GameplayChangeContext.Cheat), false);
        }

        public struct FbWorldCommandCheatSetMana : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static WorldCommandCheatSetMana.FbWorldCommandCheatSetMana GetRootAsFbWorldCommandCheatSetMana(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatSetMana(_bb, new WorldCommandCheatSetMana.FbWorldCommandCheatSetMana()); }
            public static WorldCommandCheatSetMana.FbWorldCommandCheatSetMana GetRootAsFbWorldCommandCheatSetMana(ByteBuffer _bb, WorldCommandCheatSetMana.FbWorldCommandCheatSetMana obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public WorldCommandCheatSetMana.FbWorldCommandCheatSetMana __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// A missing field reads as 0, the same default AddAmount uses. FlatBuffers omits a
            /// field that equals its default, so an amount of 0 still reads back as 0.
            /// </summary>
            public int Amount { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }

            public static Offset<WorldCommandCheatSetMana.FbWorldCommandCheatSetMana> CreateFbWorldCommandCheatSetMana(FlatBufferBuilder builder, IFlatBufferContext context,
                EntityHandle entityHandle = default(EntityHandle),
                int amount = 0)
            {
                builder.StartTable(2);
                // The int is added first and the struct last, directly after it is packed, because
                // a struct must be written immediately before AddStruct attaches it.
                AddAmount(builder, amount);
                AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
                return EndFbWorldCommandCheatSetMana(builder);
            }

            public static void StartFbWorldCommandCheatSetMana(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
            public static void AddAmount(FlatBufferBuilder builder, int amount) { builder.AddInt(1, amount, 0); }
            public static Offset<WorldCommandCheatSetMana.FbWorldCommandCheatSetMana> EndFbWorldCommandCheatSetMana(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<WorldCommandCheatSetMana.FbWorldCommandCheatSetMana>(o);
            }

            public WorldCommandCheatSetMana UnPack()
            {
                var _o = new WorldCommandCheatSetMana();
                return this.UnPackTo(_o);
            }

            public WorldCommandCheatSetMana UnPackTo(WorldCommandCheatSetMana _o)
            {
                WorldCommandCheatSetMana __obj = _o;
                // A missing handle becomes default(EntityHandle), overwriting the InvalidEntity
                // initializer.
                __obj.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : default(EntityHandle);
                _o.amount = Amount;
                return _o;
            }

            public static Offset<WorldCommandCheatSetMana.FbWorldCommandCheatSetMana> Pack(FlatBufferBuilder builder, WorldCommandCheatSetMana _o, IFlatBufferContext context)
            {
                // A null command yields the default offset, and CreateFbWorldCommandCheatSetMana
                // is not called.
                if (_o == null) return default(Offset<WorldCommandCheatSetMana.FbWorldCommandCheatSetMana>);
                return CreateFbWorldCommandCheatSetMana(builder, context, _o.entityHandle, _o.amount);
            }
        }
    }
}

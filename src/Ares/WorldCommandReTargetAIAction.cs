/*
 * Asks the AI intent helper to pick a new target for an entity's current AI action. Clients may
 * not send this command, and it carries its own FlatBuffers form. Resolve passes the entity,
 * engine, world state, read-only navigation view, asset library and change list to
 * AIActionIntentDBHelper.RetargetAIIntent and does nothing else. The nested struct stores only the
 * entity handle.
 */
using FlatBuffers;
using LansaLix;

namespace LansaLix.Ares
{
    public class WorldCommandReTargetAIAction : WorldCommand
    {
        /// <summary>
        /// Unlike the player commands, this field has no initializer and the constructor has no
        /// assert. The parameterless constructor leaves default(EntityHandle), and the other
        /// constructor accepts any handle, including an invalid one.
        /// </summary>
        EntityHandle entityHandle;

        public WorldCommandReTargetAIAction()
        {
        }

        public WorldCommandReTargetAIAction(EntityHandle setEntityHandle) 
        {
            entityHandle = setEntityHandle;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // The navigation view is fetched from the engine on each resolve, and
            // worldStateChanges is passed on unchanged. This class records nothing itself.
            AIActionIntentDBHelper.RetargetAIIntent(entityHandle, worldEngine, worldState, worldEngine.GetNavigationRo(), assetLibrary, worldStateChanges);
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandReTargetAIAction;
        }
        /// <summary>
        /// Returns false, unlike the cheat commands, which return true. IsCheatFromClient is not
        /// overridden here, so it keeps whatever WorldCommand defines.
        /// </summary>
        public override bool CanBeSentFromClient()
        {
            return false;
        }

        public struct FbWorldCommandReTargetAIAction : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static WorldCommandReTargetAIAction.FbWorldCommandReTargetAIAction GetRootAsFbWorldCommandReTargetAIAction(ByteBuffer _bb) { return GetRootAsFbWorldCommandReTargetAIAction(_bb, new WorldCommandReTargetAIAction.FbWorldCommandReTargetAIAction()); }
            public static WorldCommandReTargetAIAction.FbWorldCommandReTargetAIAction GetRootAsFbWorldCommandReTargetAIAction(ByteBuffer _bb, WorldCommandReTargetAIAction.FbWorldCommandReTargetAIAction obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public WorldCommandReTargetAIAction.FbWorldCommandReTargetAIAction __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Slot 4 is field 0. If it is absent the getter returns null, and UnPackTo then falls
            /// back to default(EntityHandle).
            /// </summary>
            public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }

            /// <summary>
            /// The table has a single field: the entity handle in slot 0.
            /// </summary>
            public static void StartFbWorldCommandReTargetAIAction(FlatBufferBuilder builder) { builder.StartTable(1); }
            public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
            public static Offset<WorldCommandReTargetAIAction.FbWorldCommandReTargetAIAction> EndFbWorldCommandReTargetAIAction(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<WorldCommandReTargetAIAction.FbWorldCommandReTargetAIAction>(o);
            }

            public WorldCommandReTargetAIAction UnPack()
            {
                var _o = new WorldCommandReTargetAIAction();
                return this.UnPackTo(_o);
            }

            public WorldCommandReTargetAIAction UnPackTo(WorldCommandReTargetAIAction _o)
            {
                WorldCommandReTargetAIAction __obj = _o;
                __obj.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : default(EntityHandle);
                return _o;
            }

            public static Offset<WorldCommandReTargetAIAction.FbWorldCommandReTargetAIAction> Pack(FlatBufferBuilder builder, WorldCommandReTargetAIAction _o, IFlatBufferContext context)
            {
                // A null command yields the default offset and leaves the builder untouched.
                if (_o == null) return default(Offset<WorldCommandReTargetAIAction.FbWorldCommandReTargetAIAction>);
                StartFbWorldCommandReTargetAIAction(builder);
                // The handle struct is packed as the argument so it is written directly before
                // AddStruct attaches it, as struct fields require.
                AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, _o.entityHandle, context));
                return EndFbWorldCommandReTargetAIAction(builder);
            }
        }
    }
}

/*
 * Carries an interaction state transition trigger together with a player handle, and on resolve
 * tries that trigger against each interactable in the world. Each interactable is handed to
 * InteractableHelper.TryTriggerStateTransitionForInteractable in InstancedForLocalClient mode. The
 * helper gets the engine, state, assets and change list, so any changes it produces are collected
 * in that list. The nested FlatBuffers struct stores the trigger as an int and the handle as an
 * inline struct. Pack casts the enum to int and UnPackTo casts it back.
 */
using FlatBuffers;
using LansaLix.Ares;
using LansaLix.Logging;
using static LansaLix.Ares.SharedSOs.InteractionStateMachine;

namespace LansaLix.Ares
{
    public class WorldCommandTriggerInteractionStateChangeFromInk : WorldCommand
    {
        public WorldCommandTriggerInteractionStateChangeFromInk()
        {
        }

        /// <summary>
        /// Neither argument is asserted, unlike in the other commands here; both are stored as
        /// given.
        /// </summary>
        public WorldCommandTriggerInteractionStateChangeFromInk(EntityHandle entityHandle, InteractionStateTransitionTrigger transitionTrigger)
        {
            this.playerEntHandle = entityHandle;
            this.transitionTriggerType = transitionTrigger;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandTriggerInteractionStateChangeFromInk;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        /// <summary>
        /// Returns the player handle set by the constructor or UnPackTo, binding the command to
        /// that player.
        /// </summary>
        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
        {
            return playerEntHandle;
        }

        /// <summary>
        /// The command does no validity check of its own: every interactable is passed on, and the
        /// helper decides whether the trigger applies. With no interactables the loop does nothing
        /// and no changes are added.
        /// </summary>
        public override void Resolve(WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            foreach (EntityHandle interactable in worldState.GetInteractableDBRo().GetInteractables())
            {
                InteractableHelper.TryTriggerStateTransitionForInteractable(
                    transitionTriggerType,
                    SynchronizationMode.InstancedForLocalClient,
                    playerEntHandle,
                    interactable,
                    worldEngine,
                    worldState,
                    assetLibrary,
                    worldStateChanges
                );
            }
        }

        public struct FbWorldCommandTriggerInteractionStateChangeFromInk : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandTriggerInteractionStateChangeFromInk GetRootAsFbWorldCommandTriggerInteractionStateChangeFromInk(ByteBuffer _bb) { return GetRootAsFbWorldCommandTriggerInteractionStateChangeFromInk(_bb, new FbWorldCommandTriggerInteractionStateChangeFromInk()); }
            public static FbWorldCommandTriggerInteractionStateChangeFromInk GetRootAsFbWorldCommandTriggerInteractionStateChangeFromInk(ByteBuffer _bb, FbWorldCommandTriggerInteractionStateChangeFromInk obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandTriggerInteractionStateChangeFromInk __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public LansaLix.Ares.EntityHandle.FbEntityHandle? PlayerEntHandle { get { int o = __p.__offset(4); return o != 0 ? (LansaLix.Ares.EntityHandle.FbEntityHandle?)(new LansaLix.Ares.EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// Slot 1 at vtable offset 6. An absent field reads as 0, and UnPackTo casts that 0 to
            /// the enum.
            /// </summary>
            public int TransitionTriggerType { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }

            /// <summary>
            /// AddTransitionTriggerType comes before AddPlayerEntHandle. Fields in a table may be
            /// added in any order since each has its own slot, and the handle struct is packed
            /// right before AddStruct while the table is open.
            /// </summary>
            public static Offset<FbWorldCommandTriggerInteractionStateChangeFromInk> CreateFbWorldCommandTriggerInteractionStateChangeFromInk(FlatBufferBuilder builder, IFlatBufferContext context, LansaLix.Ares.EntityHandle playerEntHandle = default, int transitionTriggerType = 0)
            {
                builder.StartTable(2);
                LansaLix.Ares.WorldCommandTriggerInteractionStateChangeFromInk.FbWorldCommandTriggerInteractionStateChangeFromInk.AddTransitionTriggerType(builder, transitionTriggerType);
                LansaLix.Ares.WorldCommandTriggerInteractionStateChangeFromInk.FbWorldCommandTriggerInteractionStateChangeFromInk.AddPlayerEntHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, playerEntHandle, context));
                return WorldCommandTriggerInteractionStateChangeFromInk.FbWorldCommandTriggerInteractionStateChangeFromInk.EndFbWorldCommandTriggerInteractionStateChangeFromInk(builder);
            }

            public static void StartFbWorldCommandTriggerInteractionStateChangeFromInk(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddPlayerEntHandle(FlatBufferBuilder builder, Offset<LansaLix.Ares.EntityHandle.FbEntityHandle> playerEntHandleOffset) { builder.AddStruct(0, playerEntHandleOffset.Value, 0); }
            public static void AddTransitionTriggerType(FlatBufferBuilder builder, int transitionTriggerType) { builder.AddInt(1, transitionTriggerType, 0); }
            public static Offset<FbWorldCommandTriggerInteractionStateChangeFromInk> EndFbWorldCommandTriggerInteractionStateChangeFromInk(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandTriggerInteractionStateChangeFromInk>(o);
            }
            public WorldCommandTriggerInteractionStateChangeFromInk UnPack()
            {
                var _o = new WorldCommandTriggerInteractionStateChangeFromInk();
                this.UnPackTo(_o);
                return _o;
            }
            /// <summary>
            /// Fields are set directly because the struct is nested in the command; an absent
            /// handle becomes default(EntityHandle).
            /// </summary>
            public WorldCommandTriggerInteractionStateChangeFromInk UnPackTo(WorldCommandTriggerInteractionStateChangeFromInk _o)
            {
                _o.playerEntHandle = this.PlayerEntHandle.HasValue? this.PlayerEntHandle.Value.UnPack() : default(LansaLix.Ares.EntityHandle);
                _o.transitionTriggerType = (InteractionStateTransitionTrigger)this.TransitionTriggerType;
                return _o;
            }

            /// <summary>
            /// A null command gives a default offset; otherwise the enum is cast to int to fit the
            /// int field.
            /// </summary>
            public static Offset<LansaLix.Ares.WorldCommandTriggerInteractionStateChangeFromInk.FbWorldCommandTriggerInteractionStateChangeFromInk> Pack(FlatBufferBuilder builder, WorldCommandTriggerInteractionStateChangeFromInk _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<LansaLix.Ares.WorldCommandTriggerInteractionStateChangeFromInk.FbWorldCommandTriggerInteractionStateChangeFromInk>);
                return CreateFbWorldCommandTriggerInteractionStateChangeFromInk(
                    builder, 
                    context,
                    _o.playerEntHandle,
                    (int)_o.transitionTriggerType);
            }
        }

        /// <summary>
        /// Initial values for a command made with the empty constructor; the other constructor and
        /// UnPackTo replace both.
        /// </summary>
        private EntityHandle playerEntHandle = EntityHandle.InvalidEntity;
        private InteractionStateTransitionTrigger transitionTriggerType = InteractionStateTransitionTrigger.NONE;
    }
}

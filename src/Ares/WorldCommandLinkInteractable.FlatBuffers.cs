/*
 * Gives read access to, and builds, the binary FlatBuffers form of a WorldCommandLinkInteractable,
 * which is a table holding two inline EntityHandle structs. Reading wraps a buffer position in a
 * Table, and each property finds its struct through the vtable, returning null when the field is
 * absent. Pack writes the command with the Start, Add and End calls in that order. UnPack and
 * UnPackTo copy the two handles back into a WorldCommandLinkInteractable.
 */
using FlatBuffers;

namespace LansaLix.Ares
{
    public partial class WorldCommandLinkInteractable
    {
        public partial struct FbWorldCommandLinkInteractable : IFlatbufferObject
        {
                private Table __p;
                public ByteBuffer ByteBuffer { get { return __p.bb; } }
                public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
                public static FbWorldCommandLinkInteractable GetRootAsFbWorldCommandLinkInteractable(ByteBuffer _bb)
                  { return GetRootAsFbWorldCommandLinkInteractable(_bb, new FbWorldCommandLinkInteractable()); }
                /// <summary>
                /// The four bytes at Position hold the root table's offset relative to that
                /// position, so adding Position gives the table's absolute index in the buffer.
                /// </summary>
                public static FbWorldCommandLinkInteractable GetRootAsFbWorldCommandLinkInteractable(ByteBuffer _bb, FbWorldCommandLinkInteractable obj)
                  { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
                public void __init(int _i, ByteBuffer _bb)
                  { __p = new Table(_i, _bb); }
                public FbWorldCommandLinkInteractable __assign(int _i, ByteBuffer _bb)
                  { __init(_i, _bb); return this; }

                /// <summary>
                /// Vtable entry 4 is field 0. __offset returns 0 when the field was never written,
                /// and that case yields null. Otherwise the struct is read in place at the table
                /// position plus that offset.
                /// </summary>
                public EntityHandle.FbEntityHandle? InteractableEntHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
                public EntityHandle.FbEntityHandle? LinkToEntHandle { get { int o = __p.__offset(6); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }

                public static void StartFbWorldCommandLinkInteractable(FlatBufferBuilder builder) { builder.StartTable(2); }
                public static void AddInteractableEntHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> interactableEntHandleOffset) { builder.AddStruct(0, interactableEntHandleOffset.Value, 0); }
                public static void AddLinkToEntHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> linkToEntHandleOffset) { builder.AddStruct(1, linkToEntHandleOffset.Value, 0); }
                public static Offset<FbWorldCommandLinkInteractable> EndFbWorldCommandLinkInteractable(FlatBufferBuilder builder) { int o = builder.EndTable(); return new Offset<FbWorldCommandLinkInteractable>(o); }

                public WorldCommandLinkInteractable UnPack()
                {
                    var _o = new WorldCommandLinkInteractable();
                    this.UnPackTo(_o);
                    return _o;
                }

                public WorldCommandLinkInteractable UnPackTo(WorldCommandLinkInteractable _o)
                {
                    // An absent handle becomes a default-constructed EntityHandle, not the
                    // EntityHandle.InvalidEntity that the class fields start with.
                    _o.interactableEntHandle = InteractableEntHandle.HasValue ? InteractableEntHandle.Value.UnPack() : new EntityHandle();
                    _o.linkToEntHandle = LinkToEntHandle.HasValue ? LinkToEntHandle.Value.UnPack() : new EntityHandle();
                    return _o;
                }
                
                public static Offset<WorldCommandLinkInteractable.FbWorldCommandLinkInteractable> Pack(FlatBufferBuilder builder, WorldCommandLinkInteractable _o, IFlatBufferContext context)
                {
                    // A null command writes nothing and yields offset 0.
                    if (_o == null) return default(Offset<FbWorldCommandLinkInteractable>);
                    StartFbWorldCommandLinkInteractable(builder);
                    // Each handle struct is packed inside the Add call. This puts it in the
                    // builder immediately before it is placed in the table, which inline structs
                    // need, so no other write may come between the two.
                    AddInteractableEntHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.interactableEntHandle, context));
                    AddLinkToEntHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.linkToEntHandle, context));
                    return EndFbWorldCommandLinkInteractable(builder);
                }
        }
    }
}

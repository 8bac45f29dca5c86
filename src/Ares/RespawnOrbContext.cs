/*
 * Holds the state of one respawn orb: the entity that owns it and the unit it is set to respawn,
 * both starting as InvalidEntity. RespawnOrbDB creates one per registered owner and keys its cache
 * by UnitOwnerEntHandle. The owner has no setter, so it changes only through construction, CopyTo
 * or unpacking. The nested FlatBuffers struct stores both handles as inline structs, and IReadonly
 * exposes the two handles without the setter.
 */
using FlatBuffers;

namespace LansaLix.Ares
{

    public class RespawnOrbContext : IVerifyHash, ICopyTo<RespawnOrbContext>, RespawnOrbContext.IReadonly
    {
        EntityHandle unitOwnerEntHandle = EntityHandle.InvalidEntity;
        EntityHandle unitToRespawnEntHandle = EntityHandle.InvalidEntity;
        
        /// <summary>
        /// Leaves both handles invalid; UnPack uses this constructor and then fills both fields
        /// from the buffer.
        /// </summary>
        public RespawnOrbContext()
        {
        }
        public RespawnOrbContext(EntityHandle setOwnerEntHandle)
        {
            // An owned orb needs a valid owner handle, because RespawnOrbDB looks the orb up by
            // that key.
            Log.Assert(LogGroups.Gameplay, setOwnerEntHandle.IsValid);
            unitOwnerEntHandle = setOwnerEntHandle;
        }
        
        public int GetVerifyHash(VerifyHash hash)
        {
            // The owner is hashed before the unit, so swapping the two handles feeds the hash a
            // different sequence.
            hash.Advance(unitOwnerEntHandle);
            hash.Advance(unitToRespawnEntHandle);
            return hash.hash;
        }
        
        public RespawnOrbContext CopyTo(RespawnOrbContext copyTo)
        {
            // Both fields are copied, the owner included, so the target takes on this orb's
            // identity.
            copyTo.unitOwnerEntHandle = this.unitOwnerEntHandle;
            copyTo.unitToRespawnEntHandle = this.unitToRespawnEntHandle;
            return copyTo;
        }
        
        public EntityHandle UnitOwnerEntHandle { get { return unitOwnerEntHandle; } }
        
        public EntityHandle UnitToRespawnEntHandle { get { return unitToRespawnEntHandle; } }
    
        /// <summary>
        /// There is no validity check: any handle, InvalidEntity included, can be stored.
        /// </summary>
        public void SetUnitToRespawnEntHandle(EntityHandle setUnitToRespawnEntHandle) { unitToRespawnEntHandle = setUnitToRespawnEntHandle; }

        public struct FbRespawnOrbContext : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbRespawnOrbContext GetRootAsFbRespawnOrbContext(ByteBuffer _bb) { return GetRootAsFbRespawnOrbContext(_bb, new FbRespawnOrbContext()); }
            public static FbRespawnOrbContext GetRootAsFbRespawnOrbContext(ByteBuffer _bb, FbRespawnOrbContext obj) { return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbRespawnOrbContext __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public EntityHandle.FbEntityHandle? UnitOwnerEntHandle
            {
                get {
                    // Slot 0 sits at vtable offset 4; 0 means the field was not written.
                    int offset = __p.__offset(4);
                    if (offset == 0) {
                        return null;
                    }
                    // Structs are stored inline in the table, so the field offset plus the table
                    // position is the struct itself, with no __indirect step.
                    return new EntityHandle.FbEntityHandle().__assign(offset + __p.bb_pos, __p.bb);
                }
            }
            public EntityHandle.FbEntityHandle? UnitToRespawnEntHandle
            {
                get {
                    // Slot 1 sits at vtable offset 6.
                    int offset = __p.__offset(6);
                    if (offset == 0) {
                        return null;
                    }
                    return new EntityHandle.FbEntityHandle().__assign(offset + __p.bb_pos, __p.bb);
                }
            }

            public static void StartFbRespawnOrbContext(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddUnitOwnerEntHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> unitOwnerEntHandleOffset) { builder.AddStruct(0, unitOwnerEntHandleOffset.Value, 0); }
            public static void AddUnitToRespawnEntHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> unitToRespawnEntHandleOffset) { builder.AddStruct(1, unitToRespawnEntHandleOffset.Value, 0); }
            public static Offset<FbRespawnOrbContext> EndFbRespawnOrbContext(FlatBufferBuilder builder)
            {
                return new Offset<FbRespawnOrbContext>(builder.EndTable());
            }

            public RespawnOrbContext UnPack()
            {
                var context = new RespawnOrbContext();
                return UnPackTo(context);
            }
            public RespawnOrbContext UnPackTo(RespawnOrbContext _o)
            {
                // A missing field unpacks to default(EntityHandle), not to the InvalidEntity the
                // constructors start from, unless those two are equal.
                _o.unitOwnerEntHandle = UnitOwnerEntHandle.HasValue ? UnitOwnerEntHandle.Value.UnPack() : default(EntityHandle);
                _o.unitToRespawnEntHandle = UnitToRespawnEntHandle.HasValue ? UnitToRespawnEntHandle.Value.UnPack() : default(EntityHandle);
                return _o;
            }
            public static Offset<FbRespawnOrbContext> Pack(FlatBufferBuilder builder, RespawnOrbContext _o, IFlatBufferContext context)
            {
                if (_o == null) {
                    return default(Offset<FbRespawnOrbContext>);
                }
                StartFbRespawnOrbContext(builder);
                // FlatBuffers structs must be written inline just before they are added to the
                // table. Each handle is therefore packed between StartFbRespawnOrbContext and its
                // own Add call, not beforehand.
                AddUnitOwnerEntHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.unitOwnerEntHandle, context));
                AddUnitToRespawnEntHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.unitToRespawnEntHandle, context));
                return EndFbRespawnOrbContext(builder);
            }
        }
                
        /// <summary>
        /// Read-only view of the two handles, without SetUnitToRespawnEntHandle.
        /// </summary>
        public interface IReadonly
        {
            EntityHandle UnitOwnerEntHandle { get; }
            EntityHandle UnitToRespawnEntHandle { get; }
        }
    }
}

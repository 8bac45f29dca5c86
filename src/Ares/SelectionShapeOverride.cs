/*
 * Stores a collision shape kind, a size and a center as fixed-point values, along with a
 * FlatBuffers struct view and a hash contribution used for state verification. Pack takes the raw
 * integer of each vector component and passes it to CreateFbSelectionShapeOverride, which writes
 * the struct. UnPackTo reads the same values back through fixed byte offsets 0, 4 and 16. The
 * builder sequence and the accessor offsets describe one 28-byte layout, so changing a field means
 * changing both together.
 */
using FixedPointy;
using FlatBuffers;
using UnityEngine;

namespace LansaLix.Ares
{
    [System.Serializable]
    public struct SelectionShapeOverride : IVerifyHash
    {
        #region flatbuffers support

        /// <summary>
        /// Fixed-layout struct view that reads values in place; __assign points it at a buffer
        /// position, and each property reads from the bytes on every call.
        /// </summary>
        public struct FbSelectionShapeOverride : IFlatbufferObject
        {
            private Struct __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public void __init(int _i, ByteBuffer _bb) { __p = new Struct(_i, _bb); }
            public FbSelectionShapeOverride __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// The shape enum is written and read as a single byte at offset 0.
            /// </summary>
            public byte CollisionShape { get { return __p.bb.Get(__p.bb_pos + 0); } }
            /// <summary>
            /// Size occupies offset 4 to 15 as three 4-byte ints, following the shape byte and
            /// three padding bytes; center follows at offset 16.
            /// </summary>
            public FixedPointy.FixVec3.FbFixVec3 CollisionSize { get { return (new FixedPointy.FixVec3.FbFixVec3()).__assign(__p.bb_pos + 4, __p.bb); } }
            public FixedPointy.FixVec3.FbFixVec3 CollisionCenter { get { return (new FixedPointy.FixVec3.FbFixVec3()).__assign(__p.bb_pos + 16, __p.bb); } }

            public static Offset<FbSelectionShapeOverride> CreateFbSelectionShapeOverride(FlatBufferBuilder builder, IFlatBufferContext context, byte CollisionShape, int collisionSize_x_Raw, int collisionSize_y_Raw, int collisionSize_z_Raw, int collisionCenter_x_Raw, int collisionCenter_y_Raw, int collisionCenter_z_Raw)
            {
                // The builder writes backward, so fields go in last to first: center z, y, x, then
                // size z, y, x, then padding and the shape byte. This leaves the shape at the
                // lowest address. Prep(4, 28) aligns and reserves the whole struct first.
                builder.Prep(4, 28);
                builder.Prep(4, 12);
                builder.Prep(4, 4);
                builder.PutInt(collisionCenter_z_Raw);
                builder.Prep(4, 4);
                builder.PutInt(collisionCenter_y_Raw);
                builder.Prep(4, 4);
                builder.PutInt(collisionCenter_x_Raw);
                builder.Prep(4, 12);
                builder.Prep(4, 4);
                builder.PutInt(collisionSize_z_Raw);
                builder.Prep(4, 4);
                builder.PutInt(collisionSize_y_Raw);
                builder.Prep(4, 4);
                builder.PutInt(collisionSize_x_Raw);
                // Three padding bytes plus the shape byte fill one 4-byte slot, so the size vector
                // lands aligned at offset 4.
                builder.Pad(3);
                builder.PutByte(CollisionShape);
                return new Offset<FbSelectionShapeOverride>(builder.Offset);
            }
            public SelectionShapeOverride UnPack() {
                return this.UnPackTo(new SelectionShapeOverride());
            }
            /// <summary>
            /// The struct is taken by value, so this fills a copy and returns it; callers must use
            /// the return value.
            /// </summary>
            public SelectionShapeOverride UnPackTo(SelectionShapeOverride _o) {
                _o.collisionShape = (CollisionShape)this.CollisionShape;
                _o.collisionSize = this.CollisionSize.UnPack();
                _o.collisionCenter = this.CollisionCenter.UnPack();
                return _o;
            }
            
            public static Offset<FbSelectionShapeOverride> Pack(FlatBufferBuilder builder, SelectionShapeOverride _o, IFlatBufferContext context) { 
                // Raw is the integer behind each Fix, so values are written and read back without
                // any conversion.
                int _collisionSize_x_Raw = _o.CollisionSize.X.Raw;
                int _collisionSize_y_Raw = _o.CollisionSize.Y.Raw;
                int _collisionSize_z_Raw = _o.CollisionSize.Z.Raw;
                int _collisionCenter_x_Raw = _o.CollisionCenter.X.Raw;
                int _collisionCenter_y_Raw = _o.CollisionCenter.Y.Raw;
                int _collisionCenter_z_Raw = _o.CollisionCenter.Z.Raw;
                return CreateFbSelectionShapeOverride(
                    builder, 
                    context,
                    (byte)_o.collisionShape, 
                    _collisionSize_x_Raw, 
                    _collisionSize_y_Raw, 
                    _collisionSize_z_Raw, 
                    _collisionCenter_x_Raw, 
                    _collisionCenter_y_Raw, 
                    _collisionCenter_z_Raw);                
            }

        }

        #endregion // flatbuffers support
        
        [SerializeField] private CollisionShape collisionShape;
        [SerializeField] private FixVec3 collisionSize;
        [SerializeField] private FixVec3 collisionCenter;

        public CollisionShape CollisionShape => collisionShape;
        public FixVec3 CollisionSize => collisionSize;
        public FixVec3 CollisionCenter => collisionCenter;
        /// <summary>
        /// Half of the size on each axis; for example, size (2, 4, 6) gives extents (1, 2, 3).
        /// </summary>
        public FixVec3 Extents => CollisionSize / 2;

        public SelectionShapeOverride(CollisionShape setCollisionShape, FixVec3 setCollisionSize, FixVec3 setCollisionCenter)
        {
            collisionShape = setCollisionShape;
            collisionSize = setCollisionSize;
            collisionCenter = setCollisionCenter;
        }

        public int GetVerifyHash(VerifyHash verifyHash)
        {
            // The shape goes in as its byte value, matching what the buffer stores, followed by
            // size and then center.
            verifyHash.Advance((int)(byte)CollisionShape);
            verifyHash.Advance(CollisionSize);
            verifyHash.Advance(CollisionCenter);
            return verifyHash.hash;
        }
    }
}

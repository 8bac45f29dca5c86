/*
 * Holds three per-player values (an owner entity handle, a chatting flag and a feedback-submission
 * flag) and moves them between live objects, a verification hash and a FlatBuffers table. CopyTo
 * and UnPackTo write the same three fields into an existing instance. GetVerifyHash folds them
 * into the hash in a fixed order. The nested FbPlayerPropertyContext either reads a table in place
 * from a ByteBuffer or builds one through Pack. A field added to the class has to be added to each
 * of these paths, or it will not be copied, hashed or serialized.
 */
namespace LansaLix.Ares
{
    public class PlayerPropertyContext : IVerifyHash, ICopyTo<PlayerPropertyContext>, PlayerPropertyContext.IReadonly
    {
        bool isChatting;
        bool isSubmittingFeedback;

        /// <summary>
        /// Starts as EntityHandle.InvalidEntity, so a freshly built context has no owner until
        /// SetOwnerEntityHandle is called.
        /// </summary>
        EntityHandle ownerEntHandle = EntityHandle.InvalidEntity;

        public PlayerPropertyContext()
        {
        }

        /// <summary>
        /// Overwrites every field of copyTo and returns that same instance so the call can be
        /// chained; copyTo must not be null.
        /// </summary>
        public PlayerPropertyContext CopyTo(PlayerPropertyContext copyTo)
        {
            copyTo.ownerEntHandle = ownerEntHandle;
            copyTo.isChatting = isChatting;
            copyTo.isSubmittingFeedback = isSubmittingFeedback;

            return copyTo;
        }

        /// <summary>
        /// Advances the passed hash with the owner handle, then each flag as 1 or 0, in this order;
        /// reordering these calls changes every hash produced, and the return value is the hash
        /// accumulated after all three.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(ownerEntHandle);
            hash.Advance(isChatting ? 1 : 0);
            hash.Advance(isSubmittingFeedback ? 1 : 0);

            return hash.hash;
        }

        public void SetOwnerEntityHandle(EntityHandle setOwnerEntHandle) 
        {
            ownerEntHandle = setOwnerEntHandle;
        }
        public EntityHandle GetOwnerEntityHandle() 
        {
            return ownerEntHandle;
        }
        public void SetIsChatting(bool setIsChatting) 
        { 
            isChatting = setIsChatting;
        }
        public bool GetIsChatting()
        {
            return isChatting;
        }

        public void SetIsSubmittingFeedback(bool setIsSubmittingFeedback)
        {
            isSubmittingFeedback = setIsSubmittingFeedback;
        }

        public bool GetIsSubmittingFeedback()
        {
            return isSubmittingFeedback;
        }

        #region FlatBuffers (Generated)

        /// <summary>
        /// Read-only view with the three getters; it also requires GetVerifyHash, so holders of the
        /// view can still hash the context.
        /// </summary>
        public interface IReadonly : IVerifyHash
        {
            EntityHandle GetOwnerEntityHandle();
            bool GetIsChatting();
            bool GetIsSubmittingFeedback();
        }

        public struct FbPlayerPropertyContext : FlatBuffers.IFlatbufferObject
        {
          private FlatBuffers.Table __p;
          public FlatBuffers.ByteBuffer ByteBuffer
          {
            get
            {
              return __p.bb;
            }
          }
          public static void ValidateVersion()
          {
            FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0();
          }
          public static PlayerPropertyContext.FbPlayerPropertyContext GetRootAsFbPlayerPropertyContext(FlatBuffers.ByteBuffer _bb)
          {
            return GetRootAsFbPlayerPropertyContext(_bb, new PlayerPropertyContext.FbPlayerPropertyContext());
          }
          public static PlayerPropertyContext.FbPlayerPropertyContext GetRootAsFbPlayerPropertyContext(FlatBuffers.ByteBuffer _bb, PlayerPropertyContext.FbPlayerPropertyContext obj)
          {
            // The root table offset is stored as an int at the buffer's current position; adding
            // that position gives the absolute start of the table.
            return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);
          }

          public void __init(int _i, FlatBuffers.ByteBuffer _bb)
          {
            __p = new FlatBuffers.Table(_i, _bb);
          }
          public PlayerPropertyContext.FbPlayerPropertyContext __assign(int _i, FlatBuffers.ByteBuffer _bb)
          {
            __init(_i, _bb);
            return this;
          }
          /// <summary>
          /// Vtable slot 4 is the first field; an offset of 0 means the field was never written, so
          /// the property returns null instead of a struct view into the buffer.
          /// </summary>
          public EntityHandle.FbEntityHandle? OwnerEntHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }

          /// <summary>
          /// Stored as a single byte, and any nonzero byte reads as true; a missing field reads as
          /// false, matching the default passed to AddBool when building.
          /// </summary>
          public bool IsChatting { get { int o = __p.__offset(6); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }

          public bool IsSubmittingFeedback { get { int o = __p.__offset(8); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }

          public static FlatBuffers.Offset<PlayerPropertyContext.FbPlayerPropertyContext> CreateFbPlayerPropertyContext(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context,
              EntityHandle ownerEntHandle = default,
              bool isChatting = false, bool isSubmittingFeedback = false)
          {
            // The handle struct is packed after StartTable and right before AddStruct, because
            // FlatBuffers writes structs inline inside the table being built.
            builder.StartTable(3);
            PlayerPropertyContext.FbPlayerPropertyContext.AddOwnerEntHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, ownerEntHandle, context));
            PlayerPropertyContext.FbPlayerPropertyContext.AddIsSubmittingFeedback(builder, isSubmittingFeedback);
            PlayerPropertyContext.FbPlayerPropertyContext.AddIsChatting(builder, isChatting);
            return PlayerPropertyContext.FbPlayerPropertyContext.EndFbPlayerPropertyContext(builder);
          }

          public static void StartFbPlayerPropertyContext(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(3); }
          public static void AddOwnerEntHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> ownerEntHandleOffset) { builder.AddStruct(0, ownerEntHandleOffset.Value, 0); }
          /// <summary>
          /// With false as the default, AddBool leaves the field out when the value is false
          /// (unless the builder forces defaults); readers then get false from the empty slot.
          /// </summary>
          public static void AddIsChatting(FlatBuffers.FlatBufferBuilder builder, bool isChatting) { builder.AddBool(1, isChatting, false); }
          public static void AddIsSubmittingFeedback(FlatBuffers.FlatBufferBuilder builder, bool isSubmittingFeedback) { builder.AddBool(2, isSubmittingFeedback, false); }
          public static FlatBuffers.Offset<PlayerPropertyContext.FbPlayerPropertyContext> EndFbPlayerPropertyContext(FlatBuffers.FlatBufferBuilder builder)
          {
            int o = builder.EndTable();
            return new FlatBuffers.Offset<PlayerPropertyContext.FbPlayerPropertyContext>(o);
          }
          public PlayerPropertyContext UnPack()
          {
            var _o = new PlayerPropertyContext();
            return this.UnPackTo(_o);
          }

          public PlayerPropertyContext UnPackTo(PlayerPropertyContext _o)
          {
            // When the handle field is absent this stores default(EntityHandle), which replaces
            // whatever the target held, including the InvalidEntity a fresh object from UnPack
            // starts with.
            _o.ownerEntHandle = this.OwnerEntHandle?.UnPack() ?? default(EntityHandle);
            _o.isChatting = this.IsChatting;
            _o.isSubmittingFeedback = this.IsSubmittingFeedback;
            return _o;
          }
          public static FlatBuffers.Offset<PlayerPropertyContext.FbPlayerPropertyContext> Pack(FlatBuffers.FlatBufferBuilder builder, PlayerPropertyContext _o, IFlatBufferContext context)
          {
            // A null context packs to the default offset instead of throwing.
            if (_o == null) return default(FlatBuffers.Offset<PlayerPropertyContext.FbPlayerPropertyContext>);
            return CreateFbPlayerPropertyContext(
              builder,
              context,
              _o.ownerEntHandle,
              _o.isChatting,
              _o.isSubmittingFeedback);
          }
        }
        #endregion // FlatBuffers (Generated)
    }
}

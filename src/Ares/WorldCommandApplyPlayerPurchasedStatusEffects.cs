/*
 * A command that makes the server apply every purchased status-effect stack recorded for a
 * player's unit, through a helper call in Resolve. It holds only the unit handle. The nested
 * FlatBuffers struct writes that handle as a one-field table and reads it back. UnPack builds an
 * empty command with the parameterless constructor, then UnPackTo overwrites the handle field.
 * Because CanBeSentFromClient returns false, a client may not send this command.
 */
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public class WorldCommandApplyPlayerPurchasedStatusEffects : WorldCommand
    {
        /// <summary>
        /// Starts as InvalidEntity, so an instance from the parameterless constructor holds no
        /// usable unit until UnPackTo or the other constructor sets it.
        /// </summary>
        private EntityHandle playerUnitHandle = EntityHandle.InvalidEntity;

        /// <summary>
        /// Needed by UnPack, which creates the instance first and fills its field afterwards.
        /// </summary>
        public WorldCommandApplyPlayerPurchasedStatusEffects()
        {
        }

        public WorldCommandApplyPlayerPurchasedStatusEffects(EntityHandle playerUnitHandle, string playerId, string characterId)
        {            
            // The three asserts check the arguments, but only the handle is assigned to a field.
            Log.Assert(LogGroups.Gameplay, playerUnitHandle.IsValid, $"Expected playerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(playerId), $"Expected playerId to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(characterId), $"Expected characterId to be valid");

            this.playerUnitHandle = playerUnitHandle;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandApplyPlayerPurchasedStatusEffects;
        }

        /// <summary>
        /// False marks this command as one that may not come from a client.
        /// </summary>
        public override bool CanBeSentFromClient() 
        {
            return false;
        }

        /// <summary>
        /// All work is passed to the helper along with the stored unit handle; the resulting state
        /// changes are recorded in worldStateChanges.
        /// </summary>
        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            StatusEffectHelper.ApplyAllStatusEffectStacksForAllPlayerRecords(playerUnitHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        public override string ToString()
        {
            return $"{nameof(WorldCommandApplyPlayerPurchasedStatusEffects)}-PlayerUnitHandle:{playerUnitHandle}";
        }

        /// <summary>
        /// A FlatBuffers table view over a ByteBuffer for this command, with one field slot holding
        /// the unit handle as an inline struct.
        /// </summary>
        public struct FbWorldCommandApplyPlayerPurchasedStatusEffects : FlatBuffers.IFlatbufferObject
    {
      private FlatBuffers.Table __p;
      public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
      public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
      public static FbWorldCommandApplyPlayerPurchasedStatusEffects GetRootAsFbWorldCommandApplyPlayerPurchasedStatusEffects(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbWorldCommandApplyPlayerPurchasedStatusEffects(_bb, new FbWorldCommandApplyPlayerPurchasedStatusEffects()); }
      /// <summary>
      /// The buffer starts with an int offset, read at Position and added to Position to find the
      /// root table.
      /// </summary>
      public static FbWorldCommandApplyPlayerPurchasedStatusEffects GetRootAsFbWorldCommandApplyPlayerPurchasedStatusEffects(FlatBuffers.ByteBuffer _bb, FbWorldCommandApplyPlayerPurchasedStatusEffects obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
      public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
      public FbWorldCommandApplyPlayerPurchasedStatusEffects __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

      /// <summary>
      /// Vtable offset 4 is field slot 0. A result of 0 means the field was not written, and the
      /// getter then returns null.
      /// </summary>
      public LansaLix.Ares.EntityHandle.FbEntityHandle? PlayerUnitHandle { get { int o = __p.__offset(4); return o != 0 ? (LansaLix.Ares.EntityHandle.FbEntityHandle?)(new LansaLix.Ares.EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }

      /// <summary>
      /// StartTable(1) must match the single slot that AddPlayerUnitHandle fills.
      /// </summary>
      public static void StartFbWorldCommandApplyPlayerPurchasedStatusEffects(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(1); }
      public static void AddPlayerUnitHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<LansaLix.Ares.EntityHandle.FbEntityHandle> playerUnitHandleOffset) { builder.AddStruct(0, playerUnitHandleOffset.Value, 0); }
      public static FlatBuffers.Offset<LansaLix.Ares.WorldCommandApplyPlayerPurchasedStatusEffects.FbWorldCommandApplyPlayerPurchasedStatusEffects> EndFbWorldCommandApplyPlayerPurchasedStatusEffects(FlatBuffers.FlatBufferBuilder builder) {
        return new FlatBuffers.Offset<LansaLix.Ares.WorldCommandApplyPlayerPurchasedStatusEffects.FbWorldCommandApplyPlayerPurchasedStatusEffects>(builder.EndTable());
      }
      public WorldCommandApplyPlayerPurchasedStatusEffects UnPack() {
        var _o = new WorldCommandApplyPlayerPurchasedStatusEffects();
        this.UnPackTo(_o);
        return _o;
      }
      public WorldCommandApplyPlayerPurchasedStatusEffects UnPackTo(WorldCommandApplyPlayerPurchasedStatusEffects _o) {
        // If the handle was absent from the buffer, the field gets a new default EntityHandle.
        _o.playerUnitHandle = this.PlayerUnitHandle.HasValue ? this.PlayerUnitHandle.Value.UnPack() : new LansaLix.Ares.EntityHandle();
        return _o;
      }
      public static FlatBuffers.Offset<LansaLix.Ares.WorldCommandApplyPlayerPurchasedStatusEffects.FbWorldCommandApplyPlayerPurchasedStatusEffects> Pack(FlatBuffers.FlatBufferBuilder builder, WorldCommandApplyPlayerPurchasedStatusEffects _o, IFlatBufferContext context) {
        // A null command packs to a default offset, and nothing is written to the builder.
        if (_o == null) return default(FlatBuffers.Offset<LansaLix.Ares.WorldCommandApplyPlayerPurchasedStatusEffects.FbWorldCommandApplyPlayerPurchasedStatusEffects>);
        StartFbWorldCommandApplyPlayerPurchasedStatusEffects(builder);
        AddPlayerUnitHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, _o.playerUnitHandle, context));
        return EndFbWorldCommandApplyPlayerPurchasedStatusEffects(builder);
      }
    }

    }
}

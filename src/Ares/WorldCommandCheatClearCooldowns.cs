/*
 * Resets every in-use ability cooldown of one entity and records each reset as a world state
 * change. It also converts the command to and from a FlatBuffers table. On receipt, the nested
 * struct reads the entity handle from a buffer, and UnPack fills a fresh command made with the
 * parameterless constructor. Resolve then asks the ability database for the entity's abilities in
 * use and reduces each cooldown by its whole current count. Pack writes the handle back into a
 * builder.
 */
using System.Collections.Generic;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares {
  /// <summary>
  /// Clears all cooldowns for abilities belonging to the given entity
  /// </summary>
  public class WorldCommandCheatClearCooldowns : WorldCommand {

    /// <summary>
    /// Stays InvalidEntity for a command made with the parameterless constructor until UnPack
    /// overwrites it from the buffer.
    /// </summary>
    private EntityHandle entityHandle = EntityHandle.InvalidEntity;

    public WorldCommandCheatClearCooldowns() { }

    /// <summary>
    /// Used when building the command locally; the handle's validity is checked only through
    /// Log.Assert.
    /// </summary>
    public WorldCommandCheatClearCooldowns(EntityHandle setEntHandle) {

      Log.Assert(
        LogGroups.Gameplay,
        setEntHandle.IsValid,
        "Expected setEntHandle to be valid");

      entityHandle = setEntHandle;

    }

    public override FbWorldCommandType GetFbType() {
      return FbWorldCommandType.FbWorldCommandCheatClearCooldowns;
    }

    public override bool CanBeSentFromClient() {
      return true;
    }

    public override bool IsCheatFromClient() {
      return true;
    }

    public override void Resolve(
      WorldEngine worldEngine,
      WorldState worldState,
      AssetLibrary assetLibrary,
      WorldStateChanges worldStateChanges) {

      AbilityDB abilityDB = worldState.GetAbilityDB();

      IEnumerable<WorldHandle.Handle<WorldHandle.AbilityInUse>> activeAbilityHandles = abilityDB.GetAllAbilitiesInUse(entityHandle);

      foreach (WorldHandle.Handle<WorldHandle.AbilityInUse> currAbilityHandle in activeAbilityHandles) {

        int abilityCurrentCooldownCount = abilityDB.GetAbilityCooldownTurnCount(entityHandle, currAbilityHandle);
        int amountReduced;
        int amountRemaining;

        // Asks for a reduction equal to the full current count, so a cooldown of 3 turns is
        // reduced by 3. A change is recorded only when this call reports success.
        bool didReduce = abilityDB.TryReduceAbilityCooldown(entityHandle, currAbilityHandle, abilityCurrentCooldownCount, out amountReduced, out amountRemaining);

        if (didReduce) {

          // The recorded amount is the count read before the reduction, not amountReduced, so the
          // change carries the full cooldown that was cleared.
          worldStateChanges.Add(new WorldStateChangeModifyAbilityCooldowns(
            unitEntityHandle: entityHandle,
            abilityInUseHandle: currAbilityHandle,
            amount: abilityCurrentCooldownCount),
            skipLogging: false);

        }

      }

    }

    //----//----CBT: FlatBuffers//----//----

    /// <summary>
    /// Clears all cooldowns for abilities belonging to the given entity
    /// </summary>
    public struct FbWorldCommandCheatClearCooldowns : FlatBuffers.IFlatbufferObject
    {
      /// <summary>
      /// A view over one table inside a received buffer; the getters below read directly from the
      /// bytes.
      /// </summary>
      private FlatBuffers.Table __p;

      public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
      public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
      public static FbWorldCommandCheatClearCooldowns GetRootAsFbWorldCommandCheatClearCooldowns(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatClearCooldowns(_bb, new FbWorldCommandCheatClearCooldowns()); }
      /// <summary>
      /// Reads the root offset stored at the buffer's current position and adds that position to
      /// find where the table starts.
      /// </summary>
      public static FbWorldCommandCheatClearCooldowns GetRootAsFbWorldCommandCheatClearCooldowns(FlatBuffers.ByteBuffer _bb, FbWorldCommandCheatClearCooldowns obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
      public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
      public FbWorldCommandCheatClearCooldowns __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

      /// <summary>
      /// Offset 4 is the vtable entry of field 0. A result of 0 means the field was never written,
      /// and the getter returns null.
      /// </summary>
      public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }

    /// <summary>
    /// The table has one field. AddEntityHandle must be called after this and before
    /// EndFbWorldCommandCheatClearCooldowns.
    /// </summary>
    public static void StartFbWorldCommandCheatClearCooldowns(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(1); }
      public static void AddEntityHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<LansaLix.Ares.EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
      public static FlatBuffers.Offset<FbWorldCommandCheatClearCooldowns> EndFbWorldCommandCheatClearCooldowns(FlatBuffers.FlatBufferBuilder builder) {
        int o = builder.EndTable();
        return new FlatBuffers.Offset<FbWorldCommandCheatClearCooldowns>(o);
      }
      public WorldCommandCheatClearCooldowns UnPack() {
        var _o = new WorldCommandCheatClearCooldowns();
        return this.UnPackTo(_o);
      }
      public WorldCommandCheatClearCooldowns UnPackTo(WorldCommandCheatClearCooldowns _o) {
        // A missing handle becomes new EntityHandle(), the struct's default value, rather than
        // InvalidEntity.
        _o.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : new EntityHandle();
        return _o;
      }
      public static FlatBuffers.Offset<FbWorldCommandCheatClearCooldowns> Pack(FlatBuffers.FlatBufferBuilder builder, WorldCommandCheatClearCooldowns _o, IFlatBufferContext context) {
        if (_o == null) return default(FlatBuffers.Offset<FbWorldCommandCheatClearCooldowns>);
        StartFbWorldCommandCheatClearCooldowns(builder);
        // The handle struct is packed inline while the table is open, as FlatBuffers requires for
        // struct fields.
        AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, _o.entityHandle, context));
        return EndFbWorldCommandCheatClearCooldowns(builder);

      }

    }

  }

}

/*
 * Reads, builds, packs and unpacks a FlatBuffers table for one active draft: a union choice tagged
 * by a type byte, the interactable handle, a roll count and a completion flag.
 * FbActiveAbilityDraft reads fields straight from a ByteBuffer, and UnPackTo copies them into the
 * mutable FbActiveAbilityDraftT. Pack turns an FbActiveAbilityDraftT back into a table, building
 * the union value first and then calling CreateFbActiveAbilityDraft.
 */
namespace LansaLix.Ares
{

using global::System;
using global::FlatBuffers;

public struct FbActiveAbilityDraft : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
  public static FbActiveAbilityDraft GetRootAsFbActiveAbilityDraft(ByteBuffer _bb) { return GetRootAsFbActiveAbilityDraft(_bb, new FbActiveAbilityDraft()); }
  public static FbActiveAbilityDraft GetRootAsFbActiveAbilityDraft(ByteBuffer _bb, FbActiveAbilityDraft obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
  public FbActiveAbilityDraft __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// The type tag is one byte, and an absent field reads as NONE, meaning no choice is stored.
  /// </summary>
  public FbActiveAbilityDraftType ChoiceType { get { int o = __p.__offset(4); return o != 0 ? (FbActiveAbilityDraftType)__p.bb.Get(o + __p.bb_pos) : FbActiveAbilityDraftType.NONE; } }
  /// <summary>
  /// The union field at vtable offset 6 holds an offset to a table whose type is given only by
  /// ChoiceType. The caller picks TTable, and nothing here checks it against the tag.
  /// </summary>
  public TTable? Choice<TTable>() where TTable : struct, IFlatbufferObject { int o = __p.__offset(6); return o != 0 ? (TTable?)__p.__union<TTable>(o + __p.bb_pos) : null; }
  /// <summary>
  /// Callers must check ChoiceType first, because .Value on a missing choice throws
  /// InvalidOperationException; this holds for all three of these accessors.
  /// </summary>
  public ActiveAbilityUpgradeDraft.FbActiveAbilityUpgradeDraft ChoiceAsFbActiveAbilityUpgradeDraft() { return Choice<ActiveAbilityUpgradeDraft.FbActiveAbilityUpgradeDraft>().Value; }
  public ActiveAbilityUnlockDraft.FbActiveAbilityUnlockDraft ChoiceAsFbActiveAbilityUnlockDraft() { return Choice<ActiveAbilityUnlockDraft.FbActiveAbilityUnlockDraft>().Value; }
  public ActivePassiveUpgradeDraft.FbActivePassiveUpgradeDraft ChoiceAsFbActivePassiveUpgradeDraft() { return Choice<ActivePassiveUpgradeDraft.FbActivePassiveUpgradeDraft>().Value; }
  public EntityHandle.FbEntityHandle? InteractableHandle { get { int o = __p.__offset(8); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
  /// <summary>
  /// Unwritten scalars read as their defaults, so a stored roll count of 0 and an absent one look
  /// the same.
  /// </summary>
  public int NumRolls { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
  /// <summary>
  /// Any nonzero byte reads as true.
  /// </summary>
  public bool IsComplete { get { int o = __p.__offset(12); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }

  /// <summary>
  /// choiceOffset must already point to a finished table, built before this call opens the new one.
  /// An offset of 0 omits the field.
  /// </summary>
  public static Offset<LansaLix.Ares.FbActiveAbilityDraft> CreateFbActiveAbilityDraft(FlatBufferBuilder builder, IFlatBufferContext context, FbActiveAbilityDraftType choice_type = FbActiveAbilityDraftType.NONE, int choiceOffset = 0, EntityHandle interactableHandle = default, int numRolls = 0, bool isComplete = false) {
    builder.StartTable(5);
    // The two one-byte fields are added last, after the int, struct and offset, which keeps
    // padding low. The handle struct is packed inline while the table is open.
    LansaLix.Ares.FbActiveAbilityDraft.AddNumRolls(builder, numRolls);
    LansaLix.Ares.FbActiveAbilityDraft.AddInteractableHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, interactableHandle, context));
    LansaLix.Ares.FbActiveAbilityDraft.AddChoice(builder, choiceOffset);
    LansaLix.Ares.FbActiveAbilityDraft.AddIsComplete(builder, isComplete);
    LansaLix.Ares.FbActiveAbilityDraft.AddChoiceType(builder, choice_type);
    return LansaLix.Ares.FbActiveAbilityDraft.EndFbActiveAbilityDraft(builder);
  }

  public static void StartFbActiveAbilityDraft(FlatBufferBuilder builder) { builder.StartTable(5); }
  /// <summary>
  /// The builder skips values equal to the default, such as NONE here or 0 and false below, unless
  /// it forces defaults, so these values read back through the accessors' fallbacks.
  /// </summary>
  public static void AddChoiceType(FlatBufferBuilder builder, FbActiveAbilityDraftType choiceType) { builder.AddByte(0, (byte)choiceType, 0); }
  public static void AddChoice(FlatBufferBuilder builder, int choiceOffset) { builder.AddOffset(1, choiceOffset, 0); }
  public static void AddInteractableHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> interactableHandleOffset) { builder.AddStruct(2, interactableHandleOffset.Value, 0); }
  public static void AddNumRolls(FlatBufferBuilder builder, int numRolls) { builder.AddInt(3, numRolls, 0); }
  public static void AddIsComplete(FlatBufferBuilder builder, bool isComplete) { builder.AddBool(4, isComplete, false); }
  public static Offset<LansaLix.Ares.FbActiveAbilityDraft> EndFbActiveAbilityDraft(FlatBufferBuilder builder) {
    int o = builder.EndTable();
    return new Offset<LansaLix.Ares.FbActiveAbilityDraft>(o);
  }
  public FbActiveAbilityDraftT UnPack() {
    var _o = new FbActiveAbilityDraftT();
    this.UnPackTo(_o);
    return _o;
  }
  public FbActiveAbilityDraftT UnPackTo(FbActiveAbilityDraftT _o) {
    // A new union holder is always created, even for NONE, and its tag is copied before the value
    // is chosen.
    _o.Choice = new FbActiveAbilityDraftTypeUnion();
    _o.Choice.Type = this.ChoiceType;
    switch (this.ChoiceType) {
      case FbActiveAbilityDraftType.FbActiveAbilityUpgradeDraft:
        _o.Choice.Value = this.Choice<LansaLix.Ares.ActiveAbilityUpgradeDraft.FbActiveAbilityUpgradeDraft>().HasValue ? this.Choice<LansaLix.Ares.ActiveAbilityUpgradeDraft.FbActiveAbilityUpgradeDraft>().Value.UnPack() : null;
        break;
      case FbActiveAbilityDraftType.FbActiveAbilityUnlockDraft:
        _o.Choice.Value = this.Choice<LansaLix.Ares.ActiveAbilityUnlockDraft.FbActiveAbilityUnlockDraft>().HasValue ? this.Choice<LansaLix.Ares.ActiveAbilityUnlockDraft.FbActiveAbilityUnlockDraft>().Value.UnPack() : null;
        break;
      case FbActiveAbilityDraftType.FbActivePassiveUpgradeDraft:
        _o.Choice.Value = this.Choice<LansaLix.Ares.ActivePassiveUpgradeDraft.FbActivePassiveUpgradeDraft>().HasValue ? this.Choice<LansaLix.Ares.ActivePassiveUpgradeDraft.FbActivePassiveUpgradeDraft>().Value.UnPack() : null;
        break;
      // For NONE or an unrecognized tag, Value is not assigned.
      default:
        break;
    }
    _o.InteractableHandle = this.InteractableHandle.HasValue ? this.InteractableHandle.Value.UnPack() : default(EntityHandle);
    _o.NumRolls = this.NumRolls;
    _o.IsComplete = this.IsComplete;
    return _o;
  }
  public static Offset<LansaLix.Ares.FbActiveAbilityDraft> Pack(FlatBufferBuilder builder, FbActiveAbilityDraftT _o, IFlatBufferContext context) {
    if (_o == null) return default(Offset<LansaLix.Ares.FbActiveAbilityDraft>);
    // A null Choice packs as NONE with offset 0, so neither union field is written. The union's
    // table is packed here, before CreateFbActiveAbilityDraft opens the parent table.
    var _choice_type = _o.Choice == null ? FbActiveAbilityDraftType.NONE : _o.Choice.Type;
    var _choice = _o.Choice == null ? 0 : FbActiveAbilityDraftTypeUnion.Pack(builder, _o.Choice, context);
    return CreateFbActiveAbilityDraft(
      builder,
      context,
      _choice_type,
      _choice,
      _o.InteractableHandle,
      _o.NumRolls,
      _o.IsComplete);
  }
}


/// <summary>
/// Mutable object form of one draft, used by UnPack and Pack. The constructor sets the same
/// defaults that the table accessors return for absent fields.
/// </summary>
public class FbActiveAbilityDraftT
{
  public LansaLix.Ares.FbActiveAbilityDraftTypeUnion Choice { get; set; }
  public EntityHandle InteractableHandle { get; set; }
  public int NumRolls { get; set; }
  public bool IsComplete { get; set; }
  public FbActiveAbilityDraftT() {
    this.Choice = null;
    this.InteractableHandle = default(EntityHandle);
    this.NumRolls = 0;
    this.IsComplete = false;
  }
}

}

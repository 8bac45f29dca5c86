/*
 * PendingQuestReward holds a quest GUID, a cosmetic GUID and a count of failed grant attempts, and
 * converts to and from a FlatBuffers table through the nested FbPendingQuestReward struct. Pack
 * writes both strings into the builder and then the table, while UnPack and UnPackTo read the
 * three fields back into a new or existing object. CopyTo and GetVerifyHash each cover the same
 * three fields, so a new field has to be added to both as well as to Pack and UnPackTo. IReadonly
 * exposes only the getters and the hash.
 */
using System;
using FlatBuffers;
namespace LansaLix.Ares
{

public class PendingQuestReward : IVerifyHash, ICopyTo<PendingQuestReward>, PendingQuestReward.IReadonly
{
  public string GetTransactionGuid()
  {
    // C# concatenation treats a null operand as empty, so "q1" and "c7" give "q1_c7", and two null
    // or empty GUIDs give "_".
    return questDataGuid + "_" + cosmeticDataGuid;
  }

  public string GetQuestDataGuid()
  {
    return questDataGuid;
  }

  public string GetCosmeticDataGuid()
  {
    return cosmeticDataGuid;
  }

  public int GetNumGrantFailures()
  {
    return numGrantFailures;
  }

  public struct FbPendingQuestReward : FlatBuffers.IFlatbufferObject
  {
    private FlatBuffers.Table __p;

    public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }

    public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }

    public static FbPendingQuestReward GetRootAsFbPendingQuestReward(ByteBuffer _bb) { return GetRootAsFbPendingQuestReward(_bb, new
    FbPendingQuestReward()); }

    /// <summary>
    /// The buffer starts with an int offset to the root table, relative to the current position, so
    /// the table sits at that value plus Position.
    /// </summary>
    public static FbPendingQuestReward GetRootAsFbPendingQuestReward(ByteBuffer _bb, FbPendingQuestReward obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }

    public void __init(int _i, ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }

    public FbPendingQuestReward __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

    /// <summary>
    /// The vtable slots 4, 6 and 8 match field indices 0, 1 and 2 used by the Add methods (4 + 2 ×
    /// index); an offset of 0 means the field was not written, so the getter returns null.
    /// </summary>
    public string QuestDataGuid { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }

    public
    ArraySegment<byte>? GetQuestDataGuidBytes() { return __p.__vector_as_arraysegment(4); }

    public byte[] GetQuestDataGuidArray() { return __p.__vector_as_array<byte>(4); }

    public string CosmeticDataGuid { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }

    public
    ArraySegment<byte>? GetCosmeticDataGuidBytes() { return __p.__vector_as_arraysegment(6); }

    public byte[] GetCosmeticDataGuidArray() { return __p.__vector_as_array<byte>(6); }

    /// <summary>
    /// An absent field reads as 0, which also covers a count of 0 that AddInt skipped because it
    /// equals the default.
    /// </summary>
    public int NumGrantFailures { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }

    public static Offset<FbPendingQuestReward> CreateFbPendingQuestReward(FlatBufferBuilder builder, IFlatBufferContext context,
       StringOffset questDataGuidOffset = default(StringOffset),
      StringOffset cosmeticDataGuidOffset = default(StringOffset),
      int numGrantFailures = 0) {
      // StartTable(3) must match the three field slots; the strings have to be created before this
      // call, because the builder cannot create a string while a table is open.
      builder.StartTable(3);
      AddNumGrantFailures(builder, numGrantFailures);
      AddCosmeticDataGuid(builder, cosmeticDataGuidOffset);
      AddQuestDataGuid(builder, questDataGuidOffset);
      return EndFbPendingQuestReward(builder);
    }

    public static void StartFbPendingQuestReward(FlatBufferBuilder builder) { builder.StartTable(3); }
    public static void AddQuestDataGuid(FlatBufferBuilder builder, StringOffset questDataGuidOffset) { builder.AddOffset(0, questDataGuidOffset.Value, 0); }
    public static void AddCosmeticDataGuid(FlatBufferBuilder builder, StringOffset cosmeticDataGuidOffset) { builder.AddOffset(1, cosmeticDataGuidOffset.Value, 0); }
    public static void AddNumGrantFailures(FlatBufferBuilder builder, int numGrantFailures) { builder.AddInt(2, numGrantFailures, 0); }
    public static Offset<FbPendingQuestReward> EndFbPendingQuestReward(FlatBufferBuilder builder) {
      int o = builder.EndTable();
      return new Offset<FbPendingQuestReward>(o);
    }
    public PendingQuestReward UnPack() {
      var _o = new PendingQuestReward();
      return this.UnPackTo(_o);
    }

    public PendingQuestReward UnPackTo(PendingQuestReward _o) {
      // Absent strings unpack as null rather than string.Empty, so an unpacked object can differ
      // from a freshly constructed one.
      _o.questDataGuid = this.QuestDataGuid;
      _o.cosmeticDataGuid = this.CosmeticDataGuid;
      _o.numGrantFailures = this.NumGrantFailures;
      return _o;
    }

    public static Offset<FbPendingQuestReward> Pack(FlatBufferBuilder builder, PendingQuestReward _o, IFlatBufferContext context) {
      // A null object packs as the default offset of 0, so a parent table stores no reference to
      // it.
      if (_o == null) return default(Offset<FbPendingQuestReward>);
      // A null GUID is skipped and gets the default offset, which AddOffset then leaves out of the
      // table.
      var _questDataGuid = _o.questDataGuid == null ? default(StringOffset) : builder.CreateString(_o.questDataGuid);
      var _cosmeticDataGuid = _o.cosmeticDataGuid == null ? default(StringOffset) : builder.CreateString(_o.cosmeticDataGuid);
      return CreateFbPendingQuestReward(
          builder, context,
        _questDataGuid,   _cosmeticDataGuid,   _o.numGrantFailures);
    }
  }

  public PendingQuestReward() {
  }

  public PendingQuestReward(string setQuestDataGuid, string setCosmeticDataGuid, int setNumGrantFailures) {
    questDataGuid = setQuestDataGuid;
    cosmeticDataGuid = setCosmeticDataGuid;
    numGrantFailures = setNumGrantFailures;
  }

  /// <summary>
  /// This is the only public setter; both GUIDs are set only through the constructor, CopyTo or
  /// UnPackTo.
  /// </summary>
  public void SetNumGrantFailures(int failures) {
    numGrantFailures = failures;
  }

  /// <summary>
  /// Returning dest lets a caller write the copy and use it in one expression.
  /// </summary>
  public PendingQuestReward CopyTo(PendingQuestReward dest) {
    dest.questDataGuid = questDataGuid;
    dest.cosmeticDataGuid = cosmeticDataGuid;
    dest.numGrantFailures = numGrantFailures;
    return dest;
  }

  /// <summary>
  /// Each Advance mixes one field into the running hash, so changing the order of these calls
  /// changes every resulting value.
  /// </summary>
  public int GetVerifyHash(VerifyHash hash) {
    hash.Advance(questDataGuid);
    hash.Advance(cosmeticDataGuid);
    hash.Advance(numGrantFailures);
    return hash.hash;
  }

  /// <summary>
  /// Starting as empty strings keeps a new object's GUIDs non-null until UnPackTo overwrites them.
  /// </summary>
  private string questDataGuid = string.Empty;
  private string cosmeticDataGuid = string.Empty;
  private int numGrantFailures;

  public interface IReadonly : IVerifyHash
  {
    string GetTransactionGuid();
    string GetQuestDataGuid();
    string GetCosmeticDataGuid();
    int GetNumGrantFailures();
  }
}
}

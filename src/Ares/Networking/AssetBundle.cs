/*
 * FlatBuffers serialization for a bundle of assets, whose stored form is a table with a single
 * field: a vector of FbAsset table offsets. FbAssetBundle reads that table straight from a
 * ByteBuffer and writes it through a FlatBufferBuilder. UnPack and Pack convert between the buffer
 * form and the object form, FbAssetBundleT. FbAssetTypeUnion holds one asset's payload as a type
 * tag plus an object and packs it according to the tag. During packing, the children must be
 * written before the table that references them.
 */
using System;
using System.Collections.Generic;
using FlatBuffers;

namespace LansaLix.Ares.Networking
{
/// <summary>
/// Object-side form of the asset union: Type selects the payload kind and Value holds the matching
/// object.
/// </summary>
public class FbAssetTypeUnion {
  public FbAssetType Type { get; set; }
  public object Value { get; set; }

  public FbAssetTypeUnion() {
    this.Type = FbAssetType.NONE;
    this.Value = null;
  }

  /// <summary>
  /// Returns null when Value is not a T, so a tag that does not match the stored object gives a
  /// null payload instead of an exception.
  /// </summary>
  public T As<T>() where T : class {
    return this.Value as T;
  }

  public FbTextAssetT AsFbTextAsset() { return this.As<FbTextAssetT>(); }
  public FbBytesAssetT AsFbBytesAsset() { return this.As<FbBytesAssetT>(); }
/// <summary>
/// Returns 0 for NONE or any unlisted tag, which FlatBuffers treats as "no value". For a known tag
/// it returns the packed table's offset.
/// </summary>
public static int Pack(FlatBufferBuilder builder, FbAssetTypeUnion _o, IFlatBufferContext context) {
    switch (_o.Type) {
      default: return 0;
      case FbAssetType.FbTextAsset: return FbTextAsset.Pack(builder, _o.AsFbTextAsset(), context).Value;
      case FbAssetType.FbBytesAsset: return FbBytesAsset.Pack(builder, _o.AsFbBytesAsset(), context).Value;
    }
  }
}


public struct FbAssetBundle : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
  public static FbAssetBundle GetRootAsFbAssetBundle(ByteBuffer _bb) { return GetRootAsFbAssetBundle(_bb, new FbAssetBundle()); }
  /// <summary>
  /// The first 4 bytes at the buffer position hold the offset of the root table, relative to that
  /// position.
  /// </summary>
  public static FbAssetBundle GetRootAsFbAssetBundle(ByteBuffer _bb, FbAssetBundle obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
  public FbAssetBundle __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Vector elements are 4-byte offsets to separate FbAsset tables, so element j is at vector start
  /// + j·4 and is followed through __indirect. Returns null when the field is absent.
  /// </summary>
  public FbAsset? Assets(int j) { int o = __p.__offset(4); return o != 0 ? (FbAsset?)(new FbAsset()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int AssetsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
  /// <summary>
  /// Binary-searches the vector by FbAsset's key field, so it finds entries only when the vector
  /// was written sorted by key.
  /// </summary>
  public FbAsset? AssetsByKey(string key) { int o = __p.__offset(4); return o != 0 ? FbAsset.__lookup_by_key(__p.__vector(o), key, __p.bb) : null; }

  /// <summary>
  /// The assets vector must already be finished before this call, because the builder cannot start
  /// a vector while a table is open.
  /// </summary>
  public static Offset<FbAssetBundle> CreateFbAssetBundle(FlatBufferBuilder builder, IFlatBufferContext context,
      VectorOffset assetsOffset = default(VectorOffset)) {
          builder.StartTable(1);
          AddAssets(builder, assetsOffset);
          return EndFbAssetBundle(builder);
  }

  public static void StartFbAssetBundle(FlatBufferBuilder builder) { builder.StartTable(1); }
  public static void AddAssets(FlatBufferBuilder builder, VectorOffset assetsOffset) { builder.AddOffset(0, assetsOffset.Value, 0); }
  /// <summary>
  /// The builder writes back to front, so elements are added in reverse to keep their original
  /// order in the buffer.
  /// </summary>
  public static VectorOffset CreateAssetsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<FbAsset>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  /// <summary>
  /// Copies the offsets in one block without the reverse loop.
  /// </summary>
  public static VectorOffset CreateAssetsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<FbAsset>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
  public static void StartAssetsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<FbAssetBundle> EndFbAssetBundle(FlatBufferBuilder builder) {
    int o = builder.EndTable();
    return new Offset<FbAssetBundle>(o);
  }
  public static void FinishFbAssetBundleBuffer(FlatBufferBuilder builder, Offset<FbAssetBundle> offset) { builder.Finish(offset.Value); }
  public static void FinishSizePrefixedFbAssetBundleBuffer(FlatBufferBuilder builder, Offset<FbAssetBundle> offset) { builder.FinishSizePrefixed(offset.Value); }
  public FbAssetBundleT UnPack() {
    var _o = new FbAssetBundleT();
    this.UnPackTo(_o);
    return _o;
  }
  public FbAssetBundleT UnPackTo(FbAssetBundleT _o) {
    _o.Assets = new List<FbAssetT>();
    // An absent assets field unpacks as an empty list, not null.
    for (var _j = 0; _j < this.AssetsLength; ++_j) { _o.Assets.Add(this.Assets(_j).HasValue ? this.Assets(_j).Value.UnPack() : null); }
  return _o;
}
  /// <summary>
  /// A null object yields the default offset, which stands for an absent table.
  /// </summary>
  public static Offset<FbAssetBundle> Pack(FlatBufferBuilder builder, FbAssetBundleT _o, IFlatBufferContext context) {
    if (_o == null) return default(Offset<FbAssetBundle>);
    var _Assets = default(VectorOffset);
    if (_o.Assets != null) {
      var __Assets = new Offset<FbAsset>[_o.Assets.Count];
      // Each asset is packed before the vector and the bundle table because FlatBuffers forbids
      // nested construction. A null Assets list leaves the field absent.
      for (var _j = 0; _j < __Assets.Length; ++_j) { __Assets[_j] = FbAsset.Pack(builder, _o.Assets[_j], context); }
      _Assets = CreateAssetsVector(builder, context, __Assets);
    }
    return CreateFbAssetBundle(
      builder, context,
      _Assets);
  }
};

}

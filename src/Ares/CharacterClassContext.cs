/*
 * Stores one entity's character-class state: the owner handle, the id of its current class, and a
 * second id set aside for daily-challenge restoration. These are read and written through plain
 * getters and setters. CopyTo and GetVerifyHash cover the same three fields in the same order, so
 * a copied context hashes the same as its source. The nested FbCharacterClassContext converts this
 * class to and from a FlatBuffers table. Pack creates the two strings and then builds the table
 * with the handle stored inline, while UnPackTo writes the table's fields straight back into the
 * private fields.
 */
using System;
using FlatBuffers;
using LansaLix;


namespace LansaLix.Ares
{
    public class CharacterClassContext : IVerifyHash, ICopyTo<CharacterClassContext>, CharacterClassContext.IReadonly
    {
        /// <summary>
        /// Copies the handle and both string references into the given instance and returns that
        /// same instance; sharing the strings is harmless because C# strings are immutable.
        /// </summary>
        public CharacterClassContext CopyTo(CharacterClassContext copyTo)
        {
            copyTo.ownerEntHandle = ownerEntHandle;
            copyTo.characterClassDataId = characterClassDataId;
            copyTo.characterClassDataIdForDailyChallengeRestoration = characterClassDataIdForDailyChallengeRestoration;
            return copyTo;
        }

        /// <summary>
        /// Feeds the three fields into the running hash in a fixed order, and changing the order
        /// changes the result even for equal data. A field left out here is not covered by the
        /// hash.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(ownerEntHandle);
            hash.Advance(characterClassDataId);
            hash.Advance(characterClassDataIdForDailyChallengeRestoration);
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

        public string GetCharacterClassDataId()
        {
            return characterClassDataId;
        }

        public void SetCharacterClassDataId(string setCharacterClassDataId)
        {
            characterClassDataId = setCharacterClassDataId;
        }

        public string GetCharacterClassDataIdForDailyChallengeRestoration()
        {
            return characterClassDataIdForDailyChallengeRestoration;
        }

        public void SetCharacterClassDataIdForDailyChallengeRestoration(string setCharacterClassForDailyChallengeRestoration)
        {
            characterClassDataIdForDailyChallengeRestoration = setCharacterClassForDailyChallengeRestoration;
        }


        /// <summary>
        /// Until the setters run, the owner is EntityHandle.InvalidEntity and both ids are empty
        /// strings rather than null.
        /// </summary>
        private EntityHandle ownerEntHandle = EntityHandle.InvalidEntity;
        private string characterClassDataId = string.Empty;
        private string characterClassDataIdForDailyChallengeRestoration = string.Empty;
        



/// <summary>
/// A view over a table inside a ByteBuffer that holds no data of its own: every property reads the
/// buffer again, so values follow whatever the buffer holds at that moment.
/// </summary>
public struct FbCharacterClassContext : FlatBuffers.IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
  public static FbCharacterClassContext GetRootAsFbCharacterClassContext(ByteBuffer _bb) { return GetRootAsFbCharacterClassContext(_bb, new FbCharacterClassContext()); }
  /// <summary>
  /// The int at the buffer's position is the root table's offset relative to that position; with
  /// Position 0 and a stored 16, the table starts at byte 16.
  /// </summary>
  public static FbCharacterClassContext GetRootAsFbCharacterClassContext(ByteBuffer _bb, FbCharacterClassContext obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
  public FbCharacterClassContext __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }


  /// <summary>
  /// Vtable slots 4, 6 and 8 are fields 0, 1 and 2 (4 plus 2 per index); __offset gives 0 for a
  /// field that was never written, which reads back as null.
  /// </summary>
  public EntityHandle.FbEntityHandle? OwnerEntHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
  public string CharacterClassDataId { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
  public ArraySegment<byte>? GetCharacterClassDataIdBytes() { return __p.__vector_as_arraysegment(6); }
  public byte[] GetCharacterClassDataIdArray() { return __p.__vector_as_array<byte>(6); }
  public string CharacterClassDataIdForDailyChallengeRestoration { get { int o = __p.__offset(8); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
  public ArraySegment<byte>? GetCharacterClassDataIdForDailyChallengeRestorationBytes() { return __p.__vector_as_arraysegment(8); }
  public byte[] GetCharacterClassDataIdForDailyChallengeRestorationArray() { return __p.__vector_as_array<byte>(8); }

  /// <summary>
  /// Both strings must already exist because FlatBuffers allows no other object to be started while
  /// a table is open. The handle is a struct, so it is written inline here, between StartTable and
  /// EndTable.
  /// </summary>
  public static Offset<FbCharacterClassContext> CreateFbCharacterClassContext(FlatBufferBuilder builder,
      IFlatBufferContext context,
      LansaLix.Ares.EntityHandle ownerEntHandle = default(LansaLix.Ares.EntityHandle),
      StringOffset characterClassDataIdOffset = default(StringOffset),
      StringOffset characterClassDataIdForDailyChallengeRestorationOffset = default(StringOffset)) {
    builder.StartTable(3);
    FbCharacterClassContext.AddCharacterClassDataIdForDailyChallengeRestoration(builder, characterClassDataIdForDailyChallengeRestorationOffset);
    FbCharacterClassContext.AddCharacterClassDataId(builder, characterClassDataIdOffset);
    FbCharacterClassContext.AddOwnerEntHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, ownerEntHandle, context));
    return FbCharacterClassContext.EndFbCharacterClassContext(builder);
  }

  public static void StartFbCharacterClassContext(FlatBufferBuilder builder) { builder.StartTable(3); }
  public static void AddOwnerEntHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> ownerEntHandleOffset) { builder.AddStruct(0, ownerEntHandleOffset.Value, 0); }
  /// <summary>
  /// AddOffset skips the field when the value equals the default 0, so a default StringOffset
  /// leaves the slot empty and it reads back as null.
  /// </summary>
  public static void AddCharacterClassDataId(FlatBufferBuilder builder, StringOffset characterClassDataIdOffset) { builder.AddOffset(1, characterClassDataIdOffset.Value, 0); }
  public static void AddCharacterClassDataIdForDailyChallengeRestoration(FlatBufferBuilder builder, StringOffset characterClassDataIdForDailyChallengeRestorationOffset) { builder.AddOffset(2, characterClassDataIdForDailyChallengeRestorationOffset.Value, 0); }
  public static Offset<FbCharacterClassContext> EndFbCharacterClassContext(FlatBufferBuilder builder) {
    int o = builder.EndTable();
    return new Offset<FbCharacterClassContext>(o);
  }
  public LansaLix.Ares.CharacterClassContext UnPack() {
    var _o = new LansaLix.Ares.CharacterClassContext();
    this.UnPackTo(_o);
    return _o;
  }
  public LansaLix.Ares.CharacterClassContext UnPackTo(LansaLix.Ares.CharacterClassContext _o) {
    // An absent handle becomes a default-constructed EntityHandle, not the
    // EntityHandle.InvalidEntity set by the field initializer; absent strings become null, not
    // empty.
    _o.ownerEntHandle = this.OwnerEntHandle.HasValue ? this.OwnerEntHandle.Value.UnPack() : new LansaLix.Ares.EntityHandle();
    _o.characterClassDataId = this.CharacterClassDataId;
    _o.characterClassDataIdForDailyChallengeRestoration = this.CharacterClassDataIdForDailyChallengeRestoration;
    return _o;
  }
  /// <summary>
  /// A null context packs to a default (zero) offset. A null string is packed as no field and comes
  /// back null, while an empty string is written and comes back empty.
  /// </summary>
  public static Offset<FbCharacterClassContext> Pack(FlatBufferBuilder builder, LansaLix.Ares.CharacterClassContext _o,
      IFlatBufferContext context) { if (_o == null) return default(Offset<FbCharacterClassContext>);
    var _characterClassDataId = _o.characterClassDataId == null ? default(StringOffset) : builder.CreateString(_o.characterClassDataId);
    var _characterClassDataIdForDailyChallengeRestoration = _o.characterClassDataIdForDailyChallengeRestoration == null ? default(StringOffset) : builder.CreateString(_o.characterClassDataIdForDailyChallengeRestoration);
    return CreateFbCharacterClassContext(
      builder,context,
      _o.ownerEntHandle,
      _characterClassDataId,
      _characterClassDataIdForDailyChallengeRestoration);
  }
}
    /// <summary>
    /// Getter-only view that CharacterClassDB hands out through its Ro lookups.
    /// </summary>
    public interface IReadonly
    {
        EntityHandle GetOwnerEntityHandle();


        string GetCharacterClassDataId();


        string GetCharacterClassDataIdForDailyChallengeRestoration();
    }
    }
    
}

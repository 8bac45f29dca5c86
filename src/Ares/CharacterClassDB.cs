/*
 * Keeps one CharacterClassContext per registered entity in a single list that every lookup scans
 * linearly by owner handle, returning the first match. An entity must go through RegisterEntity
 * before its class can be set or read. Otherwise lookups fail and, unless expectToFind is false,
 * raise a gameplay assertion. The Try getters report success only when the stored id is non-empty,
 * so a registered entity with no class set counts as not found. FbCharacterClassDB stores the list
 * as a vector of context tables and rebuilds the list on unpack.
 */
using LansaLix;
using FlatBuffers;
using System;
using System.Collections.Generic;

namespace LansaLix.Ares
{
    public class CharacterClassDB : IWorldStateSystem, IWorldStateSystemReadonly, IVerifyHash, CharacterClassDB.IReadonly
    {
        /// <summary>
        /// The context list is the only state this class holds, so it is all that CopyTo and
        /// GetVerifyHash cover.
        /// </summary>
        public CharacterClassDB CopyTo(CharacterClassDB copyTo)
        {
            CoreUtilShared.CopyTo(characterClassContextList, copyTo.characterClassContextList);
            return copyTo;
        }

        public int GetVerifyHash(VerifyHash hash)
        {
            hash.AdvanceList(characterClassContextList);
            return hash.hash;
        }

        /// <summary>
        /// Kept in registration order; GetCharacterClassContexts walks it from the end, and every
        /// lookup returns the first context whose owner matches.
        /// </summary>
        private List<CharacterClassContext> characterClassContextList = new List<CharacterClassContext>();


        public void RegisterEntity(EntityHandle entHandle)
        {
            // Asserts that the handle is new. The added context starts with empty ids, so
            // TryGetCharacterClassDataId returns false until SetCharacterClass runs.
            Log.Assert(LogGroups.Gameplay, !GetHasEntity(entHandle));
            CharacterClassContext context = new CharacterClassContext();
            context.SetOwnerEntityHandle(entHandle);
            characterClassContextList.Add(context);
        }

        public void UnregisterEntity(EntityHandle entHandle)
        {
            foreach (CharacterClassContext classContext in characterClassContextList)
            {
                if (classContext.GetOwnerEntityHandle() == entHandle)
                {
                    // Leaving the loop right after Remove is required, because a List must not
                    // change while foreach enumerates it and the next MoveNext would throw. Only
                    // the first match is removed, and an unknown handle is ignored.
                    characterClassContextList.Remove(classContext);
                    break;
                }
            }
        }

        public bool GetHasEntity(EntityHandle entHandle)
        {
            foreach (CharacterClassContext context in characterClassContextList)
            {
                if (context.GetOwnerEntityHandle() == entHandle)
                {
                    return true;
                }
            }
            return false;
        }

        public void Setup()
        {
            // Drops every context, so entities must be registered again before any class can be
            // set.
            characterClassContextList.Clear();
        }

        /// <summary>
        /// Returns the stored instance itself, so setters called on it change this DB. When no
        /// owner matches, classContext is null, and the assert fires only when expectToFind is
        /// true.
        /// </summary>
        public bool TryGetCharacterClassContextForOwner(EntityHandle ownerEntHandle, out CharacterClassContext classContext, bool expectToFind = true)
        {
            foreach (CharacterClassContext ctx in characterClassContextList)
            {
                if (ctx.GetOwnerEntityHandle() == ownerEntHandle)
                {
                    classContext = ctx;
                    return true;
                }
            }
            Log.Assert(LogGroups.Gameplay, !expectToFind, "Missing CharacterClassContext for entity. RegisterEntity() was not called for this entity.");
            classContext = null;
            return false;
        }

        public bool TryGetCharacterClassContextForOwnerRo(EntityHandle ownerEntHandle, out CharacterClassContext.IReadonly classContextRo, bool expectToFind = true)
        {
            CharacterClassContext context;
            bool bFound = TryGetCharacterClassContextForOwner(ownerEntHandle, out context, expectToFind);
            // context is null when the lookup failed, so classContextRo is null whenever false is
            // returned.
            classContextRo = context;
            return bFound;
        }
        public void SetCharacterClass(EntityHandle ownerEntHandle, LansaLix.Ares.SharedSOs.CharacterClassData characterClassData)
        {
          // Only the data object's Guid is kept; the stored class ids are these Guid strings.
          SetCharacterClass(ownerEntHandle, characterClassData.Guid);
        }

        public void SetCharacterClass(EntityHandle ownerEntHandle, string characterClassGuid)
        {
            // expectToFind defaults to true here, so an unregistered owner asserts and nothing is
            // stored.
            if (TryGetCharacterClassContextForOwner(ownerEntHandle, out var context))
            {
                context.SetCharacterClassDataId(characterClassGuid);
            }
        }

        public void SaveCurrentCharacterClassForDailyChallengeRestoration(EntityHandle ownerEntHandle)
        {
            // Copies the current id into the restoration slot only when it is non-empty; if no
            // class is set, an earlier restoration id is left as it was.
            if (TryGetCharacterClassDataId(ownerEntHandle, out string outCharConfigId))
            {
                SetCharacterClassForDailyChallengeRestoration(ownerEntHandle, outCharConfigId);
            }
        }

        public void SetCharacterClassForDailyChallengeRestoration(EntityHandle ownerEntHandle, string characterClassGuid)
        {
            if (TryGetCharacterClassContextForOwner(ownerEntHandle, out var classContext))
            {
                classContext.SetCharacterClassDataIdForDailyChallengeRestoration(characterClassGuid);
            }
        }

        public System.Collections.Generic.IEnumerable<EntityHandle> GetCharacterClassContexts()
        {
            // Counts down by index and yields lazily, so a caller may unregister the handle just
            // yielded without disturbing the handles still to come. The handle at the end of the
            // list comes out first.
            for (int i = characterClassContextList.Count - 1; i >= 0; i--)
            {
                yield return characterClassContextList[i].GetOwnerEntityHandle();
            }
        }

        public bool TryGetCharacterClassDataId(EntityHandle entityHandle, out string dataId, bool expectToFind = true)
        {
            // dataId is set to empty first so it has a value on the not-found path. If the stored
            // id is null, as an absent field unpacks, dataId ends up null and false is returned.
            dataId = string.Empty;
            if (TryGetCharacterClassContextForOwnerRo(entityHandle, out CharacterClassContext.IReadonly classContext, expectToFind))
            {
                dataId = classContext.GetCharacterClassDataId();
            }
            return !string.IsNullOrEmpty(dataId);
        }

        public bool TryGetCharacterClassIdForDailyChallengeRestoration(EntityHandle entityHandle, out string dataId, bool expectToFind = true)
        {
            // Same shape as TryGetCharacterClassDataId but reads the restoration id; false means
            // either no context or no saved restoration id.
            dataId = string.Empty;
            if (TryGetCharacterClassContextForOwnerRo(entityHandle, out CharacterClassContext.IReadonly configCtx, expectToFind))
            {
                dataId = configCtx.GetCharacterClassDataIdForDailyChallengeRestoration();
            }
            return !string.IsNullOrEmpty(dataId);
        }
        /// <summary>
        /// Read-only view of the DB: lookups and enumeration, without the register, setup or set
        /// methods.
        /// </summary>
        public interface IReadonly
    {
        bool GetHasEntity(EntityHandle entHandle);

        bool TryGetCharacterClassContextForOwnerRo(EntityHandle ownerEntHandle, out CharacterClassContext.IReadonly classContextRo, bool expectToFind = true);

        System.Collections.Generic.IEnumerable<EntityHandle> GetCharacterClassContexts();

        bool TryGetCharacterClassDataId(EntityHandle entityHandle, out string dataId, bool expectToFind = true);

        bool TryGetCharacterClassIdForDailyChallengeRestoration(EntityHandle entityHandle, out string dataId, bool expectToFind = true);

    }

/// <summary>
/// FlatBuffers table with one field: the vector of context tables in slot 4 (field 0).
/// </summary>
public struct FbCharacterClassDB : FlatBuffers.IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
  public static FbCharacterClassDB GetRootAsFbCharacterClassDB(ByteBuffer _bb) { return GetRootAsFbCharacterClassDB(_bb, new FbCharacterClassDB()); }
  public static FbCharacterClassDB GetRootAsFbCharacterClassDB(ByteBuffer _bb, FbCharacterClassDB obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
  public FbCharacterClassDB __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// The vector holds 4-byte offsets, so entry j is read at the vector start plus j * 4 and
  /// followed to its table; j = 2 reads bytes 8 to 11. j is not range-checked and must be below
  /// CharacterClassContextListLength.
  /// </summary>
  public CharacterClassContext.FbCharacterClassContext? CharacterClassContextList(int j) { int o = __p.__offset(4); return o != 0 ? (CharacterClassContext.FbCharacterClassContext?)(new CharacterClassContext.FbCharacterClassContext()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int CharacterClassContextListLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

  public static Offset<FbCharacterClassDB> CreateFbCharacterClassDB(FlatBufferBuilder builder,
      IFlatBufferContext context,
      VectorOffset characterClassContextListOffset = default(VectorOffset)) {
    builder.StartTable(1);
    FbCharacterClassDB.AddCharacterClassContextList(builder, characterClassContextListOffset);
    return FbCharacterClassDB.EndFbCharacterClassDB(builder);
  }

  public static void StartFbCharacterClassDB(FlatBufferBuilder builder) { builder.StartTable(1); }
  public static void AddCharacterClassContextList(FlatBufferBuilder builder, VectorOffset characterClassContextListOffset) { builder.AddOffset(0, characterClassContextListOffset.Value, 0); }
  /// <summary>
  /// The builder writes back to front, so offsets are added from the last element down and data[0]
  /// ends up first in the vector.
  /// </summary>
  public static VectorOffset CreateCharacterClassContextListVector(FlatBufferBuilder builder,
      IFlatBufferContext context,
      Offset<CharacterClassContext.FbCharacterClassContext>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; --i) builder.AddOffset(data[i].Value); return builder.EndVector(); }

  public static VectorOffset CreateCharacterClassContextListVectorBlock(FlatBufferBuilder builder,
      IFlatBufferContext context,
      Offset<CharacterClassContext.FbCharacterClassContext>[] data) {
    builder.StartVector(4, data.Length, 4);
    builder.Add(data);
    return builder.EndVector();
  }

  public static void StartCharacterClassContextListVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<FbCharacterClassDB> EndFbCharacterClassDB(FlatBufferBuilder builder) {
    int o = builder.EndTable();
    return new Offset<FbCharacterClassDB>(o);
  }
  public LansaLix.Ares.CharacterClassDB UnPack() {
    var _o = new LansaLix.Ares.CharacterClassDB();
    this.UnPackTo(_o);
    return _o;
  }
  public LansaLix.Ares.CharacterClassDB UnPackTo(LansaLix.Ares.CharacterClassDB _o) {
    // Replaces the list with a new one; an absent vector has length 0 and so gives an empty list.
    _o.characterClassContextList = new List<LansaLix.Ares.CharacterClassContext>();
    for (var _j = 0; _j < this.CharacterClassContextListLength; ++_j) {_o.characterClassContextList.Add(this.CharacterClassContextList(_j).HasValue ? this.CharacterClassContextList(_j).Value.UnPack() : null);}
    return _o;
  }
  public static Offset<FbCharacterClassDB> Pack(FlatBufferBuilder builder, LansaLix.Ares.CharacterClassDB _o,
      IFlatBufferContext context) { if (_o == null) return default(Offset<FbCharacterClassDB>);
    var _characterClassContextList = default(VectorOffset);
    // A null list skips the vector and leaves the field absent, which unpacks as an empty list
    // rather than null.
    if (_o.characterClassContextList != null) {
      var __characterClassContextList = new Offset<CharacterClassContext.FbCharacterClassContext>[_o.characterClassContextList.Count];
      // Every context table is finished before StartVector, since FlatBuffers allows no object to
      // be built while a vector is open.
      for (var _j = 0; _j < __characterClassContextList.Length; ++_j) { __characterClassContextList[_j] = CharacterClassContext.FbCharacterClassContext.Pack(builder, _o.characterClassContextList[_j], context); }
      _characterClassContextList = CreateCharacterClassContextListVector(builder, context, __characterClassContextList);
    }
    return CreateFbCharacterClassDB(
      builder,context,
      _characterClassContextList);
  }
}
    }
  
}

/*
 * Holds one daily challenge (seed, party size, start and end times in Unix seconds, a villain GUID
 * and four GUID lists) and converts it to and from a FlatBuffers table. Pack first writes every
 * string and string vector into the builder, then opens the table through
 * CreateFbActiveDailyChallenge, because FlatBuffers cannot build nested objects while a table is
 * open. UnPackTo reads the table back, using zero, null or an empty list for fields that are
 * absent. The mutable object offers read access through IReadonly, feeds all nine fields into a
 * VerifyHash in a fixed order, and CopyTo moves them into another instance.
 */
using FlatBuffers;
using LansaLix;
using System;
using System.Collections.Generic;

namespace LansaLix.Ares
{
  /// <summary>
  /// Mutable challenge record; the nested struct is its serialized view, and the private fields are
  /// reached directly from that struct's UnPackTo.
  /// </summary>
  public class ActiveDailyChallenge : IVerifyHash, ICopyTo<ActiveDailyChallenge>, ActiveDailyChallenge.IReadonly
  {
    /// <summary>
    /// Read-only view of the challenge, so holders of this interface only get getters and not the
    /// setters reached through CopyTo or UnPackTo.
    /// </summary>
    public interface IReadonly
    {
      int GetSeed();
      int GetPartySize();
      DateTime GetStartDateUtc();
      long GetStartTimeSeconds();
      DateTime GetEndDateUtc();
      IReadOnlyList<string> GetStageMutatorGuids();
      string GetVillainGuid();
      IReadOnlyList<string> GetCharacterClassGuids();
      IReadOnlyList<string> GetTrinketGuids();
      IReadOnlyList<string> GetStageBookGuids();
    }

    private int seed;
    private int partySize;
    /// <summary>
    /// Both times are Unix seconds; the date getters below convert them and assume they lie in the
    /// range DateTimeOffset can represent.
    /// </summary>
    private long startTimeSeconds;
    private long endTimeSeconds;

    public int GetSeed()
    {
      return seed;
    }

    public int GetPartySize()
    {
      return partySize;
    }

    /// <summary>
    /// FromUnixTimeSeconds yields a UTC-offset value, and its DateTime has Kind Unspecified even
    /// though it holds UTC time; for example, 86400 becomes midnight at the start of 1970-01-02.
    /// </summary>
    public DateTime GetStartDateUtc() => DateTimeOffset.FromUnixTimeSeconds(startTimeSeconds).DateTime;

    public long GetStartTimeSeconds() => startTimeSeconds;

    public DateTime GetEndDateUtc() => DateTimeOffset.FromUnixTimeSeconds(endTimeSeconds).DateTime;

    /// <summary>
    /// Returns the backing list itself, so later changes to this object, such as a CopyTo into it,
    /// are visible through the returned reference.
    /// </summary>
    public IReadOnlyList<string> GetStageMutatorGuids() => stageMutatorGuids;

    public string GetVillainGuid() => villainGuid;

    public IReadOnlyList<string> GetCharacterClassGuids() => characterClassGuids;

    public IReadOnlyList<string> GetTrinketGuids() => trinketGuids;

    public IReadOnlyList<string> GetStageBookGuids() => stageBookGuids;

    private List<string> stageMutatorGuids = new List<string>();

    /// <summary>
    /// Starts as an empty string, but UnPackTo stores null here when the buffer has no villain
    /// field.
    /// </summary>
    private string villainGuid = "";

    private List<string> characterClassGuids = new List<string>();
    private List<string> trinketGuids = new List<string>();
    private List<string> stageBookGuids = new List<string>();

    /// <summary>
    /// Zero-copy view of a serialized challenge; each property reads straight from the ByteBuffer
    /// at its table position on every call.
    /// </summary>
    public struct FbActiveDailyChallenge : IFlatbufferObject
    {
      private Table __p;

      public ByteBuffer ByteBuffer { get { return __p.bb; } }
      public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
      public static ActiveDailyChallenge.FbActiveDailyChallenge GetRootAsFbActiveDailyChallenge(ByteBuffer _bb) { return GetRootAsFbActiveDailyChallenge(_bb, new ActiveDailyChallenge.FbActiveDailyChallenge()); }
      /// <summary>
      /// The buffer starts at Position with a 32-bit offset to the root table, and adding Position
      /// gives the table's absolute index; for example, Position 0 holding 12 puts the table at
      /// byte 12.
      /// </summary>
      public static ActiveDailyChallenge.FbActiveDailyChallenge GetRootAsFbActiveDailyChallenge(ByteBuffer _bb, ActiveDailyChallenge.FbActiveDailyChallenge obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
      public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
      public ActiveDailyChallenge.FbActiveDailyChallenge __assign(int _i, ByteBuffer _bb)
      {
        __init(_i, _bb);
        return this;
      }

      // << methods
      public int Seed
      {
        get
        {
          // Vtable slot 4 is field 0, since slots run 4 + 2 × field index; a result of 0 means the
          // field was never written, so the schema default 0 is returned.
          int o = __p.__offset(4);
          return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0;
        }
      }

      public int PartySize
      {
        get
        {
          int o = __p.__offset(6);
          return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0;
        }
      }

      public long StartTimeSeconds
      {
        get
        {
          int o = __p.__offset(8);
          // Slot 8 is field 2, matching AddStartTimeSeconds; a missing value reads as 0, which the
          // date getters turn into the Unix epoch.
          return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0;
        }
      }

      public long EndTimeSeconds
      {
        get
        {
          int o = __p.__offset(10);
          return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0;
        }
      }

      public string StageMutatorGuids(int j)
      {
        int o = __p.__offset(12);
        // __vector gives the first element, and each element is a 4-byte offset to a string, hence
        // j * 4; j is not checked here, so callers keep it below StageMutatorGuidsLength.
        return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null;
      }

      public int StageMutatorGuidsLength
      {
        get
        {
          int o = __p.__offset(12);
          return o != 0 ? __p.__vector_len(o) : 0;
        }
      }

      public string VillainGuid
      {
        get
        {
          int o = __p.__offset(14);
          // Strings are stored by offset, so __string follows the offset at this field to the
          // UTF-8 data; an absent field gives null rather than an empty string.
          return o != 0 ? __p.__string(o + __p.bb_pos) : null;
        }
      }

      /// <summary>
      /// Gives the raw UTF-8 bytes of the villain GUID without allocating a string, or null when
      /// the field is absent.
      /// </summary>
      public ArraySegment<byte>? GetVillainGuidBytes() { return __p.__vector_as_arraysegment(14); }
      public byte[] GetVillainGuidArray() { return __p.__vector_as_array<byte>(14); }

      public string CharacterClassGuids(int j)
      {
        int o = __p.__offset(16);
        // Same 4-byte offset layout as the other GUID vectors; only the vtable slot differs.
        return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null;
      }

      public int CharacterClassGuidsLength
      {
        get
        {
          int o = __p.__offset(16);
          return o != 0 ? __p.__vector_len(o) : 0;
        }
      }

      public string TrinketGuids(int j)
      {
        int o = __p.__offset(18);
        return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null;
      }

      public int TrinketGuidsLength
      {
        get
        {
          int o = __p.__offset(18);
          return o != 0 ? __p.__vector_len(o) : 0;
        }
      }

      public string StageBookGuids(int j)
      {
        int o = __p.__offset(20);
        return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null;
      }

      public int StageBookGuidsLength
      {
        get
        {
          int o = __p.__offset(20);
          return o != 0 ? __p.__vector_len(o) : 0;
        }
      }

      public static Offset<ActiveDailyChallenge.FbActiveDailyChallenge> CreateFbActiveDailyChallenge(
          FlatBufferBuilder builder,
          IFlatBufferContext context,
          int seed = 0,
          int partySize = 0,
          long startTimeSeconds = 0,
          long endTimeSeconds = 0,
          VectorOffset stageMutatorGuidsOffset = default(VectorOffset),
          StringOffset villainGuidOffset = default(StringOffset),
          VectorOffset characterClassGuidsOffset = default(VectorOffset),
          VectorOffset trinketGuidsOffset = default(VectorOffset),
          VectorOffset stageBookGuidsOffset = default(VectorOffset)
          )
      {
        // Nine fields are declared. The eight-byte longs are added before the four-byte offsets
        // and ints, so the builder needs less alignment padding; field numbers, not add order,
        // decide where readers find them.
        builder.StartTable(9);
        AddEndTimeSeconds(builder, endTimeSeconds);
        AddStartTimeSeconds(builder, startTimeSeconds);
        AddStageBookGuids(builder, stageBookGuidsOffset);
        AddTrinketGuids(builder, trinketGuidsOffset);
        AddCharacterClassGuids(builder, characterClassGuidsOffset);
        AddVillainGuid(builder, villainGuidOffset);
        AddStageMutatorGuids(builder, stageMutatorGuidsOffset);
        AddPartySize(builder, partySize);
        // AddInt with default 0 writes nothing when the value equals 0, so a zero seed is left out
        // of the buffer and reads back as 0 through the missing-field path.
        AddSeed(builder, seed);
        return EndFbActiveDailyChallenge(builder);
      }

      public static void StartFbActiveDailyChallenge(FlatBufferBuilder builder) { builder.StartTable(9); }
      public static void AddSeed(FlatBufferBuilder builder, int seed) { builder.AddInt(0, seed, 0); }
      public static void AddPartySize(FlatBufferBuilder builder, int partySize) { builder.AddInt(1, partySize, 0); }
      /// <summary>
      /// Field indexes 0–8 map to the vtable slots read above; changing an index here without
      /// matching the reader's slot would make old and new buffers disagree.
      /// </summary>
      public static void AddStartTimeSeconds(FlatBufferBuilder builder, long startTimeSeconds) { builder.AddLong(2, startTimeSeconds, 0); }
      public static void AddEndTimeSeconds(FlatBufferBuilder builder, long endTimeSeconds) { builder.AddLong(3, endTimeSeconds, 0); }
      /// <summary>
      /// A default VectorOffset has Value 0, which matches the default and is skipped, so a null
      /// list on the Pack side leaves the field absent and it reads back with length 0.
      /// </summary>
      public static void AddStageMutatorGuids(FlatBufferBuilder builder, VectorOffset stageMutatorGuidsOffset) { builder.AddOffset(4, stageMutatorGuidsOffset.Value, 0); }
      public static VectorOffset CreateStageMutatorGuidsVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data)
      {
        // Element size 4 and alignment 4 fit one offset per element. The builder writes from the
        // back, so the loop goes from last to first and element 0 ends up first.
        builder.StartVector(4, data.Length, 4);
        for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value);
        return builder.EndVector();
      }

      public static VectorOffset CreateStageMutatorGuidsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data)
      {
        // Unlike the per-element variant, passes the whole array to builder.Add in one call; Pack
        // uses the per-element variant.
        builder.StartVector(4, data.Length, 4);
        builder.Add(data);
        return builder.EndVector();
      }

      /// <summary>
      /// For building the vector by hand: the caller adds offsets last to first and then calls
      /// EndVector before starting the table.
      /// </summary>
      public static void StartStageMutatorGuidsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
      public static void AddVillainGuid(FlatBufferBuilder builder, StringOffset villainGuidOffset) { builder.AddOffset(5, villainGuidOffset.Value, 0); }
      public static void AddCharacterClassGuids(FlatBufferBuilder builder, VectorOffset characterClassGuidsOffset) { builder.AddOffset(6, characterClassGuidsOffset.Value, 0); }
      public static VectorOffset CreateCharacterClassGuidsVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data)
      {
        builder.StartVector(4, data.Length, 4);
        for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value);
        return builder.EndVector();
      }

      public static VectorOffset CreateCharacterClassGuidsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data)
      {
        builder.StartVector(4, data.Length, 4);
        builder.Add(data);
        return builder.EndVector();
      }

      public static void StartCharacterClassGuidsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
      public static void AddTrinketGuids(FlatBufferBuilder builder, VectorOffset trinketGuidsOffset) { builder.AddOffset(7, trinketGuidsOffset.Value, 0); }
      public static VectorOffset CreateTrinketGuidsVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data)
      {
        builder.StartVector(4, data.Length, 4);
        for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value);
        return builder.EndVector();
      }

      public static VectorOffset CreateTrinketGuidsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data)
      {
        builder.StartVector(4, data.Length, 4);
        builder.Add(data);
        return builder.EndVector();
      }

      public static void StartTrinketGuidsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
      public static void AddStageBookGuids(FlatBufferBuilder builder, VectorOffset stageBookGuidsOffset) { builder.AddOffset(8, stageBookGuidsOffset.Value, 0); }
      public static VectorOffset CreateStageBookGuidsVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data)
      {
        builder.StartVector(4, data.Length, 4);
        for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value);
        return builder.EndVector();
      }

      public static VectorOffset CreateStageBookGuidsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data)
      {
        builder.StartVector(4, data.Length, 4);
        builder.Add(data);
        return builder.EndVector();
      }

      public static void StartStageBookGuidsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
      /// <summary>
      /// Closes the table opened by StartFbActiveDailyChallenge, writes its vtable and returns the
      /// table's offset for use as a root or nested reference.
      /// </summary>
      public static Offset<ActiveDailyChallenge.FbActiveDailyChallenge> EndFbActiveDailyChallenge(FlatBufferBuilder builder)
      {
        int __o = builder.EndTable();
        return new Offset<ActiveDailyChallenge.FbActiveDailyChallenge>(__o);
      }

      public ActiveDailyChallenge UnPack()
      {
        var _o = new ActiveDailyChallenge();
        this.UnPackTo(_o);
        return _o;
      }

      /// <summary>
      /// Each list is replaced with a new one rather than cleared, so lists handed out earlier by
      /// the getters keep their old contents.
      /// </summary>
      public ActiveDailyChallenge UnPackTo(ActiveDailyChallenge _o)
      {
        _o.seed = this.Seed;
        _o.partySize = this.PartySize;
        _o.startTimeSeconds = this.StartTimeSeconds;
        _o.endTimeSeconds = this.EndTimeSeconds;
        _o.stageMutatorGuids = new List<string>();
        for (var _j = 0; _j < this.StageMutatorGuidsLength; ++_j) { _o.stageMutatorGuids.Add(this.StageMutatorGuids(_j)); }
        // Stays null if the buffer lacks the field, unlike the "" a newly constructed object
        // holds.
        _o.villainGuid = this.VillainGuid;
        _o.characterClassGuids = new List<string>();
        for (var _j = 0; _j < this.CharacterClassGuidsLength; ++_j) { _o.characterClassGuids.Add(this.CharacterClassGuids(_j)); }
        _o.trinketGuids = new List<string>();
        for (var _j = 0; _j < this.TrinketGuidsLength; ++_j) { _o.trinketGuids.Add(this.TrinketGuids(_j)); }
        _o.stageBookGuids = new List<string>();
        for (var _j = 0; _j < this.StageBookGuidsLength; ++_j) { _o.stageBookGuids.Add(this.StageBookGuids(_j)); }

        return _o;
      }
      public static Offset<ActiveDailyChallenge.FbActiveDailyChallenge> Pack(FlatBufferBuilder builder, ActiveDailyChallenge _o, IFlatBufferContext context)
      {
        // A null source packs to offset 0, which a parent table treats as an absent field.
        if (_o == null) return default(Offset<ActiveDailyChallenge.FbActiveDailyChallenge>);
        var _stageMutatorGuids = default(VectorOffset);
        // A null list leaves the vector out of the table, while an empty list writes a zero-length
        // vector; both unpack to an empty list.
        if (_o.stageMutatorGuids != null)
        {
          var __stageMutatorGuids = new StringOffset[_o.stageMutatorGuids.Count];
          // Strings are created before their vector and before the table, since FlatBuffers
          // objects must be complete before anything refers to them.
          for (var _j = 0; _j < __stageMutatorGuids.Length; ++_j) { __stageMutatorGuids[_j] = builder.CreateString(_o.stageMutatorGuids[_j]); }
          _stageMutatorGuids = CreateStageMutatorGuidsVector(builder, context, __stageMutatorGuids);
        }

        // A null villain GUID is left out of the table; an empty string is still written as a
        // zero-length string.
        var _villainGuid = _o.villainGuid == null ? default(StringOffset) : builder.CreateString(_o.villainGuid);
        var _characterClassGuids = default(VectorOffset);
        if (_o.characterClassGuids != null)
        {
          var __characterClassGuids = new StringOffset[_o.characterClassGuids.Count];
          for (var _j = 0; _j < __characterClassGuids.Length; ++_j) { __characterClassGuids[_j] = builder.CreateString(_o.characterClassGuids[_j]); }
          _characterClassGuids = CreateCharacterClassGuidsVector(builder, context, __characterClassGuids);
        }

        var _trinketGuids = default(VectorOffset);
        if (_o.trinketGuids != null)
        {
          var __trinketGuids = new StringOffset[_o.trinketGuids.Count];
          for (var _j = 0; _j < __trinketGuids.Length; ++_j) { __trinketGuids[_j] = builder.CreateString(_o.trinketGuids[_j]); }
          _trinketGuids = CreateTrinketGuidsVector(builder, context, __trinketGuids);
        }

        var _stageBookGuids = default(VectorOffset);
        if (_o.stageBookGuids != null)
        {
          var __stageBookGuids = new StringOffset[_o.stageBookGuids.Count];
          for (var _j = 0; _j < __stageBookGuids.Length; ++_j) { __stageBookGuids[_j] = builder.CreateString(_o.stageBookGuids[_j]); }
          _stageBookGuids = CreateStageBookGuidsVector(builder, context, __stageBookGuids);
        }

        // Every offset is ready by now, so the table can be opened and filled without nesting
        // other builder work inside it.
        return CreateFbActiveDailyChallenge(builder,
          context,
          _o.seed,
          _o.partySize,
          _o.startTimeSeconds,
          _o.endTimeSeconds,
          _stageMutatorGuids,
          _villainGuid,
          _characterClassGuids,
          _trinketGuids,
          _stageBookGuids);
      }
      // >> methods
    };

    /// <summary>
    /// Leaves the numbers at zero, the lists empty and the villain GUID as "".
    /// </summary>
    public ActiveDailyChallenge()
    {
    }

    public ActiveDailyChallenge(int setSeed, int setPartySize, long setStartTimeSeconds, long setEndTimeSeconds, List<String> setStageMutatorGuids, String setVillainGuid, List<String> setCharacterClassGuids, List<String> setTrinketGuids, List<String> setStageBookGuids)
    {
      seed = setSeed;
      partySize = setPartySize;
      startTimeSeconds = setStartTimeSeconds;
      endTimeSeconds = setEndTimeSeconds;
      // The argument lists are passed to ShallowCopyTo with this object's own lists as targets,
      // not stored as the field references.
      CoreUtilShared.ShallowCopyTo(setStageMutatorGuids, stageMutatorGuids);
      villainGuid = setVillainGuid;
      CoreUtilShared.ShallowCopyTo(setCharacterClassGuids, characterClassGuids);
      CoreUtilShared.ShallowCopyTo(setTrinketGuids, trinketGuids);
      CoreUtilShared.ShallowCopyTo(setStageBookGuids, stageBookGuids);

    }

    public int GetVerifyHash(VerifyHash hash)
    {
      // WARNING. This member function is generated
      hash.Advance(seed);
      hash.Advance(partySize);
      hash.Advance(startTimeSeconds);
      hash.Advance(endTimeSeconds);
      hash.AdvanceList(stageMutatorGuids);
      hash.Advance(villainGuid);
      hash.AdvanceList(characterClassGuids);
      hash.AdvanceList(trinketGuids);
      hash.AdvanceList(stageBookGuids);

      // The accumulated value is read from the passed-in VerifyHash, which the caller can keep
      // advancing with other objects.
      return hash.hash;
    }

    /// <summary>
    /// Writes into the existing lists of copyTo through ShallowCopyTo instead of swapping
    /// references, then returns copyTo so calls can be chained.
    /// </summary>
    public ActiveDailyChallenge CopyTo(ActiveDailyChallenge copyTo)
    {
      // WARNING. This member function is generated

      copyTo.seed = seed;
      copyTo.partySize = partySize;
      copyTo.startTimeSeconds = startTimeSeconds;
      copyTo.endTimeSeconds = endTimeSeconds;
      CoreUtilShared.ShallowCopyTo(stageMutatorGuids, copyTo.stageMutatorGuids);
      // The string reference is assigned directly, so a null villain GUID from unpacking carries
      // over as null.
      copyTo.villainGuid = villainGuid;
      CoreUtilShared.ShallowCopyTo(characterClassGuids, copyTo.characterClassGuids);
      CoreUtilShared.ShallowCopyTo(trinketGuids, copyTo.trinketGuids);
      CoreUtilShared.ShallowCopyTo(stageBookGuids, copyTo.stageBookGuids);

      return copyTo;
    }
  };
}

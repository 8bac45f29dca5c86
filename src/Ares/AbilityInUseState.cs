/*
 * Holds the runtime record of one ability in use: its handle, ability data id, location index,
 * cooldown, mana cost adjustment, upgrade list, status-effect stacks and two flags. The nested
 * FlatBuffers struct serializes it: Pack turns an instance into a table in a FlatBufferBuilder,
 * and UnPack/UnPackTo read a table back into a class instance. Callers create an instance and fill
 * it through Setup and the mutators; readers can be handed the IReadonly view. CopyTo and
 * GetVerifyHash cover the same nine fields, so the three must be kept in step whenever a field is
 * added.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using FlatBuffers;

namespace LansaLix.Ares
{
    // track state of an ability that is in use
    public class AbilityInUseState : IVerifyHash, ICopyTo<AbilityInUseState>, AbilityInUseState.IReadonly
    {
        /// <summary>
        /// A zero-copy view over a table inside a ByteBuffer; every property reads straight from
        /// the buffer on each access, so the buffer must outlive the view.
        /// </summary>
        public struct FbAbilityInUseState: IFlatbufferObject
        {
          /// <summary>
          /// Position of this table within the buffer, used by every accessor below.
          /// </summary>
          private Table __p;
          public ByteBuffer ByteBuffer { get { return __p.bb; } }
          /// <summary>
          /// Referencing this generated constant method ties the code to the FlatBuffers runtime it
          /// was generated for, so a mismatched runtime fails at compile time.
          /// </summary>
          public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
          public static FbAbilityInUseState GetRootAsFbAbilityInUseState(ByteBuffer _bb) { return GetRootAsFbAbilityInUseState(_bb, new FbAbilityInUseState()); }
          /// <summary>
          /// The root is found by reading the 32-bit offset stored at the buffer's current position
          /// and adding that position, e.g. position 0 holding 12 puts the table at byte 12.
          /// </summary>
          public static FbAbilityInUseState GetRootAsFbAbilityInUseState(ByteBuffer _bb, FbAbilityInUseState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
          public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
          /// <summary>
          /// Lets one struct value be re-pointed at another table without allocating a new view.
          /// </summary>
          public FbAbilityInUseState __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

          /// <summary>
          /// Each vtable slot n is read at offset 4 + 2n (4, 6, 8 …); __offset returns 0 when the
          /// field was not written, and this accessor then yields null instead of a handle.
          /// </summary>
          public FbHandleAbilityInUse? AbilityInUseHandle { get { int o = __p.__offset(4); return o != 0 ? (FbHandleAbilityInUse?)(new FbHandleAbilityInUse()).__assign(o + __p.bb_pos, __p.bb) : null; } }
          /// <summary>
          /// An absent string gives null here, not an empty string.
          /// </summary>
          public string AbilityDataId { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
          public ArraySegment<byte>? GetAbilityDataIdBytes() { return __p.__vector_as_arraysegment(6); }
          public byte[] GetAbilityDataIdArray() { return __p.__vector_as_array<byte>(6); }
          /// <summary>
          /// Absent int fields read as 0, because the builder omits values equal to the default 0.
          /// </summary>
          public int LocationIndex { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
          public int CooldownTurnCount { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
          public int ManaCostAdjustment { get { int o = __p.__offset(12); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
          /// <summary>
          /// The vector holds 4-byte offsets to child tables; element j sits at the vector start
          /// plus j*4 and is followed through __indirect, e.g. j = 2 reads the offset at start + 8.
          /// </summary>
          public AbilityUpgradeState.FbAbilityUpgradeState? Upgrades(int j) { int o = __p.__offset(14); return o != 0 ? (AbilityUpgradeState.FbAbilityUpgradeState?)(new AbilityUpgradeState.FbAbilityUpgradeState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
          public int UpgradesLength { get { int o = __p.__offset(14); return o != 0 ? __p.__vector_len(o) : 0; } }
          public AbilityInUseStatusEffectState.FbAbilityInUseStatusEffectState? StatusEffects(int j) { int o = __p.__offset(16); return o != 0 ? (AbilityInUseStatusEffectState.FbAbilityInUseStatusEffectState?)(new AbilityInUseStatusEffectState.FbAbilityInUseStatusEffectState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
          public int StatusEffectsLength { get { int o = __p.__offset(16); return o != 0 ? __p.__vector_len(o) : 0; } }
          /// <summary>
          /// Stored as a single byte; any nonzero byte reads as true.
          /// </summary>
          public bool IsAbilityAscended { get { int o = __p.__offset(18); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
          public bool WillCrit { get { int o = __p.__offset(20); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }

          /// <summary>
          /// Strings and vectors must already be built, because FlatBuffers forbids creating other
          /// objects while a table is open; Pack does that before calling this.
          /// </summary>
          public static Offset<FbAbilityInUseState> CreateFbAbilityInUseState(FlatBufferBuilder builder, IFlatBufferContext context, 
              FbHandleAbilityInUseT abilityInUseHandle = null, StringOffset abilityDataIdOffset = default(StringOffset), int locationIndex = 0, int cooldownTurnCount = 0, int manaCostAdjustment = 0, VectorOffset upgradesOffset = default(VectorOffset), VectorOffset statusEffectsOffset = default(VectorOffset), bool isAbilityAscended = false, bool willCrit = false) {
            builder.StartTable(9);
            AddStatusEffects(builder, statusEffectsOffset);
            AddUpgrades(builder, upgradesOffset);
            AddManaCostAdjustment(builder, manaCostAdjustment);
            AddCooldownTurnCount(builder, cooldownTurnCount);
            AddLocationIndex(builder, locationIndex);
            AddAbilityDataId(builder, abilityDataIdOffset);
            // The handle is a struct, so it is written inline while the table is open rather than
            // created beforehand like the string and vectors.
            AddAbilityInUseHandle(builder, FbHandleAbilityInUse.Pack(builder, abilityInUseHandle, context));
            AddWillCrit(builder, willCrit);
            AddIsAbilityAscended(builder, isAbilityAscended);
            return EndFbAbilityInUseState(builder);
          }

          public static void StartFbAbilityInUseState(FlatBufferBuilder builder) { builder.StartTable(9); }
          /// <summary>
          /// Slot numbers here must match the vtable offsets used by the readers above: slot 0 is
          /// offset 4, slot 1 is offset 6, and so on.
          /// </summary>
          public static void AddAbilityInUseHandle(FlatBufferBuilder builder, Offset<FbHandleAbilityInUse> abilityInUseHandleOffset) { builder.AddStruct(0, abilityInUseHandleOffset.Value, 0); }
          public static void AddAbilityDataId(FlatBufferBuilder builder, StringOffset abilityDataIdOffset) { builder.AddOffset(1, abilityDataIdOffset.Value, 0); }
          public static void AddLocationIndex(FlatBufferBuilder builder, int locationIndex) { builder.AddInt(2, locationIndex, 0); }
          public static void AddCooldownTurnCount(FlatBufferBuilder builder, int cooldownTurnCount) { builder.AddInt(3, cooldownTurnCount, 0); }
          public static void AddManaCostAdjustment(FlatBufferBuilder builder, int manaCostAdjustment) { builder.AddInt(4, manaCostAdjustment, 0); }
          public static void AddUpgrades(FlatBufferBuilder builder, VectorOffset upgradesOffset) { builder.AddOffset(5, upgradesOffset.Value, 0); }
          /// <summary>
          /// The builder fills the buffer back to front, so adding elements from last to first
          /// leaves element 0 first in memory.
          /// </summary>
          public static VectorOffset CreateUpgradesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<AbilityUpgradeState.FbAbilityUpgradeState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
          /// <summary>
          /// Writes the whole offset array in a single Add call instead of element by element.
          /// </summary>
          public static VectorOffset CreateUpgradesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<AbilityUpgradeState.FbAbilityUpgradeState>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
          public static void StartUpgradesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
          public static void AddStatusEffects(FlatBufferBuilder builder, VectorOffset statusEffectsOffset) { builder.AddOffset(6, statusEffectsOffset.Value, 0); }
          public static VectorOffset CreateStatusEffectsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<AbilityInUseStatusEffectState.FbAbilityInUseStatusEffectState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
          public static VectorOffset CreateStatusEffectsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<AbilityInUseStatusEffectState.FbAbilityInUseStatusEffectState>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
          public static void StartStatusEffectsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
          public static void AddIsAbilityAscended(FlatBufferBuilder builder, bool isAbilityAscended) { builder.AddBool(7, isAbilityAscended, false); }
          public static void AddWillCrit(FlatBufferBuilder builder, bool willCrit) { builder.AddBool(8, willCrit, false); }
          /// <summary>
          /// Closing the table writes its vtable; the returned offset is what a parent table or
          /// Finish uses.
          /// </summary>
          public static Offset<FbAbilityInUseState> EndFbAbilityInUseState(FlatBufferBuilder builder) {
            int o = builder.EndTable();
            return new Offset<FbAbilityInUseState>(o);
          }
          public AbilityInUseState UnPack() {
            var _o = new AbilityInUseState();
            this.UnPackTo(_o);
            return _o;
          }
          /// <summary>
          /// Both lists are replaced with fresh lists rather than appended to, so anything the
          /// target held before is dropped.
          /// </summary>
          public AbilityInUseState UnPackTo(AbilityInUseState _o) {
            // A missing handle field gives null here, which the cast turns into the class's handle
            // type.
            _o.abilityInUseHandle = (Handle<AbilityInUse>)(this.AbilityInUseHandle.HasValue ? this.AbilityInUseHandle.Value.UnPack() : null);
            _o.abilityDataId = this.AbilityDataId;
            _o.locationIndex = this.LocationIndex;
            _o.cooldownTurnCount = this.CooldownTurnCount;
            _o.manaCostAdjustment = this.ManaCostAdjustment;
            _o.upgrades = new List<AbilityUpgradeState>();
            for (var _j = 0; _j < this.UpgradesLength; ++_j) {
              _o.upgrades.Add(this.Upgrades(_j).HasValue ? this.Upgrades(_j).Value.UnPack() : null);
            }
            _o.statusEffects = new List<AbilityInUseStatusEffectState>();
            for (var _j = 0; _j < this.StatusEffectsLength; ++_j) {
              _o.statusEffects.Add(this.StatusEffects(_j).HasValue ? this.StatusEffects(_j).Value.UnPack() : null);
            }
            _o.isAbilityAscended = this.IsAbilityAscended;
            _o.willCrit = this.WillCrit;
            return _o;
          }
          /// <summary>
          /// A null object yields the default offset 0, which AddOffset treats as equal to its
          /// default and so leaves the field out of the parent.
          /// </summary>
          public static Offset<FbAbilityInUseState> Pack(FlatBufferBuilder builder, AbilityInUseState _o, IFlatBufferContext context) {
            if (_o == null) return default(Offset<FbAbilityInUseState>);
            // An empty string is still written and reads back as "", while a null id is omitted
            // and reads back as null.
            var _abilityDataId = _o.abilityDataId == null ? default(StringOffset) : builder.CreateString(_o.abilityDataId);
            var _upgrades = default(VectorOffset);
            // A null list leaves the vector field absent; it then unpacks as an empty list, not
            // null.
            if (_o.upgrades != null) {
              var __upgrades = new Offset<AbilityUpgradeState.FbAbilityUpgradeState>[_o.upgrades.Count];
              for (var _j = 0; _j < __upgrades.Length; ++_j) { __upgrades[_j] = AbilityUpgradeState.FbAbilityUpgradeState.Pack(builder, _o.upgrades[_j], context); }
              _upgrades = CreateUpgradesVector(builder, context, __upgrades);
            }
            var _statusEffects = default(VectorOffset);
            if (_o.statusEffects != null) {
              var __statusEffects = new Offset<AbilityInUseStatusEffectState.FbAbilityInUseStatusEffectState>[_o.statusEffects.Count];
              for (var _j = 0; _j < __statusEffects.Length; ++_j) { __statusEffects[_j] = AbilityInUseStatusEffectState.FbAbilityInUseStatusEffectState.Pack(builder, _o.statusEffects[_j], context); }
              _statusEffects = CreateStatusEffectsVector(builder, context, __statusEffects);
            }
            return CreateFbAbilityInUseState(
              builder,
              context,
              (FbHandleAbilityInUseT)_o.abilityInUseHandle,
              _abilityDataId,
              _o.locationIndex,
              _o.cooldownTurnCount,
              _o.manaCostAdjustment,
              _upgrades,
              _statusEffects,
              _o.isAbilityAscended,
              _o.willCrit);
          }
        }

        /// <summary>
        /// Read-only view of the state; the list getters return the live lists typed as read-only,
        /// not copies.
        /// </summary>
        public interface IReadonly
        {
            Handle<AbilityInUse> GetAbilityHandle();
            string GetAbilityDataId();
            int GetLocationIndex();
            int GetCooldownTurnCount();
            int GetManaCostAdjustment();
            int GetNumUpgrades();
            IReadOnlyList<AbilityUpgradeState.IReadonly> GetUpgrades();
            int GetNumStatusEffects();
            IReadOnlyList<AbilityInUseStatusEffectState.IReadonly> GetStatusEffects();
            bool GetAbilityAscended();
            bool GetWillCrit();
        }

        public Handle<AbilityInUse> GetAbilityHandle()
        {
            return abilityInUseHandle;
        }

        public string GetAbilityDataId()
        {
            return abilityDataId;
        }

        public int GetLocationIndex()
        {
            return locationIndex;
        }

        public int GetCooldownTurnCount()
        {
            return cooldownTurnCount;
        }

        public int GetManaCostAdjustment()
        {
            return manaCostAdjustment;
        }

        /// <summary>
        /// Throws if upgrades has been set to null, which neither unpacking nor CopyTo does.
        /// </summary>
        public int GetNumUpgrades()
        {
            return upgrades.Count;
        }

        /// <summary>
        /// Changes made later through RegisterUpgrade are visible through a list obtained earlier.
        /// </summary>
        public IReadOnlyList<AbilityUpgradeState.IReadonly> GetUpgrades()
        {
            return upgrades;
        }

        public int GetNumStatusEffects()
        {
            return statusEffects.Count;
        }

        public IReadOnlyList<AbilityInUseStatusEffectState.IReadonly> GetStatusEffects()
        {
            return statusEffects;
        }

        public bool GetAbilityAscended()
        {
            return isAbilityAscended;
        }
        
        public bool GetWillCrit()
        {
            return willCrit;
        }

        /// <summary>
        /// Stays Invalid until Setup or unpacking assigns a handle.
        /// </summary>
        private Handle<AbilityInUse> abilityInUseHandle = Handle<AbilityInUse>.Invalid;
        /// <summary>
        /// Starts empty rather than null, so Pack writes an empty string for a state that was never
        /// set up.
        /// </summary>
        private string abilityDataId = string.Empty;
        /// <summary>
        /// -1 marks "no location" until Setup; being nonzero, it is written when packed and
        /// survives a round trip.
        /// </summary>
        private int locationIndex = -1;
        private int cooldownTurnCount;
        private int manaCostAdjustment;
        private List<AbilityUpgradeState> upgrades = new List<AbilityUpgradeState>();
        private List<AbilityInUseStatusEffectState> statusEffects = new List<AbilityInUseStatusEffectState>();
        private bool isAbilityAscended = false;
        private bool willCrit = false;

        /// <summary>
        /// Scalars and the id string are assigned directly; the target keeps its own list objects,
        /// so the two states never share a list. Returns the target for chaining.
        /// </summary>
        public AbilityInUseState CopyTo( AbilityInUseState copyTo )
        {
            copyTo.abilityInUseHandle = abilityInUseHandle;
            copyTo.abilityDataId = abilityDataId;
            copyTo.locationIndex = locationIndex;
            copyTo.cooldownTurnCount = cooldownTurnCount;
            copyTo.manaCostAdjustment = manaCostAdjustment;
            // Elements are copied into the target's existing list rather than assigning this list
            // to it.
            CoreUtilShared.CopyTo(upgrades, copyTo.upgrades);
            CoreUtilShared.CopyTo(statusEffects, copyTo.statusEffects);
            copyTo.isAbilityAscended = isAbilityAscended;
            copyTo.willCrit = willCrit;
            return copyTo;
        }

        /// <summary>
        /// Folds every field into the running hash in a fixed order and returns the result; a field
        /// left out here would let two states that differ only in that field hash alike.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(abilityInUseHandle);
            hash.Advance(abilityDataId);
            hash.Advance(locationIndex);
            hash.Advance(cooldownTurnCount);
            hash.Advance(manaCostAdjustment);
            hash.AdvanceList(upgrades);
            hash.AdvanceList(statusEffects);
            hash.Advance(isAbilityAscended);
            hash.Advance(willCrit);
            return hash.hash;
        }

        /// <summary>
        /// Sets only handle, data id and location and resets the cooldown; mana adjustment,
        /// upgrades, status effects and both flags keep whatever they held, so reusing an instance
        /// carries them over. A null abilityData throws on the Guid read.
        /// </summary>
        public void Setup(Handle<AbilityInUse> setAbilityInUseHandle, AbilityData abilityData, int setLocationIndex)
        {
            abilityInUseHandle = setAbilityInUseHandle;
            abilityDataId = abilityData.Guid;
            locationIndex = setLocationIndex;

            // defaults
            cooldownTurnCount = 0;
        }

        public void SetCooldownTurnCount( int setCooldownTurnCount )
        {
            cooldownTurnCount = setCooldownTurnCount;
        }

        /// <summary>
        /// Replaces any earlier value instead of adding to it; the value is stored as given with no
        /// range check.
        /// </summary>
        public void SetManaCostAdjustment(int costReduction)
        {
            manaCostAdjustment = costReduction;
        }

        public void ClearManaCostAdjustment()
        {
            manaCostAdjustment = 0;
        }

        /// <summary>
        /// Appends without checking for an existing entry, so registering the same guid twice
        /// yields two upgrades.
        /// </summary>
        public void RegisterUpgrade( string upgradeGuid, RarityType rarity )
        {
            upgrades.Add( new AbilityUpgradeState(upgradeGuid, rarity) );
        }

        /// <summary>
        /// Each call appends a new entry, even for a handle already in the list; stack counts for
        /// one handle are not combined here.
        /// </summary>
        public void AddStatusEffectStacks( Handle<StatusEffect> statusEffectInstanceHandle, int stackCount )
        {
            statusEffects.Add( new AbilityInUseStatusEffectState( statusEffectInstanceHandle, stackCount ));
        }

        /// <summary>
        /// One-way switch: nothing here clears it, only CopyTo or UnPackTo can overwrite it with
        /// false.
        /// </summary>
        public void SetAbilityAscended()
        {
            isAbilityAscended = true;
        }

        public void SetWillCrit(bool value)
        {
            willCrit = value;
        }

        /// <summary>
        /// Shows list sizes only, not their contents, and leaves out the mana cost adjustment.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(AbilityInUseState)}-{nameof(abilityInUseHandle)}:{abilityInUseHandle}-{nameof(abilityDataId)}:{abilityDataId}-{nameof(locationIndex)}:{locationIndex}-{nameof(cooldownTurnCount)}:{cooldownTurnCount}-upgradeCount:{upgrades.Count}-statusEffectCount:{statusEffects.Count}-isAscended:{isAbilityAscended}-willCrit:{willCrit}";
        }
    }
}

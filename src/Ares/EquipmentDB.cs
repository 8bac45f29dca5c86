/*
 * Looks up per-entity equipment state through the inherited FindItem and forwards each request to
 * the EquipmentState it returns. When no state exists for the handle, setters do nothing. Getters
 * instead return a fallback: a None list, a newly made rolls or dynamic-stats object, level 1 or
 * false. The Try methods also return a found flag so callers can tell a missing item apart.
 * FbEquipmentDB packs and unpacks the item state list as a FlatBuffers vector of FbEquipmentState
 * tables.
 */
using FlatBuffers;
using LansaLix;
using LansaLix.Ares;
using System;
using System.Collections.Generic;

namespace LansaLix.Ares
{
    public class EquipmentDB : BaseItemDB<EquipmentState>,
        EquipmentDB.IReadonly
    {
        public void Setup(EntityHandle entHandle, LansaLix.Ares.SharedSOs.EquipmentData equipmentData, int itemLevel, EquipmentRolls rolls, bool wasPreviouslyEquipped, StatEntryListState statEntries, EquipmentDynamicStats dynamicStats, StatusEffectEntryListState statusEffectEntries)
        {
            // Fills an existing state and does not create one. The entity must already have a
            // state that FindItem returns, or the call is ignored.
            EquipmentState equipmentStateForEntity = FindItem(entHandle);
            if (equipmentStateForEntity == null)
            {   
                return;
            }
            equipmentStateForEntity.Setup(equipmentData, itemLevel, rolls, wasPreviouslyEquipped, statEntries, dynamicStats, statusEffectEntries);
        }

        public string GetEquipmentDataId(EntityHandle entHandle)
        {
            return GetItemDataId(entHandle);
        }

        /// <summary>
        /// Overrides the base class's item data type with the equipment data type.
        /// </summary>
        public override Type GetItemDataType()
        {
            return typeof(LansaLix.Ares.SharedSOs.EquipmentData);
        }

        public StatEntryListState.IReadonly GetStatEntryListState(EntityHandle entHandle)
        {
            EquipmentState equipmentStateForEntity = FindItem(entHandle);
            if (equipmentStateForEntity == null)
            {
                return StatEntryListState.None;
            }
	        return equipmentStateForEntity.GetStatEntryListState();
        }

        public StatusEffectEntryListState.IReadonly GetStatusEffectEntryListState(EntityHandle entHandle)
        {
            EquipmentState equipmentStateForEntity = FindItem(entHandle);
            if (equipmentStateForEntity == null)
            {
                return StatusEffectEntryListState.None;
            }
            return equipmentStateForEntity.GetStatusEffectEntryListState();
        }    

        /// <summary>
        /// When the item is missing, a new EquipmentRolls is returned and copyTo is left untouched,
        /// so callers should use the return value rather than reading copyTo.
        /// </summary>
        public EquipmentRolls CopyEquipmentRolls(EntityHandle entHandle, EquipmentRolls copyTo)
        {
            EquipmentState equipmentStateForEntity = FindItem(entHandle);
            if (equipmentStateForEntity == null)
            {
                return new EquipmentRolls();
            }
            return equipmentStateForEntity.CopyEquipmentRolls(copyTo);
        }

        public EquipmentRolls.IReadonly GetEquipmentRolls(EntityHandle entHandle)
        {
            EquipmentState equipmentStateForEntity = FindItem(entHandle);
            if (equipmentStateForEntity == null)
            {
                // For a missing item this is a fresh instance that belongs to no stored state.
                return new EquipmentRolls(); 
            }
            return equipmentStateForEntity.GetEquipmentRolls();
        }

        public void AddEquipmentDynamicStat(EntityHandle entHandle, string statDataGuid, int statValueToAdd)
        {
            EquipmentState equipmentStateForEntity = FindItem(entHandle);
            // Unknown handles are ignored without any assertion, unlike the lookups in
            // CharacterClassDB.
            if (equipmentStateForEntity != null )
            {
                equipmentStateForEntity.AddEquipmentDynamicStat(statDataGuid, statValueToAdd);
            }
        }

        public void RemoveEquipmentDynamicStat(EntityHandle entHandle, string statDataGuid, int statValueToRemove)
        {
            EquipmentState equipmentStateForEntity = FindItem(entHandle);
            if (equipmentStateForEntity != null)
            {
                equipmentStateForEntity.RemoveEquipmentDynamicStat(statDataGuid, statValueToRemove);
            }
        }  
        
        public EquipmentDynamicStats CopyEquipmentDynamicStats(EntityHandle entHandle, EquipmentDynamicStats copyTo)
        {
            EquipmentState equipmentStateForEntity = FindItem(entHandle);
            if (equipmentStateForEntity == null)
            {
                // As in CopyEquipmentRolls, the missing case returns a new object and leaves
                // copyTo unchanged.
                return new EquipmentDynamicStats();
            }
            return equipmentStateForEntity.CopyEquipmentDynamicStats(copyTo);
        }

        public EquipmentDynamicStats.IReadonly GetEquipmentDynamicStats(EntityHandle entHandle)
        {
            EquipmentState equipmentStateForEntity = FindItem(entHandle);
            if (equipmentStateForEntity == null)
            {
                return new EquipmentDynamicStats();
                   
            }
            return equipmentStateForEntity.GetEquipmentDynamicStats();
        }

        /// <summary>
        /// A result of 1 does not by itself show that the item exists; TryGetEquipmentStateRo gives
        /// that answer.
        /// </summary>
        public int GetItemLevel(EntityHandle entHandle)
        {
            EquipmentState equipmentStateForEntity = FindItem(entHandle);
            if (equipmentStateForEntity == null)
            {
                return 1; // Default to 1 if no equipment state found.
            }
            return equipmentStateForEntity.GetItemLevel();
        }

        public bool TryGetEquipmentStateRo(EntityHandle entHandle, out EquipmentState.IReadonly equipmentStateRo)
        {
            EquipmentState equipmentState = FindItem(entHandle);
            // equipmentStateRo is null whenever false is returned.
            equipmentStateRo = equipmentState;
            return equipmentState != null;
        }   

        /// <summary>
        /// Returns whether the item was found, and the flag is set only in that case.
        /// </summary>
        public bool TrySetWasPreviouslyEquipped(EntityHandle equipmentHandle, bool value)
        {
            EquipmentState equipment = FindItem(equipmentHandle);
            bool found = equipment != null;
            if(equipment == null)
                return found;
            equipment.SetWasPreviouslyEquipped(value);
            return found;
        }

        public bool TryGetWasPreviouslyEquipped(EntityHandle equipmentHandle, out bool value)
        {
            EquipmentState equipment = FindItem(equipmentHandle);
            bool found = equipment != null;
            // value falls back to false for a missing item, so the return value is what tells that
            // case apart from a stored false.
            value = equipment?.GetWasPreviouslyEquipped() ?? false;
            return found;
        }
        	



/// <summary>
/// Serialized form of the item state list, held in vtable slot 4 as field 0.
/// </summary>
public struct FbEquipmentDB : FlatBuffers.IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
  public static FbEquipmentDB GetRootAsFbEquipmentDB(ByteBuffer _bb) { return GetRootAsFbEquipmentDB(_bb, new FbEquipmentDB()); }
  public static FbEquipmentDB GetRootAsFbEquipmentDB(ByteBuffer _bb, FbEquipmentDB obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
  public FbEquipmentDB __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Entry j is the 4-byte offset at the vector start plus j * 4, followed to its table; nothing
  /// checks j, so it must be below ItemStatesLength.
  /// </summary>
  public EquipmentState.FbEquipmentState? ItemStates(int j) { int o = __p.__offset(4); return o != 0 ? (EquipmentState.FbEquipmentState?)(new EquipmentState.FbEquipmentState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int ItemStatesLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

  public static Offset<FbEquipmentDB> CreateFbEquipmentDB(FlatBufferBuilder builder,
      IFlatBufferContext context,
      VectorOffset itemStatesOffset = default(VectorOffset)) {
    builder.StartTable(1);
    FbEquipmentDB.AddItemStates(builder, itemStatesOffset);
    return FbEquipmentDB.EndFbEquipmentDB(builder);
  }

  public static void StartFbEquipmentDB(FlatBufferBuilder builder) { builder.StartTable(1); }
  public static void AddItemStates(FlatBufferBuilder builder, VectorOffset itemStatesOffset) { builder.AddOffset(0, itemStatesOffset.Value, 0); }
  /// <summary>
  /// Offsets are added from the last element down because the builder writes back to front, which
  /// leaves data[0] first.
  /// </summary>
  public static VectorOffset CreateItemStatesVector(FlatBufferBuilder builder,
      IFlatBufferContext context,
      Offset<EquipmentState.FbEquipmentState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; --i) builder.AddOffset(data[i].Value); return builder.EndVector(); }

  public static VectorOffset CreateItemStatesVectorBlock(FlatBufferBuilder builder,
      IFlatBufferContext context,
      Offset<EquipmentState.FbEquipmentState>[] data) {
    builder.StartVector(4, data.Length, 4);
    builder.Add(data);
    return builder.EndVector();
  }

  public static void StartItemStatesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<FbEquipmentDB> EndFbEquipmentDB(FlatBufferBuilder builder) {
    int o = builder.EndTable();
    return new Offset<FbEquipmentDB>(o);
  }
  public LansaLix.Ares.EquipmentDB UnPack() {
    var _o = new LansaLix.Ares.EquipmentDB();
    this.UnPackTo(_o);
    return _o;
  }
  public LansaLix.Ares.EquipmentDB UnPackTo(LansaLix.Ares.EquipmentDB _o) {
    // The cache is emptied first, and then the list is replaced with a new one built from the
    // buffer; an absent vector gives an empty list.
    _o.itemStatesCache.Clear();
    _o.itemStates = new List<LansaLix.Ares.EquipmentState>();
    for (var _j = 0; _j < this.ItemStatesLength; ++_j) {_o.itemStates.Add(this.ItemStates(_j).HasValue ? this.ItemStates(_j).Value.UnPack() : null);}
    return _o;
  }
  public static Offset<FbEquipmentDB> Pack(FlatBufferBuilder builder, LansaLix.Ares.EquipmentDB _o,
      IFlatBufferContext context) { if (_o == null) return default(Offset<FbEquipmentDB>);
    var _itemStates = default(VectorOffset);
    // A null list leaves the field absent, and it unpacks as an empty list.
    if (_o.itemStates != null) {
      var __itemStates = new Offset<EquipmentState.FbEquipmentState>[_o.itemStates.Count];
      // Each state table is completed before the vector is started, as FlatBuffers allows no
      // nested object while a vector is open.
      for (var _j = 0; _j < __itemStates.Length; ++_j) { __itemStates[_j] = EquipmentState.FbEquipmentState.Pack(builder, _o.itemStates[_j], context); }
      _itemStates = CreateItemStatesVector(builder, context, __itemStates);
    }
    return CreateFbEquipmentDB(
      builder,context,
      _itemStates);
  }
}

/// <summary>
/// Read-only face of the DB: it adds the equipment getters to the base read-only interface but
/// leaves out Setup, the dynamic-stat add and remove methods, and TrySetWasPreviouslyEquipped.
/// </summary>
public interface IReadonly : BaseItemDB<EquipmentState>.IReadonly
{
    string GetEquipmentDataId(EntityHandle entHandle);

    StatEntryListState.IReadonly GetStatEntryListState(EntityHandle entHandle);

    bool TryGetEquipmentStateRo(EntityHandle entHandle, out EquipmentState.IReadonly equipmentStateRo);

    bool TryGetWasPreviouslyEquipped(EntityHandle equipmentHandle, out bool value);
	StatusEffectEntryListState.IReadonly GetStatusEffectEntryListState(EntityHandle entHandle);

    EquipmentRolls CopyEquipmentRolls(EntityHandle entHandle, EquipmentRolls copyTo);

    EquipmentRolls.IReadonly GetEquipmentRolls(EntityHandle entHandle);

    EquipmentDynamicStats CopyEquipmentDynamicStats(EntityHandle entHandle, EquipmentDynamicStats copyTo);

    EquipmentDynamicStats.IReadonly GetEquipmentDynamicStats(EntityHandle entHandle);

    int GetItemLevel(EntityHandle entHandle);

    }


}
}

/*
 * Keeps the per-totem state records in a list, with a handle-keyed cache beside it for fast
 * lookups, and offers typed getters and setters that each find a totem by its handle and then read
 * or change that one record. Register and Unregister keep the list and the cache in step. When a
 * whole database is replaced by CopyTo or UnPackTo, the target's cache is cleared so that it is
 * rebuilt from the new list through InitCache. The list alone feeds the verify hash and the
 * FlatBuffers packing, which is done by the nested FbTotemDB struct. Totems flagged as removed
 * stay in the list, so each enumeration query comes in a variant that skips them and a variant
 * that includes them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FlatBuffers;
using LansaLix.Ares.WorldHandle;

namespace LansaLix.Ares

{
// Totem States
public class TotemDB : IWorldStateSystem, TotemDB.IReadonly
{
    /// <summary>
    /// Handle-to-state cache over totemStates, so lookups by handle do not have to scan the list;
    /// its entries are the same objects that the list holds.
    /// </summary>
    [WsNotCopied]
    EntityHandleCache<TotemState> totemStatesCache;
    /// <summary>
    /// The main store: hashing, packing and the enumeration queries all read this list, and it
    /// keeps removed-flagged totems until they are unregistered.
    /// </summary>
    List<TotemState> totemStates = new List<TotemState>();

    public TotemDB()
    {
        // InitCache is handed to the cache as its fill routine, which adds every list entry keyed
        // by its handle.
        this.totemStatesCache = new EntityHandleCache<TotemState>(InitCache);
    }

    public TotemDB CopyTo(TotemDB copyTo)
    {
        // The target's cache is cleared before its list is overwritten, so that no handle from its
        // old list survives in the cache.
        copyTo.totemStatesCache.Clear();
        totemStates.CopyTo(copyTo.totemStates);
        
        return copyTo;
    }

    public int GetVerifyHash(VerifyHash hash)
    {
        // Only the list goes into the hash, so two databases with equal lists hash the same
        // whatever their caches hold.
        hash.AdvanceList(totemStates);
    
        return hash.hash;
    }

    void InitCache()
    {
        foreach ( var totem in totemStates )
        {
            totemStatesCache.Add( totem.TotemHandle, totem );
        }
    }

    public void RegisterEntity(EntityHandle totemHandle)
    {
        Log.Assert(LogGroups.Gameplay, !GetHasEntity(totemHandle));
        // The list and the cache are updated together so that later cache lookups see the new
        // totem.
        var totemState = new TotemState();
        totemState.SetTotemHandle(totemHandle);
        totemStates.Add(totemState);
        totemStatesCache.Add(totemState.TotemHandle, totemState);
    }

    public void UnregisterEntity(EntityHandle totemHandle)
    {
        // Passing false makes unregistering an unknown handle a silent no-op instead of an assert.
        if ( TryFindTotem(totemHandle, out var totemState, false) )
        {
            // This removes the record from both stores, unlike SetIsRemoved, which only flags the
            // record and leaves it in the list.
            totemStates.Remove(totemState);
            totemStatesCache.Remove(totemState.TotemHandle);
        }
    }

    public bool GetHasEntity(EntityHandle totemHandle)
    {
        return TryFindTotem(totemHandle, out _, false);
    }

    /// <summary>
    /// A null result from the cache counts as not found; a miss asserts unless allowAssert is
    /// false, and value stays null.
    /// </summary>
    bool TryFindTotem(EntityHandle totemHandle, out TotemState value, bool allowAssert = true)
    {
        var found = false;
        value = null;

        var totemState = totemStatesCache.Get(totemHandle);
        if ( totemState != null )
        {
            value = totemState;
            found = true;
        }
        else if ( allowAssert )
        {
            Log.Assert(LogGroups.Gameplay, false, $"Could not find {totemHandle} in {nameof(TotemDB)}");
        }
        
        return found;
    }

    void SetTotemProperty(EntityHandle totemHandle, Action<TotemState> setter)
    {
        // On a miss TryFindTotem asserts and the setter is never invoked, so nothing is written.
        if ( TryFindTotem(totemHandle, out var totemState) )
        {
            setter.Invoke(totemState);
        }
    }

    bool TrySetTotemProperty(EntityHandle totemHandle, Func<TotemState, bool> setter)
    {
        // Returns true only when the totem exists and the setter itself returns true; for example,
        // TryAddAura returns false both for an unknown handle and when AddAura returns false.
        return TryGetTotemProperty(totemHandle, setter.Invoke, out var result) && result;
    }

    bool TryGetTotemProperty<T>(EntityHandle totemHandle, Func<TotemState, T> getter, out T value)
        {
        var found = false;
        // On a miss the value stays default: null for strings, false for bools, and the default
        // struct for handles.
        value = default;
        if ( TryFindTotem(totemHandle, out var totem) )
        {
            value = getter.Invoke(totem);
            found = true;
        }

        return found;
    }

    public void SetTotemDataGuid(EntityHandle totemHandle, string setTotemDataGuid)
    {
        SetTotemProperty(totemHandle, totemState => totemState.SetTotemDataGuid(setTotemDataGuid));
    }

    public bool TryGetTotemDataGuid(EntityHandle totemHandle, out string value)
    {
        return TryGetTotemProperty(totemHandle, totemState => totemState.TotemDataGuid, out value);
    }

    public void SetCreatorUnitHandle(EntityHandle totemHandle, EntityHandle setCreatorUnitHandle)
    {
        SetTotemProperty(totemHandle, totemState => totemState.SetCreatorUnitHandle(setCreatorUnitHandle));
    }

    public bool TryGetCreatorUnitHandle(EntityHandle totemHandle, out EntityHandle value)
    {
        return TryGetTotemProperty(totemHandle, totemState => totemState.CreatorUnitHandle, out value);
    }

    public void SetCombatZoneHandle(EntityHandle totemHandle, EntityHandle setCombatZoneHandle)
    {
        SetTotemProperty(totemHandle, totemState => totemState.SetCombatZoneHandle(setCombatZoneHandle));
    }

    public bool TryGetCombatZoneHandle(EntityHandle totemHandle, out EntityHandle value)
    {
        return TryGetTotemProperty(totemHandle, totemState => totemState.CombatZoneHandle, out value);
    }

    public bool TryAddAura(EntityHandle totemHandle, string auraDataId)
    {
        return TrySetTotemProperty(totemHandle, totemState => totemState.AddAura(auraDataId));
    }

    public bool TryRemoveAura(EntityHandle totemHandle, string auraDataId)
    {
        return TrySetTotemProperty(totemHandle, totemState => totemState.RemoveAura(auraDataId));
    }

    public bool TryAddAuraStatusEffectInstance(EntityHandle totemHandle, string auraDataId, EntityHandle targetUnitHandle, Handle<StatusEffect> setAuraStatusEffectInstanceHandle)
    {
        return TrySetTotemProperty(totemHandle, totemState => totemState.TryAddAuraStatusEffectInstance(auraDataId, targetUnitHandle, setAuraStatusEffectInstanceHandle));
    }

    public bool TryClearAuraStatusEffectInstance(EntityHandle totemHandle, string auraDataId, EntityHandle targetUnitHandle)
    {
        return TrySetTotemProperty(totemHandle, totemState => totemState.TryClearAuraStatusEffectInstance(auraDataId, targetUnitHandle));
    }

    public bool TryGetHasAura(EntityHandle totemHandle, string auraDataId, out bool value)
    {
        return TryGetTotemProperty(totemHandle, totemState => totemState.HasAura(auraDataId), out value);
    }

    public bool TryGetAuraStatusEffectInstance(EntityHandle totemHandle, string auraDataId, EntityHandle targetUnitHandle, out Handle<StatusEffect> value)
    {
        // Returns true whenever the totem exists, even if it has no instance for this aura and
        // target; in that case the value is Handle<StatusEffect>.Invalid, so callers must check
        // the value and not just the return.
        return TryGetTotemProperty(totemHandle, totemState => totemState.TryGetAuraStatusEffectInstance(auraDataId, targetUnitHandle, out var handle) ? handle : WorldHandle.Handle<StatusEffect>.Invalid, out value);
    }

    public IEnumerable<TotemAuraTargetState.IReadOnly> GetAuraTargetStates(EntityHandle totemHandle, string auraDataId)
    {
        // As an iterator, this lookup runs only when the result is enumerated; an unknown totem
        // yields an empty sequence and does not assert.
        if ( TryGetTotemStateRo(totemHandle, out var state) )
        {
            foreach ( var targetState in state.GetAuraTargetStates(auraDataId) )
            {
                yield return targetState;
            }
        }
    }

    public void SetIsRemoved(EntityHandle totemHandle, bool setIsRemoved)
    {
        SetTotemProperty(totemHandle, totemState => totemState.SetIsRemoved(setIsRemoved));
    }

    public bool TryGetIsRemoved(EntityHandle totemHandle, out bool value)
    {
        return TryGetTotemProperty(totemHandle, totemState => totemState.IsRemoved, out value);
    }

    /// <summary>
    /// Scans the list linearly instead of using the cache and returns the first record whose handle
    /// matches.
    /// </summary>
    public bool TryGetTotemStateRo(EntityHandle totemHandle, out TotemState.IReadOnly value)
    {
        var found = false;
        value = null;
        foreach ( var totemState in totemStates )
        {
            if (totemState.TotemHandle == totemHandle)
            {
                value = totemState;
                found = true;
                break;
            }
        }

        return found;
    }

    /// <summary>
    /// Like the other queries below, this iterates the live list lazily, so registering or
    /// unregistering during enumeration makes List&lt;T&gt; throw InvalidOperationException.
    /// </summary>
    public IEnumerable<EntityHandle> GetTotems()
    {
        foreach ( var totemState in totemStates )
        {
            if (!totemState.IsRemoved)
            {
                yield return totemState.TotemHandle;
            }
        }
    }

    public IEnumerable<EntityHandle> GetTotemsIncludingRemoved()
    {
        foreach ( var totemState in totemStates )
        {
            yield return totemState.TotemHandle;
        }
    }

    public IEnumerable<EntityHandle> GetTotemsWithCreator(EntityHandle creatorUnitHandle)
    {
        foreach ( var totemState in totemStates )
        {
            // Both conditions must hold: a totem with the matching creator that is flagged as
            // removed is skipped.
            if (totemState.CreatorUnitHandle == creatorUnitHandle && 
                !totemState.IsRemoved)
            {
                yield return totemState.TotemHandle;
            }
        }
    }

    public IEnumerable<EntityHandle> GetTotemsWithCreatorIncludingRemoved(EntityHandle creatorUnitHandle)
    {
        foreach ( var totemState in totemStates )
        {
            if (totemState.CreatorUnitHandle == creatorUnitHandle)
            {
                yield return totemState.TotemHandle;
            }
        }
    }

    public IEnumerable<EntityHandle> GetTotemsInCombatZone(EntityHandle combatZoneHandle)
    {
        foreach ( var totemState in totemStates )
        {
            // Same filter as GetTotemsWithCreator, but matching on the combat zone handle instead
            // of the creator.
            if (totemState.CombatZoneHandle == combatZoneHandle && 
                !totemState.IsRemoved)
            {
                yield return totemState.TotemHandle;
            }
        }
    }

    public IEnumerable<EntityHandle> GetTotemsInCombatZoneIncludingRemoved(EntityHandle combatZoneHandle)
    {
        foreach ( var totemState in totemStates )
        {
            if (totemState.CombatZoneHandle == combatZoneHandle)
            {
                yield return totemState.TotemHandle;
            }
        }
    }

    // Readonly interface which is used to prevent modification of state
    public interface IReadonly : IVerifyHash
    {
        bool GetHasEntity(EntityHandle totemHandle);
        bool TryGetTotemDataGuid(EntityHandle totemHandle, out string value);
        bool TryGetCreatorUnitHandle(EntityHandle totemHandle, out EntityHandle value);
        bool TryGetCombatZoneHandle(EntityHandle totemHandle, out EntityHandle value);
        bool TryGetHasAura(EntityHandle totemHandle, string auraDataId, out bool value);
        bool TryGetAuraStatusEffectInstance(EntityHandle totemHandle, string auraDataId, EntityHandle targetUnitHandle, out Handle<StatusEffect> value);
        IEnumerable<TotemAuraTargetState.IReadOnly> GetAuraTargetStates(EntityHandle totemHandle, string auraDataId);
        bool TryGetIsRemoved(EntityHandle totemHandle, out bool value);
        bool TryGetTotemStateRo(EntityHandle totemHandle, out TotemState.IReadOnly value);
        IEnumerable<EntityHandle> GetTotems();
        IEnumerable<EntityHandle> GetTotemsIncludingRemoved();
        IEnumerable<EntityHandle> GetTotemsWithCreator(EntityHandle creatorUnitHandle);
        IEnumerable<EntityHandle> GetTotemsWithCreatorIncludingRemoved(EntityHandle creatorUnitHandle);
        IEnumerable<EntityHandle> GetTotemsInCombatZone(EntityHandle combatZoneHandle);
        IEnumerable<EntityHandle> GetTotemsInCombatZoneIncludingRemoved(EntityHandle combatZoneHandle);
    }

    /// <summary>
    /// FlatBuffers table view over a ByteBuffer, with a single field: a vector of FbTotemState
    /// tables.
    /// </summary>
    public struct FbTotemDB : IFlatbufferObject
    {
        private Table __p;
        public ByteBuffer ByteBuffer { get { return __p.bb; } }
        public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
        public static TotemDB.FbTotemDB GetRootAsFbTotemDB(ByteBuffer _bb) { return GetRootAsFbTotemDB(_bb, new TotemDB.FbTotemDB()); }
        /// <summary>
        /// The buffer begins with a 32-bit offset to the root table, relative to the current
        /// position, so the table starts at that offset plus Position.
        /// </summary>
        public static TotemDB.FbTotemDB GetRootAsFbTotemDB(ByteBuffer _bb, TotemDB.FbTotemDB obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
        public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
        public TotemDB.FbTotemDB __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

    public Nullable<TotemState.FbTotemState> TotemStates(int j)
    {
        // Offset 4 is the vtable slot of field 0; zero means the vector is absent, and each
        // element is a 4-byte offset that __indirect resolves to an FbTotemState table.
        var o = __p.__offset(4);
        return o != 0
          ? (Nullable<TotemState.FbTotemState>)(new TotemState.FbTotemState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb)
          : null;
    }
    /// <summary>
    /// Returns 0 when the field is absent, so the unpack loop does not run at all.
    /// </summary>
    public int TotemStatesLength { get { var o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
    public static Offset<TotemDB.FbTotemDB> CreateFbTotemDB(FlatBufferBuilder builder,
        IFlatBufferContext context,
        VectorOffset totemStatesOffset = default(VectorOffset)) {
      // The table has one field slot, which holds the totem state vector.
      builder.StartTable(1);
      TotemDB.FbTotemDB.AddTotemStates(builder, totemStatesOffset);
      return TotemDB.FbTotemDB.EndFbTotemDB(builder);
    }

    public static void StartFbTotemDB(FlatBufferBuilder builder) { builder.StartTable(1); }
    /// <summary>
    /// With a default of 0, a default VectorOffset is not written, so the field reads as absent and
    /// its length as 0.
    /// </summary>
    public static void AddTotemStates(FlatBufferBuilder builder, VectorOffset totemStatesOffset) { builder.AddOffset(0, totemStatesOffset.Value, 0); }
    /// <summary>
    /// The builder writes from back to front, so adding the offsets in reverse leaves the elements
    /// in their original order.
    /// </summary>
    public static VectorOffset CreateTotemStatesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<TotemState.FbTotemState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
    public static VectorOffset CreateTotemStatesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<TotemState.FbTotemState>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
    public static void StartTotemStatesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
    public static Offset<TotemDB.FbTotemDB> EndFbTotemDB(FlatBufferBuilder builder) {
      int o = builder.EndTable();
      return new Offset<TotemDB.FbTotemDB>(o);
    }

    public TotemDB UnPack()
    {
        var o = new TotemDB();
        UnPackTo(o);
        return o;
    }

    public TotemDB UnPackTo(TotemDB _o)
    {
        // Replaces the list and clears the cache; the cache is refilled from this list
        // through InitCache.
        _o.totemStatesCache.Clear();
        _o.totemStates = new List<TotemState>();
        // Records come back in vector order, so the list order and the verify hash match the
        // packed database.
        for (var _j = 0; _j < TotemStatesLength; ++_j) {_o.totemStates.Add(TotemStates(_j)?.UnPack());}
    
        return _o;
    }

    public static Offset<TotemDB.FbTotemDB> Pack(FlatBufferBuilder builder, TotemDB _o, IFlatBufferContext context)
    {
        // A null database packs to a default offset rather than a table.
        if (_o == null) return default(Offset<TotemDB.FbTotemDB>);
        var _totemStates = default(VectorOffset);
        if (_o.totemStates != null)
        {
            var __totemStates = new Offset<TotemState.FbTotemState>[_o.totemStates.Count];
            // Each state is packed before the vector and the table are started, because
            // FlatBuffers needs nested objects built before the table that refers to them.
            for (var _j = 0; _j < __totemStates.Length; ++_j) { __totemStates[_j] = TotemState.FbTotemState.Pack(builder, _o.totemStates[_j], context); }
            _totemStates = CreateTotemStatesVector(builder, context, __totemStates);
        }
    
        // When totemStates is null, _totemStates stays default and the table is written without
        // the vector field.
        return CreateFbTotemDB(builder,
            context,
            _totemStates);
    }
    }

}
}

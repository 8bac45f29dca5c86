/*
 * Holds one owner's ability state: the abilities in use, a selected handle, the data id of the
 * ability being executed, and the data ids drafted during a run. Almost every per-ability method
 * goes through FindAbilityInUseState. That method searches the list by handle and asserts when
 * nothing matches, unless the caller passes false. The method then reads or writes the matching
 * AbilityInUseState, or falls back to a neutral value such as 0, -1, empty or Invalid. CopyTo and
 * GetVerifyHash cover the same five fields, so a copy hashes the same as its source.
 * FbAbilityContext reads and writes these fields as a FlatBuffers table, and IReadonly exposes
 * only the query methods.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.WorldHandle;
using FlatBuffers;

namespace LansaLix.Ares
{
public class AbilityContext : IVerifyHash, ICopyTo<AbilityContext>, AbilityContext.IReadonly
{
	/// <summary>
	/// Starts as InvalidEntity until SetOwnerEntityHandle is called; nothing in this class checks
	/// it before use.
	/// </summary>
	private EntityHandle ownerEntHandle;
	/// <summary>
	/// Looked up by handle through a linear scan, so order matters only for which entry wins when
	/// two share a handle: the first one does.
	/// </summary>
	private List<AbilityInUseState> abilitiesInUse;
	private Handle<AbilityInUse> selectedAbilityInUse;
	/// <summary>
	/// Empty string means nothing is executing; the constructor and ClearAbilityBeingExecuted set
	/// it that way, but UnPackTo can leave it null when the buffer lacks the field.
	/// </summary>
	private string abilityBeingExecuted;
	/// <summary>
	/// Duplicates are allowed; AddAbilityDraftedInRun appends without checking.
	/// </summary>
	private List<string> abilitiesDraftedInRun;

	public AbilityContext()
	{
		ownerEntHandle = EntityHandle.InvalidEntity;
		abilitiesInUse = new List<AbilityInUseState>();
		selectedAbilityInUse = Handle<AbilityInUse>.Invalid;
		abilityBeingExecuted = string.Empty;
		abilitiesDraftedInRun = new List<string>();
	}

	/// <summary>
	/// Overwrites every field of copyTo and returns it, so callers can reuse an existing instance
	/// instead of allocating.
	/// </summary>
	public AbilityContext CopyTo(AbilityContext copyTo)
	{
		copyTo.ownerEntHandle = ownerEntHandle;
		abilitiesInUse.CopyTo(copyTo.abilitiesInUse);
		copyTo.selectedAbilityInUse = selectedAbilityInUse;
		copyTo.abilityBeingExecuted = abilityBeingExecuted;
		abilitiesDraftedInRun.ShallowCopyTo(copyTo.abilitiesDraftedInRun);

		return copyTo;
	}

	/// <summary>
	/// Feeds the same five fields as CopyTo into the shared hash accumulator, in a fixed order;
	/// reordering these calls changes the result for identical state, so copies could no longer be
	/// compared with older hashes.
	/// </summary>
	public int GetVerifyHash(VerifyHash hash)
	{
		hash.Advance(ownerEntHandle);
		hash.AdvanceList(abilitiesInUse);
		hash.Advance(selectedAbilityInUse);
		hash.Advance(abilityBeingExecuted);
		hash.AdvanceList(abilitiesDraftedInRun);
		// The returned value is the accumulator after all five fields, which lets a caller chain
		// this into a larger hash.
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

	public void AddAbilityInUseState(AbilityInUseState abilityInUseState)
	{
		abilitiesInUse.Add(abilityInUseState);
	}

	/// <summary>
	/// Returns false both when the handle is unknown (after the assertion fires) and when
	/// List.Remove finds nothing to remove. Only one entry is removed; a second entry with the same
	/// handle would stay.
	/// </summary>
	public bool TryRemoveAbilityInUseState(Handle<AbilityInUse> abilityInUseHandle)
	{
		bool result = false;
		AbilityInUseState abilityInUseState = FindAbilityInUseState(abilityInUseHandle);
		if (abilityInUseState != null)
		{
			result = abilitiesInUse.Remove(abilityInUseState);
		}

		return result;
	}

	/// <summary>
	/// Pass expectedToFind as false to probe for a handle without triggering the assertion.
	/// </summary>
	public bool HasAbilityInUse(Handle<AbilityInUse> abilityInUseHandle, bool expectedToFind = true)
	{
		return FindAbilityInUseState(abilityInUseHandle, expectedToFind) != null;
	}

	/// <summary>
	/// Iterates by index rather than with foreach, so adding or removing entries while a caller
	/// enumerates does not throw; it can make the loop skip or repeat an entry instead.
	/// </summary>
	public IEnumerable<AbilityInUseState> GetAbilitiesInUseStates()
	{
		for (int i = 0; i < abilitiesInUse.Count; ++i)
		{
			yield return abilitiesInUse[i];
		}
	}

	/// <summary>
	/// Lazily maps each state to its handle; nothing is materialized, so the result reflects the
	/// list at the time it is enumerated.
	/// </summary>
	public IEnumerable<Handle<AbilityInUse>> GetAbilitiesInUse()
	{
		using (IEnumerator<AbilityInUseState> enumerator = GetAbilitiesInUseStates().GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				AbilityInUseState current = enumerator.Current;
				yield return current.GetAbilityHandle();
			}
		}
	}

	/// <summary>
	/// Returns the first entry whose handle equals the argument, or null. The assertion fires only
	/// when nothing matched and expectToFind is true, so every caller that keeps the default gets a
	/// logged assertion for an unknown handle.
	/// </summary>
	private AbilityInUseState FindAbilityInUseState(Handle<AbilityInUse> abilityInUseHandle, bool expectToFind = true)
	{
		AbilityInUseState result = null;
		for (int i = 0; i < abilitiesInUse.Count; ++i)
		{
			if (abilitiesInUse[i].GetAbilityHandle() == abilityInUseHandle)
			{
				result = abilitiesInUse[i];
				break;
			}
		}

		Log.Assert(LogGroups.Engine, result != null || !expectToFind, abilityInUseHandle.ToString(), LogOptions.None);
		return result;
	}

	/// <summary>
	/// Returns an empty string for an unknown handle, so an empty result cannot tell apart a
	/// missing ability from one whose data id is empty.
	/// </summary>
	public string GetAbilityInUseDataId(Handle<AbilityInUse> abilityInUseHandle, bool expectToFind = true)
	{
		AbilityInUseState abilityInUseState = FindAbilityInUseState(abilityInUseHandle, expectToFind);
		if (abilityInUseState == null)
		{
			return string.Empty;
		}

		return abilityInUseState.GetAbilityDataId();
	}

	/// <summary>
	/// Compares data ids with string equality and returns the first match. Unlike the handle
	/// lookups, the assertion here goes to the Gameplay log group and is raised after the scan,
	/// only when expectToFind is true.
	/// </summary>
	public Handle<AbilityInUse> FindAbilityInUseByDataId(string abilityDataId, bool expectToFind = true)
	{
		foreach (AbilityInUseState abilityInUseState in GetAbilitiesInUseStates())
		{
			if (abilityInUseState.GetAbilityDataId() == abilityDataId)
			{
				return abilityInUseState.GetAbilityHandle();
			}
		}

		Log.Assert(LogGroups.Gameplay, !expectToFind, abilityDataId, LogOptions.None);
		return Handle<AbilityInUse>.Invalid;
	}

	/// <summary>
	/// Has no assertion: an unused location index quietly yields Handle.Invalid.
	/// </summary>
	public Handle<AbilityInUse> GetAbilityInUseAtLocationIndex(int locationIndex)
	{
		foreach (AbilityInUseState abilityInUseState in GetAbilitiesInUseStates())
		{
			if (abilityInUseState.GetLocationIndex() == locationIndex)
			{
				return abilityInUseState.GetAbilityHandle();
			}
		}

		return Handle<AbilityInUse>.Invalid;
	}

	/// <summary>
	/// Returns -1 as the not-found value, and always asserts on a miss because it uses the default
	/// expectToFind.
	/// </summary>
	public int GetAbilityInUseLocationIndex(Handle<AbilityInUse> abilityInUseHandle)
	{
		AbilityInUseState abilityInUseState = FindAbilityInUseState(abilityInUseHandle);
		if (abilityInUseState == null)
		{
			return -1;
		}

		return abilityInUseState.GetLocationIndex();
	}

	public void SetSelectedAbilityInUse(Handle<AbilityInUse> abilityInUseHandle)
	{
		selectedAbilityInUse = abilityInUseHandle;
	}

	public Handle<AbilityInUse> GetSelectedAbilityInUse()
	{
		return selectedAbilityInUse;
	}

	/// <summary>
	/// Returns true once the state is found; the stacks are handed to
	/// AbilityInUseState.AddStatusEffectStacks without any check on stackCount here.
	/// </summary>
	public bool TryAddAbilityInUseStatusEffectStacks(Handle<AbilityInUse> abilityInUseHandle, Handle<StatusEffect> statusEffectInstanceHandle, int stackCount)
	{
		bool result = false;
		AbilityInUseState abilityInUseState = FindAbilityInUseState(abilityInUseHandle);
		if (abilityInUseState != null)
		{
			abilityInUseState.AddStatusEffectStacks(statusEffectInstanceHandle, stackCount);
			result = true;
		}

		return result;
	}

	/// <summary>
	/// On a miss, value is null and the result is false, so callers must check the return before
	/// reading value.
	/// </summary>
	public bool TryGetAbilityInUseStatusEffects(Handle<AbilityInUse> abilityInUseHandle, out IReadOnlyList<AbilityInUseStatusEffectState.IReadonly> value, bool expectedToFind = true)
	{
		bool result = false;
		value = null;
		AbilityInUseState abilityInUseState = FindAbilityInUseState(abilityInUseHandle, expectedToFind);
		if (abilityInUseState != null)
		{
			result = true;
			value = abilityInUseState.GetStatusEffects();
		}

		return result;
	}

	/// <summary>
	/// An unknown handle does nothing beyond the assertion in FindAbilityInUseState.
	/// </summary>
	public void SetAbilityInUseCooldownTurnCount(Handle<AbilityInUse> abilityInUseHandle, int cooldownTurnCount)
	{
		AbilityInUseState abilityInUseState = FindAbilityInUseState(abilityInUseHandle);
		if (abilityInUseState != null)
		{
			abilityInUseState.SetCooldownTurnCount(cooldownTurnCount);
		}
	}

	public int GetAbilityInUseCooldownTurnCount(Handle<AbilityInUse> abilityInUseHandle)
	{
		AbilityInUseState abilityInUseState = FindAbilityInUseState(abilityInUseHandle);
		if (abilityInUseState == null)
		{
			return 0;
		}

		return abilityInUseState.GetCooldownTurnCount();
	}

	/// <summary>
	/// Clamps at zero: a cooldown of 3 reduced by 5 becomes Math.Max(0, -2) = 0. A negative
	/// turnCountToReduce raises every cooldown instead.
	/// </summary>
	public void ReduceAllAbilityCooldowns(int turnCountToReduce)
	{
		foreach (AbilityInUseState abilityInUseState in GetAbilitiesInUseStates())
		{
			abilityInUseState.SetCooldownTurnCount(Math.Max(0, abilityInUseState.GetCooldownTurnCount() - turnCountToReduce));
		}
	}

	/// <summary>
	/// Reports both values so callers can tell how far a cooldown actually dropped; for example
	/// previous 4 reduced by 1 gives new 3 and true, while previous 1 reduced by 3 gives new 0.
	/// Both outs stay 0 and the result is false for an unknown handle.
	/// </summary>
	public bool TryReduceAbilityCooldown(Handle<AbilityInUse> abilityInUseHandle, int turnCountToReduce, out int previousTurnCount, out int newTurnCount)
	{
		bool result = false;
		previousTurnCount = 0;
		newTurnCount = 0;

		AbilityInUseState abilityInUseState = FindAbilityInUseState(abilityInUseHandle);
		if (abilityInUseState != null)
		{
			previousTurnCount = abilityInUseState.GetCooldownTurnCount();
			newTurnCount = Math.Max(0, previousTurnCount - turnCountToReduce);
			abilityInUseState.SetCooldownTurnCount(newTurnCount);
			result = true;
		}

		return result;
	}

	public void ResetAbilityCooldowns()
	{
		foreach (AbilityInUseState abilityInUseState in GetAbilitiesInUseStates())
		{
			abilityInUseState.SetCooldownTurnCount(0);
		}
	}

	/// <summary>
	/// Null-conditional call: an unknown handle is a no-op after the assertion.
	/// </summary>
	public void SetManaCostAdjustment(Handle<AbilityInUse> abilityInUseHandle, int adjustmentAmount)
	{
		AbilityInUseState abilityInUseState = FindAbilityInUseState(abilityInUseHandle);
		abilityInUseState?.SetManaCostAdjustment(adjustmentAmount);
	}

	/// <summary>
	/// Returns 0 for an unknown handle, the same value as an ability with no adjustment.
	/// </summary>
	public int GetManaCostAdjustment(Handle<AbilityInUse> abilityInUseHandle)
	{
		AbilityInUseState abilityInUseState = FindAbilityInUseState(abilityInUseHandle);
		if (abilityInUseState == null)
		{
			return 0;
		}

		return abilityInUseState.GetManaCostAdjustment();
	}

	public void ClearManaCostAdjustment(Handle<AbilityInUse> abilityInUseHandle)
	{
		AbilityInUseState abilityInUseState = FindAbilityInUseState(abilityInUseHandle);
		abilityInUseState?.ClearManaCostAdjustment();
	}

	public void ClearAllManaCostAdjustments()
	{
		foreach (AbilityInUseState abilityInUseState in GetAbilitiesInUseStates())
		{
			abilityInUseState.ClearManaCostAdjustment();
		}
	}

	/// <summary>
	/// Stores a data id, not a handle, so it is not tied to any entry in abilitiesInUse.
	/// </summary>
	public void SetAbilityBeingExecuted(string abilityDataId)
	{
		abilityBeingExecuted = abilityDataId;
	}

	public void ClearAbilityBeingExecuted()
	{
		abilityBeingExecuted = string.Empty;
	}

	public string GetAbilityBeingExecuted()
	{
		return abilityBeingExecuted;
	}

	public void RegisterUpgrade(Handle<AbilityInUse> abilityInUseHandle, string upgradeGuid, RarityType rarity)
	{
		AbilityInUseState abilityInUseState = FindAbilityInUseState(abilityInUseHandle);
		abilityInUseState?.RegisterUpgrade(upgradeGuid, rarity);
	}

	public int GetNumUpgrades(Handle<AbilityInUse> abilityInUseHandle)
	{
		AbilityInUseState abilityInUseState = FindAbilityInUseState(abilityInUseHandle);
		if (abilityInUseState == null)
		{
			return 0;
		}

		return abilityInUseState.GetNumUpgrades();
	}

	/// <summary>
	/// Returns a fresh empty list for an unknown handle, so callers never receive null from this
	/// method.
	/// </summary>
	public IReadOnlyList<AbilityUpgradeState.IReadonly> GetUpgrades(Handle<AbilityInUse> abilityInUseHandle)
	{
		AbilityInUseState abilityInUseState = FindAbilityInUseState(abilityInUseHandle);
		if (abilityInUseState == null)
		{
			return new List<AbilityUpgradeState.IReadonly>();
		}

		return abilityInUseState.GetUpgrades();
	}

	/// <summary>
	/// Returns the live list typed as read-only; later adds and clears show through to anyone
	/// holding the result.
	/// </summary>
	public IReadOnlyList<string> GetAbilitiesDraftedInRun()
	{
		return abilitiesDraftedInRun;
	}

	public void AddAbilityDraftedInRun(string abilityDataId)
	{
		abilitiesDraftedInRun.Add(abilityDataId);
	}

	public void ClearAbilitiesDraftedInRun()
	{
		abilitiesDraftedInRun.Clear();
	}

	/// <summary>
	/// Returns false for an unknown handle, so missing and not ascended look the same to the
	/// caller.
	/// </summary>
	public bool GetAbilityAscended(Handle<AbilityInUse> abilityInUseHandle)
	{
		return FindAbilityInUseState(abilityInUseHandle)?.GetAbilityAscended() ?? false;
	}

	public void SetAbilityAscended(Handle<AbilityInUse> abilityInUseHandle)
	{
		FindAbilityInUseState(abilityInUseHandle)?.SetAbilityAscended();
	}

	/// <summary>
	/// expectToFind has no default here, so every caller must decide whether a miss should assert.
	/// </summary>
	public bool TryGetWillCrit(Handle<AbilityInUse> abilityInUseHandle, out bool value, bool expectToFind)
	{
		bool result = false;
		value = false;

		AbilityInUseState abilityInUseState = FindAbilityInUseState(abilityInUseHandle, expectToFind);
		if (abilityInUseState != null)
		{
			result = true;
			value = abilityInUseState.GetWillCrit();
		}

		return result;
	}

	public void SetWillCrit(Handle<AbilityInUse> abilityInUseHandle, bool value, bool expectToFind)
	{
		AbilityInUseState abilityInUseState = FindAbilityInUseState(abilityInUseHandle, expectToFind);
		if (abilityInUseState != null)
		{
			abilityInUseState.SetWillCrit(value);
		}
	}

	/// <summary>
	/// Uses foreach on the list directly, unlike the other bulk methods, so changing abilitiesInUse
	/// from inside SetWillCrit would throw.
	/// </summary>
	public void ClearWillCritForAllAbilities()
	{
		foreach (AbilityInUseState abilityInUseState in abilitiesInUse)
		{
			abilityInUseState.SetWillCrit(false);
		}
	}

    /// <summary>
    /// FlatBuffers view of the five fields: a table whose vtable slots 4, 6, 8, 10 and 12 hold
    /// field ids 0 to 4 in declaration order.
    /// </summary>
    public struct FbAbilityContext : IFlatbufferObject {
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
  public static FbAbilityContext GetRootAsFbAbilityContext(ByteBuffer _bb) { return GetRootAsFbAbilityContext(_bb, new FbAbilityContext()); }
  /// <summary>
  /// A root buffer starts with a 32-bit offset to the table, which is added to the current position
  /// to find it.
  /// </summary>
  public static FbAbilityContext GetRootAsFbAbilityContext(ByteBuffer _bb, FbAbilityContext obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
  public FbAbilityContext __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Returns null when the field is absent from the buffer; the struct is read inline at the
  /// field's position rather than through an indirection.
  /// </summary>
  public EntityHandle.FbEntityHandle? OwnerEntHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
  /// <summary>
  /// Elements are table offsets, so each one is followed with __indirect; j is not range-checked
  /// against AbilitiesInUseLength.
  /// </summary>
  public AbilityInUseState.FbAbilityInUseState? AbilitiesInUse(int j) { int o = __p.__offset(6); return o != 0 ? (AbilityInUseState.FbAbilityInUseState?)(new AbilityInUseState.FbAbilityInUseState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int AbilitiesInUseLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }
  public FbHandleAbilityInUse? SelectedAbilityInUse { get { int o = __p.__offset(8); return o != 0 ? (FbHandleAbilityInUse?)(new FbHandleAbilityInUse()).__assign(o + __p.bb_pos, __p.bb) : null; } }
  /// <summary>
  /// Null, not empty, when the field is absent.
  /// </summary>
  public string AbilityBeingExecuted { get { int o = __p.__offset(10); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
  public ArraySegment<byte>? GetAbilityBeingExecutedBytes() { return __p.__vector_as_arraysegment(10); }
  public byte[] GetAbilityBeingExecutedArray() { return __p.__vector_as_array<byte>(10); }
  public string AbilitiesDraftedInRun(int j) { int o = __p.__offset(12); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
  public int AbilitiesDraftedInRunLength { get { int o = __p.__offset(12); return o != 0 ? __p.__vector_len(o) : 0; } }

  /// <summary>
  /// Strings and vectors must already be built before StartTable, because FlatBuffers forbids
  /// creating other objects while a table is open. The two handle structs are packed here instead,
  /// since structs are written inline into the open table.
  /// </summary>
  public static Offset<AbilityContext.FbAbilityContext> CreateFbAbilityContext(FlatBufferBuilder builder,
      IFlatBufferContext context,
      EntityHandle ownerEntHandle = default(EntityHandle),
      VectorOffset abilitiesInUseOffset = default(VectorOffset),
      FbHandleAbilityInUseT selectedAbilityInUse = null,
      StringOffset abilityBeingExecutedOffset = default(StringOffset),
      VectorOffset abilitiesDraftedInRunOffset = default(VectorOffset)) {
    // Five matches the number of field ids added below; the order of the Add calls does not change
    // field ids, because each Add names its slot.
    builder.StartTable(5);
    FbAbilityContext.AddAbilitiesDraftedInRun(builder, abilitiesDraftedInRunOffset);
    FbAbilityContext.AddAbilityBeingExecuted(builder, abilityBeingExecutedOffset);
    FbAbilityContext.AddSelectedAbilityInUse(builder, FbHandleAbilityInUse.Pack(builder, selectedAbilityInUse, context));
    FbAbilityContext.AddAbilitiesInUse(builder, abilitiesInUseOffset);
    FbAbilityContext.AddOwnerEntHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, ownerEntHandle, context));
    return FbAbilityContext.EndFbAbilityContext(builder);
  }

  public static void StartFbAbilityContext(FlatBufferBuilder builder) { builder.StartTable(5); }
  public static void AddOwnerEntHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> ownerEntHandleOffset) { builder.AddStruct(0, ownerEntHandleOffset.Value, 0); }
  public static void AddAbilitiesInUse(FlatBufferBuilder builder, VectorOffset abilitiesInUseOffset) { builder.AddOffset(1, abilitiesInUseOffset.Value, 0); }
  /// <summary>
  /// Writes offsets from last to first because the builder grows the buffer backwards, which leaves
  /// element 0 first when read.
  /// </summary>
  public static VectorOffset CreateAbilitiesInUseVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<AbilityInUseState.FbAbilityInUseState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  /// <summary>
  /// Copies the array as one block with no reversal, so data must already be in the order the
  /// builder expects.
  /// </summary>
  public static VectorOffset CreateAbilitiesInUseVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<AbilityInUseState.FbAbilityInUseState>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
  public static void StartAbilitiesInUseVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddSelectedAbilityInUse(FlatBufferBuilder builder, Offset<FbHandleAbilityInUse> selectedAbilityInUseOffset) { builder.AddStruct(2, selectedAbilityInUseOffset.Value, 0); }
  public static void AddAbilityBeingExecuted(FlatBufferBuilder builder, StringOffset abilityBeingExecutedOffset) { builder.AddOffset(3, abilityBeingExecutedOffset.Value, 0); }
  public static void AddAbilitiesDraftedInRun(FlatBufferBuilder builder, VectorOffset abilitiesDraftedInRunOffset) { builder.AddOffset(4, abilitiesDraftedInRunOffset.Value, 0); }
  public static VectorOffset CreateAbilitiesDraftedInRunVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static VectorOffset CreateAbilitiesDraftedInRunVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
  public static void StartAbilitiesDraftedInRunVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<AbilityContext.FbAbilityContext> EndFbAbilityContext(FlatBufferBuilder builder) {
    int o = builder.EndTable();
    return new Offset<AbilityContext.FbAbilityContext>(o);
  }

  public AbilityContext UnPack() {
    var _o = new AbilityContext();
    return this.UnPackTo(_o);
  }
  /// <summary>
  /// Rebuilds both lists from scratch, discarding whatever _o held. Absent fields become
  /// default(EntityHandle), an empty list, a null-based handle or a null string rather than the
  /// constructor's defaults.
  /// </summary>
  public AbilityContext UnPackTo(AbilityContext _o) {
    _o.ownerEntHandle = this.OwnerEntHandle.HasValue ? this.OwnerEntHandle.Value.UnPack() : default(EntityHandle);
    _o.abilitiesInUse = new List<AbilityInUseState>();
    for(int _j = 0; _j < this.AbilitiesInUseLength; ++_j) {
      // An element whose offset resolves to nothing is stored as null, which FindAbilityInUseState
      // would then dereference.
      _o.abilitiesInUse.Add(this.AbilitiesInUse(_j).HasValue ? this.AbilitiesInUse(_j).Value.UnPack() : null);
    }
    _o.selectedAbilityInUse = (Handle<AbilityInUse>)(this.SelectedAbilityInUse.HasValue ? this.SelectedAbilityInUse.Value.UnPack() : null);
    _o.abilityBeingExecuted = this.AbilityBeingExecuted;
    _o.abilitiesDraftedInRun = new List<string>();
    for(int _j = 0; _j < this.AbilitiesDraftedInRunLength; ++_j) {
      _o.abilitiesDraftedInRun.Add(this.AbilitiesDraftedInRun(_j));
    }
    return _o;
  }

  /// <summary>
  /// A null context packs to the default offset of 0, which a parent table treats as an absent
  /// field.
  /// </summary>
  public static Offset<AbilityContext.FbAbilityContext> Pack(FlatBufferBuilder builder, AbilityContext _o, IFlatBufferContext context) {
    if (_o == null) return default(Offset<AbilityContext.FbAbilityContext>);
    var _abilitiesInUse = default(VectorOffset);
    // Each ability state is packed before the vector that references it, following the
    // create-children-first rule of FlatBuffers.
    if (_o.abilitiesInUse != null) {
      var __abilitiesInUse = new Offset<AbilityInUseState.FbAbilityInUseState>[_o.abilitiesInUse.Count];
      for (var _j = 0; _j < __abilitiesInUse.Length; ++_j) { __abilitiesInUse[_j] = AbilityInUseState.FbAbilityInUseState.Pack(builder, _o.abilitiesInUse[_j], context); }
      _abilitiesInUse = CreateAbilitiesInUseVector(builder, context, __abilitiesInUse);
    }
    // A null string is stored as an absent field, so it reads back as null; an empty string is
    // written and reads back as empty.
    var _abilityBeingExecuted = _o.abilityBeingExecuted == null ? default(StringOffset) : builder.CreateString(_o.abilityBeingExecuted);
    var _abilitiesDraftedInRun = default(VectorOffset);
    if (_o.abilitiesDraftedInRun != null) {
      var __abilitiesDraftedInRun = new StringOffset[_o.abilitiesDraftedInRun.Count];
      for (var _j = 0; _j < __abilitiesDraftedInRun.Length; ++_j) { __abilitiesDraftedInRun[_j] = builder.CreateString(_o.abilitiesDraftedInRun[_j]); }
      _abilitiesDraftedInRun = CreateAbilitiesDraftedInRunVector(builder, context, __abilitiesDraftedInRun);
    }
    return CreateFbAbilityContext(
      builder,
      context,
      _o.ownerEntHandle,
      _abilitiesInUse,
      (FbHandleAbilityInUseT)(_o.selectedAbilityInUse),
      _abilityBeingExecuted,
      _abilitiesDraftedInRun);
  }
}

	/// <summary>
	/// Read-only view of the context: the query methods plus hashing, with none of the setters,
	/// adders or clearers.
	/// </summary>
	public interface IReadonly : IVerifyHash
	{
		EntityHandle GetOwnerEntityHandle();
		bool HasAbilityInUse(Handle<AbilityInUse> abilityInUseHandle, bool expectedToFind = true);
		IEnumerable<Handle<AbilityInUse>> GetAbilitiesInUse();
		string GetAbilityInUseDataId(Handle<AbilityInUse> abilityInUseHandle, bool expectToFind = true);
		Handle<AbilityInUse> GetAbilityInUseAtLocationIndex(int locationIndex);
		int GetAbilityInUseLocationIndex(Handle<AbilityInUse> abilityInUseHandle);
		Handle<AbilityInUse> GetSelectedAbilityInUse();
		bool TryGetAbilityInUseStatusEffects(Handle<AbilityInUse> abilityInUseHandle, out IReadOnlyList<AbilityInUseStatusEffectState.IReadonly> value, bool expectedToFind = true);
		string GetAbilityBeingExecuted();
		int GetManaCostAdjustment(Handle<AbilityInUse> abilityInUseHandle);
		int GetNumUpgrades(Handle<AbilityInUse> abilityInUseHandle);
		IReadOnlyList<AbilityUpgradeState.IReadonly> GetUpgrades(Handle<AbilityInUse> abilityInUseHandle);
		IReadOnlyList<string> GetAbilitiesDraftedInRun();
		bool GetAbilityAscended(Handle<AbilityInUse> abilityInUseHandle);
		bool TryGetWillCrit(Handle<AbilityInUse> abilityInUseHandle, out bool value, bool expectToFind);
	}
}
}

/*
 * Stores one CombatZone record per registered entity in a single list and answers each per-handle
 * query by scanning that list for the matching handle. An entity is registered first, then
 * InitCombatZone fills in its encounter data. Later reads and mutators go through
 * GetCombatZoneFromEntityHandle, which asserts on a miss unless the caller passes false. On a
 * miss, getters return a neutral value such as zero, an empty list or string.Empty instead of
 * failing. The list order feeds the verify hash and is preserved by the FlatBuffers Pack/UnPack
 * pair, while the nested IReadonly interface exposes only the query side.
 */
using System;
using System.Collections.Generic;
using FlatBuffers;
using FixedPointy;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
	public class CombatZoneDB : IWorldStateSystem, IWorldStateSystemReadonly, IVerifyHash, CombatZoneDB.IReadonly
	{
		/// <summary>
		/// The zone list is the only state, so copying it is the whole copy. Returning the target
		/// lets a caller chain the copy into an expression.
		/// </summary>
		public CombatZoneDB CopyTo(CombatZoneDB copyTo)
		{
			this.combatZones.CopyTo(copyTo.combatZones);
			return copyTo;
		}

		/// <summary>
		/// Zones are fed into the hash in list order, so two databases holding the same zones in a
		/// different order hash differently.
		/// </summary>
		public int GetVerifyHash(VerifyHash hash)
		{
			hash.AdvanceList(this.combatZones, "GetVerifyHash", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\CombatZoneDB.cs", 155);
			return hash.hash;
		}

		/// <summary>
		/// The assertion catches a double registration, but the Add is not conditional on it. If
		/// Log.Assert does not stop execution, a second entry is appended, and lookups then find
		/// only the first one.
		/// </summary>
		public void RegisterEntity(EntityHandle entHandle)
		{
			Log.Assert(LogGroups.Gameplay, !this.GetHasEntity(entHandle), "", LogOptions.None, "RegisterEntity", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\CombatZoneDB.cs", 161);
			this.combatZones.Add(new CombatZone(entHandle));
		}

		public void UnregisterEntity(EntityHandle entHandle)
		{
			// Only the first matching entry is removed.
			foreach (CombatZone combatZone in this.combatZones)
			{
				if (combatZone.GetEntityHandle() == entHandle)
				{
					this.combatZones.Remove(combatZone);
					// Leaving the loop right after Remove is required, because continuing to
					// enumerate a List after changing it throws.
					break;
				}
			}
		}

		/// <summary>
		/// Needs a prior RegisterEntity for the same handle. Otherwise the lookup asserts and the
		/// call does nothing.
		/// </summary>
		public void InitCombatZone(EntityHandle entHandle, string encounterGuid, FixedPointy.Fix triggerRadius, FixedPointy.Fix fenceRadius, int enemyValueWinCondition, IReadOnlyList<CombatEncounterEnemyWaveGenerated> enemyWaves, IReadOnlyList<StageRecordUpdate> stageRecordUpdates, IReadOnlyList<string> playerRecordUpdates, IReadOnlyList<string> playerRecordUpdatesOnLoss, List<string> interactablesToSpawnOnVictory, string lootToSpawnOnVictory, string blightDataGuid, CombatZoneRingType combatZoneRingType)
		{
			CombatZone combatZoneFromEntityHandle = this.GetCombatZoneFromEntityHandle(entHandle, true);
			if (combatZoneFromEntityHandle == null)
			{
				return;
			}
			combatZoneFromEntityHandle.Init(encounterGuid, triggerRadius, fenceRadius, enemyValueWinCondition, enemyWaves, stageRecordUpdates, playerRecordUpdates, playerRecordUpdatesOnLoss, interactablesToSpawnOnVictory, lootToSpawnOnVictory, blightDataGuid, combatZoneRingType);
		}

		public bool GetHasEntity(EntityHandle entHandle)
		{
			// Passes false so that probing for a handle that is absent does not trip the not-found
			// assertion.
			return this.GetCombatZoneFromEntityHandle(entHandle, false) != null;
		}

		public bool HasAnyCombatZones()
		{
			return this.combatZones.Count > 0;
		}

		/// <summary>
		/// Returns Fix.Zero for an unknown handle, after the lookup has asserted; GetFenceRadius
		/// below follows the same rule.
		/// </summary>
		public FixedPointy.Fix GetTriggerRadius(EntityHandle entHandle)
		{
			CombatZone combatZoneFromEntityHandle = this.GetCombatZoneFromEntityHandle(entHandle, true);
			if (combatZoneFromEntityHandle == null)
			{
				return FixedPointy.Fix.Zero;
			}
			return combatZoneFromEntityHandle.GetTriggerRadius();
		}

		public FixedPointy.Fix GetFenceRadius(EntityHandle entHandle)
		{
			CombatZone combatZoneFromEntityHandle = this.GetCombatZoneFromEntityHandle(entHandle, true);
			if (combatZoneFromEntityHandle == null)
			{
				return FixedPointy.Fix.Zero;
			}
			return combatZoneFromEntityHandle.GetFenceRadius();
		}

		/// <summary>
		/// Together with IncrNumEnemyWavesSpawned this forms a per-zone counter. A caller can
		/// compare it against GetEnemyWaves().Count to find the next wave, e.g. 2 spawned of 3
		/// waves means index 2 is next.
		/// </summary>
		public int GetNumEnemyWavesSpawned(EntityHandle combatZoneHandle)
		{
			CombatZone combatZoneFromEntityHandle = this.GetCombatZoneFromEntityHandle(combatZoneHandle, true);
			if (combatZoneFromEntityHandle == null)
			{
				return 0;
			}
			return combatZoneFromEntityHandle.GetNumEnemyWavesSpawned();
		}

		public void IncrNumEnemyWavesSpawned(EntityHandle combatZoneHandle)
		{
			CombatZone combatZoneFromEntityHandle = this.GetCombatZoneFromEntityHandle(combatZoneHandle, true);
			if (combatZoneFromEntityHandle == null)
			{
				return;
			}
			combatZoneFromEntityHandle.IncrNumEnemyWavesSpawned();
		}

		public IReadOnlyList<CombatEncounterEnemyWaveGenerated> GetEnemyWaves(EntityHandle combatZoneHandle)
		{
			CombatZone combatZoneFromEntityHandle = this.GetCombatZoneFromEntityHandle(combatZoneHandle, true);
			if (combatZoneFromEntityHandle == null)
			{
				// Array.Empty gives a shared zero-length list, so callers can iterate the result
				// without a null check.
				return Array.Empty<CombatEncounterEnemyWaveGenerated>();
			}
			return combatZoneFromEntityHandle.GetEnemyWaves();
		}

		public IReadOnlyList<StageRecordUpdate> GetStageRecordUpdates(EntityHandle entHandle)
		{
			CombatZone combatZoneFromEntityHandle = this.GetCombatZoneFromEntityHandle(entHandle, true);
			if (combatZoneFromEntityHandle == null)
			{
				return Array.Empty<StageRecordUpdate>();
			}
			return combatZoneFromEntityHandle.GetStageRecordUpdates();
		}

		public IReadOnlyList<string> GetPlayerRecordUpdates(EntityHandle entHandle)
		{
			CombatZone combatZoneFromEntityHandle = this.GetCombatZoneFromEntityHandle(entHandle, true);
			if (combatZoneFromEntityHandle == null)
			{
				return Array.Empty<string>();
			}
			return combatZoneFromEntityHandle.GetPlayerRecordUpdates();
		}

		public IReadOnlyList<string> GetPlayerRecordUpdatesOnLoss(EntityHandle entHandle)
		{
			CombatZone combatZoneFromEntityHandle = this.GetCombatZoneFromEntityHandle(entHandle, true);
			if (combatZoneFromEntityHandle == null)
			{
				return Array.Empty<string>();
			}
			return combatZoneFromEntityHandle.GetPlayerRecordUpdatesOnLoss();
		}

		internal CombatState GetCombatState(EntityHandle entHandle)
		{
			// Looked up without the assertion, so a missing zone gives null rather than a logged
			// failure.
			CombatZone combatZoneFromEntityHandle = this.GetCombatZoneFromEntityHandle(entHandle, false);
			if (combatZoneFromEntityHandle == null)
			{
				return null;
			}
			return combatZoneFromEntityHandle.GetCombatState();
		}

		public IReadOnlyList<string> GetInteractablesToSpawnOnVictory(EntityHandle entHandle)
		{
			CombatZone combatZoneFromEntityHandle = this.GetCombatZoneFromEntityHandle(entHandle, true);
			if (combatZoneFromEntityHandle == null)
			{
				return Array.Empty<string>();
			}
			return combatZoneFromEntityHandle.GetInteractablesToSpawnOnVictory();
		}

		/// <summary>
		/// Appends one GUID to the zone's victory spawn list. ClearInteractablesToSpawnOnVictory
		/// empties that list again.
		/// </summary>
		public void AddInteractableToSpawnOnVcitory(EntityHandle entHandle, string interactableGuid)
		{
			CombatZone combatZoneFromEntityHandle = this.GetCombatZoneFromEntityHandle(entHandle, true);
			if (combatZoneFromEntityHandle == null)
			{
				return;
			}
			combatZoneFromEntityHandle.AddInteractableToSpawnOnVictory(interactableGuid);
		}

		public void ClearInteractablesToSpawnOnVictory(EntityHandle entHandle)
		{
			CombatZone combatZoneFromEntityHandle = this.GetCombatZoneFromEntityHandle(entHandle, true);
			if (combatZoneFromEntityHandle == null)
			{
				return;
			}
			combatZoneFromEntityHandle.ClearInteractablesToSpawnOnVictory();
		}

		public string GetLootToSpawnOnVictory(EntityHandle entHandle)
		{
			CombatZone combatZoneFromEntityHandle = this.GetCombatZoneFromEntityHandle(entHandle, true);
			if (combatZoneFromEntityHandle == null)
			{
				return string.Empty;
			}
			return combatZoneFromEntityHandle.GetLootToSpawnOnVictory();
		}

		public string GetEncounterGuid(EntityHandle entHandle)
		{
			CombatZone combatZoneFromEntityHandle = this.GetCombatZoneFromEntityHandle(entHandle, true);
			if (combatZoneFromEntityHandle == null)
			{
				return string.Empty;
			}
			return combatZoneFromEntityHandle.GetEncounterGuid();
		}

		public string GetBlightDataGuid(EntityHandle entHandle)
		{
			CombatZone combatZoneFromEntityHandle = this.GetCombatZoneFromEntityHandle(entHandle, true);
			if (combatZoneFromEntityHandle == null)
			{
				return string.Empty;
			}
			return combatZoneFromEntityHandle.GetBlightDataGuid();
		}

		/// <summary>
		/// Returns the first zone in list order whose current turn phase reports combat as active.
		/// With no zones, or none active, it returns EntityHandle.InvalidEntity.
		/// </summary>
		public EntityHandle GetFirstActiveCombatZone()
		{
			foreach (CombatZone combatZone in this.combatZones)
			{
				if (combatZone.GetCombatStateRo().GetTurnPhaseStateMachineRo().GetCurrentTurnPhase().IsCombatActive())
				{
					return combatZone.GetEntityHandle();
				}
			}
			return EntityHandle.InvalidEntity;
		}

		/// <summary>
		/// Linear search, so each per-handle call costs O(n) in the number of zones. When several
		/// entries share a handle, the earliest registered one wins.
		/// </summary>
		private CombatZone GetCombatZoneFromEntityHandle(EntityHandle entHandle, bool expectFound = true)
		{
			foreach (CombatZone combatZone in this.combatZones)
			{
				if (combatZone.GetEntityHandle() == entHandle)
				{
					return combatZone;
				}
			}
			// Reached only on a miss. With expectFound true the assertion fails and logs the
			// handle; with false it passes silently.
			Log.Assert(LogGroups.Engine, !expectFound, entHandle.ToString(), LogOptions.None, "GetCombatZoneFromEntityHandle", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\CombatZoneDB.cs", 307);
			return null;
		}

		/// <summary>
		/// Non-asserting lookup. On a miss the out value is null and the result is false; on a hit
		/// it is the zone's read-only combat state.
		/// </summary>
		public bool TryGetCombatStateRo(EntityHandle entHandle, out CombatState.IReadonly combatStateRo)
		{
			bool result = false;
			combatStateRo = null;
			CombatZone combatZoneFromEntityHandle = this.GetCombatZoneFromEntityHandle(entHandle, false);
			if (combatZoneFromEntityHandle != null)
			{
				combatStateRo = combatZoneFromEntityHandle.GetCombatStateRo();
				result = true;
			}
			return result;
		}

		public TurnPhase GetTurnPhase(EntityHandle entHandle)
		{
			CombatZone combatZoneFromEntityHandle = this.GetCombatZoneFromEntityHandle(entHandle, true);
			if (combatZoneFromEntityHandle == null)
			{
				return TurnPhase.INITIAL;
			}
			// Reads the turn phase through the mutable combat state. A missing zone yields
			// TurnPhase.INITIAL.
			return combatZoneFromEntityHandle.GetCombatState().turnPhaseStateMachine.GetCurrentTurnPhase();
		}

		/// <summary>
		/// Runs as a lazy iterator, so the list is walked only when the caller enumerates the
		/// result, not when the method is called.
		/// </summary>
		public IEnumerable<EntityHandle> GetCombatZones()
		{
			foreach (CombatZone combatZone in CoreUtilShared.IterateInReverseOrder<CombatZone, CombatZone>(this.combatZones, "GetCombatZones", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\CombatZoneDB.cs", 334))
			{
				yield return combatZone.GetEntityHandle();
			}
		}

		public IReadOnlyList<int> GetBlightEffectIndices(EntityHandle combatZoneHandle)
		{
			CombatZone combatZoneFromEntityHandle = this.GetCombatZoneFromEntityHandle(combatZoneHandle, true);
			if (combatZoneFromEntityHandle == null)
			{
				return Array.Empty<int>();
			}
			return combatZoneFromEntityHandle.GetBlightEffectIndices();
		}

		public CombatZoneRingType GetCombatZoneRingType(EntityHandle combatZoneHandle)
		{
			CombatZone combatZoneFromEntityHandle = this.GetCombatZoneFromEntityHandle(combatZoneHandle, true);
			if (combatZoneFromEntityHandle == null)
			{
				return CombatZoneRingType.Default;
			}
			return combatZoneFromEntityHandle.GetCombatZoneRingType();
		}

		public void AddBlightEffectIndex(EntityHandle combatZoneHandle, int index)
		{
			CombatZone combatZoneFromEntityHandle = this.GetCombatZoneFromEntityHandle(combatZoneHandle, true);
			if (combatZoneFromEntityHandle == null)
			{
				return;
			}
			combatZoneFromEntityHandle.AddBlightEffectIndex(index);
		}

		/// <summary>
		/// Holds the only copy of the zone records; registration order is kept and drives hashing
		/// and serialization order.
		/// </summary>
		private List<CombatZone> combatZones = new List<CombatZone>();

		/// <summary>
		/// FlatBuffers table view of the database with one field: a vector of offsets to nested
		/// FbCombatZone tables.
		/// </summary>
		public struct FbCombatZoneDB : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static CombatZoneDB.FbCombatZoneDB GetRootAsFbCombatZoneDB(ByteBuffer _bb) { return GetRootAsFbCombatZoneDB(_bb, new CombatZoneDB.FbCombatZoneDB()); }
			/// <summary>
			/// The buffer's first int at its current position is the offset to the root table, so
			/// the table starts at that value plus the position.
			/// </summary>
			public static CombatZoneDB.FbCombatZoneDB GetRootAsFbCombatZoneDB(ByteBuffer _bb, CombatZoneDB.FbCombatZoneDB obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
			public CombatZoneDB.FbCombatZoneDB __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

			/// <summary>
			/// Vtable slot 4 is field 0. Each vector element is a 4-byte offset that __indirect
			/// follows to the nested zone table. The result is null when the field is absent.
			/// </summary>
			public CombatZone.FbCombatZone? CombatZones(int j) { int o = __p.__offset(4); return o != 0 ? (CombatZone.FbCombatZone?)(new CombatZone.FbCombatZone()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
			/// <summary>
			/// An absent vector reads as length 0, so unpacking then produces an empty list.
			/// </summary>
			public int CombatZonesLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
			public static Offset<CombatZoneDB.FbCombatZoneDB> CreateFbCombatZoneDB(FlatBufferBuilder builder, IFlatBufferContext context,
			   VectorOffset combatZonesOffset = default(VectorOffset))
			{
				builder.StartTable(1);
				CombatZoneDB.FbCombatZoneDB.AddCombatZones(builder, combatZonesOffset);
				return CombatZoneDB.FbCombatZoneDB.EndFbCombatZoneDB(builder);
			}

			public static void StartFbCombatZoneDB(FlatBufferBuilder builder) { builder.StartTable(1); }
			public static void AddCombatZones(FlatBufferBuilder builder, VectorOffset combatZonesOffset) { builder.AddOffset(0, combatZonesOffset.Value, 0); }
			/// <summary>
			/// Offsets are added from last to first because the builder writes back to front. The
			/// finished vector therefore reads in the original order.
			/// </summary>
			public static VectorOffset CreateCombatZonesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<CombatZone.FbCombatZone>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			/// <summary>
			/// Copies the offset array in one call instead of the reversed per-element loop.
			/// </summary>
			public static VectorOffset CreateCombatZonesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<CombatZone.FbCombatZone>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartCombatZonesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static Offset<CombatZoneDB.FbCombatZoneDB> EndFbCombatZoneDB(FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new Offset<CombatZoneDB.FbCombatZoneDB>(o);
			}

			public CombatZoneDB UnPack()
			{
				var _o = new CombatZoneDB();
				return this.UnPackTo(_o);
			}

			public CombatZoneDB UnPackTo(CombatZoneDB _o)
			{
				// Replaces any existing list on the target, so unpacking into a reused database
				// drops its old zones.
				_o.combatZones = new List<CombatZone>();
				for (var _j = 0; _j < this.CombatZonesLength; ++_j) {
					// An element that reads as null becomes a null entry, which keeps list indices
					// aligned with vector indices.
					_o.combatZones.Add(this.CombatZones(_j).HasValue ? this.CombatZones(_j).Value.UnPack() : null);
				}
				return _o;
			}

			/// <summary>
			/// A null database packs to a default offset. Every child zone table is finished before
			/// the parent table starts, because FlatBuffers cannot build nested tables inside an
			/// open one.
			/// </summary>
			public static Offset<CombatZoneDB.FbCombatZoneDB> Pack(FlatBufferBuilder builder, CombatZoneDB _o, IFlatBufferContext context)
			{
				if (_o == null) return default(Offset<CombatZoneDB.FbCombatZoneDB>);
				VectorOffset _combatZones = default(VectorOffset);
				if (_o.combatZones != null) {
					var __combatZones = new Offset<CombatZone.FbCombatZone>[_o.combatZones.Count];
					for (var _j = 0; _j < __combatZones.Length; ++_j) { __combatZones[_j] = CombatZone.FbCombatZone.Pack(builder, _o.combatZones[_j], context); }
					_combatZones = CreateCombatZonesVector(builder, context, __combatZones);
				}
				return CreateFbCombatZoneDB(
				  builder, context,
				  _combatZones);
			}
		}

		/// <summary>
		/// Query-only view of the database. It leaves out registration, initialization and all
		/// mutators, such as wave counting and blight or interactable edits.
		/// </summary>
		public interface IReadonly
		{
			bool HasAnyCombatZones();

			IEnumerable<EntityHandle> GetCombatZones();

			bool GetHasEntity(EntityHandle entHandle);

			string GetEncounterGuid(EntityHandle entHandle);

			Fix GetFenceRadius(EntityHandle entHandle);

			Fix GetTriggerRadius(EntityHandle entHandle);

			IReadOnlyList<StageRecordUpdate> GetStageRecordUpdates(EntityHandle entHandle);

			bool TryGetCombatStateRo(EntityHandle combatZoneHandle, out CombatState.IReadonly combatStateRo);

			IReadOnlyList<string> GetInteractablesToSpawnOnVictory(EntityHandle entHandle);

			string GetLootToSpawnOnVictory(EntityHandle combatZoneHandle);

			IReadOnlyList<CombatEncounterEnemyWaveGenerated> GetEnemyWaves(EntityHandle combatZoneHandle);

			EntityHandle GetFirstActiveCombatZone();

			int GetNumEnemyWavesSpawned(EntityHandle combatZoneHandle);

			TurnPhase GetTurnPhase(EntityHandle entHandle);

			string GetBlightDataGuid(EntityHandle entHandle);

			IReadOnlyList<int> GetBlightEffectIndices(EntityHandle combatZoneHandle);

			CombatZoneRingType GetCombatZoneRingType(EntityHandle combatZoneHandle);
		}
	}
}

/*
 * Lets a player unit activate a pickup, as a command sent from the client, and converts it to and
 * from a FlatBuffers table. Client validation and Resolve both run CheckValidity, so the lookups
 * are repeated against the state present at resolution. Resolve then checks the combat turn, the
 * status-effect requirement and the mana cost. Only after every check passes does it change state:
 * it settles recent movement, charges the cost, records the position and activates the pickup,
 * with EvalStartPlayerAction and EvalEndPlayerAction around these steps. The nested struct reads
 * and writes three fields in table slots 0 to 2: the player handle, the pickup handle and the
 * command id.
 */
using FlatBuffers;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;
using System;

namespace LansaLix.Ares
{
	public partial class WorldCommandActivatePickup : WorldCommand, WorldCommandActivatePickup.IReadonly, WorldCommand.IReadonly
	{
		public new interface IReadonly : WorldCommand.IReadonly
		{
		}

		/// <summary>
		/// Both handles start invalid, and the parameterless constructor leaves them that way until
		/// UnPackTo fills them from a buffer.
		/// </summary>
		private EntityHandle playerUnitHandle = EntityHandle.InvalidEntity;
		private EntityHandle pickupHandle = EntityHandle.InvalidEntity;
		/// <summary>
		/// The constructor never sets this; it comes from SetWorldCommandId or from slot 2 of a
		/// received table.
		/// </summary>
		private WorldCommandId worldCommandId = WorldCommandId.Invalid;

		public WorldCommandActivatePickup()
		{
		}

		public WorldCommandActivatePickup(EntityHandle setPlayerUnitHandle, EntityHandle setPickupHandle)
		{
			Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setPlayerUnitHandle to be valid", LogOptions.None,
				".ctor", @"C:\jenkins\workspace\LansaLix_artemis_production\ArtemisClientUnity\Assets\Scripts\WorldEngine\WorldCommands\WorldCommandActivatePickup.cs", 20);
			Log.Assert(LogGroups.Gameplay, setPickupHandle.IsValid, "Expected setPickupHandle to be valid", LogOptions.None,
				".ctor", @"C:\jenkins\workspace\LansaLix_artemis_production\ArtemisClientUnity\Assets\Scripts\WorldEngine\WorldCommands\WorldCommandActivatePickup.cs", 21);
			playerUnitHandle = setPlayerUnitHandle;
			pickupHandle = setPickupHandle;
		}

		public override bool IsScheduled()
		{
			return true;
		}

		public override FbWorldCommandType GetFbType()
		{
			return FbWorldCommandType.FbWorldCommandActivatePickup;
		}

		public override bool CanBeSentFromClient()
		{
			return true;
		}

		/// <summary>
		/// Returns the acting unit, so the check on which client may send this command is made
		/// against the unit doing the activation.
		/// </summary>
		public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
		{
			return playerUnitHandle;
		}

		public override bool IsPredicted()
		{
			return true;
		}

		public override WorldCommandId GetWorldCommandId()
		{
			return worldCommandId;
		}

		public override void SetWorldCommandId(WorldCommandId setWorldCommandId)
		{
			worldCommandId = setWorldCommandId;
		}

		/// <summary>
		/// The PickupData that CheckValidity looks up is thrown away here; Resolve repeats the same
		/// checks and keeps the data.
		/// </summary>
		public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
		{
			return CheckValidity(worldStateRo, assetLibrary, out PickupData pickupData);
		}

		/// <summary>
		/// Each check needs the one before it: the player must be in the combat DB, the pickup must
		/// be in the pickup DB with a readable removed flag, it must not be removed, it must have a
		/// data GUID, and that GUID must resolve to PickupData. The first failure returns false.
		/// </summary>
		private bool CheckValidity(WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out PickupData pickupData)
		{
			var unitCombatDb = worldStateRo.GetUnitCombatDBRo();
			var pickupDB = worldStateRo.GetPickupDBRo();

			// Set to null first, so every early return leaves the out value null and only a full
			// pass sets it.
			pickupData = null;

			if (!unitCombatDb.GetHasEntity(playerUnitHandle))
			{
				// A missing player unit is reported through MaliciousBytesError, while the pickup
				// failures below are logged only as info or warnings.
				Log.MaliciousBytesError(
					LogType.Error,
					$"{nameof(UnitCombatDB)} does not have playerUnitHandle [DDI] {playerUnitHandle}",
					LogOptions.None, nameof(CheckValidity),
					@"C:\jenkins\workspace\LansaLix_artemis_production\ArtemisClientUnity\Assets\Scripts\WorldEngine\WorldCommands\WorldCommandActivatePickup.cs", 60);
				return false;
			}

			// The || stops early, so TryGetIsRemoved runs only for a pickup the DB holds;
			// isRemoved is reliable only when this condition is false, which is why it is tested
			// after this block.
			if (!pickupDB.GetHasEntity(pickupHandle) || !pickupDB.TryGetIsRemoved(pickupHandle, out var isRemoved))
			{
				Log.Info(LogGroups.Gameplay, $"{nameof(PickupDB)} does not have {pickupHandle}. It was already removed before the pickup was activated", LogOptions.None);
				return false;
			}

			if (isRemoved)
			{
				Log.Info(LogGroups.Gameplay, $"Pickup {pickupHandle} was already removed, and has been triggered to be removed again", LogOptions.None);
				return false;
			}

			if (!pickupDB.TryGetPickupDataGuid(pickupHandle, out string pickupDataGuid))
			{
				Log.Warning(LogGroups.Gameplay, $"Unable to find data id for pickup {pickupHandle}", LogOptions.None);
				return false;
			}

			if (!assetLibrary.TryGetData<PickupData>(pickupDataGuid, out pickupData, true))
			{
				return false;
			}

			return true;
		}

		public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			var unitCombatDB = worldState.GetUnitCombatDB();
			var unitResourceDB = worldState.GetUnitResourceDB();
			var pickupDbRo = worldState.GetPickupDBRo();
			var combatZoneDbRo = worldState.GetCombatZoneDBRo();
			var statusEffectDbRo = worldState.GetStatusEffectDBRo();
			var worldBoardDbRo = worldState.GetWorldBoardDBRo();

			// Any failure here makes the whole command change nothing; a pass supplies the
			// PickupData that the status and cost checks below need.
			if (!CheckValidity(worldState, assetLibrary, out PickupData pickupDataSo))
			{
				return;
			}

			var combatZoneEntityHandlePlayer = unitCombatDB.GetCombatZoneEntityHandle(playerUnitHandle);

			// Control gets past this block only when the zone has a combat state, the phase is
			// PlayerTurn, the player has not ended the turn, and the pickup is in the player's
			// zone; every other path logs and returns.
			if (combatZoneDbRo.TryGetCombatStateRo(combatZoneEntityHandlePlayer, out var combatState))
			{
				var turnPhase = combatState.GetTurnPhaseStateMachineRo().GetCurrentTurnPhase();
				if (turnPhase != TurnPhase.PlayerTurn)
				{
					Log.Info(LogGroups.Gameplay,
						$"Pickup activated during wrong turn phase - PickupHandle:{pickupHandle} - PlayerUnitHandle:{playerUnitHandle} - TurnPhase:{turnPhase}",
						LogOptions.None);
					return;
				}

				if (unitCombatDB.GetHasEndedTurnState(playerUnitHandle))
				{
					Log.Info(LogGroups.Gameplay,
						$"Pickup activated after player ended turn - PickupHandle:{pickupHandle} - PlayerUnitHandle:{playerUnitHandle}",
						LogOptions.None);
					return;
				}

				// A pickup with no combat zone is rejected even though the player is in one.
				if (pickupDbRo.TryGetCombatZoneHandle(pickupHandle, out var pickupCombatZoneHandle))
				{
					if (combatZoneEntityHandlePlayer != pickupCombatZoneHandle)
					{
						Log.Error(LogGroups.Gameplay,
							$"Player was not in the same combat zone as the pickup when trying to activate it - PickupHandle:{pickupHandle} - PlayerUnitHandle:{playerUnitHandle}",
							LogOptions.None,
							nameof(Resolve),
							@"C:\jenkins\workspace\LansaLix_artemis_production\ArtemisClientUnity\Assets\Scripts\WorldEngine\WorldCommands\WorldCommandActivatePickup.cs", 130);
						return;
					}
				}
				else
				{
					Log.Error(LogGroups.Gameplay,
						$"Pickup was not in combat zone when player was trying to activate it - PickupHandle:{pickupHandle} - PlayerUnitHandle:{playerUnitHandle}",
						LogOptions.None,
						nameof(Resolve),
						@"C:\jenkins\workspace\LansaLix_artemis_production\ArtemisClientUnity\Assets\Scripts\WorldEngine\WorldCommands\WorldCommandActivatePickup.cs", 136);
					return;
				}
			}
			else
			{
				Log.Error(LogGroups.Gameplay,
					$"Player was not in combat zone when trying to activate pickup - PickupHandle:{pickupHandle} - PlayerUnitHandle:{playerUnitHandle}",
					LogOptions.None,
					nameof(Resolve),
					@"C:\jenkins\workspace\LansaLix_artemis_production\ArtemisClientUnity\Assets\Scripts\WorldEngine\WorldCommands\WorldCommandActivatePickup.cs", 142);
				return;
			}

			// The status requirement is optional: if none is set, the && stops early and the
			// player's status effects are not searched.
			if (pickupDataSo.TryGetStatusEffectRequiredToActivate(out StatusEffectData requiredStatusData) &&
				!statusEffectDbRo.TryFindStatusEffectInstanceHandle(playerUnitHandle, requiredStatusData.Guid, out Handle<StatusEffect> _, false))
			{
				Log.Info(LogGroups.Gameplay,
					$"Did not have required status effect when activating pickup for Player Unit:{playerUnitHandle} triggering pickup {pickupDataSo.DebugName} ({pickupHandle}) - required status effect: {requiredStatusData.DebugName}",
					LogOptions.None);
				return;
			}

			// The cost only has to be no greater than the current ManaPoints; for example, a cost
			// of 3 with 3 points passes, and the subtraction below leaves 0.
			var costInWillToInteract = pickupDataSo.CostInWillToInteract;
			if (costInWillToInteract > unitResourceDB.GetResourceCount(playerUnitHandle, ResourceType.ManaPoints))
			{
				Log.Info(
					LogGroups.Gameplay,
					$"Failed to spend pickup activation cost - Player Unit:{playerUnitHandle} triggering pickup {pickupDataSo.DebugName} - ({pickupHandle})",
					LogOptions.None);
				return;
			}

			// Movement since the last recorded combat position is settled before the pickup fires.
			// For example, a distance of 1.25 gives floor(12.5) = 12, so the stat drops by 12 and
			// OnMoved procs receive 12.
			var lastPosition = unitCombatDB.GetLastWorldPositionInCombat(playerUnitHandle);
			var distMoved = worldBoardDbRo.GetEntityPosition(playerUnitHandle) - lastPosition;
			// Moves shorter than 0.1 floor to 0, so the stat delta is zero and the OnMoved procs
			// below are skipped; the magnitude is never negative, so decayAmount is never below 0.
			int decayAmount = (int)FixedPointy.FixMath.Floor(distMoved.GetMagnitude() * 10);
			StatHelper.ModifyStatDelta(playerUnitHandle, "kvrYgaKv", -decayAmount, GameplayChangeContext.Movement, worldEngine,
				worldState, assetLibrary, worldStateChanges, false);
			if (decayAmount > 0)
			{
				CombatEngineHelper.ProcAllStatusEffects(playerUnitHandle, playerUnitHandle, ProcType.OnMoved, decayAmount, null, false,
					worldEngine, worldState, assetLibrary, worldStateChanges, false);
			}
			WorldEngineHelper.EvalStartPlayerAction(playerUnitHandle, worldEngine, worldState, assetLibrary, worldStateChanges);

			// A cost of zero skips the subtraction entirely.
			if (costInWillToInteract > 0)
			{
				UnitResourceDBHelper.SubtractResource(unitResourceDB, unitCombatDB, playerUnitHandle, ResourceType.ManaPoints, costInWillToInteract,
					false, GameplayChangeContext.AbilityPlayed, worldStateChanges);
			}
			
			// The position is read again after the movement and action-start steps and stored as
			// the new base, so the next settlement measures from here and does not count this
			// movement twice.
			var currentPosition = worldBoardDbRo.GetEntityPosition(playerUnitHandle);
			unitCombatDB.SetLastWorldPositionInCombat(playerUnitHandle, currentPosition);
			worldState.GetUnitCombatDB().IncrementMovementContext(playerUnitHandle);

			worldState.GetWorldBoardDB().SetEntityGoalPosition(playerUnitHandle, false, default);

			// The pickup fires from the position just recorded, before EvalEndPlayerAction closes
			// the action.
			PickupHelper.ActivatePickup(playerUnitHandle, pickupHandle, currentPosition, worldEngine, worldState, assetLibrary, worldStateChanges);
			WorldEngineHelper.EvalEndPlayerAction(playerUnitHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
		}

		public override string ToString()
		{
			// Shows both handles but not the command id.
			return $"{nameof(WorldCommandActivatePickup)}-PlayerUnitHandle:{playerUnitHandle}-PickupHandle:{pickupHandle}";
		}

		/// <summary>
		/// A read-only view over one serialized table, plus static builder methods; Pack and UnPack
		/// convert between it and the command object.
		/// </summary>
		public struct FbWorldCommandActivatePickup : IFlatbufferObject
		{
			private Table __p;

			public ByteBuffer ByteBuffer
			{
				get { return this.__p.bb; }
			}

			/// <summary>
			/// Calls the FlatBuffers 1.12.0 version marker, so this type does not build against a
			/// runtime that lacks that marker.
			/// </summary>
			public static void ValidateVersion()
			{
				FlatBufferConstants.FLATBUFFERS_1_12_0();
			}

			public static WorldCommandActivatePickup.FbWorldCommandActivatePickup GetRootAsFbWorldCommandActivatePickup(ByteBuffer _bb)
			{
				return GetRootAsFbWorldCommandActivatePickup(_bb, default(WorldCommandActivatePickup.FbWorldCommandActivatePickup));
			}

			/// <summary>
			/// The buffer begins with a 32-bit offset to the root table, counted from Position;
			/// adding Position gives the table's absolute location.
			/// </summary>
			public static WorldCommandActivatePickup.FbWorldCommandActivatePickup GetRootAsFbWorldCommandActivatePickup(ByteBuffer _bb, WorldCommandActivatePickup.FbWorldCommandActivatePickup obj)
			{
				return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb));
			}

			public void __init(int _i, ByteBuffer _bb)
			{
				this.__p = new Table(_i, _bb);
			}

			public WorldCommandActivatePickup.FbWorldCommandActivatePickup __assign(int _i, ByteBuffer _bb)
			{
				__init(_i, _bb);
				return this;
			}

			public EntityHandle.FbEntityHandle? PlayerUnitHandle
			{
				get
				{
					// __offset(4) reads table slot 0; a result of 0 means the field is absent and
					// gives null, otherwise the struct lies inline at the table position plus that
					// offset.
					int o = this.__p.__offset(4); return o == 0 ? null : (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + this.__p.bb_pos, this.__p.bb);
				}
			}

			public EntityHandle.FbEntityHandle? PickupHandle
			{
				get
				{
					// Offset 6 is slot 1, matching AddPickupHandle.
					int o = this.__p.__offset(6);
					return o == 0 ? null : (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + this.__p.bb_pos, this.__p.bb);
				}
			}

			public WorldCommandId.FbWorldCommandId? WorldCommandId
			{
				get
				{
					// Offset 8 is slot 2, matching AddWorldCommandId.
					int offset = this.__p.__offset(8);
					return offset == 0 ? null : (WorldCommandId.FbWorldCommandId?)new WorldCommandId.FbWorldCommandId().__assign(offset + this.__p.bb_pos, this.__p.bb);
				}
			}

			/// <summary>
			/// Reserves three slots; the Add calls must come between this and
			/// EndFbWorldCommandActivatePickup.
			/// </summary>
			public static void StartFbWorldCommandActivatePickup(FlatBufferBuilder builder) { builder.StartTable(3); }
			/// <summary>
			/// A struct must be written inline just before its slot is added, which is why Pack
			/// builds each handle inside the argument of its Add call.
			/// </summary>
			public static void AddPlayerUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> playerUnitHandleOffset) { builder.AddStruct(0, playerUnitHandleOffset.Value, 0); }
			public static void AddPickupHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> pickupHandleOffset) { builder.AddStruct(1, pickupHandleOffset.Value, 0); }
			public static void AddWorldCommandId(FlatBufferBuilder builder, Offset<WorldCommandId.FbWorldCommandId> worldCommandIdOffset) { builder.AddStruct(2, worldCommandIdOffset.Value, 0); }
			public static Offset<WorldCommandActivatePickup.FbWorldCommandActivatePickup> EndFbWorldCommandActivatePickup(FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new Offset<WorldCommandActivatePickup.FbWorldCommandActivatePickup>(o);
			}
			public WorldCommandActivatePickup UnPack()
			{
				var _o = new WorldCommandActivatePickup();
				return UnPackTo(_o);
			}

			public WorldCommandActivatePickup UnPackTo(WorldCommandActivatePickup _o)
			{
				// Fields missing from the buffer become default-constructed values and overwrite
				// whatever _o held.
				_o.playerUnitHandle = this.PlayerUnitHandle.HasValue ? this.PlayerUnitHandle.Value.UnPack() : new EntityHandle();
				_o.pickupHandle = this.PickupHandle.HasValue ? this.PickupHandle.Value.UnPack() : new EntityHandle();
				_o.worldCommandId = this.WorldCommandId.HasValue ? this.WorldCommandId.Value.UnPack() : new WorldCommandId();
				return _o;
			}

			public static Offset<WorldCommandActivatePickup.FbWorldCommandActivatePickup> Pack(FlatBufferBuilder builder, WorldCommandActivatePickup _o, IFlatBufferContext context)
			{
				// A null command produces the default offset and writes no table.
				if (_o == null) return default(Offset<WorldCommandActivatePickup.FbWorldCommandActivatePickup>);
				StartFbWorldCommandActivatePickup(builder);
				AddPlayerUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.playerUnitHandle, context));
				AddPickupHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.pickupHandle, context));
				AddWorldCommandId(builder, LansaLix.Ares.WorldCommandId.FbWorldCommandId.Pack(builder, _o.worldCommandId, context));
				return EndFbWorldCommandActivatePickup(builder);
			}
		}
	}
}

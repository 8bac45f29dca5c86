/*
 * Holds the whole simulated world as one RNG plus forty-two DB members, and converts it to and
 * from a FlatBuffers byte array for network messages. Writable getters and read-only getters
 * return the same member instances. CopyTo writes each member into the members another WorldState
 * already owns, and GetVerifyHash feeds every member into a VerifyHash in a fixed order.
 * GetSystems lists most members as IWorldStateSystem so they can be found by exact type.
 * Serializing packs every member into its own nested table before CreateFbWorldState writes the
 * root table, and unpacking builds a fresh WorldState in which any member missing from the buffer
 * is null.
 */
using System;
using FlatBuffers;

namespace LansaLix.Ares
{
	/// <summary>
	/// Implements the message-data contract (GetFbMessageType, SerializeToBinary), the hash
	/// contract (GetVerifyHash) and its own IReadonly view. Code that holds only IReadonly can
	/// read, hash, copy out and serialize the state, but it gets DB members typed as their
	/// IReadonly interfaces and cannot reach the RNG. Within this class, only SetRng and UnPackTo
	/// replace member references; every other method works on the existing member objects.
	/// </summary>
	public class WorldState : Networking.IFlatBufferMessageData, IVerifyHash, WorldState.IReadonly
	{
		/// <summary>
		/// Treats the whole array as a finished buffer with no size prefix, because a ByteBuffer
		/// built from an array starts at position 0, where the root offset is read. It returns a
		/// brand-new WorldState that shares no members with any existing instance. Members whose
		/// slot is absent from the buffer come back null, not as empty DBs. This pairs with
		/// SerializeToBinary, which writes exactly this layout.
		/// </summary>
		public static WorldState DeserializeFromBinary(byte[] fbBuffer)
		{
			// GetRootAsFbWorldState only creates a view over the bytes. UnPack is the step that
			// turns each nested table into a member object.
			return WorldState.FbWorldState.GetRootAsFbWorldState(new ByteBuffer(fbBuffer)).UnPack();
		}

		public byte[] SerializeToBinary(IFlatBufferContext context = null)
		{
			// 65536 is only the starting capacity of the builder's byte buffer. FlatBufferBuilder
			// grows the buffer when a larger state is packed, so this value affects how often it
			// reallocates, not how large the output may be.
			FlatBufferBuilder flatBufferBuilder = new FlatBufferBuilder(65536);
			// Pack builds every nested DB table and then the root table, and Finish writes the
			// root offset in front of them. The size-prefixed finish would put a length first, and
			// DeserializeFromBinary would then misread that length as the root offset.
			FbWorldState.FinishFbWorldStateBuffer(flatBufferBuilder, FbWorldState.Pack(flatBufferBuilder, this, context));
			// The builder fills its buffer from the back, so the finished data sits at the end of
			// DataBuffer. ToSizedArray copies only the bytes from the current position to the end,
			// so the array length equals the serialized size.
			return flatBufferBuilder.DataBuffer.ToSizedArray();
		}

		public Networking.FbMessageType GetFbMessageType()
		{
			// Identifies this payload as a world state to users of the message-data interface. It
			// is a constant and does not depend on the instance's contents.
			return Networking.FbMessageType.FbWorldState;
		}

		/// <summary>
		/// Copies by calling each member's own CopyTo with the matching member of copyTo as the
		/// target. copyTo keeps its own member objects and only their contents change, so
		/// references taken earlier from copyTo's getters stay valid. copyTo must not be null,
		/// since GetRNG is called on it. Every member of this instance must be non-null, because
		/// each line calls CopyTo on it, so a state unpacked from a buffer with an absent slot
		/// throws here. Only worldBoardDB receives options. The method returns copyTo so calls can
		/// be chained.
		/// </summary>
		public WorldState CopyTo(WorldState copyTo, WorldState.CopyOptions options = WorldState.CopyOptions.None)
		{
			// Copying a state onto itself would make every member copy onto itself, and the assert
			// reports that misuse. Whether the copies below still run after a failed assert
			// depends on Log.Assert.
			Log.Assert(LogGroups.Networking, copyTo != this, "Attempt to copy a WorldState to itself!", LogOptions.None);

			// Writes into the RNG object copyTo already owns instead of handing over this
			// reference. SetRng, by contrast, swaps the reference itself.
			this.rng.CopyTo(copyTo.GetRNG());
			this.entityDB.CopyTo(copyTo.GetEntityDB());
			this.scriptableObjectDB.CopyTo(copyTo.GetScriptableObjectDB());
			// This is the only member that receives options, so CopyOptions.DontCopyPhysics can
			// influence nothing else. Which parts are then skipped is decided by
			// WorldBoardDB.CopyTo. GetPhysics reads the physics object from the board, which is
			// why no separate physics line appears in this list.
			this.worldBoardDB.CopyTo(copyTo.GetWorldBoardDB(), options);
			this.unitCombatDB.CopyTo(copyTo.GetUnitCombatDB());
			this.statusEffectDB.CopyTo(copyTo.GetStatusEffectDB());
			this.combatZoneDB.CopyTo(copyTo.GetCombatZoneDB());
			this.inventoryDB.CopyTo(copyTo.GetInventoryDB());
			this.unitResourceDB.CopyTo(copyTo.GetUnitResourceDB());
			this.boostedXpDB.CopyTo(copyTo.GetBoostedXpDB());
			this.abilityDB.CopyTo(copyTo.GetAbilityDB());
			this.equipmentDB.CopyTo(copyTo.GetEquipmentDB());
			this.characterClassDB.CopyTo(copyTo.GetCharacterClassDB());
			this.interactableDB.CopyTo(copyTo.GetInteractableDB());
			this.aiActionCooldownDB.CopyTo(copyTo.GetAIActionCooldownDB());
			this.aiActionIntentDB.CopyTo(copyTo.GetAIActionIntentDB());
			this.healthOrbDB.CopyTo(copyTo.GetHealthOrbDB());
			this.totemDB.CopyTo(copyTo.GetTotemDB());
			this.pickupDB.CopyTo(copyTo.GetPickupDB());
			this.decorationDB.CopyTo(copyTo.GetDecorationDB());
			this.worldGenerationDB.CopyTo(copyTo.GetWorldGenerationDB());
			this.playerVotingDB.CopyTo(copyTo.GetPlayerVotingDB());
			this.lootDB.CopyTo(copyTo.GetLootDB());
			this.playerRecordDB.CopyTo(copyTo.GetPlayerRecordDB());
			this.superlativeDB.CopyTo(copyTo.GetSuperlativeDB());
			this.stageRecordDB.CopyTo(copyTo.GetStageRecordDB());
			this.plainItemDB.CopyTo(copyTo.GetPlainItemDB());
			this.questRewardLootPackDB.CopyTo(copyTo.GetQuestRewardLootPackDB());
			this.playerRecordLootPackDB.CopyTo(copyTo.GetPlayerRecordLootPackDB());
			this.itemDraftDB.CopyTo(copyTo.GetItemDraftDB());
			this.abilityDraftDB.CopyTo(copyTo.GetAbilityDraftDB());
			this.abilityAscensionDraftDB.CopyTo(copyTo.GetAbilityAscensionDraftDB());
			this.draftContextDB.CopyTo(copyTo.GetDraftContextDB());
			this.questDB.CopyTo(copyTo.GetQuestDB());
			this.friendshipDB.CopyTo(copyTo.GetFriendshipDB());
			this.seasonDB.CopyTo(copyTo.GetSeasonDB());
			this.playerPropertyDB.CopyTo(copyTo.GetPlayerPropertyDB());
			this.respawnOrbDB.CopyTo(copyTo.GetRespawnOrbDB());
			this.memoriesDB.CopyTo(copyTo.GetMemoriesDB());
			this.actionStackDB.CopyTo(copyTo.GetActionStackDB());
			this.finishActionStackDB.CopyTo(copyTo.GetFinishActionStackDB());
			this.runTrackingDB.CopyTo(copyTo.GetRunTrackingDB());
			// Adding a member to WorldState means adding a line here as well as in GetVerifyHash,
			// UnPackTo, Pack and CreateFbWorldState, and in GetSystems if it should be found by
			// type. A member left out of this list keeps its old contents in copyTo.
			this.cosmeticVaultDB.CopyTo(copyTo.GetCosmeticVaultDB());
			return copyTo;
		}

		/// <summary>
		/// Feeds the same 43 members that CopyTo copies into the caller's VerifyHash, one Advance
		/// per member, and then returns that object's hash field. The members go in field
		/// declaration order, starting with rng and ending with cosmeticVaultDB. Two states give
		/// comparable results only if both run this same sequence, so any new member must be added
		/// in the same position on every side that compares.
		/// </summary>
		public int GetVerifyHash(VerifyHash hash)
		{
			hash.Advance<RNG>(this.rng);
			hash.Advance<EntityDB>(this.entityDB);
			hash.Advance<ScriptableObjectDB>(this.scriptableObjectDB);
			hash.Advance<WorldBoardDB>(this.worldBoardDB);
			hash.Advance<UnitCombatDB>(this.unitCombatDB);
			hash.Advance<StatusEffectDB>(this.statusEffectDB);
			hash.Advance<CombatZoneDB>(this.combatZoneDB);
			hash.Advance<InventoryDB>(this.inventoryDB);
			hash.Advance<UnitResourceDB>(this.unitResourceDB);
			hash.Advance<BoostedXpDB>(this.boostedXpDB);
			hash.Advance<AbilityDB>(this.abilityDB);
			hash.Advance<EquipmentDB>(this.equipmentDB);
			hash.Advance<CharacterClassDB>(this.characterClassDB);
			hash.Advance<InteractableDB>(this.interactableDB);
			hash.Advance<AIActionCooldownDB>(this.aiActionCooldownDB);
			hash.Advance<AIActionIntentDB>(this.aiActionIntentDB);
			hash.Advance<HealthOrbDB>(this.healthOrbDB);
			hash.Advance<TotemDB>(this.totemDB);
			hash.Advance<PickupDB>(this.pickupDB);
			hash.Advance<DecorationDB>(this.decorationDB);
			hash.Advance<WorldGenerationDB>(this.worldGenerationDB);
			hash.Advance<PlayerVotingDB>(this.playerVotingDB);
			hash.Advance<LootDB>(this.lootDB);
			hash.Advance<PlayerRecordDBV2>(this.playerRecordDB);
			hash.Advance<SuperlativeDB>(this.superlativeDB);
			hash.Advance<StageRecordDB>(this.stageRecordDB);
			hash.Advance<PlainItemDB>(this.plainItemDB);
			hash.Advance<QuestRewardLootPackDB>(this.questRewardLootPackDB);
			hash.Advance<PlayerRecordLootPackDB>(this.playerRecordLootPackDB);
			hash.Advance<ItemDraftDB>(this.itemDraftDB);
			hash.Advance<AbilityDraftDB>(this.abilityDraftDB);
			hash.Advance<AbilityAscensionDraftDB>(this.abilityAscensionDraftDB);
			hash.Advance<DraftContextDB>(this.draftContextDB);
			hash.Advance<QuestDB>(this.questDB);
			hash.Advance<FriendshipDB>(this.friendshipDB);
			hash.Advance<SeasonDB>(this.seasonDB);
			hash.Advance<PlayerPropertyDB>(this.playerPropertyDB);
			hash.Advance<RespawnOrbDB>(this.respawnOrbDB);
			hash.Advance<MemoriesDB>(this.memoriesDB);
			hash.Advance<ActionStackDB>(this.actionStackDB);
			// finishActionStackDB is advanced with the ActionStackDB type argument because it is a
			// second instance of that class. It is still fed separately from actionStackDB on the
			// line above, so the two stacks contribute independently.
			hash.Advance<ActionStackDB>(this.finishActionStackDB);
			hash.Advance<RunTrackingDB>(this.runTrackingDB);
			hash.Advance<CosmeticVaultDB>(this.cosmeticVaultDB);
			return hash.hash;
		}

		/// <summary>
		/// Returns the live RNG, not a copy, so anything done through it happens to this world
		/// state. IReadonly has no counterpart for it, so read-only holders cannot reach the RNG at
		/// all.
		/// </summary>
		public RNG GetRNG()
		{
			return this.rng;
		}

		/// <summary>
		/// Like every writable getter below, this returns the field itself. A reference taken here
		/// keeps pointing at the old object after UnPackTo or SetRng replaces the field, but it
		/// does see the changes CopyTo writes into it.
		/// </summary>
		public EntityDB GetEntityDB()
		{
			return this.entityDB;
		}

		public ScriptableObjectDB GetScriptableObjectDB()
		{
			return this.scriptableObjectDB;
		}
    
		/// <summary>
		/// The board also owns the physics object that GetPhysics and GetPhysicsRo forward to.
		/// </summary>
		public WorldBoardDB GetWorldBoardDB()
		{
			return this.worldBoardDB;
		}

		public UnitCombatDB GetUnitCombatDB()
		{
			return this.unitCombatDB;
		}

		public StatusEffectDB GetStatusEffectDB()
		{
			return this.statusEffectDB;
		}

		public CombatZoneDB GetCombatZoneDB()
		{
			return this.combatZoneDB;
		}

		public InventoryDB GetInventoryDB()
		{
			return this.inventoryDB;
		}

		public UnitResourceDB GetUnitResourceDB()
		{
			return this.unitResourceDB;
		}

		public BoostedXpDB GetBoostedXpDB()
		{
			return this.boostedXpDB;
		}

		/// <summary>
		/// This member is copied, hashed and serialized like the others, but GetSystems does not
		/// yield it. GetSystem and GetSystemRo therefore return null for typeof(CosmeticVaultDB),
		/// and this getter is the way to reach it.
		/// </summary>
		public CosmeticVaultDB GetCosmeticVaultDB()
		{
			return this.cosmeticVaultDB;
		}

		public AbilityDB GetAbilityDB()
		{
			return this.abilityDB;
		}

		public EquipmentDB GetEquipmentDB()
		{
			return this.equipmentDB;
		}

		public CharacterClassDB GetCharacterClassDB()
		{
			return this.characterClassDB;
		}

		public InteractableDB GetInteractableDB()
		{
			return this.interactableDB;
		}

		public AIActionCooldownDB GetAIActionCooldownDB()
		{
			return this.aiActionCooldownDB;
		}

		public AIActionIntentDB GetAIActionIntentDB()
		{
			return this.aiActionIntentDB;
		}

		/// <summary>
		/// This is the first of the two ActionStackDB members. GetSystem returns this one when
		/// asked for typeof(ActionStackDB).
		/// </summary>
		public ActionStackDB GetActionStackDB()
		{
			return this.actionStackDB;
		}

		/// <summary>
		/// This is the second ActionStackDB, kept in its own field and in buffer slot 40.
		/// GetSystem(typeof(ActionStackDB)) stops at actionStackDB, so this accessor is the only
		/// direct way to reach this one.
		/// </summary>
		public ActionStackDB GetFinishActionStackDB()
		{
			return this.finishActionStackDB;
		}

		public HealthOrbDB GetHealthOrbDB()
		{
			return this.healthOrbDB;
		}

		public TotemDB GetTotemDB()
		{
			return this.totemDB;
		}

		public PickupDB GetPickupDB()
		{
			return this.pickupDB;
		}

		public DecorationDB GetDecorationDB()
		{
			return this.decorationDB;
		}

		public WorldGenerationDB GetWorldGenerationDB()
		{
			return this.worldGenerationDB;
		}

		public PlayerVotingDB GetPlayerVotingDB()
		{
			return this.playerVotingDB;
		}

		public LootDB GetLootDB()
		{
			return this.lootDB;
		}

		/// <summary>
		/// WorldState has no physics field of its own. This forwards to whatever worldBoardDB holds
		/// at the time of the call, so a board replaced by UnPackTo brings its own physics with it.
		/// </summary>
		public WorldStatePhysics GetPhysics()
		{
			return this.worldBoardDB.GetPhysics();
		}

		/// <summary>
		/// The field type is PlayerRecordDBV2, while the accessor, the buffer property and slot 23
		/// use the name PlayerRecordDB. All of them refer to the same member.
		/// </summary>
		public PlayerRecordDBV2 GetPlayerRecordDB()
		{
			return this.playerRecordDB;
		}

		public SuperlativeDB GetSuperlativeDB()
		{
			return this.superlativeDB;
		}

		public StageRecordDB GetStageRecordDB()
		{
			return this.stageRecordDB;
		}

		public PlainItemDB GetPlainItemDB()
		{
			return this.plainItemDB;
		}

		public QuestRewardLootPackDB GetQuestRewardLootPackDB()
		{
			return this.questRewardLootPackDB;
		}

		public PlayerRecordLootPackDB GetPlayerRecordLootPackDB()
		{
			return this.playerRecordLootPackDB;
		}

		public ItemDraftDB GetItemDraftDB()
		{
			return this.itemDraftDB;
		}

		public AbilityDraftDB GetAbilityDraftDB()
		{
			return this.abilityDraftDB;
		}

		public AbilityAscensionDraftDB GetAbilityAscensionDraftDB()
		{
			return this.abilityAscensionDraftDB;
		}

		public DraftContextDB GetDraftContextDB()
		{
			return this.draftContextDB;
		}

		public QuestDB GetQuestDB()
		{
			return this.questDB;
		}

		public FriendshipDB GetFriendshipDB()
		{
			return this.friendshipDB;
		}

		public SeasonDB GetSeasonDB()
		{
			return this.seasonDB;
		}

		public PlayerPropertyDB GetPlayerPropertyDB()
		{
			return this.playerPropertyDB;
		}

		public RespawnOrbDB GetRespawnOrbDB()
		{
			return this.respawnOrbDB;
		}

		public MemoriesDB GetMemoriesDB()
		{
			return this.memoriesDB;
		}

		public RunTrackingDB GetRunTrackingDB()
		{
			return this.runTrackingDB;
		}

		/// <summary>
		/// Each read-only getter returns the same instance as its writable getter, typed as the
		/// member's IReadonly interface. Nothing is copied, so changes made through the writable
		/// getter are visible through a reference obtained here.
		/// </summary>
		public EntityDB.IReadonly GetEntityDBRo()
		{
			return this.GetEntityDB();
		}

		public ScriptableObjectDB.IReadonly GetScriptableObjectDBRo()
		{
			return this.GetScriptableObjectDB();
		}
    
		public WorldBoardDB.IReadonly GetWorldBoardDBRo()
		{
			return this.GetWorldBoardDB();
		}

		public UnitCombatDB.IReadonly GetUnitCombatDBRo()
		{
			return this.GetUnitCombatDB();
		}

		public StatusEffectDB.IReadonly GetStatusEffectDBRo()
		{
			return this.GetStatusEffectDB();
		}

		public CombatZoneDB.IReadonly GetCombatZoneDBRo()
		{
			return this.GetCombatZoneDB();
		}

		public InventoryDB.IReadonly GetInventoryDBRo()
		{
			return this.GetInventoryDB();
		}

		public UnitResourceDB.IReadonly GetUnitResourceDBRo()
		{
			return this.GetUnitResourceDB();
		}

		public BoostedXpDB.IReadonly GetBoostedXpDBRo()
		{
			return this.GetBoostedXpDB();
		}

		public CosmeticVaultDB.IReadonly GetCosmeticVaultDBRo()
		{
			return GetCosmeticVaultDB();
		}

		public AbilityDB.IReadonly GetAbilityDBRo()
		{
			return this.GetAbilityDB();
		}

		public EquipmentDB.IReadonly GetEquipmentDBRo()
		{
			return this.GetEquipmentDB();
		}

		public CharacterClassDB.IReadonly GetCharacterClassDBRo()
		{
			return this.GetCharacterClassDB();
		}

		public InteractableDB.IReadonly GetInteractableDBRo()
		{
			return this.GetInteractableDB();
		}

		public AIActionCooldownDB.IReadonly GetAIActionCooldownDBRo()
		{
			return this.GetAIActionCooldownDB();
		}

		public AIActionIntentDB.IReadonly GetAIActionIntentDBRo()
		{
			return this.GetAIActionIntentDB();
		}

		public ActionStackDB.IReadonly GetActionStackDBRo()
		{
			return this.GetActionStackDB();
		}

		/// <summary>
		/// Returns the second action stack through the same read-only interface as the first; the
		/// two remain separate objects.
		/// </summary>
		public ActionStackDB.IReadonly GetFinishActionStackDBRo()
		{
			return this.GetFinishActionStackDB();
		}

		public HealthOrbDB.IReadonly GetHealthOrbDBRo()
		{
			return this.GetHealthOrbDB();
		}

		public TotemDB.IReadonly GetTotemDBRo()
		{
			return this.GetTotemDB();
		}

		public PickupDB.IReadonly GetPickupDBRo()
		{
			return this.GetPickupDB();
		}

		public DecorationDB.IReadonly GetDecorationDBRo()
		{
			return this.GetDecorationDB();
		}

		public WorldGenerationDB.IReadonly GetWorldGenerationDBRo()
		{
			return this.GetWorldGenerationDB();
		}

		public PlayerVotingDB.IReadonly GetPlayerVotingDBRo()
		{
			return this.GetPlayerVotingDB();
		}

		public LootDB.IReadonly GetLootDBRo()
		{
			return this.GetLootDB();
		}

		/// <summary>
		/// Asks the board for its own read-only physics view rather than converting GetPhysics, so
		/// the read-only behaviour is whatever WorldBoardDB.GetPhysicsRo defines.
		/// </summary>
		public WorldStatePhysics.IReadonly GetPhysicsRo()
		{
			return this.worldBoardDB.GetPhysicsRo();
		}

		public PlayerRecordDBV2.IReadonly GetPlayerRecordDBRo()
		{
			return this.GetPlayerRecordDB();
		}

		public SuperlativeDB.IReadonly GetSuperlativeDBRo()
		{
			return this.GetSuperlativeDB();
		}

		public StageRecordDB.IReadonly GetStageRecordDBRo()
		{
			return this.GetStageRecordDB();
		}

		public PlainItemDB.IReadonly GetPlainItemDBRo()
		{
			return this.GetPlainItemDB();
		}

		public QuestRewardLootPackDB.IReadonly GetQuestRewardLootPackDBRo()
		{
			return this.GetQuestRewardLootPackDB();
		}

		public PlayerRecordLootPackDB.IReadonly GetPlayerRecordLootPackDBRo()
		{
			return this.GetPlayerRecordLootPackDB();
		}

		public ItemDraftDB.IReadonly GetItemDraftDBRo()
		{
			return this.GetItemDraftDB();
		}

		public AbilityDraftDB.IReadonly GetAbilityDraftDBRo()
		{
			return this.GetAbilityDraftDB();
		}

		public AbilityAscensionDraftDB.IReadonly GetAbilityAscensionDraftDBRo()
		{
			return this.GetAbilityAscensionDraftDB();
		}

		public DraftContextDB.IReadonly GetDraftContextDBRo()
		{
			return this.GetDraftContextDB();
		}

		public QuestDB.IReadonly GetQuestDBRo()
		{
			return this.GetQuestDB();
		}

		public FriendshipDB.IReadonly GetFriendshipDBRo()
		{
			return this.GetFriendshipDB();
		}

		public SeasonDB.IReadonly GetSeasonDBRo()
		{
			return this.GetSeasonDB();
		}

		public PlayerPropertyDB.IReadonly GetPlayerPropertyDBRo()
		{
			return this.GetPlayerPropertyDB();
		}

		public RespawnOrbDB.IReadonly GetRespawnOrbDBRo()
		{
			return this.GetRespawnOrbDB();
		}

		public MemoriesDB.IReadonly GetMemoriesDBRo()
		{
			return this.GetMemoriesDB();
		}

		public RunTrackingDB.IReadonly GetRunTrackingDBRo()
		{
			return this.GetRunTrackingDB();
		}

		/// <summary>
		/// This is a lazy iterator: each enumeration reads the fields afresh, so members replaced
		/// by UnPackTo show up on the next pass. It yields 41 objects in a fixed order, beginning
		/// with scriptableObjectDB. rng, entityDB and cosmeticVaultDB are not among them. A null
		/// field is yielded as null, and the order decides which object GetSystem finds first when
		/// two share a type.
		/// </summary>
		public System.Collections.Generic.IEnumerable<IWorldStateSystem> GetSystems()
		{
			yield return scriptableObjectDB;
			yield return worldBoardDB;
			// The physics object is yielded as a system of its own even though WorldState has no
			// field for it. GetPhysics is called only when enumeration reaches this item, and a
			// null worldBoardDB throws at that point.
			yield return worldBoardDB.GetPhysics();
			yield return unitCombatDB;
			yield return statusEffectDB;
			yield return combatZoneDB;
			yield return inventoryDB;
			yield return unitResourceDB;
			yield return boostedXpDB;
			yield return abilityDB;
			yield return equipmentDB;
			yield return characterClassDB;
			yield return interactableDB;
			yield return aiActionCooldownDB;
			yield return aiActionIntentDB;
			yield return healthOrbDB;
			yield return totemDB;
			yield return pickupDB;
			yield return decorationDB;
			yield return worldGenerationDB;
			yield return playerVotingDB;
			yield return lootDB;
			yield return playerRecordDB;
			yield return superlativeDB;
			yield return stageRecordDB;
			yield return plainItemDB;
			yield return questRewardLootPackDB;
			yield return playerRecordLootPackDB;
			yield return itemDraftDB;
			yield return abilityDraftDB;
			yield return abilityAscensionDraftDB;
			yield return draftContextDB;
			yield return questDB;
			yield return friendshipDB;
			yield return seasonDB;
			yield return playerPropertyDB;
			yield return respawnOrbDB;
			yield return memoriesDB;
			yield return actionStackDB;
			yield return finishActionStackDB;
			yield return runTrackingDB;
		}

		/// <summary>
		/// Re-yields the objects from GetSystems converted to the read-only interface, so the
		/// order, the count and the lazy evaluation are the same. No copies are made.
		/// </summary>
		public System.Collections.Generic.IEnumerable<IWorldStateSystemReadonly> GetSystemsRo()
		{
			foreach (IWorldStateSystem system in GetSystems())
				yield return system;
		}

		/// <summary>
		/// Searches GetSystems from the start and compares runtime types with ==, so only an exact
		/// match counts. A base class or interface passed as systemType finds nothing, and an
		/// object whose runtime type derives from systemType is skipped. For example,
		/// typeof(ActionStackDB) first matches actionStackDB, the thirty-ninth item, so
		/// finishActionStackDB is never returned. A null member reached before the match throws on
		/// GetType().
		/// </summary>
		public IWorldStateSystem GetSystem(Type systemType)
		{
			// A null type can never equal a runtime type, so the search could only end in null.
			// This guard returns that result without enumerating the members.
			if (systemType == null)
				return null;
        
			foreach (IWorldStateSystem system in GetSystems())
			{
				if (system.GetType() == systemType)
					return system;
			}
			// Also reached for members that GetSystems does not yield, such as CosmeticVaultDB.
			return null;
		}

		public IWorldStateSystemReadonly GetSystemRo(Type systemType)
		{
			// Delegates to GetSystem, so it uses the same exact-type matching and returns null in
			// the same cases. The result is the live member viewed through the read-only
			// interface.
			return GetSystem(systemType);
		}

		/// <summary>
		/// Replaces the reference instead of copying into the current RNG, so the caller and this
		/// state then share one RNG object. A null setRng is accepted: CopyTo then throws on its
		/// first copy, and Pack leaves the rng slot absent.
		/// </summary>
		public void SetRng(RNG setRng)
		{
			this.rng = setRng;
		}

		/// <summary>
		/// Every new instance constructs its RNG the same way, with the argument 0. It stays that
		/// way until SetRng, CopyTo on a target, or unpacking changes it.
		/// </summary>
		private RNG rng = new RNG(0);
		/// <summary>
		/// All members are created eagerly, so a WorldState made with new has no null members. Only
		/// UnPackTo and SetRng can leave a member null. UnPack's fresh instance builds these
		/// defaults first and then overwrites each of them.
		/// </summary>
		private EntityDB entityDB = new EntityDB();
		private ScriptableObjectDB scriptableObjectDB = new ScriptableObjectDB();
		private WorldBoardDB worldBoardDB = new WorldBoardDB();
		private UnitCombatDB unitCombatDB = new UnitCombatDB();
		private StatusEffectDB statusEffectDB = new StatusEffectDB();
		private CombatZoneDB combatZoneDB = new CombatZoneDB();
		private InventoryDB inventoryDB = new InventoryDB();
		private UnitResourceDB unitResourceDB = new UnitResourceDB();
		private BoostedXpDB boostedXpDB = new BoostedXpDB();
		private AbilityDB abilityDB = new AbilityDB();
		private EquipmentDB equipmentDB = new EquipmentDB();
		private CharacterClassDB characterClassDB = new CharacterClassDB();
		private InteractableDB interactableDB = new InteractableDB();
		private AIActionCooldownDB aiActionCooldownDB = new AIActionCooldownDB();
		private AIActionIntentDB aiActionIntentDB = new AIActionIntentDB();
		private HealthOrbDB healthOrbDB = new HealthOrbDB();
		private TotemDB totemDB = new TotemDB();
		private PickupDB pickupDB = new PickupDB();
		private DecorationDB decorationDB = new DecorationDB();
		private WorldGenerationDB worldGenerationDB = new WorldGenerationDB();
		private PlayerVotingDB playerVotingDB = new PlayerVotingDB();
		private LootDB lootDB = new LootDB();
		private PlayerRecordDBV2 playerRecordDB = new PlayerRecordDBV2();
		private SuperlativeDB superlativeDB = new SuperlativeDB();
		private StageRecordDB stageRecordDB = new StageRecordDB();
		private PlainItemDB plainItemDB = new PlainItemDB();
		private QuestRewardLootPackDB questRewardLootPackDB = new QuestRewardLootPackDB();
		private PlayerRecordLootPackDB playerRecordLootPackDB = new PlayerRecordLootPackDB();
		private ItemDraftDB itemDraftDB = new ItemDraftDB();
		private AbilityDraftDB abilityDraftDB = new AbilityDraftDB();
		private AbilityAscensionDraftDB abilityAscensionDraftDB = new AbilityAscensionDraftDB();
		private DraftContextDB draftContextDB = new DraftContextDB();
		private QuestDB questDB = new QuestDB();
		private FriendshipDB friendshipDB = new FriendshipDB();
		private SeasonDB seasonDB = new SeasonDB();
		private PlayerPropertyDB playerPropertyDB = new PlayerPropertyDB();
		private RespawnOrbDB respawnOrbDB = new RespawnOrbDB();
		private MemoriesDB memoriesDB = new MemoriesDB();
		private ActionStackDB actionStackDB = new ActionStackDB();
		/// <summary>
		/// This is the same class as actionStackDB but a separate instance, with its own copy line,
		/// its own hash step and buffer slot 40. The two stacks are never merged.
		/// </summary>
		private ActionStackDB finishActionStackDB = new ActionStackDB();
		private RunTrackingDB runTrackingDB = new RunTrackingDB();
		/// <summary>
		/// Declared last among the fields and stored in the highest buffer slot, 42.
		/// </summary>
		private CosmeticVaultDB cosmeticVaultDB = new CosmeticVaultDB();

		/// <summary>
		/// A view over a FlatBuffers table inside a ByteBuffer. __p holds the table's absolute
		/// position and the buffer, and each property reads its slot on demand instead of caching
		/// it. Because it is a struct, copies of the view are cheap and all read the same bytes, so
		/// a change to the underlying buffer shows up in every view. The static members build the
		/// table through a FlatBufferBuilder, and UnPack and Pack convert between this view and
		/// WorldState objects.
		/// </summary>
		public struct FbWorldState : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			/// <summary>
			/// Calls a constant method of the FlatBuffers runtime whose name encodes the library
			/// version this code expects. Building against a runtime without that method fails to
			/// compile, which is the whole check; at run time the call does nothing.
			/// </summary>
			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbWorldState GetRootAsFbWorldState(ByteBuffer _bb) { return GetRootAsFbWorldState(_bb, new FbWorldState()); }
			/// <summary>
			/// Reads the 32-bit offset stored at the buffer's current position and adds that
			/// position to locate the root table. For example, with Position 0 and the first four
			/// bytes holding 24, the table starts at byte 24. The buffer must be finished without a
			/// size prefix, as FinishFbWorldStateBuffer produces.
			/// </summary>
			public static FbWorldState GetRootAsFbWorldState(ByteBuffer _bb, FbWorldState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
			public FbWorldState __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

			/// <summary>
			/// This is slot 0. __offset(4) reads the vtable entry at byte 4: the vtable begins with
			/// two 16-bit header fields, so slot n sits at 4 + 2n. A result of 0 means the field
			/// was never written, and the property returns null. Otherwise __indirect follows the
			/// stored relative offset to the nested RNG table, and a new view is assigned to it.
			/// Every read repeats this lookup.
			/// </summary>
			public RNG.FbRNG? Rng { 
				get {
					int o = __p.__offset(4);
					return o != 0 ? (RNG.FbRNG?)(new RNG.FbRNG()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public EntityDB.FbEntityDB? EntityDB { 
				get {
					int o = __p.__offset(6);
					return o != 0 ? (EntityDB.FbEntityDB?)(new EntityDB.FbEntityDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public ScriptableObjectDB.FbScriptableObjectDB? ScriptableObjectDB { 
				get {
					int o = __p.__offset(8);
					return o != 0 ? (ScriptableObjectDB.FbScriptableObjectDB?)(new ScriptableObjectDB.FbScriptableObjectDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public WorldBoardDB.FbWorldBoardDB? WorldBoardDB { 
				get {
					int o = __p.__offset(10);
					return o != 0 ? (WorldBoardDB.FbWorldBoardDB?)(new WorldBoardDB.FbWorldBoardDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public UnitCombatDB.FbUnitCombatDB? UnitCombatDB { 
				get {
					int o = __p.__offset(12);
					return o != 0 ? (UnitCombatDB.FbUnitCombatDB?)(new UnitCombatDB.FbUnitCombatDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public StatusEffectDB.FbStatusEffectDB? StatusEffectDB { 
				get {
					int o = __p.__offset(14);
					return o != 0 ? (StatusEffectDB.FbStatusEffectDB?)(new StatusEffectDB.FbStatusEffectDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public CombatZoneDB.FbCombatZoneDB? CombatZoneDB { 
				get {
					int o = __p.__offset(16);
					return o != 0 ? (CombatZoneDB.FbCombatZoneDB?)(new CombatZoneDB.FbCombatZoneDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public InventoryDB.FbInventoryDB? InventoryDB { 
				get {
					int o = __p.__offset(18);
					return o != 0 ? (InventoryDB.FbInventoryDB?)(new InventoryDB.FbInventoryDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public UnitResourceDB.FbUnitResourceDB? UnitResourceDB { 
				get {
					int o = __p.__offset(20);
					return o != 0 ? (UnitResourceDB.FbUnitResourceDB?)(new UnitResourceDB.FbUnitResourceDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public BoostedXpDB.FbBoostedXpDB? BoostedXpDB { 
				get {
					int o = __p.__offset(22);
					return o != 0 ? (BoostedXpDB.FbBoostedXpDB?)(new BoostedXpDB.FbBoostedXpDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public AbilityDB.FbAbilityDB? AbilityDB { 
				get {
					int o = __p.__offset(24);
					return o != 0 ? (AbilityDB.FbAbilityDB?)(new AbilityDB.FbAbilityDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public EquipmentDB.FbEquipmentDB? EquipmentDB { 
				get {
					int o = __p.__offset(26);
					return o != 0 ? (EquipmentDB.FbEquipmentDB?)(new EquipmentDB.FbEquipmentDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public CharacterClassDB.FbCharacterClassDB? CharacterClassDB { 
				get {
					int o = __p.__offset(28);
					return o != 0 ? (CharacterClassDB.FbCharacterClassDB?)(new CharacterClassDB.FbCharacterClassDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			/// <summary>
			/// Slot 13. From here the buffer layout departs from WorldState's field order, which
			/// declares interactableDB before the AI members; in the buffer, interactableDB takes
			/// slot 16, after healthOrbDB. Slot numbers, not declaration order, decide where bytes
			/// are read, so they must stay fixed for existing buffers to remain readable.
			/// </summary>
			public AIActionCooldownDB.FbAIActionCooldownDB? AiActionCooldownDB { 
				get {
					int o = __p.__offset(30);
					return o != 0 ? (AIActionCooldownDB.FbAIActionCooldownDB?)(new AIActionCooldownDB.FbAIActionCooldownDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public AIActionIntentDB.FbAIActionIntentDB? AiActionIntentDB { 
				get {
					int o = __p.__offset(32);
					return o != 0 ? (AIActionIntentDB.FbAIActionIntentDB?)(new AIActionIntentDB.FbAIActionIntentDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public HealthOrbDB.FbHealthOrbDB? HealthOrbDB { 
				get {
					int o = __p.__offset(34);
					return o != 0 ? (HealthOrbDB.FbHealthOrbDB?)(new HealthOrbDB.FbHealthOrbDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			/// <summary>
			/// Slot 16, read at vtable byte 36, which is 4 + 2 × 16.
			/// </summary>
			public InteractableDB.FbInteractableDB? InteractableDB { 
				get {
					int o = __p.__offset(36);
					return o != 0 ? (InteractableDB.FbInteractableDB?)(new InteractableDB.FbInteractableDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public PickupDB.FbPickupDB? PickupDB { 
				get {
					int o = __p.__offset(38);
					return o != 0 ? (PickupDB.FbPickupDB?)(new PickupDB.FbPickupDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public TotemDB.FbTotemDB? TotemDB { 
				get {
					int o = __p.__offset(40);
					return o != 0 ? (TotemDB.FbTotemDB?)(new TotemDB.FbTotemDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public DecorationDB.FbDecorationDB? DecorationDB { 
				get {
					int o = __p.__offset(42);
					return o != 0 ? (DecorationDB.FbDecorationDB?)(new DecorationDB.FbDecorationDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public WorldGenerationDB.FbWorldGenerationDB? WorldGenerationDB { 
				get {
					int o = __p.__offset(44);
					return o != 0 ? (WorldGenerationDB.FbWorldGenerationDB?)(new WorldGenerationDB.FbWorldGenerationDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public PlayerVotingDB.FbPlayerVotingDB? PlayerVotingDB { 
				get {
					int o = __p.__offset(46);
					return o != 0 ? (PlayerVotingDB.FbPlayerVotingDB?)(new PlayerVotingDB.FbPlayerVotingDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public LootDB.FbLootDB? LootDB { 
				get {
					int o = __p.__offset(48);
					return o != 0 ? (LootDB.FbLootDB?)(new LootDB.FbLootDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public PlayerRecordDBV2.FbPlayerRecordDBV2? PlayerRecordDB { 
				get {
					int o = __p.__offset(50);
					return o != 0 ? (PlayerRecordDBV2.FbPlayerRecordDBV2?)(new PlayerRecordDBV2.FbPlayerRecordDBV2()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public SuperlativeDB.FbSuperlativeDB? SuperlativeDB { 
				get {
					int o = __p.__offset(52);
					return o != 0 ? (SuperlativeDB.FbSuperlativeDB?)(new SuperlativeDB.FbSuperlativeDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public StageRecordDB.FbStageRecordDB? StageRecordDB { 
				get {
					int o = __p.__offset(54);
					return o != 0 ? (StageRecordDB.FbStageRecordDB?)(new StageRecordDB.FbStageRecordDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public PlainItemDB.FbPlainItemDB? PlainItemDB { 
				get {
					int o = __p.__offset(56);
					return o != 0 ? (PlainItemDB.FbPlainItemDB?)(new PlainItemDB.FbPlainItemDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public QuestRewardLootPackDB.FbQuestRewardLootPackDB? QuestRewardLootPackDB { 
				get {
					int o = __p.__offset(58);
					return o != 0 ? (QuestRewardLootPackDB.FbQuestRewardLootPackDB?)(new QuestRewardLootPackDB.FbQuestRewardLootPackDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public PlayerRecordLootPackDB.FbPlayerRecordLootPackDB? PlayerRecordLootPackDB { 
				get {
					int o = __p.__offset(60);
					return o != 0 ? (PlayerRecordLootPackDB.FbPlayerRecordLootPackDB?)(new PlayerRecordLootPackDB.FbPlayerRecordLootPackDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public ItemDraftDB.FbItemDraftDB? ItemDraftDB { 
				get {
					int o = __p.__offset(62);
					return o != 0 ? (ItemDraftDB.FbItemDraftDB?)(new ItemDraftDB.FbItemDraftDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			/// <summary>
			/// DraftContextDB takes slot 30, ahead of AbilityDraftDB in slot 31, which is the
			/// reverse of their field order. Pack, UnPackTo and the Add methods all follow this
			/// slot order.
			/// </summary>
			public DraftContextDB.FbDraftContextDB? DraftContextDB { 
				get {
					int o = __p.__offset(64);
					return o != 0 ? (DraftContextDB.FbDraftContextDB?)(new DraftContextDB.FbDraftContextDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public AbilityDraftDB.FbAbilityDraftDB? AbilityDraftDB { 
				get {
					int o = __p.__offset(66);
					return o != 0 ? (AbilityDraftDB.FbAbilityDraftDB?)(new AbilityDraftDB.FbAbilityDraftDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public AbilityAscensionDraftDB.FbAbilityAscensionDraftDB? AbilityAscensionDraftDB { 
				get {
					int o = __p.__offset(68);
					return o != 0 ? (AbilityAscensionDraftDB.FbAbilityAscensionDraftDB?)(new AbilityAscensionDraftDB.FbAbilityAscensionDraftDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public QuestDB.FbQuestDB? QuestDB { 
				get {
					int o = __p.__offset(70);
					return o != 0 ? (QuestDB.FbQuestDB?)(new QuestDB.FbQuestDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public FriendshipDB.FbFriendshipDB? FriendshipDB { 
				get {
					int o = __p.__offset(72);
					return o != 0 ? (FriendshipDB.FbFriendshipDB?)(new FriendshipDB.FbFriendshipDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public SeasonDB.FbSeasonDB? SeasonDB { 
				get {
					int o = __p.__offset(74);
					return o != 0 ? (SeasonDB.FbSeasonDB?)(new SeasonDB.FbSeasonDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public PlayerPropertyDB.FbPlayerPropertyDB? PlayerPropertyDB { 
				get {
					int o = __p.__offset(76);
					return o != 0 ? (PlayerPropertyDB.FbPlayerPropertyDB?)(new PlayerPropertyDB.FbPlayerPropertyDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public RespawnOrbDB.FbRespawnOrbDB? RespawnOrbDB { 
				get {
					int o = __p.__offset(78);
					return o != 0 ? (RespawnOrbDB.FbRespawnOrbDB?)(new RespawnOrbDB.FbRespawnOrbDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public MemoriesDB.FbMemoriesDB? MemoriesDB { 
				get {
					int o = __p.__offset(80);
					return o != 0 ? (MemoriesDB.FbMemoriesDB?)(new MemoriesDB.FbMemoriesDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			public ActionStackDB.FbActionStackDB? ActionStackDB { 
				get {
					int o = __p.__offset(82);
					return o != 0 ? (ActionStackDB.FbActionStackDB?)(new ActionStackDB.FbActionStackDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}
			/// <summary>
			/// This is the second ActionStackDB table, in slot 40. It uses the same view type as
			/// slot 39 but is stored and read independently.
			/// </summary>
			public ActionStackDB.FbActionStackDB? FinishActionStackDB { 
				get {
					int o = __p.__offset(84);
					return o != 0 ? (ActionStackDB.FbActionStackDB?)(new ActionStackDB.FbActionStackDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}

			public RunTrackingDB.FbRunTrackingDB? RunTrackingDB { 
				get {
					int o = __p.__offset(86);
					return o != 0 ? (RunTrackingDB.FbRunTrackingDB?)(new RunTrackingDB.FbRunTrackingDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}

			/// <summary>
			/// The highest slot, 42, read at vtable byte 88, which is 4 + 2 × 42. If a buffer's
			/// vtable is too short to contain this entry, __offset returns 0, this property returns
			/// null, and UnPackTo sets cosmeticVaultDB to null.
			/// </summary>
			public CosmeticVaultDB.FbCosmeticVaultDB? CosmeticVaultDB { 
				get {
					int o = __p.__offset(88);
					return o != 0 ? (CosmeticVaultDB.FbCosmeticVaultDB?)(new CosmeticVaultDB.FbCosmeticVaultDB()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
				}
			}

			/// <summary>
			/// Writes the root table from offsets that must already exist in the builder.
			/// FlatBuffers does not allow a nested table to be started while this one is open,
			/// which is why Pack creates every child first. Each parameter defaults to a zero
			/// offset, and a zero offset is skipped by the Add methods, so any member that is
			/// omitted or null leaves its slot absent.
			/// </summary>
			public static Offset<WorldState.FbWorldState> CreateFbWorldState(FlatBufferBuilder builder, IFlatBufferContext context,
				Offset<RNG.FbRNG> rngOffset = default(Offset<RNG.FbRNG>),
				Offset<EntityDB.FbEntityDB> entityDBOffset = default(Offset<EntityDB.FbEntityDB>),
				Offset<ScriptableObjectDB.FbScriptableObjectDB> scriptableObjectDBOffset = default(Offset<ScriptableObjectDB.FbScriptableObjectDB>),
				Offset<WorldBoardDB.FbWorldBoardDB> worldBoardDBOffset = default(Offset<WorldBoardDB.FbWorldBoardDB>),
				Offset<UnitCombatDB.FbUnitCombatDB> unitCombatDBOffset = default(Offset<UnitCombatDB.FbUnitCombatDB>),
				Offset<StatusEffectDB.FbStatusEffectDB> statusEffectDBOffset = default(Offset<StatusEffectDB.FbStatusEffectDB>),
				Offset<CombatZoneDB.FbCombatZoneDB> combatZoneDBOffset = default(Offset<CombatZoneDB.FbCombatZoneDB>),
				Offset<InventoryDB.FbInventoryDB> inventoryDBOffset = default(Offset<InventoryDB.FbInventoryDB>),
				Offset<UnitResourceDB.FbUnitResourceDB> unitResourceDBOffset = default(Offset<UnitResourceDB.FbUnitResourceDB>),
				Offset<BoostedXpDB.FbBoostedXpDB> boostedXpDBOffset = default(Offset<BoostedXpDB.FbBoostedXpDB>),
				Offset<AbilityDB.FbAbilityDB> abilityDBOffset = default(Offset<AbilityDB.FbAbilityDB>),
				Offset<EquipmentDB.FbEquipmentDB> equipmentDBOffset = default(Offset<EquipmentDB.FbEquipmentDB>),
				Offset<CharacterClassDB.FbCharacterClassDB> characterClassDBOffset = default(Offset<CharacterClassDB.FbCharacterClassDB>),
				Offset<AIActionCooldownDB.FbAIActionCooldownDB> aiActionCooldownDBOffset = default(Offset<AIActionCooldownDB.FbAIActionCooldownDB>),
				Offset<AIActionIntentDB.FbAIActionIntentDB> aiActionIntentDBOffset = default(Offset<AIActionIntentDB.FbAIActionIntentDB>),
				Offset<HealthOrbDB.FbHealthOrbDB> healthOrbDBOffset = default(Offset<HealthOrbDB.FbHealthOrbDB>),
				Offset<InteractableDB.FbInteractableDB> interactableDBOffset = default(Offset<InteractableDB.FbInteractableDB>),
				Offset<PickupDB.FbPickupDB> pickupDBOffset = default(Offset<PickupDB.FbPickupDB>),
				Offset<TotemDB.FbTotemDB> totemDBOffset = default(Offset<TotemDB.FbTotemDB>),
				Offset<DecorationDB.FbDecorationDB> decorationDBOffset = default(Offset<DecorationDB.FbDecorationDB>),
				Offset<WorldGenerationDB.FbWorldGenerationDB> worldGenerationDBOffset = default(Offset<WorldGenerationDB.FbWorldGenerationDB>),
				Offset<PlayerVotingDB.FbPlayerVotingDB> playerVotingDBOffset = default(Offset<PlayerVotingDB.FbPlayerVotingDB>),
				Offset<LootDB.FbLootDB> lootDBOffset = default(Offset<LootDB.FbLootDB>),
				Offset<PlayerRecordDBV2.FbPlayerRecordDBV2> playerRecordDBOffset = default(Offset<PlayerRecordDBV2.FbPlayerRecordDBV2>),
				Offset<SuperlativeDB.FbSuperlativeDB> superlativeDBOffset = default(Offset<SuperlativeDB.FbSuperlativeDB>),
				Offset<StageRecordDB.FbStageRecordDB> stageRecordDBOffset = default(Offset<StageRecordDB.FbStageRecordDB>),
				Offset<PlainItemDB.FbPlainItemDB> plainItemDBOffset = default(Offset<PlainItemDB.FbPlainItemDB>),
				Offset<QuestRewardLootPackDB.FbQuestRewardLootPackDB> questRewardLootPackDBOffset = default(Offset<QuestRewardLootPackDB.FbQuestRewardLootPackDB>),
				Offset<PlayerRecordLootPackDB.FbPlayerRecordLootPackDB> playerRecordLootPackDBOffset = default(Offset<PlayerRecordLootPackDB.FbPlayerRecordLootPackDB>),
				Offset<ItemDraftDB.FbItemDraftDB> itemDraftDBOffset = default(Offset<ItemDraftDB.FbItemDraftDB>),
				Offset<DraftContextDB.FbDraftContextDB> draftContextDBOffset = default(Offset<DraftContextDB.FbDraftContextDB>),
				Offset<AbilityDraftDB.FbAbilityDraftDB> abilityDraftDBOffset = default(Offset<AbilityDraftDB.FbAbilityDraftDB>),
				Offset<AbilityAscensionDraftDB.FbAbilityAscensionDraftDB> abilityAscensionDraftDBOffset = default(Offset<AbilityAscensionDraftDB.FbAbilityAscensionDraftDB>),
				Offset<QuestDB.FbQuestDB> questDBOffset = default(Offset<QuestDB.FbQuestDB>),
				Offset<FriendshipDB.FbFriendshipDB> friendshipDBOffset = default(Offset<FriendshipDB.FbFriendshipDB>),
				Offset<SeasonDB.FbSeasonDB> seasonDBOffset = default(Offset<SeasonDB.FbSeasonDB>),
				Offset<PlayerPropertyDB.FbPlayerPropertyDB> playerPropertyDBOffset = default(Offset<PlayerPropertyDB.FbPlayerPropertyDB>),
				Offset<RespawnOrbDB.FbRespawnOrbDB> respawnOrbDBOffset = default(Offset<RespawnOrbDB.FbRespawnOrbDB>),
				Offset<MemoriesDB.FbMemoriesDB> memoriesDBOffset = default(Offset<MemoriesDB.FbMemoriesDB>),
				Offset<ActionStackDB.FbActionStackDB> actionStackDBOffset = default(Offset<ActionStackDB.FbActionStackDB>),
				Offset<ActionStackDB.FbActionStackDB> finishActionStackDBOffset = default(Offset<ActionStackDB.FbActionStackDB>),
				Offset<RunTrackingDB.FbRunTrackingDB> runTrackingDBOffset = default(Offset<RunTrackingDB.FbRunTrackingDB>),
				Offset<CosmeticVaultDB.FbCosmeticVaultDB> cosmeticVaultDBOffset = default(Offset<CosmeticVaultDB.FbCosmeticVaultDB>)) {
				// 43 is the number of vtable slots, 0 through 42. A new slot 43 needs this count
				// raised here and in StartFbWorldState, or adding it to the table being built
				// fails.
				builder.StartTable(43);
				// Fields are added from the highest slot down to slot 0. The slot index fixed
				// inside each Add method, not the order of the calls, places a field in the
				// vtable; the call order only changes where the four-byte offsets land inside the
				// table.
				WorldState.FbWorldState.AddCosmeticVaultDB(builder, cosmeticVaultDBOffset);
				WorldState.FbWorldState.AddRunTrackingDB(builder, runTrackingDBOffset);
				WorldState.FbWorldState.AddFinishActionStackDB(builder, finishActionStackDBOffset);
				WorldState.FbWorldState.AddActionStackDB(builder, actionStackDBOffset);
				WorldState.FbWorldState.AddMemoriesDB(builder, memoriesDBOffset);
				WorldState.FbWorldState.AddRespawnOrbDB(builder, respawnOrbDBOffset);
				WorldState.FbWorldState.AddPlayerPropertyDB(builder, playerPropertyDBOffset);
				WorldState.FbWorldState.AddSeasonDB(builder, seasonDBOffset);
				WorldState.FbWorldState.AddFriendshipDB(builder, friendshipDBOffset);
				WorldState.FbWorldState.AddQuestDB(builder, questDBOffset);
				WorldState.FbWorldState.AddAbilityAscensionDraftDB(builder, abilityAscensionDraftDBOffset);
				WorldState.FbWorldState.AddAbilityDraftDB(builder, abilityDraftDBOffset);
				WorldState.FbWorldState.AddDraftContextDB(builder, draftContextDBOffset);
				WorldState.FbWorldState.AddItemDraftDB(builder, itemDraftDBOffset);
				WorldState.FbWorldState.AddPlayerRecordLootPackDB(builder, playerRecordLootPackDBOffset);
				WorldState.FbWorldState.AddQuestRewardLootPackDB(builder, questRewardLootPackDBOffset);
				WorldState.FbWorldState.AddPlainItemDB(builder, plainItemDBOffset);
				WorldState.FbWorldState.AddStageRecordDB(builder, stageRecordDBOffset);
				WorldState.FbWorldState.AddSuperlativeDB(builder, superlativeDBOffset);
				WorldState.FbWorldState.AddPlayerRecordDB(builder, playerRecordDBOffset);
				WorldState.FbWorldState.AddLootDB(builder, lootDBOffset);
				WorldState.FbWorldState.AddPlayerVotingDB(builder, playerVotingDBOffset);
				WorldState.FbWorldState.AddWorldGenerationDB(builder, worldGenerationDBOffset);
				WorldState.FbWorldState.AddDecorationDB(builder, decorationDBOffset);
				WorldState.FbWorldState.AddTotemDB(builder, totemDBOffset);
				WorldState.FbWorldState.AddPickupDB(builder, pickupDBOffset);
				WorldState.FbWorldState.AddInteractableDB(builder, interactableDBOffset);
				WorldState.FbWorldState.AddHealthOrbDB(builder, healthOrbDBOffset);
				WorldState.FbWorldState.AddAiActionIntentDB(builder, aiActionIntentDBOffset);
				WorldState.FbWorldState.AddAiActionCooldownDB(builder, aiActionCooldownDBOffset);
				WorldState.FbWorldState.AddCharacterClassDB(builder, characterClassDBOffset);
				WorldState.FbWorldState.AddEquipmentDB(builder, equipmentDBOffset);
				WorldState.FbWorldState.AddAbilityDB(builder, abilityDBOffset);
				WorldState.FbWorldState.AddBoostedXpDB(builder, boostedXpDBOffset);
				WorldState.FbWorldState.AddUnitResourceDB(builder, unitResourceDBOffset);
				WorldState.FbWorldState.AddInventoryDB(builder, inventoryDBOffset);
				WorldState.FbWorldState.AddCombatZoneDB(builder, combatZoneDBOffset);
				WorldState.FbWorldState.AddStatusEffectDB(builder, statusEffectDBOffset);
				WorldState.FbWorldState.AddUnitCombatDB(builder, unitCombatDBOffset);
				WorldState.FbWorldState.AddWorldBoardDB(builder, worldBoardDBOffset);
				WorldState.FbWorldState.AddScriptableObjectDB(builder, scriptableObjectDBOffset);
				WorldState.FbWorldState.AddEntityDB(builder, entityDBOffset);
				WorldState.FbWorldState.AddRng(builder, rngOffset);
				// EndTable writes the vtable, or reuses an identical one already in the buffer,
				// and returns the table's offset for FinishFbWorldStateBuffer or for a parent
				// table.
				return WorldState.FbWorldState.EndFbWorldState(builder);
			}

			/// <summary>
			/// Start, the Add methods and End form a manual alternative to CreateFbWorldState. Call
			/// StartFbWorldState, then any Add methods, then EndFbWorldState, with every nested
			/// table created before the start call.
			/// </summary>
			public static void StartFbWorldState(FlatBufferBuilder builder) { builder.StartTable(43); }
			/// <summary>
			/// Each Add method fixes one slot index, with RNG at 0, and passes 0 as the default. An
			/// Offset whose Value is 0 is dropped unless the builder forces defaults, which is how
			/// absent members stay absent.
			/// </summary>
			public static void AddRng(FlatBufferBuilder builder, Offset<RNG.FbRNG> rngOffset) { builder.AddOffset(0, rngOffset.Value, 0); }
			public static void AddEntityDB(FlatBufferBuilder builder, Offset<EntityDB.FbEntityDB> entityDBOffset) { builder.AddOffset(1, entityDBOffset.Value, 0); }
			public static void AddScriptableObjectDB(FlatBufferBuilder builder, Offset<ScriptableObjectDB.FbScriptableObjectDB> scriptableObjectDBOffset) { builder.AddOffset(2, scriptableObjectDBOffset.Value, 0); }
			public static void AddWorldBoardDB(FlatBufferBuilder builder, Offset<WorldBoardDB.FbWorldBoardDB> worldBoardDBOffset) { builder.AddOffset(3, worldBoardDBOffset.Value, 0); }
			public static void AddUnitCombatDB(FlatBufferBuilder builder, Offset<UnitCombatDB.FbUnitCombatDB> unitCombatDBOffset) { builder.AddOffset(4, unitCombatDBOffset.Value, 0); }
			public static void AddStatusEffectDB(FlatBufferBuilder builder, Offset<StatusEffectDB.FbStatusEffectDB> statusEffectDBOffset) { builder.AddOffset(5, statusEffectDBOffset.Value, 0); }
			public static void AddCombatZoneDB(FlatBufferBuilder builder, Offset<CombatZoneDB.FbCombatZoneDB> combatZoneDBOffset) { builder.AddOffset(6, combatZoneDBOffset.Value, 0); }
			public static void AddInventoryDB(FlatBufferBuilder builder, Offset<InventoryDB.FbInventoryDB> inventoryDBOffset) { builder.AddOffset(7, inventoryDBOffset.Value, 0); }
			public static void AddUnitResourceDB(FlatBufferBuilder builder, Offset<UnitResourceDB.FbUnitResourceDB> unitResourceDBOffset) { builder.AddOffset(8, unitResourceDBOffset.Value, 0); }
			public static void AddBoostedXpDB(FlatBufferBuilder builder, Offset<BoostedXpDB.FbBoostedXpDB> boostedXpDBOffset) { builder.AddOffset(9, boostedXpDBOffset.Value, 0); }
			public static void AddAbilityDB(FlatBufferBuilder builder, Offset<AbilityDB.FbAbilityDB> abilityDBOffset) { builder.AddOffset(10, abilityDBOffset.Value, 0); }
			public static void AddEquipmentDB(FlatBufferBuilder builder, Offset<EquipmentDB.FbEquipmentDB> equipmentDBOffset) { builder.AddOffset(11, equipmentDBOffset.Value, 0); }
			public static void AddCharacterClassDB(FlatBufferBuilder builder, Offset<CharacterClassDB.FbCharacterClassDB> characterClassDBOffset) { builder.AddOffset(12, characterClassDBOffset.Value, 0); }
			public static void AddAiActionCooldownDB(FlatBufferBuilder builder, Offset<AIActionCooldownDB.FbAIActionCooldownDB> aiActionCooldownDBOffset) { builder.AddOffset(13, aiActionCooldownDBOffset.Value, 0); }
			public static void AddAiActionIntentDB(FlatBufferBuilder builder, Offset<AIActionIntentDB.FbAIActionIntentDB> aiActionIntentDBOffset) { builder.AddOffset(14, aiActionIntentDBOffset.Value, 0); }
			public static void AddHealthOrbDB(FlatBufferBuilder builder, Offset<HealthOrbDB.FbHealthOrbDB> healthOrbDBOffset) { builder.AddOffset(15, healthOrbDBOffset.Value, 0); }
			public static void AddInteractableDB(FlatBufferBuilder builder, Offset<InteractableDB.FbInteractableDB> interactableDBOffset) { builder.AddOffset(16, interactableDBOffset.Value, 0); }
			public static void AddPickupDB(FlatBufferBuilder builder, Offset<PickupDB.FbPickupDB> pickupDBOffset) { builder.AddOffset(17, pickupDBOffset.Value, 0); }
			public static void AddTotemDB(FlatBufferBuilder builder, Offset<TotemDB.FbTotemDB> totemDBOffset) { builder.AddOffset(18, totemDBOffset.Value, 0); }
			public static void AddDecorationDB(FlatBufferBuilder builder, Offset<DecorationDB.FbDecorationDB> decorationDBOffset) { builder.AddOffset(19, decorationDBOffset.Value, 0); }
			public static void AddWorldGenerationDB(FlatBufferBuilder builder, Offset<WorldGenerationDB.FbWorldGenerationDB> worldGenerationDBOffset) { builder.AddOffset(20, worldGenerationDBOffset.Value, 0); }
			public static void AddPlayerVotingDB(FlatBufferBuilder builder, Offset<PlayerVotingDB.FbPlayerVotingDB> playerVotingDBOffset) { builder.AddOffset(21, playerVotingDBOffset.Value, 0); }
			public static void AddLootDB(FlatBufferBuilder builder, Offset<LootDB.FbLootDB> lootDBOffset) { builder.AddOffset(22, lootDBOffset.Value, 0); }
			public static void AddPlayerRecordDB(FlatBufferBuilder builder, Offset<PlayerRecordDBV2.FbPlayerRecordDBV2> playerRecordDBOffset) { builder.AddOffset(23, playerRecordDBOffset.Value, 0); }
			public static void AddSuperlativeDB(FlatBufferBuilder builder, Offset<SuperlativeDB.FbSuperlativeDB> superlativeDBOffset) { builder.AddOffset(24, superlativeDBOffset.Value, 0); }
			public static void AddStageRecordDB(FlatBufferBuilder builder, Offset<StageRecordDB.FbStageRecordDB> stageRecordDBOffset) { builder.AddOffset(25, stageRecordDBOffset.Value, 0); }
			public static void AddPlainItemDB(FlatBufferBuilder builder, Offset<PlainItemDB.FbPlainItemDB> plainItemDBOffset) { builder.AddOffset(26, plainItemDBOffset.Value, 0); }
			public static void AddQuestRewardLootPackDB(FlatBufferBuilder builder, Offset<QuestRewardLootPackDB.FbQuestRewardLootPackDB> questRewardLootPackDBOffset) { builder.AddOffset(27, questRewardLootPackDBOffset.Value, 0); }
			public static void AddPlayerRecordLootPackDB(FlatBufferBuilder builder, Offset<PlayerRecordLootPackDB.FbPlayerRecordLootPackDB> playerRecordLootPackDBOffset) { builder.AddOffset(28, playerRecordLootPackDBOffset.Value, 0); }
			public static void AddItemDraftDB(FlatBufferBuilder builder, Offset<ItemDraftDB.FbItemDraftDB> itemDraftDBOffset) { builder.AddOffset(29, itemDraftDBOffset.Value, 0); }
			public static void AddDraftContextDB(FlatBufferBuilder builder, Offset<DraftContextDB.FbDraftContextDB> draftContextDBOffset) { builder.AddOffset(30, draftContextDBOffset.Value, 0); }
			public static void AddAbilityDraftDB(FlatBufferBuilder builder, Offset<AbilityDraftDB.FbAbilityDraftDB> abilityDraftDBOffset) { builder.AddOffset(31, abilityDraftDBOffset.Value, 0); }
			public static void AddAbilityAscensionDraftDB(FlatBufferBuilder builder, Offset<AbilityAscensionDraftDB.FbAbilityAscensionDraftDB> abilityAscensionDraftDBOffset) { builder.AddOffset(32, abilityAscensionDraftDBOffset.Value, 0); }
			public static void AddQuestDB(FlatBufferBuilder builder, Offset<QuestDB.FbQuestDB> questDBOffset) { builder.AddOffset(33, questDBOffset.Value, 0); }
			public static void AddFriendshipDB(FlatBufferBuilder builder, Offset<FriendshipDB.FbFriendshipDB> friendshipDBOffset) { builder.AddOffset(34, friendshipDBOffset.Value, 0); }
			public static void AddSeasonDB(FlatBufferBuilder builder, Offset<SeasonDB.FbSeasonDB> seasonDBOffset) { builder.AddOffset(35, seasonDBOffset.Value, 0); }
			public static void AddPlayerPropertyDB(FlatBufferBuilder builder, Offset<PlayerPropertyDB.FbPlayerPropertyDB> playerPropertyDBOffset) { builder.AddOffset(36, playerPropertyDBOffset.Value, 0); }
			public static void AddRespawnOrbDB(FlatBufferBuilder builder, Offset<RespawnOrbDB.FbRespawnOrbDB> respawnOrbDBOffset) { builder.AddOffset(37, respawnOrbDBOffset.Value, 0); }
			public static void AddMemoriesDB(FlatBufferBuilder builder, Offset<MemoriesDB.FbMemoriesDB> memoriesDBOffset) { builder.AddOffset(38, memoriesDBOffset.Value, 0); }
			public static void AddActionStackDB(FlatBufferBuilder builder, Offset<ActionStackDB.FbActionStackDB> actionStackDBOffset) { builder.AddOffset(39, actionStackDBOffset.Value, 0); }
			/// <summary>
			/// Slots 39 and 40 take the same offset type, so exchanging their arguments would swap
			/// the two action stacks without any type error.
			/// </summary>
			public static void AddFinishActionStackDB(FlatBufferBuilder builder, Offset<ActionStackDB.FbActionStackDB> finishActionStackDBOffset) { builder.AddOffset(40, finishActionStackDBOffset.Value, 0); }
			public static void AddRunTrackingDB(FlatBufferBuilder builder, Offset<RunTrackingDB.FbRunTrackingDB> runTrackingDBOffset) { builder.AddOffset(41, runTrackingDBOffset.Value, 0); }
			public static void AddCosmeticVaultDB(FlatBufferBuilder builder, Offset<CosmeticVaultDB.FbCosmeticVaultDB> cosmeticVaultDBOffset) { builder.AddOffset(42, cosmeticVaultDBOffset.Value, 0); }
			public static Offset<WorldState.FbWorldState> EndFbWorldState(FlatBufferBuilder builder) {
				int o = builder.EndTable();
				return new Offset<WorldState.FbWorldState>(o);
			}

			/// <summary>
			/// Writes the root offset at the front so GetRootAsFbWorldState can find the table.
			/// This is the form SerializeToBinary and DeserializeFromBinary use.
			/// </summary>
			public static void FinishFbWorldStateBuffer(FlatBufferBuilder builder, Offset<WorldState.FbWorldState> offset) { builder.Finish(offset.Value); }
			/// <summary>
			/// Puts a four-byte length before the root offset. GetRootAsFbWorldState does not skip
			/// it, so a buffer finished this way must be read from past the prefix.
			/// </summary>
			public static void FinishSizePrefixedFbWorldStateBuffer(FlatBufferBuilder builder, Offset<WorldState.FbWorldState> offset) { builder.FinishSizePrefixed(offset.Value); }
			/// <summary>
			/// Builds a new WorldState, whose field initializers first create default members, and
			/// then lets UnPackTo replace every one of them.
			/// </summary>
			public WorldState UnPack() {
				var _o = new WorldState();
				this.UnPackTo(_o);
				return _o;
			}

			/// <summary>
			/// Assigns every member of _o from its slot. It replaces the references rather than
			/// copying into the existing objects, so references taken earlier from _o's getters
			/// keep pointing at the old members. An absent slot gives null, not the constructed
			/// default, so a state unpacked from a buffer that lacks any slot has a null member,
			/// which CopyTo throws on.
			/// </summary>
			public WorldState UnPackTo(WorldState _o) {
				_o.rng = this.Rng.HasValue ? this.Rng.Value.UnPack() : null;
				_o.entityDB = this.EntityDB.HasValue ? this.EntityDB.Value.UnPack() : null;
				_o.scriptableObjectDB = this.ScriptableObjectDB.HasValue ? this.ScriptableObjectDB.Value.UnPack() : null;
				_o.worldBoardDB = this.WorldBoardDB.HasValue ? this.WorldBoardDB.Value.UnPack() : null;
				_o.unitCombatDB = this.UnitCombatDB.HasValue ? this.UnitCombatDB.Value.UnPack() : null;
				_o.statusEffectDB = this.StatusEffectDB.HasValue ? this.StatusEffectDB.Value.UnPack() : null;
				_o.combatZoneDB = this.CombatZoneDB.HasValue ? this.CombatZoneDB.Value.UnPack() : null;
				_o.inventoryDB = this.InventoryDB.HasValue ? this.InventoryDB.Value.UnPack() : null;
				_o.unitResourceDB = this.UnitResourceDB.HasValue ? this.UnitResourceDB.Value.UnPack() : null;
				_o.boostedXpDB = this.BoostedXpDB.HasValue ? this.BoostedXpDB.Value.UnPack() : null;
				_o.abilityDB = this.AbilityDB.HasValue ? this.AbilityDB.Value.UnPack() : null;
				_o.equipmentDB = this.EquipmentDB.HasValue ? this.EquipmentDB.Value.UnPack() : null;
				_o.characterClassDB = this.CharacterClassDB.HasValue ? this.CharacterClassDB.Value.UnPack() : null;
				_o.aiActionCooldownDB = this.AiActionCooldownDB.HasValue ? this.AiActionCooldownDB.Value.UnPack() : null;
				_o.aiActionIntentDB = this.AiActionIntentDB.HasValue ? this.AiActionIntentDB.Value.UnPack() : null;
				_o.healthOrbDB = this.HealthOrbDB.HasValue ? this.HealthOrbDB.Value.UnPack() : null;
				_o.interactableDB = this.InteractableDB.HasValue ? this.InteractableDB.Value.UnPack() : null;
				_o.pickupDB = this.PickupDB.HasValue ? this.PickupDB.Value.UnPack() : null;
				_o.totemDB = this.TotemDB.HasValue ? this.TotemDB.Value.UnPack() : null;
				_o.decorationDB = this.DecorationDB.HasValue ? this.DecorationDB.Value.UnPack() : null;
				_o.worldGenerationDB = this.WorldGenerationDB.HasValue ? this.WorldGenerationDB.Value.UnPack() : null;
				_o.playerVotingDB = this.PlayerVotingDB.HasValue ? this.PlayerVotingDB.Value.UnPack() : null;
				_o.lootDB = this.LootDB.HasValue ? this.LootDB.Value.UnPack() : null;
				_o.playerRecordDB = this.PlayerRecordDB.HasValue ? this.PlayerRecordDB.Value.UnPack() : null;
				_o.superlativeDB = this.SuperlativeDB.HasValue ? this.SuperlativeDB.Value.UnPack() : null;
				_o.stageRecordDB = this.StageRecordDB.HasValue ? this.StageRecordDB.Value.UnPack() : null;
				_o.plainItemDB = this.PlainItemDB.HasValue ? this.PlainItemDB.Value.UnPack() : null;
				_o.questRewardLootPackDB = this.QuestRewardLootPackDB.HasValue ? this.QuestRewardLootPackDB.Value.UnPack() : null;
				_o.playerRecordLootPackDB = this.PlayerRecordLootPackDB.HasValue ? this.PlayerRecordLootPackDB.Value.UnPack() : null;
				_o.itemDraftDB = this.ItemDraftDB.HasValue ? this.ItemDraftDB.Value.UnPack() : null;
				_o.draftContextDB = this.DraftContextDB.HasValue ? this.DraftContextDB.Value.UnPack() : null;
				_o.abilityDraftDB = this.AbilityDraftDB.HasValue ? this.AbilityDraftDB.Value.UnPack() : null;
				_o.abilityAscensionDraftDB = this.AbilityAscensionDraftDB.HasValue ? this.AbilityAscensionDraftDB.Value.UnPack() : null;
				_o.questDB = this.QuestDB.HasValue ? this.QuestDB.Value.UnPack() : null;
				_o.friendshipDB = this.FriendshipDB.HasValue ? this.FriendshipDB.Value.UnPack() : null;
				_o.seasonDB = this.SeasonDB.HasValue ? this.SeasonDB.Value.UnPack() : null;
				_o.playerPropertyDB = this.PlayerPropertyDB.HasValue ? this.PlayerPropertyDB.Value.UnPack() : null;
				_o.respawnOrbDB = this.RespawnOrbDB.HasValue ? this.RespawnOrbDB.Value.UnPack() : null;
				_o.memoriesDB = this.MemoriesDB.HasValue ? this.MemoriesDB.Value.UnPack() : null;
				_o.actionStackDB = this.ActionStackDB.HasValue ? this.ActionStackDB.Value.UnPack() : null;
				_o.finishActionStackDB = this.FinishActionStackDB.HasValue ? this.FinishActionStackDB.Value.UnPack() : null;
				_o.runTrackingDB = this.RunTrackingDB.HasValue ? this.RunTrackingDB.Value.UnPack() : null;
				_o.cosmeticVaultDB = this.CosmeticVaultDB.HasValue ? this.CosmeticVaultDB.Value.UnPack() : null;
				return _o;
			}

			/// <summary>
			/// A null _o gives a zero offset, which a parent table treats as an absent field.
			/// Otherwise every non-null member is packed into its own table first, with context
			/// passed down to each member's Pack, and only then is the root opened by
			/// CreateFbWorldState. A null member becomes a zero offset and therefore an absent
			/// slot, which UnPackTo turns back into null.
			/// </summary>
			public static Offset<WorldState.FbWorldState> Pack(FlatBufferBuilder builder, WorldState _o, IFlatBufferContext context) {
				if (_o == null) return default(Offset<WorldState.FbWorldState>);
				// Children are serialized in field order. Because the builder writes from the
				// back, later members end up at lower addresses; reading is unaffected, since
				// every access goes through the stored offsets.
				var _rng = _o.rng != null ? RNG.FbRNG.Pack(builder, _o.rng, context) : default(Offset<RNG.FbRNG>);
				// The namespace prefix is needed in these expressions because, inside
				// FbWorldState, a simple name such as EntityDB binds to the property of that name.
				// RNG, AIActionCooldownDB, AIActionIntentDB and PlayerRecordDBV2 have no property
				// with the same name, so they resolve to the types without it.
				var _entityDB = _o.entityDB != null ? LansaLix.Ares.EntityDB.FbEntityDB.Pack(builder, _o.entityDB, context) : default(Offset<EntityDB.FbEntityDB>);
				var _scriptableObjectDB = _o.scriptableObjectDB != null ? LansaLix.Ares.ScriptableObjectDB.FbScriptableObjectDB.Pack(builder, _o.scriptableObjectDB, context) : default(Offset<ScriptableObjectDB.FbScriptableObjectDB>);
				var _worldBoardDB = _o.worldBoardDB != null ? LansaLix.Ares.WorldBoardDB.FbWorldBoardDB.Pack(builder, _o.worldBoardDB, context) : default(Offset<WorldBoardDB.FbWorldBoardDB>);
				var _unitCombatDB = _o.unitCombatDB != null ? LansaLix.Ares.UnitCombatDB.FbUnitCombatDB.Pack(builder, _o.unitCombatDB, context) : default(Offset<UnitCombatDB.FbUnitCombatDB>);
				var _statusEffectDB = _o.statusEffectDB != null ? LansaLix.Ares.StatusEffectDB.FbStatusEffectDB.Pack(builder, _o.statusEffectDB, context) : default(Offset<StatusEffectDB.FbStatusEffectDB>);
				var _combatZoneDB = _o.combatZoneDB != null ? LansaLix.Ares.CombatZoneDB.FbCombatZoneDB.Pack(builder, _o.combatZoneDB, context) : default(Offset<CombatZoneDB.FbCombatZoneDB>);
				var _inventoryDB = _o.inventoryDB != null ? LansaLix.Ares.InventoryDB.FbInventoryDB.Pack(builder, _o.inventoryDB, context) : default(Offset<InventoryDB.FbInventoryDB>);
				var _unitResourceDB = _o.unitResourceDB != null ? LansaLix.Ares.UnitResourceDB.FbUnitResourceDB.Pack(builder, _o.unitResourceDB, context) : default(Offset<UnitResourceDB.FbUnitResourceDB>);
				var _boostedXpDB = _o.boostedXpDB != null ? LansaLix.Ares.BoostedXpDB.FbBoostedXpDB.Pack(builder, _o.boostedXpDB, context) : default(Offset<BoostedXpDB.FbBoostedXpDB>);
				var _abilityDB = _o.abilityDB != null ? LansaLix.Ares.AbilityDB.FbAbilityDB.Pack(builder, _o.abilityDB, context) : default(Offset<AbilityDB.FbAbilityDB>);
				var _equipmentDB = _o.equipmentDB != null ? LansaLix.Ares.EquipmentDB.FbEquipmentDB.Pack(builder, _o.equipmentDB, context) : default(Offset<EquipmentDB.FbEquipmentDB>);
				var _characterClassDB = _o.characterClassDB != null ? LansaLix.Ares.CharacterClassDB.FbCharacterClassDB.Pack(builder, _o.characterClassDB, context) : default(Offset<CharacterClassDB.FbCharacterClassDB>);
				var _aiActionCooldownDB = _o.aiActionCooldownDB != null ? AIActionCooldownDB.FbAIActionCooldownDB.Pack(builder, _o.aiActionCooldownDB, context) : default(Offset<AIActionCooldownDB.FbAIActionCooldownDB>);
				var _aiActionIntentDB = _o.aiActionIntentDB != null ? AIActionIntentDB.FbAIActionIntentDB.Pack(builder, _o.aiActionIntentDB, context) : default(Offset<AIActionIntentDB.FbAIActionIntentDB>);
				var _healthOrbDB = _o.healthOrbDB != null ? LansaLix.Ares.HealthOrbDB.FbHealthOrbDB.Pack(builder, _o.healthOrbDB, context) : default(Offset<HealthOrbDB.FbHealthOrbDB>);
				var _interactableDB = _o.interactableDB != null ? LansaLix.Ares.InteractableDB.FbInteractableDB.Pack(builder, _o.interactableDB, context) : default(Offset<InteractableDB.FbInteractableDB>);
				var _pickupDB = _o.pickupDB != null ? LansaLix.Ares.PickupDB.FbPickupDB.Pack(builder, _o.pickupDB, context) : default(Offset<PickupDB.FbPickupDB>);
				var _totemDB = _o.totemDB != null ? LansaLix.Ares.TotemDB.FbTotemDB.Pack(builder, _o.totemDB, context) : default(Offset<TotemDB.FbTotemDB>);
				var _decorationDB = _o.decorationDB != null ? LansaLix.Ares.DecorationDB.FbDecorationDB.Pack(builder, _o.decorationDB, context) : default(Offset<DecorationDB.FbDecorationDB>);
				var _worldGenerationDB = _o.worldGenerationDB != null ? LansaLix.Ares.WorldGenerationDB.FbWorldGenerationDB.Pack(builder, _o.worldGenerationDB, context) : default(Offset<WorldGenerationDB.FbWorldGenerationDB>);
				var _playerVotingDB = _o.playerVotingDB != null ? LansaLix.Ares.PlayerVotingDB.FbPlayerVotingDB.Pack(builder, _o.playerVotingDB, context) : default(Offset<PlayerVotingDB.FbPlayerVotingDB>);
				var _lootDB = _o.lootDB != null ? LansaLix.Ares.LootDB.FbLootDB.Pack(builder, _o.lootDB, context) : default(Offset<LootDB.FbLootDB>);
				var _playerRecordDB = _o.playerRecordDB != null ? PlayerRecordDBV2.FbPlayerRecordDBV2.Pack(builder, _o.playerRecordDB, context) : default(Offset<PlayerRecordDBV2.FbPlayerRecordDBV2>);
				var _superlativeDB = _o.superlativeDB != null ? LansaLix.Ares.SuperlativeDB.FbSuperlativeDB.Pack(builder, _o.superlativeDB, context) : default(Offset<SuperlativeDB.FbSuperlativeDB>);
				var _stageRecordDB = _o.stageRecordDB != null ? LansaLix.Ares.StageRecordDB.FbStageRecordDB.Pack(builder, _o.stageRecordDB, context) : default(Offset<StageRecordDB.FbStageRecordDB>);
				var _plainItemDB = _o.plainItemDB != null ? LansaLix.Ares.PlainItemDB.FbPlainItemDB.Pack(builder, _o.plainItemDB, context) : default(Offset<PlainItemDB.FbPlainItemDB>);
				var _questRewardLootPackDB = _o.questRewardLootPackDB != null ? LansaLix.Ares.QuestRewardLootPackDB.FbQuestRewardLootPackDB.Pack(builder, _o.questRewardLootPackDB, context) : default(Offset<QuestRewardLootPackDB.FbQuestRewardLootPackDB>);
				var _playerRecordLootPackDB = _o.playerRecordLootPackDB != null ? LansaLix.Ares.PlayerRecordLootPackDB.FbPlayerRecordLootPackDB.Pack(builder, _o.playerRecordLootPackDB, context) : default(Offset<PlayerRecordLootPackDB.FbPlayerRecordLootPackDB>);
				var _itemDraftDB = _o.itemDraftDB != null ? LansaLix.Ares.ItemDraftDB.FbItemDraftDB.Pack(builder, _o.itemDraftDB, context) : default(Offset<ItemDraftDB.FbItemDraftDB>);
				var _draftContextDB = _o.draftContextDB != null ? LansaLix.Ares.DraftContextDB.FbDraftContextDB.Pack(builder, _o.draftContextDB, context) : default(Offset<DraftContextDB.FbDraftContextDB>);
				var _abilityDraftDB = _o.abilityDraftDB != null ? LansaLix.Ares.AbilityDraftDB.FbAbilityDraftDB.Pack(builder, _o.abilityDraftDB, context) : default(Offset<AbilityDraftDB.FbAbilityDraftDB>);
				var _abilityAscensionDraftDB = _o.abilityAscensionDraftDB != null ? LansaLix.Ares.AbilityAscensionDraftDB.FbAbilityAscensionDraftDB.Pack(builder, _o.abilityAscensionDraftDB, context) : default(Offset<AbilityAscensionDraftDB.FbAbilityAscensionDraftDB>);
				var _questDB = _o.questDB != null ? LansaLix.Ares.QuestDB.FbQuestDB.Pack(builder, _o.questDB, context) : default(Offset<QuestDB.FbQuestDB>);
				var _friendshipDB = _o.friendshipDB != null ? LansaLix.Ares.FriendshipDB.FbFriendshipDB.Pack(builder, _o.friendshipDB, context) : default(Offset<FriendshipDB.FbFriendshipDB>);
				var _seasonDB = _o.seasonDB != null ? LansaLix.Ares.SeasonDB.FbSeasonDB.Pack(builder, _o.seasonDB, context) : default(Offset<SeasonDB.FbSeasonDB>);
				var _playerPropertyDB = _o.playerPropertyDB != null ? LansaLix.Ares.PlayerPropertyDB.FbPlayerPropertyDB.Pack(builder, _o.playerPropertyDB, context) : default(Offset<PlayerPropertyDB.FbPlayerPropertyDB>);
				var _respawnOrbDB = _o.respawnOrbDB != null ? LansaLix.Ares.RespawnOrbDB.FbRespawnOrbDB.Pack(builder, _o.respawnOrbDB, context) : default(Offset<RespawnOrbDB.FbRespawnOrbDB>);
				var _memoriesDB = _o.memoriesDB != null ? LansaLix.Ares.MemoriesDB.FbMemoriesDB.Pack(builder, _o.memoriesDB, context) : default(Offset<MemoriesDB.FbMemoriesDB>);
				var _actionStackDB = _o.actionStackDB != null ? LansaLix.Ares.ActionStackDB.FbActionStackDB.Pack(builder, _o.actionStackDB, context) : default(Offset<ActionStackDB.FbActionStackDB>);
				// finishActionStackDB goes through the same ActionStackDB packer as the line above
				// but into a table of its own.
				var _finishActionStackDB = _o.finishActionStackDB != null ? LansaLix.Ares.ActionStackDB.FbActionStackDB.Pack(builder, _o.finishActionStackDB, context) : default(Offset<ActionStackDB.FbActionStackDB>);
				var _runTrackingDB = _o.runTrackingDB != null ? LansaLix.Ares.RunTrackingDB.FbRunTrackingDB.Pack(builder, _o.runTrackingDB, context) : default(Offset<RunTrackingDB.FbRunTrackingDB>);
				var _cosmeticVaultDB = _o.cosmeticVaultDB != null ? LansaLix.Ares.CosmeticVaultDB.FbCosmeticVaultDB.Pack(builder, _o.cosmeticVaultDB, context) : default(Offset<CosmeticVaultDB.FbCosmeticVaultDB>);
				// Arguments are passed by position in slot order, which differs from the field
				// order: interactableDB comes after healthOrbDB, and draftContextDB before
				// abilityDraftDB. Moving one argument would store a table under the wrong slot,
				// and where two slots share a type, as the action stacks do, the compiler cannot
				// catch it.
				return CreateFbWorldState(
					builder,
					context,
					_rng,
					_entityDB,
					_scriptableObjectDB,
					_worldBoardDB,
					_unitCombatDB,
					_statusEffectDB,
					_combatZoneDB,
					_inventoryDB,
					_unitResourceDB,
					_boostedXpDB,
					_abilityDB,
					_equipmentDB,
					_characterClassDB,
					_aiActionCooldownDB,
					_aiActionIntentDB,
					_healthOrbDB,
					_interactableDB,
					_pickupDB,
					_totemDB,
					_decorationDB,
					_worldGenerationDB,
					_playerVotingDB,
					_lootDB,
					_playerRecordDB,
					_superlativeDB,
					_stageRecordDB,
					_plainItemDB,
					_questRewardLootPackDB,
					_playerRecordLootPackDB,
					_itemDraftDB,
					_draftContextDB,
					_abilityDraftDB,
					_abilityAscensionDraftDB,
					_questDB,
					_friendshipDB,
					_seasonDB,
					_playerPropertyDB,
					_respawnOrbDB,
					_memoriesDB,
					_actionStackDB,
					_finishActionStackDB,
					_runTrackingDB,
					_cosmeticVaultDB);
			}
		}

		/// <summary>
		/// [Flags] makes the values combinable bits. With only DontCopyPhysics defined, the
		/// meaningful values are None (0) and DontCopyPhysics (1), and CopyTo forwards whatever
		/// combination it gets to worldBoardDB alone.
		/// </summary>
		[Flags]
		public enum CopyOptions
		{
			None = 0,
			/// <summary>
			/// Occupies bit 0, so any further option needs the next free bit to keep combinations
			/// distinguishable.
			/// </summary>
			DontCopyPhysics = 1 << 0,
		}

		/// <summary>
		/// The read-only face of WorldState. Every DB comes back as its IReadonly interface, and
		/// there is no accessor for the RNG or for writable members. CopyTo and SerializeToBinary
		/// are exposed, so a holder of this interface can still produce a writable copy or a byte
		/// array. GetVerifyHash comes from the inherited IVerifyHash.
		/// </summary>
		public interface IReadonly : IVerifyHash
		{
			/// <summary>
			/// Lets read-only holders get a mutable WorldState by copying into one they own; the
			/// object behind this interface is the source of the copy.
			/// </summary>
			WorldState CopyTo(WorldState copyTo, CopyOptions options = CopyOptions.None);
        
			/// <summary>
			/// Uses the same exact-type lookup as WorldState.GetSystem and returns null for any
			/// type that GetSystems does not yield.
			/// </summary>
			IWorldStateSystemReadonly GetSystemRo(Type systemType);
        
			System.Collections.Generic.IEnumerable<IWorldStateSystemReadonly> GetSystemsRo();

			EntityDB.IReadonly GetEntityDBRo();

			ScriptableObjectDB.IReadonly GetScriptableObjectDBRo();
    
			WorldBoardDB.IReadonly GetWorldBoardDBRo();

			UnitCombatDB.IReadonly GetUnitCombatDBRo();

			StatusEffectDB.IReadonly GetStatusEffectDBRo();

			CombatZoneDB.IReadonly GetCombatZoneDBRo();
    
			InventoryDB.IReadonly GetInventoryDBRo();

			UnitResourceDB.IReadonly GetUnitResourceDBRo();

			BoostedXpDB.IReadonly GetBoostedXpDBRo();
			
			CosmeticVaultDB.IReadonly GetCosmeticVaultDBRo();

			AbilityDB.IReadonly GetAbilityDBRo();

			EquipmentDB.IReadonly GetEquipmentDBRo();

			CharacterClassDB.IReadonly GetCharacterClassDBRo();

			InteractableDB.IReadonly GetInteractableDBRo();

			AIActionCooldownDB.IReadonly GetAIActionCooldownDBRo();

			AIActionIntentDB.IReadonly GetAIActionIntentDBRo();

			ActionStackDB.IReadonly GetActionStackDBRo();

			ActionStackDB.IReadonly GetFinishActionStackDBRo();

			HealthOrbDB.IReadonly GetHealthOrbDBRo();

			TotemDB.IReadonly GetTotemDBRo();

			PickupDB.IReadonly GetPickupDBRo();

			DecorationDB.IReadonly GetDecorationDBRo();

			WorldGenerationDB.IReadonly GetWorldGenerationDBRo();

			PlayerVotingDB.IReadonly GetPlayerVotingDBRo();
        
			LootDB.IReadonly GetLootDBRo();

			/// <summary>
			/// Physics has its own read-only accessor even though WorldState keeps it inside the
			/// board.
			/// </summary>
			WorldStatePhysics.IReadonly GetPhysicsRo();

			PlayerRecordDBV2.IReadonly GetPlayerRecordDBRo();

			SuperlativeDB.IReadonly GetSuperlativeDBRo();

			StageRecordDB.IReadonly GetStageRecordDBRo();

			PlainItemDB.IReadonly GetPlainItemDBRo();
        
			QuestRewardLootPackDB.IReadonly GetQuestRewardLootPackDBRo();

			PlayerRecordLootPackDB.IReadonly GetPlayerRecordLootPackDBRo();

			ItemDraftDB.IReadonly GetItemDraftDBRo();

			AbilityDraftDB.IReadonly GetAbilityDraftDBRo();

			AbilityAscensionDraftDB.IReadonly GetAbilityAscensionDraftDBRo();

			DraftContextDB.IReadonly GetDraftContextDBRo();

			QuestDB.IReadonly GetQuestDBRo();

			FriendshipDB.IReadonly GetFriendshipDBRo();

			SeasonDB.IReadonly GetSeasonDBRo();

			PlayerPropertyDB.IReadonly GetPlayerPropertyDBRo();

			RespawnOrbDB.IReadonly GetRespawnOrbDBRo();

			MemoriesDB.IReadonly GetMemoriesDBRo();

			RunTrackingDB.IReadonly GetRunTrackingDBRo();

			/// <summary>
			/// Lets holders of the read-only view produce the network payload without needing a
			/// writable reference.
			/// </summary>
			byte[] SerializeToBinary(IFlatBufferContext context = null);
		}
	}
}

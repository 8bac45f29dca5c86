/*
 * Defines a world command a client sends to change a player unit's character class, carrying only
 * the unit handle and a class id. The nested struct reads those two fields in place from a
 * serialized table, and Pack/UnPack convert between it and the command object. On the server,
 * IsValidCommandFromClient checks the id against the asset library and the run's unlock rules.
 * Resolve then hands the change to CharacterClassDBHelper.SetPlayerClass. The same handle is
 * returned as the player handle tied to the sending client.
 */
using FlatBuffers;
using System;

using LansaLix;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public class WorldCommandSetPlayerClass : WorldCommand
    {
        /// <summary>
        /// Starts as InvalidEntity, so an object made by the parameterless constructor has no valid
        /// target until UnPackTo overwrites it.
        /// </summary>
        private EntityHandle playerUnitHandle = EntityHandle.InvalidEntity;
        private string classId = string.Empty;

        /// <summary>
        /// Used by UnPack, which fills every field from the buffer afterwards; the Log.Assert
        /// checks of the other constructor do not run on this path.
        /// </summary>
        public WorldCommandSetPlayerClass()
        {
        }

        /// <summary>
        /// Builds the command locally; both arguments are checked with Log.Assert before being
        /// stored.
        /// </summary>
        public WorldCommandSetPlayerClass(EntityHandle setPlayerUnitHandle, string setClassId)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setPlayerUnitHandle to be valid.");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(setClassId), "Expected setClassId to be valid.");

            playerUnitHandle = setPlayerUnitHandle;
            classId = setClassId;
        }

        public EntityHandle PlayerUnitHandle
        {
            get { return playerUnitHandle; }
        }

        public struct FbWorldCommandSetPlayerClass : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandSetPlayerClass GetRootAsFbWorldCommandSetPlayerClass(ByteBuffer _bb) { return GetRootAsFbWorldCommandSetPlayerClass(_bb, new FbWorldCommandSetPlayerClass()); }
            /// <summary>
            /// The four bytes at the buffer's current position hold the root table's offset
            /// relative to that position, so adding Position gives the table's absolute start.
            /// </summary>
            public static FbWorldCommandSetPlayerClass GetRootAsFbWorldCommandSetPlayerClass(ByteBuffer _bb, FbWorldCommandSetPlayerClass obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandSetPlayerClass __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Vtable slot 4 is field index 0 and slot 6 is index 1; a zero offset means the field
            /// was not written, giving null here. The handle struct is read in place inside the
            /// table.
            /// </summary>
            public EntityHandle.FbEntityHandle? PlayerUnitHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public string ClassId { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            public ArraySegment<byte>? GetClassIdBytes() { return __p.__vector_as_arraysegment(6); }
            public byte[] GetClassIdArray() { return __p.__vector_as_array<byte>(6); }
            /// <summary>
            /// The class id string must already be built, because a string cannot be created while
            /// a table is open; the handle struct is written inline through FbEntityHandle.Pack.
            /// </summary>
            public static Offset<FbWorldCommandSetPlayerClass> CreateFbWorldCommandSetPlayerClass(FlatBufferBuilder builder,
                IFlatBufferContext context,
                LansaLix.Ares.EntityHandle playerUnitHandle = default(LansaLix.Ares.EntityHandle),
                StringOffset classIdOffset = default(StringOffset))
            {
                // Two slots, matching the field indices 0 and 1 used by AddPlayerUnitHandle and
                // AddClassId.
                builder.StartTable(2);
                FbWorldCommandSetPlayerClass.AddClassId(builder, classIdOffset);
                FbWorldCommandSetPlayerClass.AddPlayerUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, playerUnitHandle, context));
                return FbWorldCommandSetPlayerClass.EndFbWorldCommandSetPlayerClass(builder);
            }

            public static void StartFbWorldCommandSetPlayerClass(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddPlayerUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> playerUnitHandleOffset) { builder.AddStruct(0, playerUnitHandleOffset.Value, 0); }
            public static void AddClassId(FlatBufferBuilder builder, StringOffset classIdOffset) { builder.AddOffset(1, classIdOffset.Value, 0); }
            public static Offset<FbWorldCommandSetPlayerClass> EndFbWorldCommandSetPlayerClass(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandSetPlayerClass>(o);
            }
            public WorldCommandSetPlayerClass UnPack()
            {
                var _o = new WorldCommandSetPlayerClass();
                return this.UnPackTo(_o);
            }
            public WorldCommandSetPlayerClass UnPackTo(WorldCommandSetPlayerClass _o)
            {
                // An absent handle becomes default(EntityHandle), not InvalidEntity, so the field
                // initializer's value is replaced in both cases.
                _o.playerUnitHandle = PlayerUnitHandle.HasValue ? PlayerUnitHandle.Value.UnPack() : default(EntityHandle);
                // Becomes null when the string was absent, replacing the empty-string default.
                _o.classId = ClassId;
                return _o;
            }

            public static Offset<FbWorldCommandSetPlayerClass> Pack(FlatBufferBuilder builder, WorldCommandSetPlayerClass _o, IFlatBufferContext context)
            {
                // A null command packs to the default offset instead of throwing.
                if (_o == null) return default(Offset<FbWorldCommandSetPlayerClass>);
                // The string is created before CreateFbWorldCommandSetPlayerClass starts the
                // table, since the builder cannot create objects inside an open table.
                var _classId = _o.classId == null ? default(StringOffset) : builder.CreateString(_o.classId);

                return CreateFbWorldCommandSetPlayerClass(builder, context, _o.playerUnitHandle, _classId);
            }
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandSetPlayerClass;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
        {
            return playerUnitHandle;
        }

        /// <summary>
        /// Daily challenges skip the force-lock and player-record checks entirely; outside the
        /// intro stage, a class passes only if it is not force-locked and all of its
        /// PlayerRecordConditions hold for this unit.
        /// </summary>
        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            // Loaded before the checks because both the intro-stage test and the first-run class
            // list read it.
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            CharacterClassData characterClassData;

            if (!assetLibrary.TryGetData<CharacterClassData>(classId, out characterClassData, false))
            {
                // An id with no CharacterClassData is logged through MaliciousBytesError and
                // rejects the command before any unlock rule is checked.
                Log.MaliciousBytesError(LogType.Error, $"{nameof(WorldCommandSetPlayerClass)}: classId not found [DDI] {classId}");
                return false;
            }

            // If in the opening level of the new game player progression, the only classes available are the limited number that can be chosen at the start of the game.
            // Otherwise, check the conditions of the class to see if it's clickable.
            if (WorldGenerationHelper.IsCurrentWorldIntroStage(worldStateRo.GetWorldGenerationDBRo(), globalGameData))
            {
                // Membership is tested with the looked-up data object, not the id string.
                if (!globalGameData.GetClassesAvailableOnFirstRun().Contains(characterClassData))
                {
                    return false;
                }
            }
            else if (!worldStateRo.GetWorldGenerationDBRo().GetIsDailyChallenge() && (characterClassData.IsForceLocked || !PlayerRecordQuerySystem.AreAllPlayerRecordConditionsTrue(playerUnitHandle, characterClassData.PlayerRecordConditions, worldEngineRo, worldStateRo, assetLibrary)))
            {
                return false;
            }

            return true;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // No checks are repeated here; SetPlayerClass receives the unit, the class id, false,
            // and the mutable world, state and change list.
            CharacterClassDBHelper.SetPlayerClass(playerUnitHandle, classId, false, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        public override string ToString()
        {
            return $"{nameof(WorldCommandSetPlayerClass)}-PlayerUnitHandle:{playerUnitHandle}-ClassId:{classId}";
        }
    }
}

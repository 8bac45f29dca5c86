/*
 * Carries a cheat that, for one player, sets to true the player records required by each equipment
 * entry in a single fixed loot list, and optionally each entry's mastery record. The command holds
 * a player handle and an unlockMastery flag, and the nested FlatBuffers struct packs both into a
 * two-field table. Resolve loads the loot list by a hard-coded guid and walks its tickets, keeping
 * only loot that resolves to EquipmentData. It calls PlayerRecordHelper.SetPlayerRecord once per
 * required condition, plus once for the mastery record when asked.
 */
using FlatBuffers;

namespace LansaLix.Ares
{
    public class WorldCommandCheatUnlockAllVestiges : WorldCommand
    {
        /// <summary>
        /// Leaves the handle invalid and mastery off; UnPack creates the instance through this
        /// constructor before UnPackTo fills it.
        /// </summary>
        public WorldCommandCheatUnlockAllVestiges()
        {
        }

        /// <summary>
        /// Asserts that the handle is valid, then stores it together with the mastery flag.
        /// </summary>
        public WorldCommandCheatUnlockAllVestiges(EntityHandle setEntHandle, bool setUnlockMastery)
        {
            Log.Assert(LogGroups.Gameplay, setEntHandle.IsValid, "Expected setEntHandle to be valid");
            playerHandle = setEntHandle;
            unlockMastery = setUnlockMastery;
        }

        private EntityHandle playerHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// Defaults to false, so mastery records are left alone unless the flag was set at
        /// construction or read from the buffer.
        /// </summary>
        private bool unlockMastery;
        
        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatUnlockAllVestiges;
        }

        override public bool CanBeSentFromClient() => true;
        override public bool IsCheatFromClient() => true;

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, LansaLix.SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Guid of the loot list whose equipment is processed; if the asset library has no such
            // list, the command does nothing.
            string lootListGuid = "QAgrXo76";

            if (assetLibrary.TryGetData(lootListGuid, out Ares.SharedSOs.LootListData lootListData, true))
            {
                foreach (Ares.SharedSOs.LootTicketData lootTicket in lootListData.LootTickets)
                {
                    // GetLootData can return null for a ticket, and such tickets are skipped by
                    // the check below.
                    Ares.SharedSOs.LootData lootData = lootTicket.GetLootData();
                    // Only loot that TryGetLoot reports with a type of exactly EquipmentData
                    // passes; a derived type would fail this equality test.
                    if (lootData != null && lootData.TryGetLoot(out Ares.SharedSOs.IItemable itemable, out System.Type lootType) && lootType == typeof(Ares.SharedSOs.EquipmentData))
                    {
                        // The pattern match does the actual cast, and it also skips an itemable
                        // whose reported type and real type differ.
                        if (itemable is Ares.SharedSOs.EquipmentData equipmentData)
                        {
                            // Each required condition's record variable is set to true. An item
                            // with two conditions causes two SetPlayerRecord calls, and a guid
                            // shared across items is simply set again.
                            foreach (Ares.SharedSOs.PlayerRecordCondition condition in equipmentData.RequiredPlayerRecordConditions)
                            {
                                PlayerRecordHelper.SetPlayerRecord(playerHandle, condition.PlayerRecordVariable.Guid, true, worldEngine, worldState, assetLibrary, worldStateChanges);
                            }

                            // The mastery record is set only when it was requested and the item
                            // has one; a null record is skipped.
                            if (unlockMastery && equipmentData.MasteryPlayerRecord != null) 
                            {
                                PlayerRecordHelper.SetPlayerRecord(playerHandle, equipmentData.MasteryPlayerRecord.Guid, true, worldEngine, worldState, assetLibrary, worldStateChanges);
                            }
                        }
                    }
                }
            }
        }

        #region Flatbuffer Serialization

        /// <summary>
        /// Typed view over the command's two-field FlatBuffers table; fields are read from the
        /// buffer on access.
        /// </summary>
        public struct FbWorldCommandCheatUnlockAllVestiges : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandCheatUnlockAllVestiges GetRootAsFbWorldCommandCheatUnlockAllVestiges(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatUnlockAllVestiges(_bb, new FbWorldCommandCheatUnlockAllVestiges()); }
            /// <summary>
            /// The table position is the current position plus the 32-bit root offset stored there.
            /// </summary>
            public static FbWorldCommandCheatUnlockAllVestiges GetRootAsFbWorldCommandCheatUnlockAllVestiges(ByteBuffer _bb, FbWorldCommandCheatUnlockAllVestiges obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandCheatUnlockAllVestiges __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Offset 4 is field 0. An absent handle gives null.
            /// </summary>
            public EntityHandle.FbEntityHandle? PlayerHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle().__assign(o + __p.bb_pos, __p.bb)) : null; } }
            /// <summary>
            /// Offset 6 is field 1, stored as one byte. An absent field reads as false, and any
            /// nonzero byte reads as true.
            /// </summary>
            public bool UnlockMastery { get { int o = __p.__offset(6); return o != 0 && 0 != __p.bb.Get(o + __p.bb_pos); } }

            public static Offset<FbWorldCommandCheatUnlockAllVestiges> CreateFbWorldCommandCheatUnlockAllVestiges(FlatBufferBuilder builder,
                IFlatBufferContext context,
                EntityHandle playerHandle = default(EntityHandle),
                bool unlockMastery = false)
            {
                // Reserves two slots: the handle at field 0 and the flag at field 1.
                builder.StartTable(2);
                FbWorldCommandCheatUnlockAllVestiges.AddPlayerHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, playerHandle, context));
                // AddBool with a default of false omits the field when unlockMastery is false,
                // unless the builder forces defaults. The reader then returns false for the
                // missing field, so both values round-trip.
                FbWorldCommandCheatUnlockAllVestiges.AddUnlockMastery(builder, unlockMastery);
                return FbWorldCommandCheatUnlockAllVestiges.EndFbWorldCommandCheatUnlockAllVestiges(builder);
            }

            public static void StartFbWorldCommandCheatUnlockAllVestiges(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddPlayerHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> playerHandleOffset) { builder.AddStruct(0, playerHandleOffset.Value, 0); }
            public static void AddUnlockMastery(FlatBufferBuilder builder, bool unlockMastery) { builder.AddBool(1, unlockMastery, false); }
            public static Offset<FbWorldCommandCheatUnlockAllVestiges> EndFbWorldCommandCheatUnlockAllVestiges(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandCheatUnlockAllVestiges>(o);
            }
            public WorldCommandCheatUnlockAllVestiges UnPack()
            {
                var _o = new WorldCommandCheatUnlockAllVestiges();
                return this.UnPackTo(_o);
            }

            public WorldCommandCheatUnlockAllVestiges UnPackTo(WorldCommandCheatUnlockAllVestiges _o)
            {
                // An absent handle becomes default(EntityHandle), not InvalidEntity.
                _o.playerHandle = this.PlayerHandle.HasValue ? this.PlayerHandle.Value.UnPack() : default(EntityHandle);
                _o.unlockMastery = this.UnlockMastery;
                return _o;
            }
            
            public static Offset<FbWorldCommandCheatUnlockAllVestiges> Pack(FlatBufferBuilder builder, WorldCommandCheatUnlockAllVestiges _o, IFlatBufferContext context)
            {
                // A null command writes nothing and returns offset 0.
                if (_o == null) return default(Offset<FbWorldCommandCheatUnlockAllVestiges>);
                return CreateFbWorldCommandCheatUnlockAllVestiges(
                  builder,
                  context,
                  _o.playerHandle,
                  _o.unlockMastery);
            }
        }

        #endregion
    }
}

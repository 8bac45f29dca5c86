/*
 * Carries a client-sent cheat that grants one ability upgrade to a player, and converts it to and
 * from a FlatBuffers table. Resolve maps the upgrade guid to asset data and updates the player
 * record. It then searches the player's abilities in use for one whose main upgrades include that
 * same asset instance. When one is found, the upgrade's optional status effect is added and linked
 * to that ability in use, the upgrade is registered in the AbilityDB, and an ability-upgraded
 * change is queued. The nested struct reads fields lazily, UnPack fills the private fields, and
 * Pack writes the guid string before the table.
 */
using FlatBuffers;
using System;

namespace LansaLix.Ares
{
    public class WorldCommandCheatApplyAbilityUpgrade : WorldCommand
    {
        private EntityHandle playerHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// Kept as a guid string so it can be serialised; it is also the key passed to
        /// RegisterUpgrade.
        /// </summary>
        private string abilityUpgradeGuid = string.Empty;

        public WorldCommandCheatApplyAbilityUpgrade()
        { }

        /// <summary>
        /// The guid is stored as given; Resolve is where it is checked against the asset library.
        /// </summary>
        public WorldCommandCheatApplyAbilityUpgrade( EntityHandle setEntHandle, string setAbilityUpgradeGuid )
        {
            Log.Assert( LogGroups.Gameplay, setEntHandle.IsValid, "Expected setEntHandle to be valid" );
            Log.Assert( LogGroups.Gameplay, !String.IsNullOrEmpty( setAbilityUpgradeGuid ), "Expected setNpcGuid to be valid" );

            this.playerHandle = setEntHandle;
            this.abilityUpgradeGuid = setAbilityUpgradeGuid;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatApplyAbilityUpgrade;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        public override bool IsCheatFromClient()
        {
            return true;
        }

        /// <summary>
        /// An unknown guid makes the whole method a no-op with no log. Order matters here: the
        /// status effect is attached before RegisterUpgrade, and the change record is queued last,
        /// after the database already reflects the upgrade.
        /// </summary>
        public override void Resolve( WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges )
        {
            AbilityDB abilityDb = worldState.GetAbilityDB();

            if ( assetLibrary.TryGetData( abilityUpgradeGuid, out SharedSOs.AbilityUpgradeData abilityUpgradeData ) )
            {
                // This runs before the ability search, so the player record is updated even when
                // the search below fails and the method returns early.
                PlayerRecordHelper.UpdatePlayerRecord( playerHandle, "c3NAr5DK", worldEngine, 
                    worldState, assetLibrary, worldStateChanges, true );

                // Find the ability in use that takes this ability upgrade
                if ( !TryFindAbilityInUseThatSupportsUpgrade( playerHandle, abilityUpgradeData, out WorldHandle.Handle<WorldHandle.AbilityInUse> abilityInUseHandle, out SharedSOs.AbilityData abilityData, abilityDb, assetLibrary ) )
                {
                    // Nothing is registered or queued in this case; only the record update above
                    // has taken effect.
                    Log.Error( LogGroups.Gameplay, "Could not apply upgrade " + abilityUpgradeData.name + " because no ability is equipped that takes that upgrade." );
                    return;
                }

                if ( abilityUpgradeData.StatusEffect != null )
                {
                    // The status effect handle and id come back as out values and are then tied to
                    // the ability in use, so the effect is tracked per ability. The bool out value
                    // is discarded.
                    StatusEffectHelper.AddStatusEffect( playerHandle, playerHandle, 1, abilityUpgradeData.StatusEffect.Guid, null, out WorldHandle.Handle<WorldHandle.StatusEffect> statusEffectHandle, out bool _, out int statusEffectId, worldEngine, worldState, assetLibrary, worldStateChanges );
                    // Keep track of the status effect on the AbilityInUse
                    abilityDb.TryAddStatusEffectStacksForAbilityInUse( playerHandle, abilityInUseHandle, statusEffectHandle, statusEffectId );
                }

                // Record the fact that the player has this upgrade
                abilityDb.RegisterUpgrade( playerHandle, abilityInUseHandle, abilityUpgradeGuid, abilityUpgradeData.Rarity );

                // Carries both the resolved ability data and the upgrade data, which is why the
                // search also returns the AbilityData.
                worldStateChanges.Add( new WorldStateChangeAbilityUpgraded( playerHandle, abilityData, abilityUpgradeData ) );
            }
        }

        /// <summary>
        /// Takes the read-only AbilityDB view, because it only reads. It returns the first ability
        /// in use, in the order GetAllAbilitiesInUse yields them, whose data lists this upgrade
        /// among its MainUpgrades. Abilities whose data id has no asset are skipped. With no match,
        /// or no abilities at all, it returns false and the outs stay Invalid and null.
        /// </summary>
        private bool TryFindAbilityInUseThatSupportsUpgrade( EntityHandle playerHandle, SharedSOs.AbilityUpgradeData abilityUpgradeData,
            out WorldHandle.Handle<WorldHandle.AbilityInUse> abilityInUseHandle, out SharedSOs.AbilityData abilityData, AbilityDB.IReadonly abilityDbRo, 
            SharedDataLoader.AssetLibrary assetLibrary )
        {
            bool foundAbility = false;
            abilityInUseHandle = WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid;
            abilityData = null;

            System.Collections.Generic.IEnumerable<WorldHandle.Handle<WorldHandle.AbilityInUse>> allAbilities = abilityDbRo.GetAllAbilitiesInUse( playerHandle );
            foreach ( WorldHandle.Handle<WorldHandle.AbilityInUse> abilityInUse in allAbilities )
            {
                string abilityDataId = abilityDbRo.GetAbilityInUseDataId( playerHandle, abilityInUse );
                if ( assetLibrary.TryGetData( abilityDataId, out SharedSOs.AbilityData candidateAbilityData ) )
                {
                    foreach ( SharedSOs.AbilityUpgradeData abilityUpgradeDataMain in candidateAbilityData.MainUpgrades )
                    {
                        // Compared by reference, not by value. A match needs the asset library to
                        // return the same instance that is stored in MainUpgrades, so an equal but
                        // separate copy does not match.
                        if ( ReferenceEquals( abilityUpgradeDataMain, abilityUpgradeData ) )
                        {
                            abilityInUseHandle = abilityInUse;
                            abilityData = candidateAbilityData;
                            foundAbility = true;
                            // This only leaves the inner loop; the check after that loop stops the
                            // outer loop as well.
                            break;
                        }
                    }
                }
                if ( foundAbility ) break;
            }
            return foundAbility;
        }

        public struct FbWorldCommandCheatApplyAbilityUpgrade : IFlatbufferObject
        {
            private Table __p;

            public ByteBuffer ByteBuffer { get { return __p.bb; } }

            public static void ValidateVersion()
            {
                FlatBufferConstants.FLATBUFFERS_1_12_0();
            }

            public static FbWorldCommandCheatApplyAbilityUpgrade GetRootAsFbWorldCommandCheatApplyAbilityUpgrade( ByteBuffer _bb )
            {
                return GetRootAsFbWorldCommandCheatApplyAbilityUpgrade( _bb, new FbWorldCommandCheatApplyAbilityUpgrade() );
            }

            public static FbWorldCommandCheatApplyAbilityUpgrade GetRootAsFbWorldCommandCheatApplyAbilityUpgrade( ByteBuffer _bb, FbWorldCommandCheatApplyAbilityUpgrade obj )
            {
                // Reads the root offset stored at Position and adds Position to it to reach the
                // table.
                return obj.__assign( _bb.GetInt( _bb.Position ) + _bb.Position, _bb );
            }

            public void __init( int _i, ByteBuffer _bb )
            {
                __p = new Table( _i, _bb );
            }

            public FbWorldCommandCheatApplyAbilityUpgrade __assign( int _i, ByteBuffer _bb )
            {
                __init( _i, _bb );
                return this;
            }

            public EntityHandle.FbEntityHandle? PlayerHandle
            {
                get
                {
                    // Slot 0 at vtable offset 4; returns null when the handle was not written.
                    int o = __p.__offset( 4 );
                    if ( o == 0 ) return null;
                    return new EntityHandle.FbEntityHandle().__assign( o + __p.bb_pos, __p.bb );
                }
            }

            public string AbilityUpgradeGuid
            {
                get
                {
                    int o = __p.__offset( 6 );
                    // Slot 1 at vtable offset 6; returns null when the guid is absent.
                    return o != 0 ? __p.__string( o + __p.bb_pos ) : null;
                }
            }

            public ArraySegment<byte>? GetAbilityUpgradeGuidBytes()
            {
                return __p.__vector_as_arraysegment( 6 );
            }

            public byte[] GetAbilityUpgradeGuidArray()
            {
                return __p.__vector_as_array<byte>( 6 );
            }

            public static Offset<FbWorldCommandCheatApplyAbilityUpgrade> CreateFbWorldCommandCheatApplyAbilityUpgrade( FlatBufferBuilder builder, IFlatBufferContext context,
                EntityHandle playerHandle = default( EntityHandle ), StringOffset abilityUpgradeGuidOffset = default( StringOffset ) )
            {
                // The guid's StringOffset must be created before this StartTable, because strings
                // cannot be built inside an open table.
                builder.StartTable( 2 );
                AddAbilityUpgradeGuid( builder, abilityUpgradeGuidOffset );
                // The handle struct is packed in place right before AddStruct, as the builder
                // expects for inline structs.
                AddPlayerHandle( builder, EntityHandle.FbEntityHandle.Pack( builder, playerHandle, context ) );
                return EndFbWorldCommandCheatApplyAbilityUpgrade( builder );
            }

            public static void StartFbWorldCommandCheatApplyAbilityUpgrade( FlatBufferBuilder builder )
            {
                builder.StartTable( 2 );
            }

            public static void AddPlayerHandle( FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> playerHandleOffset )
            {
                builder.AddStruct( 0, playerHandleOffset.Value, 0 );
            }

            public static void AddAbilityUpgradeGuid( FlatBufferBuilder builder, StringOffset abilityUpgradeGuidOffset )
            {
                // A StringOffset of 0 equals the default, so the field is skipped. For example,
                // Pack with a null guid writes no guid, and UnPack then reads it back as null.
                builder.AddOffset( 1, abilityUpgradeGuidOffset.Value, 0 );
            }

            public static Offset<FbWorldCommandCheatApplyAbilityUpgrade> EndFbWorldCommandCheatApplyAbilityUpgrade( FlatBufferBuilder builder )
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandCheatApplyAbilityUpgrade>( o );
            }

            public WorldCommandCheatApplyAbilityUpgrade UnPack()
            {
                return UnPackTo( new WorldCommandCheatApplyAbilityUpgrade() );
            }

            public WorldCommandCheatApplyAbilityUpgrade UnPackTo( WorldCommandCheatApplyAbilityUpgrade _o )
            {
                // A missing handle becomes default(EntityHandle) and overwrites the InvalidEntity
                // initialiser.
                _o.playerHandle = PlayerHandle.HasValue ? PlayerHandle.Value.UnPack() : default( EntityHandle );
                _o.abilityUpgradeGuid = AbilityUpgradeGuid;
                return _o;
            }

            public static Offset<FbWorldCommandCheatApplyAbilityUpgrade> Pack( FlatBufferBuilder builder, WorldCommandCheatApplyAbilityUpgrade _o, IFlatBufferContext context )
            {
                // A null command returns offset 0 and writes nothing.
                if ( _o == null ) return default( Offset<FbWorldCommandCheatApplyAbilityUpgrade> );

                StringOffset abilityUpgradeGuidOffset = _o.abilityUpgradeGuid == null ? default( StringOffset ) : builder.CreateString( _o.abilityUpgradeGuid );
                return CreateFbWorldCommandCheatApplyAbilityUpgrade( builder, context, _o.playerHandle, abilityUpgradeGuidOffset );
            }
        }
    }
}

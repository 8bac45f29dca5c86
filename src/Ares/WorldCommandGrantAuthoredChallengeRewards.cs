/*
 * Grants a player the season rewards attached to authored challenges they have completed but not
 * yet claimed. Validation and resolution share one scan: CheckValidity walks the player's
 * completed challenge guids, looks up each challenge's optional season reward, and collects the
 * unclaimed ones into a pooled list. Resolve repeats that scan against the live state, claims each
 * collected reward and queues a cosmetics refresh for the player. The nested FlatBuffers struct
 * reads and writes the command's single field, the entity handle, so the command can be
 * serialized.
 */
using System.Collections.Generic;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using FlatBuffers;

namespace LansaLix.Ares
{
    public class WorldCommandGrantAuthoredChallengeRewards : WorldCommand
    {
        public override FbWorldCommandType GetFbType() => FbWorldCommandType.FbWorldCommandGrantAuthoredChallengeRewards;

        /// <summary>
        /// Starts invalid, so a command built by the parameterless constructor and never given a
        /// handle fails CheckValidity.
        /// </summary>
        private EntityHandle entityHandle = EntityHandle.InvalidEntity;

        /// <summary>
        /// Used by UnPack, which sets entityHandle afterwards.
        /// </summary>
        public WorldCommandGrantAuthoredChallengeRewards()
        {

        }

        public WorldCommandGrantAuthoredChallengeRewards(EntityHandle setEntityHandle)
        {
            Log.Assert(LogGroups.Gameplay, setEntityHandle.IsValid);
            entityHandle = setEntityHandle;
        }

        /// <summary>
        /// The list is rented from a pool and given back when the using block ends; the collected
        /// rewards are thrown away because only the yes/no answer is needed here.
        /// </summary>
        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            using (GenericPools.GetList<SeasonRewardData>(out List<SeasonRewardData> seasonRewardDatas))
            {
                return CheckValidity(worldStateRo, assetLibrary, seasonRewardDatas);
            }
        }

        /// <summary>
        /// Appends to the caller's list rather than clearing it, so callers pass a freshly rented
        /// list. Returns true when at least one reward qualifies; for example, three completed
        /// guids where one has no asset, one has no season reward and one is unclaimed leave one
        /// entry and return true.
        /// </summary>
        private bool CheckValidity(WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, List<SeasonRewardData> seasonRewardDatas)
        {
            if (entityHandle.IsInvalid)
            {
                return false;
            }

            IEnumerable<string> guids = worldStateRo.GetSeasonDBRo().GetCompletedAuthoredChallengeGuids(entityHandle);

            foreach (string guid in guids)
            {
                // Guids with no matching ChallengeRunData in the asset library are skipped
                // silently.
                if (assetLibrary.TryGetData(guid, out ChallengeRunData challengeRunData))
                {
                    SeasonRewardData seasonRewardData = challengeRunData.OptionalSeasonRewardData;
                    // Challenges without a season reward, and rewards the player has already
                    // claimed, add nothing.
                    if (seasonRewardData != null && !SeasonHelper.IsInnerSeasonRewardClaimed(entityHandle, seasonRewardData, worldStateRo.GetSeasonDBRo()))
                    {
                        seasonRewardDatas.Add(seasonRewardData);
                    }
                }
            }

            return seasonRewardDatas.Count > 0;
        }

        /// <summary>
        /// Re-runs the check on the state as it is at resolve time, so a command that passed client
        /// validation but whose rewards were claimed in the meantime changes nothing.
        /// </summary>
        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            using (GenericPools.GetList<SeasonRewardData>(out List<SeasonRewardData> seasonRewardDatas))
            {
                if (!CheckValidity(worldState, assetLibrary, seasonRewardDatas))
                {
                    return;
                }

                foreach (SeasonRewardData seasonRewardData in seasonRewardDatas)
                {
                    // Claims against the current season data from the global game data, writing
                    // through the mutable season database.
                    SeasonHelper.ClaimRewardIfUnclaimed(entityHandle, seasonRewardData, assetLibrary.GetOrLoadGlobalGameData().GetCurrentSeasonData(), worldState.GetSeasonDB());
                    
                    // Queues a refresh of the player's owned cosmetics, keyed by the player id for
                    // this entity and the reward's guid.
                    worldStateChanges.Add(new WorldStateChangeRequestRefreshCosmeticsOwned(
                        worldState.GetUnitCombatDBRo().GetPlayerId(entityHandle),
                        seasonRewardData.Guid));
                }
            }
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        /// <summary>
        /// Returns the entity whose rewards the command claims.
        /// </summary>
        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
        {
            return entityHandle;
        }

        public struct FbWorldCommandGrantAuthoredChallengeRewards : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandGrantAuthoredChallengeRewards GetRootAsFbWorldCommandGrantAuthoredChallengeRewards(ByteBuffer _bb) { return GetRootAsFbWorldCommandGrantAuthoredChallengeRewards(_bb, new FbWorldCommandGrantAuthoredChallengeRewards()); }
            public static FbWorldCommandGrantAuthoredChallengeRewards GetRootAsFbWorldCommandGrantAuthoredChallengeRewards(ByteBuffer _bb, FbWorldCommandGrantAuthoredChallengeRewards obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandGrantAuthoredChallengeRewards __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// A zero offset means the field is absent from the buffer, so the accessor returns
            /// null.
            /// </summary>
            public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public static void StartFbWorldCommandGrantAuthoredChallengeRewards(FlatBufferBuilder builder) { builder.StartTable(1); }
            /// <summary>
            /// The handle is written inline as a struct in field slot 0, which must happen between
            /// StartTable and EndTable.
            /// </summary>
            public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
            public static Offset<FbWorldCommandGrantAuthoredChallengeRewards> EndFbWorldCommandGrantAuthoredChallengeRewards(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandGrantAuthoredChallengeRewards>(o);
            }
            public WorldCommandGrantAuthoredChallengeRewards UnPack()
            {
                var _o = new WorldCommandGrantAuthoredChallengeRewards();
                return UnPackTo(_o);
            }
            public WorldCommandGrantAuthoredChallengeRewards UnPackTo(WorldCommandGrantAuthoredChallengeRewards _o)
            {
                // A buffer without the field unpacks to default(EntityHandle).
                _o.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : default(EntityHandle);
                return _o;
            }
            public static Offset<FbWorldCommandGrantAuthoredChallengeRewards> Pack(FlatBufferBuilder builder, WorldCommandGrantAuthoredChallengeRewards _o, IFlatBufferContext context)
            {
                // A null command packs to the default offset instead of writing an empty table.
                if (_o == null) return default(Offset<FbWorldCommandGrantAuthoredChallengeRewards>);
                StartFbWorldCommandGrantAuthoredChallengeRewards(builder);
                AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, _o.entityHandle, context));
                return EndFbWorldCommandGrantAuthoredChallengeRewards(builder);
            }
        }
    }
}

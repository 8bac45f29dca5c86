using System;
using FlatBuffers;
using LansaLix.SharedDataLoader;

#if LANSALIX_LOGGING_ENABLED
using static LansaLix.Log;
#endif

namespace LansaLix.Ares
{
    public class WorldCommandChangeStage : WorldCommand
    {
        private string stageGuid = String.Empty;
        private string mutatorGuid = String.Empty;
        private bool continueFromPreviousStage;
        private int maxPlayerCount = 1; 
        private int challengeRating = 1; 
        private int seed;
        private int tier;
        private bool isFromVote;

        public override bool CanBeSentFromClient()
        {
            return false;
        }

        public WorldCommandChangeStage()
        {
        }
        
        public WorldCommandChangeStage(string setStageGuid, string setMutatorGuid, bool setIsFromVote)
        {
            Log.Assert(LogGroups.Gameplay, !String.IsNullOrEmpty(setStageGuid), "Expected setStageGuid to be valid");
            stageGuid = setStageGuid;
            mutatorGuid = setMutatorGuid;
            continueFromPreviousStage = true;
            isFromVote = setIsFromVote;
        }

        public WorldCommandChangeStage(string setStageGuid, int setMaxPlayerCount, int setChallengeRating, int setSeed,
            int setTier)
        {
            Log.Assert(LogGroups.Gameplay, !String.IsNullOrEmpty(setStageGuid), "Expected setStageGuid to be valid");
            Log.Assert(LogGroups.Gameplay, maxPlayerCount >= 1, "Expected maxPlayerCount to be valid");

            stageGuid = setStageGuid;
            maxPlayerCount = setMaxPlayerCount;
            seed = setSeed;
            challengeRating = setChallengeRating;
            tier = setTier;
            continueFromPreviousStage = false;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandChangeStage;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges)
        {
            PlayerVotingHelper.EndChannelingForAllPlayersInRun(worldState, worldStateChanges);
            WorldGenerationHelper.ChangeStage(continueFromPreviousStage, stageGuid, mutatorGuid, maxPlayerCount,
                challengeRating, seed, tier, isFromVote, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        public struct FbWorldCommandChangeStage : IFlatbufferObject
        {
            private Table __p;

            public ByteBuffer ByteBuffer => __p.bb;

            public static void ValidateVersion()
            {
                FlatBufferConstants.FLATBUFFERS_1_12_0();
            }

            public static FbWorldCommandChangeStage GetRootAsFbWorldCommandChangeStage(ByteBuffer _bb)
            {
                return GetRootAsFbWorldCommandChangeStage(_bb, new FbWorldCommandChangeStage());
            }

            public static FbWorldCommandChangeStage GetRootAsFbWorldCommandChangeStage(ByteBuffer _bb,
                FbWorldCommandChangeStage obj)
            {
                return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);
            }

            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }

            public FbWorldCommandChangeStage __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            public String StageGuid
            {
                get
                {
                    int o = __p.__offset(4);
                    return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }

            public ArraySegment<Byte>? GetStageGuidBytes()
            {
                return __p.__vector_as_arraysegment(4);
            }

            public Byte[] GetStageGuidArray()
            {
                return __p.__vector_as_array<Byte>(4);
            }

            public String MutatorGuid
            {
                get
                {
                    int o = __p.__offset(6);
                    return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }

            public ArraySegment<Byte>? GetMutatorGuidBytes()
            {
                return __p.__vector_as_arraysegment(6);
            }

            public Byte[] GetMutatorGuidArray()
            {
                return __p.__vector_as_array<Byte>(6);
            }

            public bool ContinueFromPreviousStage
            {
                get
                {
                    int o = __p.__offset(8);
                    return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false;
                }
            }

            public int MaxPlayerCount
            {
                get
                {
                    int o = __p.__offset(10);
                    return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0;
                }
            }

            public int ChallengeRating
            {
                get
                {
                    int o = __p.__offset(12);
                    return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0;
                }
            }

            public int Seed
            {
                get
                {
                    int o = __p.__offset(14);
                    return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0;
                }
            }

            public int Tier
            {
                get
                {
                    int o = __p.__offset(16);
                    return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0;
                }
            }

            public bool IsFromVote
            {
                get
                {
                    int o = __p.__offset(18);
                    return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false;
                }
            }

            public static Offset<FbWorldCommandChangeStage> CreateFbWorldCommandChangeStage(FlatBufferBuilder builder,
                IFlatBufferContext context,
                StringOffset stageGuidOffset = default(StringOffset),
                StringOffset mutatorGuidOffset = default(StringOffset),
                bool continueFromPreviousStage = false,
                int maxPlayerCount = 0,
                int challengeRating = 0,
                int seed = 0,
                int tier = 0,
                bool isFromVote = false)
            {
                builder.StartTable(8);
                AddTier(builder, tier);
                AddSeed(builder, seed);
                AddChallengeRating(builder, challengeRating);
                AddMaxPlayerCount(builder, maxPlayerCount);
                AddMutatorGuid(builder, mutatorGuidOffset);
                AddStageGuid(builder, stageGuidOffset);
                AddIsFromVote(builder, isFromVote);
                AddContinueFromPreviousStage(builder, continueFromPreviousStage);
                return EndFbWorldCommandChangeStage(builder);
            }

            public static void StartFbWorldCommandChangeStage(FlatBufferBuilder builder)
            {
                builder.StartTable(8);
            }

            public static void AddStageGuid(FlatBufferBuilder builder, StringOffset stageGuidOffset)
            {
                builder.AddOffset(0, stageGuidOffset.Value, 0);
            }

            public static void AddMutatorGuid(FlatBufferBuilder builder, StringOffset mutatorGuidOffset)
            {
                builder.AddOffset(1, mutatorGuidOffset.Value, 0);
            }

            public static void AddContinueFromPreviousStage(FlatBufferBuilder builder, bool continueFromPreviousStage)
            {
                builder.AddBool(2, continueFromPreviousStage, false);
            }

            public static void AddMaxPlayerCount(FlatBufferBuilder builder, int maxPlayerCount)
            {
                builder.AddInt(3, maxPlayerCount, 0);
            }

            public static void AddChallengeRating(FlatBufferBuilder builder, int challengeRating)
            {
                builder.AddInt(4, challengeRating, 0);
            }

            public static void AddSeed(FlatBufferBuilder builder, int seed)
            {
                builder.AddInt(5, seed, 0);
            }

            public static void AddTier(FlatBufferBuilder builder, int tier)
            {
                builder.AddInt(6, tier, 0);
            }

            public static void AddIsFromVote(FlatBufferBuilder builder, bool isFromVote)
            {
                builder.AddBool(7, isFromVote, false);
            }

            public static Offset<FbWorldCommandChangeStage> EndFbWorldCommandChangeStage(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandChangeStage>(o);
            }

            public WorldCommandChangeStage UnPack()
            {
                var _o = new WorldCommandChangeStage();
                return this.UnPackTo(_o);
            }

            public WorldCommandChangeStage UnPackTo(WorldCommandChangeStage _o)
            {
                _o.stageGuid = this.StageGuid;
                _o.mutatorGuid = this.MutatorGuid;
                _o.continueFromPreviousStage = this.ContinueFromPreviousStage;
                _o.maxPlayerCount = this.MaxPlayerCount;
                _o.challengeRating = this.ChallengeRating;
                _o.seed = this.Seed;
                _o.tier = this.Tier;
                _o.isFromVote = this.IsFromVote;
                return _o;
            }

            public static Offset<FbWorldCommandChangeStage> Pack(FlatBufferBuilder builder,
                WorldCommandChangeStage _o,
                IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<FbWorldCommandChangeStage>);
                var _StageGuid = _o.stageGuid == null ? default(StringOffset) : builder.CreateString(_o.stageGuid);
                var _MutatorGuid = _o.mutatorGuid == null ? default(StringOffset) : builder.CreateString(_o.mutatorGuid);
                return CreateFbWorldCommandChangeStage(builder, context,
                    _StageGuid,
                    _MutatorGuid,
                    _o.continueFromPreviousStage,
                    _o.maxPlayerCount,
                    _o.challengeRating,
                    _o.seed,
                    _o.tier,
                    _o.isFromVote);
            }
        }

    }
}

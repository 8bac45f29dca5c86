using FlatBuffers;
using LansaLix.SharedDataLoader;

#if LANSALIX_LOGGING_ENABLED
using static LansaLix.Log;
#endif

namespace LansaLix.Ares
{
    public class WorldCommandSetLifePoints : WorldCommand
    {
        private int lifePoints = 1;

        public WorldCommandSetLifePoints()
        {
        }
        
        public WorldCommandSetLifePoints(int setLifePoints)
        {
            Log.Assert(LogGroups.Gameplay, setLifePoints >= 0, "Expected life points to be 0 or higher");
            lifePoints = setLifePoints;
        }
        
        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandSetLifePoints;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        public override bool IsCheatFromClient()
        {
            return true;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges)
        {
            Log.Info(LogGroups.Gameplay, $"Setting life points to {lifePoints}");
            worldState.GetUnitCombatDB().SetLifePoints(lifePoints);
            worldStateChanges.Add(new WorldStateChangeLifePointsUpdated(lifePoints));
        }

        public struct FbWorldCommandSetLifePoints : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandSetLifePoints GetRootAsFbWorldCommandSetLifePoints(ByteBuffer _bb) { return GetRootAsFbWorldCommandSetLifePoints(_bb, new FbWorldCommandSetLifePoints()); }
            public static FbWorldCommandSetLifePoints GetRootAsFbWorldCommandSetLifePoints(ByteBuffer _bb, FbWorldCommandSetLifePoints obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandSetLifePoints __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public int LifePoints { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }

            public static Offset<FbWorldCommandSetLifePoints> CreateFbWorldCommandSetLifePoints(FlatBufferBuilder builder, IFlatBufferContext context,
               int lifePoints = 0) {
                builder.StartTable(1);
                AddLifePoints(builder, lifePoints);
                return EndFbWorldCommandSetLifePoints(builder);
            }

            public static void StartFbWorldCommandSetLifePoints(FlatBufferBuilder builder) { builder.StartTable(1); }
            public static void AddLifePoints(FlatBufferBuilder builder, int lifePoints) { builder.AddInt(0, lifePoints, 0); }
            public static Offset<FbWorldCommandSetLifePoints> EndFbWorldCommandSetLifePoints(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandSetLifePoints>(o);
            }
            public WorldCommandSetLifePoints UnPack() {
                var _o = new WorldCommandSetLifePoints();
                this.UnPackTo(_o);
                return _o;
            }
            public WorldCommandSetLifePoints UnPackTo(WorldCommandSetLifePoints _o) {
                _o.lifePoints = this.LifePoints;
                return _o;
            }
            public static Offset<FbWorldCommandSetLifePoints> Pack(FlatBufferBuilder builder, WorldCommandSetLifePoints _o, IFlatBufferContext context) {
                if (_o == null) return default(Offset<FbWorldCommandSetLifePoints>);
                return CreateFbWorldCommandSetLifePoints(builder, context,
                  _o.lifePoints);
            }
        }
    }
}

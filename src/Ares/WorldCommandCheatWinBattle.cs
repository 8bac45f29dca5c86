/*
 * Adds a client cheat command that carries no data and, when resolved, only calls the world
 * engine's combat-resolution check with the first flag false and the second true. That is the
 * opposite flag pair from the one the kill cheats pass after zeroing HP. The nested FlatBuffers
 * struct describes a table with zero fields, so packing writes only an empty table and unpacking
 * returns a fresh command unchanged.
 */
using FlatBuffers;
using LansaLix.Ares;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public class WorldCommandCheatWinBattle : WorldCommand
    {
        /// <summary>
        /// There is no state to set, so this is the only constructor and UnPack uses it directly.
        /// </summary>
        public WorldCommandCheatWinBattle() : base() {}

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatWinBattle;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }
        
        public override bool IsCheatFromClient()
        {
            return true;
        }

        public override void Resolve(WorldEngine worldEngine, 
                                     WorldState worldState, 
                                     AssetLibrary assetLibrary, 
                                     WorldStateChanges worldStateChanges)
        {
            // Makes no changes to units itself. All of the effect comes from the helper call, with
            // the first flag false and the second true.
            WorldEngineHelper.CheckForCombatResolution(worldEngine, worldState, assetLibrary, worldStateChanges, false, true);
        }

        public override string ToString()
        {
            // There are no fields to print, so the text is just the class name.
            return $"{nameof(WorldCommandCheatWinBattle)}";
        }
        
        public struct FbWorldCommandCheatWinBattle : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandCheatWinBattle GetRootAsFbWorldCommandCheatWinBattle(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatWinBattle(_bb, new FbWorldCommandCheatWinBattle()); }
            public static FbWorldCommandCheatWinBattle GetRootAsFbWorldCommandCheatWinBattle(ByteBuffer _bb, FbWorldCommandCheatWinBattle obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandCheatWinBattle __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Opens a table with zero field slots.
            /// </summary>
            public static void StartFbWorldCommandCheatWinBattle(FlatBufferBuilder builder) { builder.StartTable(0); }
            public static Offset<FbWorldCommandCheatWinBattle> EndFbWorldCommandCheatWinBattle(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandCheatWinBattle>(o);
            }
            public WorldCommandCheatWinBattle UnPack() {
                var _o = new WorldCommandCheatWinBattle();
                return UnPackTo(_o);
            }
            /// <summary>
            /// There are no fields to copy, so the given object is returned as is.
            /// </summary>
            public WorldCommandCheatWinBattle UnPackTo(WorldCommandCheatWinBattle _o) {
                return _o;
            }
            public static Offset<FbWorldCommandCheatWinBattle> Pack(FlatBufferBuilder builder, WorldCommandCheatWinBattle _o, IFlatBufferContext context) {
                // A null command returns the default offset, and no empty table is written to the
                // builder.
                if (_o == null) return default(Offset<FbWorldCommandCheatWinBattle>);
                StartFbWorldCommandCheatWinBattle(builder);
                return EndFbWorldCommandCheatWinBattle(builder);
            }
        }
    }
}

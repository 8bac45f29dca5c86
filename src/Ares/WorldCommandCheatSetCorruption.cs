/*
 * Client-sendable cheat command that sets or adds to corruption, together with its FlatBuffers
 * table of two fields. Pack writes amount and absolute into a table. GetRoot plus UnPack read them
 * back into a new command. Resolve then uses the absolute flag to choose a BlightHelper call,
 * passing it the unit combat database from the world state and the change list.
 */
using FlatBuffers;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public class WorldCommandCheatSetCorruption : WorldCommand
    {
        /// <summary>
        /// Passed unchanged to BlightHelper in Resolve and stored as table field 0, whose default
        /// is 0.
        /// </summary>
        private int amount;
        /// <summary>
        /// Selects SetCorruption when true and IncrementCorruption when false. Stored as table
        /// field 1, whose default is false.
        /// </summary>
        private bool absolute;

        /// <summary>
        /// Leaves amount at 0 and absolute at false. UnPack builds the command through this
        /// constructor and then overwrites both fields with UnPackTo.
        /// </summary>
        public WorldCommandCheatSetCorruption()
        {
        }
        
        public WorldCommandCheatSetCorruption(int setAmount, bool setAbsolute)
        {
            amount = setAmount;
            absolute = setAbsolute;
        }
        
        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatSetCorruption;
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
        /// Example: amount 5 with absolute false calls IncrementCorruption(5, ...), while amount 5
        /// with absolute true calls SetCorruption(5, ...). Both calls receive the same combat
        /// database and change list.
        /// </summary>
        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if (absolute)
            {
                BlightHelper.SetCorruption(amount, worldState.GetUnitCombatDB(), worldStateChanges);
            }
            else
            {
                BlightHelper.IncrementCorruption(amount, worldState.GetUnitCombatDB(), worldStateChanges);
            }
        }
        
        public struct FbWorldCommandCheatSetCorruption : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static WorldCommandCheatSetCorruption.FbWorldCommandCheatSetCorruption GetRootAsFbWorldCommandCheatSetCorruption(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatSetCorruption(_bb, new WorldCommandCheatSetCorruption.FbWorldCommandCheatSetCorruption()); }
            /// <summary>
            /// The buffer begins with a 32-bit offset to the root table, measured from the current
            /// Position. Adding Position to it gives the table's index in the buffer.
            /// </summary>
            public static WorldCommandCheatSetCorruption.FbWorldCommandCheatSetCorruption GetRootAsFbWorldCommandCheatSetCorruption(ByteBuffer _bb, WorldCommandCheatSetCorruption.FbWorldCommandCheatSetCorruption obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public WorldCommandCheatSetCorruption.FbWorldCommandCheatSetCorruption __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }
            
            /// <summary>
            /// __offset returns 0 when the vtable has no slot for the field, and the getter then
            /// returns 0. FlatBuffers leaves out a field whose value equals its default, so an
            /// amount of 0 is not stored but still reads back as 0.
            /// </summary>
            public int Amount { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            /// <summary>
            /// The bool is stored as a single byte, and any nonzero byte reads as true.
            /// </summary>
            public bool Absolute { get { int o = __p.__offset(6); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
            
            public static Offset<WorldCommandCheatSetCorruption.FbWorldCommandCheatSetCorruption> CreateFbWorldCommandCheatSetCorruption(FlatBufferBuilder builder, IFlatBufferContext context,
                int amount = 0,
                bool absolute = false) {
                // Two slots, matching field indexes 0 and 1 used by AddAmount and AddAbsolute.
                builder.StartTable(2);
                WorldCommandCheatSetCorruption.FbWorldCommandCheatSetCorruption.AddAmount(builder, amount);
                WorldCommandCheatSetCorruption.FbWorldCommandCheatSetCorruption.AddAbsolute(builder, absolute);
                return WorldCommandCheatSetCorruption.FbWorldCommandCheatSetCorruption.EndFbWorldCommandCheatSetCorruption(builder);
            }
            
            public static void StartFbWorldCommandCheatSetCorruption(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddAmount(FlatBufferBuilder builder, int amount) { builder.AddInt(0, amount, 0); }
            public static void AddAbsolute(FlatBufferBuilder builder, bool absolute) { builder.AddBool(1, absolute, false); }
            
            public static Offset<WorldCommandCheatSetCorruption.FbWorldCommandCheatSetCorruption> EndFbWorldCommandCheatSetCorruption(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<WorldCommandCheatSetCorruption.FbWorldCommandCheatSetCorruption>(o);
            }
            
            public WorldCommandCheatSetCorruption UnPack() {
                var _o = new WorldCommandCheatSetCorruption();
                this.UnPackTo(_o);
                return _o;
            }
            
            /// <summary>
            /// The struct is nested in the command class, so it can assign the command's private
            /// fields directly.
            /// </summary>
            public WorldCommandCheatSetCorruption UnPackTo(WorldCommandCheatSetCorruption _o) {
                _o.amount = this.Amount;
                _o.absolute = this.Absolute;
                return _o;
            }
            
            public static Offset<WorldCommandCheatSetCorruption.FbWorldCommandCheatSetCorruption> Pack(FlatBufferBuilder builder, WorldCommandCheatSetCorruption _o, IFlatBufferContext context)
            {
                // A null command returns the default offset instead of writing an empty table.
                if (_o == null) return default(Offset<WorldCommandCheatSetCorruption.FbWorldCommandCheatSetCorruption>);
                return CreateFbWorldCommandCheatSetCorruption(
                    builder, context,
                    _o.amount,
                    _o.absolute);
            }
        }
    }
}

/*
 * Replaces the world's active daily challenges with the list this command carries, and records a
 * WorldStateChangeActiveDailyChallengesRefreshed. The command reports that it cannot be sent from
 * a client. The nested Fb struct stores the list as a vector of FbActiveDailyChallenge tables.
 * Pack builds each element table first, then the vector, then the one-field command table.
 * UnPackTo rebuilds a fresh list element by element.
 */
using System.Collections.Generic;
using FlatBuffers;
using LansaLix.SharedDataLoader;
using Debug = UnityEngine.Debug;

namespace LansaLix.Ares
{
    public class WorldCommandSetActiveDailyChallenges : WorldCommand
    {
        public override FbWorldCommandType   GetFbType()              => FbWorldCommandType.FbWorldCommandSetActiveDailyChallenges;
        public override bool                 CanBeSentFromClient()    => false;
        
        /// <summary>
        /// Starts as an empty list, so ToString and Resolve work on a command built with the
        /// parameterless constructor. UnPackTo replaces it with a new list.
        /// </summary>
        List<ActiveDailyChallenge> activeDailyChallenges = new ();

        public WorldCommandSetActiveDailyChallenges()
        {
        }
        /// <summary>
        /// AddRange copies the caller's elements into this command's own list, so later changes to
        /// the caller's list don't reach it. A null argument throws ArgumentNullException.
        /// </summary>
        public WorldCommandSetActiveDailyChallenges(List<ActiveDailyChallenge> setActiveDailyChallenges)
        {
            activeDailyChallenges.AddRange(setActiveDailyChallenges);
        }
        
        /// <summary>
        /// The list is passed to SetActiveDailyChallenges as it is. The refreshed change is built
        /// with no arguments, so it carries no challenge data itself.
        /// </summary>
        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            worldState.GetWorldGenerationDB().SetActiveDailyChallenges(activeDailyChallenges); 
            
            worldStateChanges.Add(new WorldStateChangeActiveDailyChallengesRefreshed(), false);
        }

        public override string ToString()
        {
            // Shows only the element count. For example, three challenges give
            // "WorldCommandSetActiveDailyChallenges-activeDailyChallenges:3".
            return $"{nameof(WorldCommandSetActiveDailyChallenges)}-{nameof(activeDailyChallenges)}:{activeDailyChallenges.Count}";
        }

        public struct FbWorldCommandSetActiveDailyChallenges : IFlatbufferObject {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandSetActiveDailyChallenges GetRootAsFbWorldCommandSetActiveDailyChallenges(ByteBuffer _bb) { return GetRootAsFbWorldCommandSetActiveDailyChallenges(_bb, new FbWorldCommandSetActiveDailyChallenges()); }
            public static FbWorldCommandSetActiveDailyChallenges GetRootAsFbWorldCommandSetActiveDailyChallenges(ByteBuffer _bb, FbWorldCommandSetActiveDailyChallenges obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandSetActiveDailyChallenges __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// The vector holds 4-byte offsets, so element j is found at the vector start plus j*4,
            /// and __indirect follows that offset to the element table. For example, j = 2 reads
            /// the offset 8 bytes in. j must be below ActiveDailyChallengesLength.
            /// </summary>
            public ActiveDailyChallenge.FbActiveDailyChallenge? ActiveDailyChallenges(int j) { int o = __p.__offset(4); return o != 0 ? (ActiveDailyChallenge.FbActiveDailyChallenge?)(new ActiveDailyChallenge.FbActiveDailyChallenge()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            /// <summary>
            /// A missing vector reads as length 0.
            /// </summary>
            public int ActiveDailyChallengesLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
            public static Offset<FbWorldCommandSetActiveDailyChallenges> CreateFbWorldCommandSetActiveDailyChallenges(FlatBufferBuilder builder, IFlatBufferContext context,
               VectorOffset activeDailyChallengesOffset = default(VectorOffset)) {
                builder.StartTable(1);
                FbWorldCommandSetActiveDailyChallenges.AddActiveDailyChallenges(builder, activeDailyChallengesOffset);
                return FbWorldCommandSetActiveDailyChallenges.EndFbWorldCommandSetActiveDailyChallenges(builder);
            }

            public static void StartFbWorldCommandSetActiveDailyChallenges(FlatBufferBuilder builder) { builder.StartTable(1); }
            public static void AddActiveDailyChallenges(FlatBufferBuilder builder, VectorOffset activeDailyChallengesOffset) { builder.AddOffset(0, activeDailyChallengesOffset.Value, 0); }
            /// <summary>
            /// Offsets are added from last to first because the builder writes back to front, which
            /// leaves data[0] first in the finished vector.
            /// </summary>
            public static VectorOffset CreateActiveDailyChallengesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<ActiveDailyChallenge.FbActiveDailyChallenge>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            /// <summary>
            /// Adds the whole offset array in one call instead of element by element.
            /// </summary>
            public static VectorOffset CreateActiveDailyChallengesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<ActiveDailyChallenge.FbActiveDailyChallenge>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartActiveDailyChallengesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static Offset<FbWorldCommandSetActiveDailyChallenges> EndFbWorldCommandSetActiveDailyChallenges(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandSetActiveDailyChallenges>(o);
            }
            public WorldCommandSetActiveDailyChallenges UnPack() {
                var _o = new WorldCommandSetActiveDailyChallenges();
                this.UnPackTo(_o);
                return _o;
            }
            public WorldCommandSetActiveDailyChallenges UnPackTo(WorldCommandSetActiveDailyChallenges _o) {
                // A missing vector gives an empty list rather than null. A missing element becomes
                // a null entry.
                _o.activeDailyChallenges = new List<ActiveDailyChallenge>();
                for(int j = 0; j < this.ActiveDailyChallengesLength; j++)
                    _o.activeDailyChallenges.Add(this.ActiveDailyChallenges(j).HasValue ? this.ActiveDailyChallenges(j).Value.UnPack() : null);
                return _o;
            }
            
            public static Offset<FbWorldCommandSetActiveDailyChallenges> Pack(FlatBufferBuilder builder, WorldCommandSetActiveDailyChallenges _o, IFlatBufferContext context) {
                if (_o == null) return new Offset<FbWorldCommandSetActiveDailyChallenges>();
                var _activeDailyChallenges = default(VectorOffset);
                // A null list keeps the default vector offset, so the field is left out and
                // unpacks as an empty list.
                if (_o.activeDailyChallenges != null) {
                    var __activeDailyChallenges = new Offset<ActiveDailyChallenge.FbActiveDailyChallenge>[_o.activeDailyChallenges.Count];
                    // Every element table is finished before the vector starts, since nothing else
                    // may be built while a vector is open.
                    for (var _j = 0; _j < __activeDailyChallenges.Length; ++_j) { __activeDailyChallenges[_j] = ActiveDailyChallenge.FbActiveDailyChallenge.Pack(builder, _o.activeDailyChallenges[_j], context); }
                    _activeDailyChallenges = CreateActiveDailyChallengesVector(builder, context, __activeDailyChallenges);
                }
                return CreateFbWorldCommandSetActiveDailyChallenges(
                    builder, context,
                    _activeDailyChallenges);
            }
        }
        
    }
}

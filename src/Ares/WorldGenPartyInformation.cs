/*
 * Keeps the party details that feed world generation as four string lists (character classes,
 * equipped trinkets, status effects, prohibited stage books), and converts them to and from JSON,
 * Unity serialization and FlatBuffers. The nested FlatBuffers struct reads a table lazily from a
 * ByteBuffer. UnPackTo copies each vector into fresh lists on a WorldGenPartyInformation. Pack
 * writes all strings and vectors first, then builds the table that points at them. Outside the
 * buffer path, CopyTo moves the lists between instances. GetVerifyHash folds the lists into a
 * running hash in a fixed order.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace LansaLix.Ares {
    /// <summary>
    /// Read-only access goes through IReadonly or the IReadOnlyList properties. Mutation goes only
    /// through the constructor, CopyTo and UnPackTo, which reach the private fields directly.
    /// </summary>
    [System.Serializable]
    public class WorldGenPartyInformation : IVerifyHash, ICopyTo<WorldGenPartyInformation>,
        WorldGenPartyInformation.IReadonly {

        /// <summary>
        /// A view over an existing buffer, not a copy. Every accessor decodes bytes on demand, so
        /// the ByteBuffer must stay unchanged while the struct is in use.
        /// </summary>
        public struct FbWorldGenPartyInformation : FlatBuffers.IFlatbufferObject {
            /// <summary>
            /// Holds the table position and buffer set by __init. A default-constructed struct has
            /// no buffer, so accessors on it will fail until __assign or GetRootAs is called.
            /// </summary>
            private FlatBuffers.Table __p;
            public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static WorldGenPartyInformation.FbWorldGenPartyInformation GetRootAsFbWorldGenPartyInformation(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbWorldGenPartyInformation(_bb, new WorldGenPartyInformation.FbWorldGenPartyInformation()); }
            /// <summary>
            /// The first int at the buffer's current Position is the root table's offset, relative
            /// to that Position. For example, Position 8 holding 12 places the table at byte 20.
            /// </summary>
            public static WorldGenPartyInformation.FbWorldGenPartyInformation GetRootAsFbWorldGenPartyInformation(FlatBuffers.ByteBuffer _bb, WorldGenPartyInformation.FbWorldGenPartyInformation obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
            public WorldGenPartyInformation.FbWorldGenPartyInformation __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Vtable slot 4 is field 0; each later field adds 2 (6, 8, 10). Vector elements are
            /// 4-byte string offsets, so element j sits at vector start + j*4. An absent field
            /// returns null, and j is not range-checked here.
            /// </summary>
            public string CharacterClasses(int j) { int o = __p.__offset(4); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
            /// <summary>
            /// An absent vector reports length 0, so loops bounded by this length simply skip a
            /// missing field.
            /// </summary>
            public int CharacterClassesLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
            public string EquippedTrinkets(int j) { int o = __p.__offset(6); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
            public int EquippedTrinketsLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }
            public string StatusEffectsInfluencingWorldGen(int j) { int o = __p.__offset(8); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
            public int StatusEffectsInfluencingWorldGenLength { get { int o = __p.__offset(8); return o != 0 ? __p.__vector_len(o) : 0; } }
            public string ProhibitedStageBooks(int j) { int o = __p.__offset(10); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
            public int ProhibitedStageBooksLength { get { int o = __p.__offset(10); return o != 0 ? __p.__vector_len(o) : 0; } }

            /// <summary>
            /// All four vector offsets must already be finished in this builder before the call,
            /// since FlatBuffers cannot build a vector while a table is open. A default offset
            /// leaves that field out of the table.
            /// </summary>
            public static FlatBuffers.Offset<WorldGenPartyInformation.FbWorldGenPartyInformation> CreateFbWorldGenPartyInformation(FlatBuffers.FlatBufferBuilder builder,
                IFlatBufferContext context,
                FlatBuffers.VectorOffset characterClassesOffset = default,
                FlatBuffers.VectorOffset equippedTrinketsOffset = default,
                FlatBuffers.VectorOffset statusEffectsInfluencingWorldGenOffset = default,
                FlatBuffers.VectorOffset prohibitedStageBooksOffset = default) {
                // The 4 is the field count and must match the highest field index plus one used by
                // the Add methods.
                builder.StartTable(4);
                // Fields are added from index 3 down to 0. The slot index passed inside each Add
                // method decides the layout, not the call order.
                WorldGenPartyInformation.FbWorldGenPartyInformation.AddProhibitedStageBooks(builder, prohibitedStageBooksOffset);
                WorldGenPartyInformation.FbWorldGenPartyInformation.AddStatusEffectsInfluencingWorldGen(builder, statusEffectsInfluencingWorldGenOffset);
                WorldGenPartyInformation.FbWorldGenPartyInformation.AddEquippedTrinkets(builder, equippedTrinketsOffset);
                WorldGenPartyInformation.FbWorldGenPartyInformation.AddCharacterClasses(builder, characterClassesOffset);
                return WorldGenPartyInformation.FbWorldGenPartyInformation.EndFbWorldGenPartyInformation(builder);
            }

            public static void StartFbWorldGenPartyInformation(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(4); }
            /// <summary>
            /// With a default of 0, the builder drops a zero offset, so a default VectorOffset
            /// leaves the slot empty and readers see length 0.
            /// </summary>
            public static void AddCharacterClasses(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset characterClassesOffset) { builder.AddOffset(0, characterClassesOffset.Value, 0); }
            /// <summary>
            /// The builder writes from the back of the buffer, so elements are added last to first
            /// to come out in the original order when read.
            /// </summary>
            public static FlatBuffers.VectorOffset CreateCharacterClassesVector(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            /// <summary>
            /// Copies the offset array in one call instead of looping. The values are passed as
            /// given rather than through AddOffset as in the looped version.
            /// </summary>
            public static FlatBuffers.VectorOffset CreateCharacterClassesVectorBlock(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            /// <summary>
            /// For manual building: after this, the caller adds numElems string offsets in reverse
            /// order and ends the vector with builder.EndVector.
            /// </summary>
            public static void StartCharacterClassesVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddEquippedTrinkets(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset equippedTrinketsOffset) { builder.AddOffset(1, equippedTrinketsOffset.Value, 0); }
            public static FlatBuffers.VectorOffset CreateEquippedTrinketsVector(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static FlatBuffers.VectorOffset CreateEquippedTrinketsVectorBlock(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartEquippedTrinketsVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddStatusEffectsInfluencingWorldGen(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset statusEffectsInfluencingWorldGenOffset) { builder.AddOffset(2, statusEffectsInfluencingWorldGenOffset.Value, 0); }
            public static FlatBuffers.VectorOffset CreateStatusEffectsInfluencingWorldGenVector(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static FlatBuffers.VectorOffset CreateStatusEffectsInfluencingWorldGenVectorBlock(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartStatusEffectsInfluencingWorldGenVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddProhibitedStageBooks(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset prohibitedStageBooksOffset) { builder.AddOffset(3, prohibitedStageBooksOffset.Value, 0); }
            public static FlatBuffers.VectorOffset CreateProhibitedStageBooksVector(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static FlatBuffers.VectorOffset CreateProhibitedStageBooksVectorBlock(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartProhibitedStageBooksVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            /// <summary>
            /// Closes the table opened by StartTable and wraps its position in a typed offset for
            /// use as a root or nested reference.
            /// </summary>
            public static FlatBuffers.Offset<WorldGenPartyInformation.FbWorldGenPartyInformation> EndFbWorldGenPartyInformation(FlatBuffers.FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new FlatBuffers.Offset<WorldGenPartyInformation.FbWorldGenPartyInformation>(o);
            }
            /// <summary>
            /// Allocates a new object and fills it through UnPackTo, so both paths yield the same
            /// contents.
            /// </summary>
            public WorldGenPartyInformation UnPack() {
                var _o = new WorldGenPartyInformation();
                this.UnPackTo(_o);
                return _o;
            }
            /// <summary>
            /// Each field gets a new list instead of being cleared, so list references that callers
            /// got earlier from _o keep their old contents. A field absent from the buffer becomes
            /// an empty list, not null.
            /// </summary>
            public WorldGenPartyInformation UnPackTo(WorldGenPartyInformation _o) {
                _o.characterClasses = new List<string>();
                for (var _j = 0; _j < this.CharacterClassesLength; ++_j)
                {_o.characterClasses.Add(this.CharacterClasses(_j));}
                _o.equippedTrinkets = new List<string>();
                for (var _j = 0; _j < this.EquippedTrinketsLength; ++_j)
                {_o.equippedTrinkets.Add(this.EquippedTrinkets(_j));}
                _o.statusEffectsInfluencingWorldGen = new List<string>();
                for (var _j = 0; _j < this.StatusEffectsInfluencingWorldGenLength; ++_j)
                {_o.statusEffectsInfluencingWorldGen.Add(this.StatusEffectsInfluencingWorldGen(_j));}
                _o.prohibitedStageBooks = new List<string>();
                for (var _j = 0; _j < this.ProhibitedStageBooksLength; ++_j)
                {_o.prohibitedStageBooks.Add(this.ProhibitedStageBooks(_j));}
                return _o;
            }
            /// <summary>
            /// Strings are created before their vector and all vectors before the table, as the
            /// builder requires. A null list is written as an absent field, which UnPack reads back
            /// as an empty list.
            /// </summary>
            public static FlatBuffers.Offset<WorldGenPartyInformation.FbWorldGenPartyInformation> Pack(FlatBuffers.FlatBufferBuilder builder, WorldGenPartyInformation _o, IFlatBufferContext context) {
                // A null object gives offset 0. The caller must not treat that as a real table.
                if (_o == null) return default(FlatBuffers.Offset<WorldGenPartyInformation.FbWorldGenPartyInformation>);
                var _characterClasses = default(FlatBuffers.VectorOffset);
                // An empty but non-null list still writes a zero-length vector, unlike a null
                // list.
                if (_o.characterClasses != null) {
                    var __characterClasses = new FlatBuffers.StringOffset[_o.characterClasses.Count];
                    for (var _j = 0; _j < __characterClasses.Length; ++_j) { __characterClasses[_j] = builder.CreateString(_o.characterClasses[_j]); }
                    _characterClasses = CreateCharacterClassesVector(builder, context, __characterClasses);
                }
                var _equippedTrinkets = default(FlatBuffers.VectorOffset);
                if (_o.equippedTrinkets != null) {
                    var __equippedTrinkets = new FlatBuffers.StringOffset[_o.equippedTrinkets.Count];
                    for (var _j = 0; _j < __equippedTrinkets.Length; ++_j) { __equippedTrinkets[_j] = builder.CreateString(_o.equippedTrinkets[_j]); }
                    _equippedTrinkets = CreateEquippedTrinketsVector(builder, context, __equippedTrinkets);
                }
                var _statusEffectsInfluencingWorldGen = default(FlatBuffers.VectorOffset);
                if (_o.statusEffectsInfluencingWorldGen != null) {
                    var __statusEffectsInfluencingWorldGen = new FlatBuffers.StringOffset[_o.statusEffectsInfluencingWorldGen.Count];
                    for (var _j = 0; _j < __statusEffectsInfluencingWorldGen.Length; ++_j) { __statusEffectsInfluencingWorldGen[_j] = builder.CreateString(_o.statusEffectsInfluencingWorldGen[_j]); }
                    _statusEffectsInfluencingWorldGen = CreateStatusEffectsInfluencingWorldGenVector(builder, context, __statusEffectsInfluencingWorldGen);
                }
                var _prohibitedStageBooks = default(FlatBuffers.VectorOffset);
                if (_o.prohibitedStageBooks != null) {
                    var __prohibitedStageBooks = new FlatBuffers.StringOffset[_o.prohibitedStageBooks.Count];
                    for (var _j = 0; _j < __prohibitedStageBooks.Length; ++_j) { __prohibitedStageBooks[_j] = builder.CreateString(_o.prohibitedStageBooks[_j]); }
                    _prohibitedStageBooks = CreateProhibitedStageBooksVector(builder, context, __prohibitedStageBooks);
                }
                // Hands the four finished offsets to the one-call table builder, which opens and
                // closes the table itself.
                return CreateFbWorldGenPartyInformation(
                    builder,
                    context,
                    _characterClasses,
                    _equippedTrinkets,
                    _statusEffectsInfluencingWorldGen,
                    _prohibitedStageBooks);
            }
        }

        /// <summary>
        /// The lists are fed in this fixed order (status effects, classes, trinkets, stage books),
        /// which differs from declaration order. Reordering these calls changes the resulting hash.
        /// The returned value is the hash held by the passed-in VerifyHash after these additions,
        /// so earlier state in that instance affects it.
        /// </summary>
        public int GetVerifyHash(VerifyHash verifyHash) {
            verifyHash.AdvanceList(this.statusEffectsInfluencingWorldGen, "GetVerifyHash", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\WorldGen\\WorldGenPartyInformation.cs", 47);
            verifyHash.AdvanceList(this.characterClasses, "GetVerifyHash", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\WorldGen\\WorldGenPartyInformation.cs", 48);
            verifyHash.AdvanceList(this.equippedTrinkets, "GetVerifyHash", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\WorldGen\\WorldGenPartyInformation.cs", 49);
            verifyHash.AdvanceList(this.prohibitedStageBooks, "GetVerifyHash", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\WorldGen\\WorldGenPartyInformation.cs", 50);
            return verifyHash.hash;
        }

        /// <summary>
        /// Read-only contract for consumers. The four properties return the live backing lists, so
        /// holders see later changes made through CopyTo or the constructor.
        /// </summary>
        public interface IReadonly {
            IReadOnlyList<string> StatusEffectsInfluencingWorldGen { get; }
            IReadOnlyList<string> CharacterClasses { get; }
            IReadOnlyList<string> EquippedTrinkets { get; }
            IReadOnlyList<string> ProhibitedStageBooks { get; }
        }

        /// <summary>
        /// Leaves all four lists as the empty lists from the field initializers.
        /// </summary>
        public WorldGenPartyInformation() { }

        /// <summary>
        /// Field initializers run before this body, so every destination list exists when
        /// ShallowCopyTo is called on it. Arguments are passed in declaration order, but copying
        /// follows the hashing order.
        /// </summary>
        public WorldGenPartyInformation(List<string> setCharacterClasses, List<string> setEquippedTrinkets, List<string> setStatusEffectsInfluencingWorldGen, List<string> setProhibitedStageBooks) {
            setStatusEffectsInfluencingWorldGen.ShallowCopyTo(statusEffectsInfluencingWorldGen);
            setCharacterClasses.ShallowCopyTo(characterClasses);
            setEquippedTrinkets.ShallowCopyTo(equippedTrinkets);
            setProhibitedStageBooks.ShallowCopyTo(prohibitedStageBooks);
        }

        /// <summary>
        /// Short JSON keys are the persisted names. Renaming them breaks reading data written with
        /// the old keys.
        /// </summary>
        [JsonProperty("cc")]
        [SerializeField]
        private List<string> characterClasses = new List<string>();
        /// <summary>
        /// Returns the backing list itself as a read-only view, with no copy.
        /// </summary>
        public IReadOnlyList<string> CharacterClasses => characterClasses;

        [JsonProperty("et")]
        [SerializeField]
        private List<string> equippedTrinkets = new List<string>();
        public IReadOnlyList<string> EquippedTrinkets => equippedTrinkets;

        [JsonProperty("se")]
        [SerializeField]
        private List<string> statusEffectsInfluencingWorldGen = new List<string>();
        public IReadOnlyList<string> StatusEffectsInfluencingWorldGen => statusEffectsInfluencingWorldGen;

        [JsonProperty("ab")]
        [SerializeField]
        private List<string> prohibitedStageBooks = new List<string>();
        public IReadOnlyList<string> ProhibitedStageBooks => prohibitedStageBooks;

        /// <summary>
        /// Copies into the existing lists of dest rather than replacing them, so references dest
        /// already handed out stay attached. A null dest throws NullReferenceException at the first
        /// dereference. Returns dest so calls can be chained.
        /// </summary>
        public WorldGenPartyInformation CopyTo(WorldGenPartyInformation dest) {
            statusEffectsInfluencingWorldGen.ShallowCopyTo(dest.statusEffectsInfluencingWorldGen);
            characterClasses.ShallowCopyTo(dest.characterClasses);
            equippedTrinkets.ShallowCopyTo(dest.equippedTrinkets);
            prohibitedStageBooks.ShallowCopyTo(dest.prohibitedStageBooks);
            return dest;
        }
    }
}

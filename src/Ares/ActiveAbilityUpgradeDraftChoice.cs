/*
 * Holds one choice of an upgrade draft as three guid strings and supports copying, verify hashing,
 * read-only access and conversion to and from a FlatBuffers table. ActiveAbilityUpgradeDraft finds
 * and deduplicates choices by GetAbilityUpgradeGuid, and the constructor with arguments asserts
 * that guid is not empty. Pack writes each non-null string before opening the table. UnPackTo
 * reads the three strings back, with absent ones becoming null.
 */
using System;
using FlatBuffers;

namespace LansaLix.Ares
{
    /// <summary>
    /// Implementing IReadonly lets a draft hand out its choice list without exposing setters.
    /// </summary>
    public class ActiveAbilityUpgradeDraftChoice : IVerifyHash, ICopyTo<ActiveAbilityUpgradeDraftChoice>, ActiveAbilityUpgradeDraftChoice.IReadonly
    {
        /// <summary>
        /// All three fields start empty, and the parameterless constructor that UnPack uses keeps
        /// them so until they are filled.
        /// </summary>
        string abilityUpgradeGuid = string.Empty;
        string abilityToUpgradeGuid = string.Empty;
        string bonusAbilityUpgradeGuid = string.Empty;

        public string GetAbilityUpgradeGuid()
        {
            return abilityUpgradeGuid;
        }

        public string GetAbilityToUpgradeGuid()
        {
            return abilityToUpgradeGuid;
        }

        public string GetBonusAbilityUpgradeGuid()
        {
            return bonusAbilityUpgradeGuid;
        }

        public ActiveAbilityUpgradeDraftChoice()
        {

        }

        /// <summary>
        /// Only the first guid is asserted non-empty; the other two may be null or empty. Pack
        /// omits a null one, and it reads back as null.
        /// </summary>
        public ActiveAbilityUpgradeDraftChoice(string setAbilityUpgradeGuid,
                                       string setAbilityToUpgradeGuid,
                                       string setBonusAbilityUpgradeGuid)
        {
            Log.Assert(LogGroups.Engine, !String.IsNullOrEmpty(setAbilityUpgradeGuid));

            this.abilityUpgradeGuid = setAbilityUpgradeGuid;
            this.abilityToUpgradeGuid = setAbilityToUpgradeGuid;
            this.bonusAbilityUpgradeGuid = setBonusAbilityUpgradeGuid;
        }

        /// <summary>
        /// Strings are immutable, so sharing the references between source and dest gives an
        /// independent copy. Returning dest allows use in expressions such as GetChoice's copy.
        /// </summary>
        public ActiveAbilityUpgradeDraftChoice CopyTo(ActiveAbilityUpgradeDraftChoice dest)
        {
            dest.abilityUpgradeGuid = this.abilityUpgradeGuid;
            dest.abilityToUpgradeGuid = this.abilityToUpgradeGuid;
            dest.bonusAbilityUpgradeGuid = this.bonusAbilityUpgradeGuid;
            return dest;
        }

        /// <summary>
        /// The three fields are folded in a fixed order; swapping them changes the hash for the
        /// same data.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(this.abilityUpgradeGuid);
            hash.Advance(this.abilityToUpgradeGuid);
            hash.Advance(this.bonusAbilityUpgradeGuid);

            return hash.hash;
        }

        /// <summary>
        /// Only getters and CopyTo are exposed, so holders of this interface can read a choice or
        /// copy it out but not change it.
        /// </summary>
        public interface IReadonly
        {
            string GetAbilityUpgradeGuid();
            string GetAbilityToUpgradeGuid();
            string GetBonusAbilityUpgradeGuid();
            ActiveAbilityUpgradeDraftChoice CopyTo(ActiveAbilityUpgradeDraftChoice dest);
        }

        /// <summary>
        /// A view over a ByteBuffer table with three string slots at vtable offsets 4, 6 and 8.
        /// </summary>
        public struct FbActiveAbilityUpgradeDraftChoice: IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static ActiveAbilityUpgradeDraftChoice.FbActiveAbilityUpgradeDraftChoice GetRootAsFbActiveAbilityUpgradeDraftChoice(ByteBuffer _bb) { return GetRootAsFbActiveAbilityUpgradeDraftChoice(_bb, new ActiveAbilityUpgradeDraftChoice.FbActiveAbilityUpgradeDraftChoice()); }
            /// <summary>
            /// The first int at the buffer position is the offset of the root table relative to
            /// that position.
            /// </summary>
            public static ActiveAbilityUpgradeDraftChoice.FbActiveAbilityUpgradeDraftChoice GetRootAsFbActiveAbilityUpgradeDraftChoice(ByteBuffer _bb, ActiveAbilityUpgradeDraftChoice.FbActiveAbilityUpgradeDraftChoice obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public ActiveAbilityUpgradeDraftChoice.FbActiveAbilityUpgradeDraftChoice __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// A missing string field reads as null instead of the class's empty default.
            /// </summary>
            public string AbilityUpgradeGuid { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            /// <summary>
            /// These return the raw UTF-8 bytes of the field without building a string, and give
            /// null when the field is absent.
            /// </summary>
            public ArraySegment<byte>? GetAbilityUpgradeGuidBytes() { return __p.__vector_as_arraysegment(4); }
            public byte[] GetAbilityUpgradeGuidArray() { return __p.__vector_as_array<byte>(4); }
            public string AbilityToUpgradeGuid { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            public ArraySegment<byte>? GetAbilityToUpgradeGuidBytes() { return __p.__vector_as_arraysegment(6); }
            public byte[] GetAbilityToUpgradeGuidArray() { return __p.__vector_as_array<byte>(6); }
            public string BonusAbilityUpgradeGuid { get { int o = __p.__offset(8); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            public ArraySegment<byte>? GetBonusAbilityUpgradeGuidBytes() { return __p.__vector_as_arraysegment(8); }
            public byte[] GetBonusAbilityUpgradeGuidArray() { return __p.__vector_as_array<byte>(8); }
            public static Offset<ActiveAbilityUpgradeDraftChoice.FbActiveAbilityUpgradeDraftChoice> CreateFbActiveAbilityUpgradeDraftChoice(FlatBufferBuilder builder, IFlatBufferContext context,
                StringOffset abilityUpgradeGuidOffset = default(StringOffset),
                StringOffset abilityToUpgradeGuidOffset = default(StringOffset),
                StringOffset bonusAbilityUpgradeGuidOffset = default(StringOffset))
            {
                // The three strings must already be in the buffer, because the builder cannot
                // create them while this table is open.
                builder.StartTable(3);
                ActiveAbilityUpgradeDraftChoice.FbActiveAbilityUpgradeDraftChoice.AddBonusAbilityUpgradeGuid(builder, bonusAbilityUpgradeGuidOffset);
                ActiveAbilityUpgradeDraftChoice.FbActiveAbilityUpgradeDraftChoice.AddAbilityToUpgradeGuid(builder, abilityToUpgradeGuidOffset);
                ActiveAbilityUpgradeDraftChoice.FbActiveAbilityUpgradeDraftChoice.AddAbilityUpgradeGuid(builder, abilityUpgradeGuidOffset);
                return ActiveAbilityUpgradeDraftChoice.FbActiveAbilityUpgradeDraftChoice.EndFbActiveAbilityUpgradeDraftChoice(builder);
            }

            public static void StartFbActiveAbilityUpgradeDraftChoice(FlatBufferBuilder builder) { builder.StartTable(3); }
            /// <summary>
            /// Each Add call writes the offset into slot 0, 1 or 2, and an offset of 0 counts as
            /// the default and is omitted.
            /// </summary>
            public static void AddAbilityUpgradeGuid(FlatBufferBuilder builder, StringOffset abilityUpgradeGuidOffset) { builder.AddOffset(0, abilityUpgradeGuidOffset.Value, 0); }
            public static void AddAbilityToUpgradeGuid(FlatBufferBuilder builder, StringOffset abilityToUpgradeGuidOffset) { builder.AddOffset(1, abilityToUpgradeGuidOffset.Value, 0); }
            public static void AddBonusAbilityUpgradeGuid(FlatBufferBuilder builder, StringOffset bonusAbilityUpgradeGuidOffset) { builder.AddOffset(2, bonusAbilityUpgradeGuidOffset.Value, 0); }
            public static Offset<ActiveAbilityUpgradeDraftChoice.FbActiveAbilityUpgradeDraftChoice> EndFbActiveAbilityUpgradeDraftChoice(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<ActiveAbilityUpgradeDraftChoice.FbActiveAbilityUpgradeDraftChoice>(o);
            }


            public ActiveAbilityUpgradeDraftChoice UnPack()
            {
                var _o = new ActiveAbilityUpgradeDraftChoice();
                return UnPackTo(_o);
            }

            /// <summary>
            /// Every field is overwritten, including with null for absent strings, so nothing from
            /// a reused target survives.
            /// </summary>
            public ActiveAbilityUpgradeDraftChoice UnPackTo(ActiveAbilityUpgradeDraftChoice _o)
            {
                _o.abilityUpgradeGuid = this.AbilityUpgradeGuid;
                _o.abilityToUpgradeGuid = this.AbilityToUpgradeGuid;
                _o.bonusAbilityUpgradeGuid = this.BonusAbilityUpgradeGuid;
                return _o;
            }

            public static Offset<ActiveAbilityUpgradeDraftChoice.FbActiveAbilityUpgradeDraftChoice>Pack(FlatBufferBuilder builder, ActiveAbilityUpgradeDraftChoice _o, IFlatBufferContext context)
            {
                // A null choice packs to the default offset of 0 instead of a table.
                if(_o == null)
                    return default(Offset<ActiveAbilityUpgradeDraftChoice.FbActiveAbilityUpgradeDraftChoice>);
                // Strings are created first, in this order, and then passed to
                // CreateFbActiveAbilityUpgradeDraftChoice, which opens and closes the table.
                var _abilityUpgradeGuid = _o.abilityUpgradeGuid != null ? builder.CreateString(_o.abilityUpgradeGuid) : default(StringOffset);
                var _abilityToUpgradeGuid = _o.abilityToUpgradeGuid != null ? builder.CreateString(_o.abilityToUpgradeGuid) : default(StringOffset);
                var _bonusAbilityUpgradeGuid = _o.bonusAbilityUpgradeGuid != null ? builder.CreateString(_o.bonusAbilityUpgradeGuid) : default(StringOffset);
                return CreateFbActiveAbilityUpgradeDraftChoice(builder, context, _abilityUpgradeGuid, _abilityToUpgradeGuid, _bonusAbilityUpgradeGuid);
            }
        }
    }
}

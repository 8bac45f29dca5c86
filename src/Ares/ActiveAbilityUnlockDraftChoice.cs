/*
 * Describes one unlockable ability as an ability data id together with the list of allowed
 * location indices. The IReadonly interface exposes its getters and CopyTo, and
 * ActiveAbilityUnlockDraft uses it to hand out choices without setters. CopyTo and GetVerifyHash
 * cover the same two fields in a fixed order. The nested FlatBuffers struct serializes the id as a
 * string and the indices as an int vector, and restores them again.
 */
using System;
using System.Collections.Generic;

namespace LansaLix.Ares
{
    /// <summary>
    /// The class carries both the read-only view and the mutable state, so whoever holds the
    /// concrete type can still change it through CopyTo targets.
    /// </summary>
    public class ActiveAbilityUnlockDraftChoice : IVerifyHash, ICopyTo<ActiveAbilityUnlockDraftChoice>, ActiveAbilityUnlockDraftChoice.IReadonly
    {
        public interface IReadonly
        {
            string GetAbilityDataId();
            /// <summary>
            /// CopyTo sits on the read-only interface so readers can take a copy without gaining
            /// access to the stored fields.
            /// </summary>
            IReadOnlyList<int> GetAllowedAbilityLocationIndices();
            ActiveAbilityUnlockDraftChoice CopyTo(ActiveAbilityUnlockDraftChoice dest);
        }

        public string GetAbilityDataId()
        {
            return abilityDataId;
        }

        /// <summary>
        /// Returns the stored list itself, typed as read-only, and not a copy.
        /// </summary>
        public IReadOnlyList<int> GetAllowedAbilityLocationIndices()
        {
            return allowedAbilityLocationIndices;
        }

        private string abilityDataId = string.Empty;
        private List<int> allowedAbilityLocationIndices = new List<int>();
        

        /// <summary>
        /// Skips the asserts in the other constructor, so an instance made here starts with an
        /// empty id and no indices until it is filled by CopyTo or UnPackTo.
        /// </summary>
        public ActiveAbilityUnlockDraftChoice()
        {

        }

        public ActiveAbilityUnlockDraftChoice(string setAbilityDataId, IReadOnlyList<int> setAllowedAbilityLocationIndices)
        {
            // Both checks run before any field is set, and they require a non-empty id and at
            // least one allowed index.
            Log.Assert(LogGroups.Engine, !string.IsNullOrEmpty(setAbilityDataId));
            Log.Assert(LogGroups.Engine, setAllowedAbilityLocationIndices.Count > 0);

            abilityDataId = setAbilityDataId;
            setAllowedAbilityLocationIndices.ShallowCopyTo(allowedAbilityLocationIndices);
        }

        /// <summary>
        /// Returns dest so that calls can be chained. GetChoice relies on this shape through the
        /// read-only interface.
        /// </summary>
        public ActiveAbilityUnlockDraftChoice CopyTo(ActiveAbilityUnlockDraftChoice dest)
        {
            dest.abilityDataId = abilityDataId;
            allowedAbilityLocationIndices.ShallowCopyTo(dest.allowedAbilityLocationIndices);
            return dest;
        }

        /// <summary>
        /// Feeds the id first and then the index list, and returns the hash value after both.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(abilityDataId);
            hash.AdvanceList(allowedAbilityLocationIndices);
            return hash.hash;
        }

        #region Flatbuffer Mapping

        public struct FbActiveAbilityUnlockDraftChoice : FlatBuffers.IFlatbufferObject
        {
            private FlatBuffers.Table __p;

            public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }

            public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }

            public static FbActiveAbilityUnlockDraftChoice GetRootAsFbActiveAbilityUnlockDraftChoice(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbActiveAbilityUnlockDraftChoice(_bb, new FbActiveAbilityUnlockDraftChoice()); }
            /// <summary>
            /// The first int at Position is the root offset, relative to Position, so the sum is
            /// the table's absolute start.
            /// </summary>
            public static FbActiveAbilityUnlockDraftChoice GetRootAsFbActiveAbilityUnlockDraftChoice(FlatBuffers.ByteBuffer _bb, FbActiveAbilityUnlockDraftChoice obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }

            public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }

            public FbActiveAbilityUnlockDraftChoice __assign(int _i, FlatBuffers.ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            /// <summary>
            /// Slot 4 holds field 0 (the id) and slot 6 holds field 1 (the indices). An absent id
            /// reads as null.
            /// </summary>
            public string AbilityDataId { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            public ArraySegment<byte>? GetAbilityDataIdBytes() { return __p.__vector_as_arraysegment(4); }
            public byte[] GetAbilityDataIdArray() { return __p.__vector_as_array<byte>(4); }
            public int AllowedAbilityLocationIndices(int j)
            {
                int o = __p.__offset(6);
                // Each index is a 4-byte int, so entry j is at vector start plus j*4. For example,
                // with [2, 5], j = 1 reads start + 4 and gives 5. An absent vector returns 0,
                // which can't be told apart from a stored 0.
                return o != 0 ? __p.bb.GetInt(__p.__vector(o) + j * 4) : 0;
            }
            /// <summary>
            /// This returns 0 when the vector is absent, so the loop in UnPackTo then reads
            /// nothing.
            /// </summary>
            public int AllowedAbilityLocationIndicesLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }
            public ArraySegment<byte>? GetAllowedAbilityLocationIndicesBytes() { return __p.__vector_as_arraysegment(6); }
            public int[] GetAllowedAbilityLocationIndicesArray() { return __p.__vector_as_array<int>(6); }
            public static FlatBuffers.Offset<FbActiveAbilityUnlockDraftChoice> CreateFbActiveAbilityUnlockDraftChoice(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context,
                FlatBuffers.StringOffset abilityDataIdOffset = default(FlatBuffers.StringOffset),
                FlatBuffers.VectorOffset allowedAbilityLocationIndicesOffset = default(FlatBuffers.VectorOffset))
            {
                builder.StartTable(2);
                AddAllowedAbilityLocationIndices(builder, allowedAbilityLocationIndicesOffset);
                AddAbilityDataId(builder, abilityDataIdOffset);
                return EndFbActiveAbilityUnlockDraftChoice(builder);
            }

            public static void StartFbActiveAbilityUnlockDraftChoice(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddAbilityDataId(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.StringOffset abilityDataIdOffset) { builder.AddOffset(0, abilityDataIdOffset.Value, 0); }
            public static void AddAllowedAbilityLocationIndices(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset allowedAbilityLocationIndicesOffset) { builder.AddOffset(1, allowedAbilityLocationIndicesOffset.Value, 0); }
            /// <summary>
            /// The builder writes from back to front, so for [2, 5] it adds 5 and then 2, leaving 2
            /// first in the finished vector.
            /// </summary>
            public static FlatBuffers.VectorOffset CreateAllowedAbilityLocationIndicesVector(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, int[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddInt(data[i]); return builder.EndVector(); }
            /// <summary>
            /// Copies the whole array in one call instead of adding one int at a time.
            /// </summary>
            public static FlatBuffers.VectorOffset CreateAllowedAbilityLocationIndicesVectorBlock(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, int[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartAllowedAbilityLocationIndicesVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static FlatBuffers.Offset<FbActiveAbilityUnlockDraftChoice> EndFbActiveAbilityUnlockDraftChoice(FlatBuffers.FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new FlatBuffers.Offset<FbActiveAbilityUnlockDraftChoice>(o);
            }
            public ActiveAbilityUnlockDraftChoice UnPack()
            {
                var _o = new ActiveAbilityUnlockDraftChoice();
                return this.UnPackTo(_o);
            }

            public ActiveAbilityUnlockDraftChoice UnPackTo(ActiveAbilityUnlockDraftChoice _o)
            {
                _o.abilityDataId = this.AbilityDataId;
                // A new list replaces the old one rather than being appended to, so indices left
                // over from _o do not stay.
                _o.allowedAbilityLocationIndices = new List<int>();
                for (var _j = 0; _j < this.AllowedAbilityLocationIndicesLength; ++_j) {_o.allowedAbilityLocationIndices.Add(this.AllowedAbilityLocationIndices(_j));}
                return _o;
            }
            public static FlatBuffers.Offset<FbActiveAbilityUnlockDraftChoice> Pack(FlatBuffers.FlatBufferBuilder builder, ActiveAbilityUnlockDraftChoice _o, IFlatBufferContext context)
            {
                if (_o == null) return default(FlatBuffers.Offset<FbActiveAbilityUnlockDraftChoice>);
                // A null id gives the default offset 0, and AddOffset with default 0 then skips
                // the field, so it reads back as null.
                var _abilityDataId = _o.abilityDataId == null ? default(FlatBuffers.StringOffset) : builder.CreateString(_o.abilityDataId);
                var _allowedAbilityLocationIndices = default(FlatBuffers.VectorOffset);
                if (_o.allowedAbilityLocationIndices != null)
                {
                    // The id string and the index vector are both built here, before the table
                    // opens, because FlatBuffers forbids creating them inside an open table.
                    var __allowedAbilityLocationIndices = _o.allowedAbilityLocationIndices.ToArray();
                    _allowedAbilityLocationIndices = CreateAllowedAbilityLocationIndicesVector(builder, context, __allowedAbilityLocationIndices);
                }
                return CreateFbActiveAbilityUnlockDraftChoice(
                    builder,
                    context,
                    _abilityDataId,
                    _allowedAbilityLocationIndices);
            }
        }

        #endregion
    }
}

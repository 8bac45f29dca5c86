/*
 * Holds a quest sub-objective's id and its integer progress, and supports hashing, copying and a
 * FlatBuffers form. Building it with an id starts progress at 0, and SetProgress overwrites the
 * stored value rather than adding to it. The nested FbQuestSubObjectiveProgress reads the two
 * fields from a table, and Pack writes them back.
 */
using System;
using FlatBuffers;

namespace LansaLix.Ares
{
    public class QuestSubObjectiveProgress : IVerifyHash, ICopyTo<QuestSubObjectiveProgress>, QuestSubObjectiveProgress.IReadonly
    {
        public interface IReadonly
        {
            string GetId();
            int GetAbsoluteProgress();
        }

        /// <summary>
        /// Defaults to an empty string, so an instance made with the parameterless constructor has
        /// a non-null id until UnPackTo replaces it.
        /// </summary>
        private string subObjectiveId = string.Empty;
        private int progress;

        public QuestSubObjectiveProgress()
        {
            // Empty for flatbuffer parsing
        }

        public QuestSubObjectiveProgress(string setSubObjectiveId)
        {
            subObjectiveId = setSubObjectiveId;
            progress = 0;
        }

        public string GetId()
        {
            return subObjectiveId;
        }

        public int GetAbsoluteProgress()
        {
            return progress;
        }

        public void SetProgress(int setProgress)
        {
            // Stores the value as given, with no clamping or accumulation: SetProgress(5) then
            // SetProgress(2) leaves 2.
            this.progress = setProgress;
        }

        public int GetVerifyHash(VerifyHash hash)
        {
            // The id is hashed before progress; the same order must be used wherever hashes are
            // compared.
            hash.Advance(subObjectiveId, "GetVerifyHash");
            hash.Advance(progress, "GetVerifyHash");

            return hash.hash;
        }

        public QuestSubObjectiveProgress CopyTo(QuestSubObjectiveProgress copyTo)
        {
            // Copies both fields and returns the target so the call can be chained.
            copyTo.subObjectiveId = subObjectiveId;
            copyTo.progress = progress;

            return copyTo;
        }

        public struct FbQuestSubObjectiveProgress : IFlatbufferObject
        {
            private Table __p;

            public ByteBuffer ByteBuffer => __p.bb;

            public static void ValidateVersion()
            {
                FlatBufferConstants.FLATBUFFERS_1_12_0();
            }

            public static FbQuestSubObjectiveProgress GetRootAsFbQuestSubObjectiveProgress(ByteBuffer _bb)
            {
                return GetRootAsFbQuestSubObjectiveProgress(_bb, new FbQuestSubObjectiveProgress());
            }

            public static FbQuestSubObjectiveProgress GetRootAsFbQuestSubObjectiveProgress(ByteBuffer _bb, FbQuestSubObjectiveProgress obj)
            {
                return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);
            }

            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }

            public FbQuestSubObjectiveProgress __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            public string SubObjectiveId
            {
                get
                {
                    int offset = __p.__offset(4);
                    // Field 0 lives at vtable offset 4. If it is absent, this returns null, not an
                    // empty string.
                    return offset != 0 ? __p.__string(offset + __p.bb_pos) : null;
                }
            }

            public ArraySegment<byte>? GetSubObjectiveIdBytes()
            {
                // Gives the id's encoded bytes over the buffer without building a string, or null
                // when the field is absent.
                return __p.__vector_as_arraysegment(4);
            }

            public byte[] GetSubObjectiveIdArray()
            {
                return __p.__vector_as_array<byte>(4);
            }

            public int Progress
            {
                get
                {
                    int offset = __p.__offset(6);
                    // An absent field reads as 0. AddProgress uses 0 as its default, so a progress
                    // of 0 is not written to the buffer and still reads back as 0.
                    return offset != 0 ? __p.bb.GetInt(offset + __p.bb_pos) : 0;
                }
            }

            public static Offset<FbQuestSubObjectiveProgress> CreateFbQuestSubObjectiveProgress(FlatBufferBuilder builder,
                IFlatBufferContext context,
                StringOffset subObjectiveIdOffset = default,
                int progress = 0)
            {
                // Progress is added before the id; the field indexes passed to each Add decide the
                // slots, not the call order.
                builder.StartTable(2);
                AddProgress(builder, progress);
                AddSubObjectiveId(builder, subObjectiveIdOffset);
                return EndFbQuestSubObjectiveProgress(builder);
            }

            public static void StartFbQuestSubObjectiveProgress(FlatBufferBuilder builder)
            {
                builder.StartTable(2);
            }

            public static void AddSubObjectiveId(FlatBufferBuilder builder, StringOffset subObjectiveIdOffset)
            {
                builder.AddOffset(0, subObjectiveIdOffset.Value, 0);
            }

            public static void AddProgress(FlatBufferBuilder builder, int progress)
            {
                builder.AddInt(1, progress, 0);
            }

            public static Offset<FbQuestSubObjectiveProgress> EndFbQuestSubObjectiveProgress(FlatBufferBuilder builder)
            {
                return new Offset<FbQuestSubObjectiveProgress>(builder.EndTable());
            }

            public QuestSubObjectiveProgress UnPack()
            {
                return UnPackTo(new QuestSubObjectiveProgress());
            }

            public QuestSubObjectiveProgress UnPackTo(QuestSubObjectiveProgress _o)
            {
                // A table without an id sets subObjectiveId to null, replacing the empty-string
                // default.
                _o.subObjectiveId = SubObjectiveId;
                _o.progress = Progress;
                return _o;
            }

            public static Offset<FbQuestSubObjectiveProgress> Pack(FlatBufferBuilder builder, QuestSubObjectiveProgress _o, IFlatBufferContext context)
            {
                if (_o == null)
                {
                    return default;
                }

                // A null id is not written as a string, so it round-trips as null. An empty id is
                // written and reads back as an empty string.
                StringOffset subObjectiveIdOffset = _o.subObjectiveId != null ? builder.CreateString(_o.subObjectiveId) : default;
                return CreateFbQuestSubObjectiveProgress(builder, context, subObjectiveIdOffset, _o.progress);
            }
        }
    }
}

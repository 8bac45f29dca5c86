/*
 * Carries a requested new character name and converts it to and from a one-field FlatBuffers
 * table. To send, Pack builds the name string, then CreateFbServerMessageRenameCharacter opens the
 * table, stores the string's offset in slot 0 and closes it. To receive,
 * GetRootAsFbServerMessageRenameCharacter finds the table, and UnPack or UnPackTo copies NewName
 * onto an instance.
 */
using FlatBuffers;
using System;

namespace LansaLix.Ares.Networking
{
    public class ServerMessageRenameCharacter : IServerMessage
    {
        /// <summary>
        /// Empty until set. UnPackTo leaves it null when the table has no name.
        /// </summary>
        private string newName = string.Empty;

        public string GetNewName() { return newName; }

        /// <summary>
        /// UnPack uses this constructor and then writes the field directly, so received names skip
        /// the assert below.
        /// </summary>
        public ServerMessageRenameCharacter() { }

        public ServerMessageRenameCharacter(string setNewName)
        {
            // Reports through Log.Assert, under the Gameplay group, a name that is null, empty or
            // only whitespace.
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(setNewName));

            newName = setNewName;
        }

        public FbServerMessageType GetServerMessageType()
        {
            return FbServerMessageType.FbServerMessageRenameCharacter;
        }
        public struct FbServerMessageRenameCharacter : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }

            public static void ValidateVersion() => FlatBufferConstants.FLATBUFFERS_1_12_0();

            public static ServerMessageRenameCharacter.FbServerMessageRenameCharacter GetRootAsFbServerMessageRenameCharacter(ByteBuffer _bb) { return GetRootAsFbServerMessageRenameCharacter(_bb, new ServerMessageRenameCharacter.FbServerMessageRenameCharacter()); }

            /// <summary>
            /// The int at the buffer's position is the root table offset relative to that position,
            /// so the two are summed.
            /// </summary>
            public static ServerMessageRenameCharacter.FbServerMessageRenameCharacter GetRootAsFbServerMessageRenameCharacter(ByteBuffer _bb, ServerMessageRenameCharacter.FbServerMessageRenameCharacter obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }

            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }
            public ServerMessageRenameCharacter.FbServerMessageRenameCharacter __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            public string NewName
            {
                get
                {
                    // Offset 4 is field index 0. A result of 0 means the name was omitted, and
                    // null is returned.
                    int o = __p.__offset(4);
                    return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }
            public ArraySegment<byte>? GetNewNameBytes()
            {
                // Gives the name's UTF-8 bytes from the buffer without decoding them into a
                // string.
                return __p.__vector_as_arraysegment(4);
            }

            public byte[] GetNewNameArray() { return __p.__vector_as_array<byte>(4); }

            public static Offset<ServerMessageRenameCharacter.FbServerMessageRenameCharacter> CreateFbServerMessageRenameCharacter(FlatBufferBuilder builder,
                IFlatBufferContext context,
                StringOffset newNameOffset = default(StringOffset))
            {
                // Opens one field slot. The name offset must already exist, because no string can
                // be created while the table is open.
                builder.StartTable(1);
                ServerMessageRenameCharacter.FbServerMessageRenameCharacter.AddNewName(builder, newNameOffset);
                return FbServerMessageRenameCharacter.EndFbServerMessageRenameCharacter(builder);
            }

            public static void StartFbServerMessageRenameCharacter(FlatBufferBuilder builder) { builder.StartTable(1); }
            /// <summary>
            /// A zero offset is skipped, so a message packed with a null name has no name field.
            /// </summary>
            public static void AddNewName(FlatBufferBuilder builder, StringOffset newNameOffset) { builder.AddOffset(0, newNameOffset.Value, 0); }
            public static Offset<ServerMessageRenameCharacter.FbServerMessageRenameCharacter> EndFbServerMessageRenameCharacter(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<ServerMessageRenameCharacter.FbServerMessageRenameCharacter>(o);
            }

            public ServerMessageRenameCharacter UnPack()
            {
                var _o = new ServerMessageRenameCharacter();
                UnPackTo(_o);
                return _o;
            }
            public ServerMessageRenameCharacter UnPackTo(ServerMessageRenameCharacter _o)
            {
                _o.newName = this.NewName;
                return _o;
            }
            public static Offset<ServerMessageRenameCharacter.FbServerMessageRenameCharacter> Pack(FlatBufferBuilder builder, ServerMessageRenameCharacter _o, IFlatBufferContext context)
            {
                if (_o == null)
                    return default(Offset<ServerMessageRenameCharacter.FbServerMessageRenameCharacter>);
                // Only a null name is omitted. An empty name is written and reads back as an empty
                // string.
                var _newName = _o.newName == null ? default(StringOffset) : builder.CreateString(_o.newName);
                return CreateFbServerMessageRenameCharacter(
                  builder,
                  context,
                  _newName);
            }
        }
    }
}

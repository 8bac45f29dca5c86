/*
 * Holds the id of a party member to kick and moves it to and from a one-field FlatBuffers table
 * through the nested struct. To send, Pack creates the id string first, and then
 * CreateFbServerMessageKickPartyMember opens the table, stores the string's offset and closes it.
 * To receive, GetRootAsFbServerMessageKickPartyMember locates the table, and UnPack copies the id
 * onto a fresh instance, or UnPackTo onto an existing one.
 */
using FlatBuffers;
using System;
using UnityEngine;

namespace LansaLix.Ares.Networking
{
    public class ServerMessageKickPartyMember : IServerMessage
    {
        /// <summary>
        /// Empty until set. After UnPackTo it is null if the table held no id.
        /// </summary>
        private string playerIdToKick = string.Empty;

        /// <summary>
        /// Leaves the id empty. UnPack uses this constructor and then sets the field directly, so
        /// the assert in the other constructor never sees received ids.
        /// </summary>
        public ServerMessageKickPartyMember() { }

        public ServerMessageKickPartyMember(string setPlayerIdToKick)
        {
            // Reports through Log.Assert, under the Party group, an id that is null, empty or only
            // whitespace.
            Log.Assert(LogGroups.Party, !string.IsNullOrWhiteSpace(setPlayerIdToKick));

            playerIdToKick = setPlayerIdToKick;
        }

        public string GetPlayerIdToKick()
        {
            return playerIdToKick;
        }

        public FbServerMessageType GetServerMessageType()
        {
            return FbServerMessageType.FbServerMessageKickPartyMember;
        }

        public struct FbServerMessageKickPartyMember : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }

                    public static void ValidateVersion() => FlatBufferConstants.FLATBUFFERS_1_12_0();

                    public static ServerMessageKickPartyMember.FbServerMessageKickPartyMember GetRootAsFbServerMessageKickPartyMember(ByteBuffer _bb) { return GetRootAsFbServerMessageKickPartyMember(_bb, new ServerMessageKickPartyMember.FbServerMessageKickPartyMember()); }

                    /// <summary>
                    /// Reads the root offset stored at the buffer's position and adds that position
                    /// to reach the table.
                    /// </summary>
                    public static ServerMessageKickPartyMember.FbServerMessageKickPartyMember GetRootAsFbServerMessageKickPartyMember(ByteBuffer _bb, ServerMessageKickPartyMember.FbServerMessageKickPartyMember obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }

            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }
            public ServerMessageKickPartyMember.FbServerMessageKickPartyMember __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            public string PlayerIdToKick
            {
                get
                {
                    // Field index 0 sits at vtable offset 4. A result of 0 means the id was
                    // omitted, and null is returned.
                    int o = __p.__offset(4);
                    return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }
            public ArraySegment<byte>? GetPlayerIdToKickBytes()
            {
                return __p.__vector_as_arraysegment(4);
            }

            public byte[] GetPlayerIdToKickArray() { return __p.__vector_as_array<byte>(4); }

            public static Offset<ServerMessageKickPartyMember.FbServerMessageKickPartyMember> CreateFbServerMessageKickPartyMember(FlatBufferBuilder builder,
                IFlatBufferContext context,
                StringOffset playerIdToKickOffset = default(StringOffset))
            {
                // Declares one field slot. The id string must be created before this call, because
                // a table cannot be open while a string is built.
                builder.StartTable(1);
                ServerMessageKickPartyMember.FbServerMessageKickPartyMember.AddPlayerIdToKick(builder, playerIdToKickOffset);
                return FbServerMessageKickPartyMember.EndFbServerMessageKickPartyMember(builder);
            }

            public static void StartFbServerMessageKickPartyMember(FlatBufferBuilder builder) { builder.StartTable(1); }
            /// <summary>
            /// A zero offset is skipped, so a null id produces a table with no id field.
            /// </summary>
            public static void AddPlayerIdToKick(FlatBufferBuilder builder, StringOffset playerIdToKickOffset) { builder.AddOffset(0, playerIdToKickOffset.Value, 0); }
            public static Offset<ServerMessageKickPartyMember.FbServerMessageKickPartyMember> EndFbServerMessageKickPartyMember(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<ServerMessageKickPartyMember.FbServerMessageKickPartyMember>(o);
            }

            public ServerMessageKickPartyMember UnPack()
            {
                var _o = new ServerMessageKickPartyMember();
                UnPackTo(_o);
                return _o;
            }

            public ServerMessageKickPartyMember UnPackTo(ServerMessageKickPartyMember _o)
            {
                // Allowed because a nested type may write its outer class's private field.
                _o.playerIdToKick = this.PlayerIdToKick;
                return _o;
            }
            public static Offset<ServerMessageKickPartyMember.FbServerMessageKickPartyMember> Pack(FlatBufferBuilder builder, ServerMessageKickPartyMember _o, IFlatBufferContext context)
            {
                if (_o == null)
                    return default(Offset<ServerMessageKickPartyMember.FbServerMessageKickPartyMember>);
                // Only null is left out. An empty id is written as an empty string and reads back
                // empty.
                var _playerIdToKick = _o.playerIdToKick == null ? default(StringOffset) : builder.CreateString(_o.playerIdToKick);
                return CreateFbServerMessageKickPartyMember(
                  builder,
                  context,
                  _playerIdToKick);
            }
        }
    }
}

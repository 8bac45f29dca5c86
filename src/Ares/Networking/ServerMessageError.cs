/*
 * Holds what a client needs when the server drops it, a dialog kind, the network mode and a
 * disconnect reason, and converts it to and from a three-field FlatBuffers table. The three enums
 * travel as plain numbers: Pack casts them to int, byte and uint, and UnPackTo casts them back.
 * The wire therefore carries numeric values, not member names.
 */
using FlatBuffers;
using System;

namespace LansaLix.Ares.Networking
{
    /// <summary>
    /// Tells the client that it is being disconnected: the dialog to show, the network mode it was
    /// in and the reason.
    /// </summary>
    public class ServerMessageError : IServerMessage
    {
        private DialogType dialogType = DialogType.NONE;
        /// <summary>
        /// Carried as a byte, so only values from 0 to 255 come back unchanged; Pack's cast drops
        /// the high bits of anything larger.
        /// </summary>
        private NetworkMode networkMode;
        private DisconnectReason reason;

        public ServerMessageError() { }

        public ServerMessageError(DialogType setDialogType, NetworkMode setNetworkMode, DisconnectReason setReason)
        {
            dialogType = setDialogType;
            networkMode = setNetworkMode;
            reason = setReason;
        }

        public DialogType GetDialogType()
        {
            return dialogType;
        }

        public NetworkMode GetNetworkMode()
        {
            return networkMode;
        }

        public DisconnectReason GetReason()
        {
            return reason;
        }

        public FbServerMessageType GetServerMessageType()
        {
            return FbServerMessageType.FbServerMessageError;
        }

        public struct FbServerMessageError : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() => FlatBufferConstants.FLATBUFFERS_1_12_0();
            public static ServerMessageError.FbServerMessageError GetRootAsFbServerMessageError(ByteBuffer _bb) { return GetRootAsFbServerMessageError(_bb, new ServerMessageError.FbServerMessageError()); }
            public static ServerMessageError.FbServerMessageError GetRootAsFbServerMessageError(ByteBuffer _bb, ServerMessageError.FbServerMessageError obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }
            public ServerMessageError.FbServerMessageError __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            /// <summary>
            /// Each getter returns 0 for an absent slot, and every Add uses 0 as its default, so
            /// zero values are never written yet still read back as 0.
            /// </summary>
            public int DialogType { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public byte NetworkMode { get { int o = __p.__offset(6); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
            public uint Reason { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }

            public static Offset<ServerMessageError.FbServerMessageError> CreateFbServerMessageError(FlatBufferBuilder builder,
                IFlatBufferContext context,
                int dialogType = 0,
                byte networkMode = 0,
                uint reason = 0)
            {
                // The two 4-byte fields are added before the 1-byte one, following the generated
                // larger-first order that keeps padding down. Only the slot numbers decide where
                // each field is read from, not this order.
                builder.StartTable(3);
                ServerMessageError.FbServerMessageError.AddReason(builder, reason);
                ServerMessageError.FbServerMessageError.AddDialogType(builder, dialogType);
                ServerMessageError.FbServerMessageError.AddNetworkMode(builder, networkMode);
                return ServerMessageError.FbServerMessageError.EndFbServerMessageError(builder);
            }

            public static void StartFbServerMessageError(FlatBufferBuilder builder) { builder.StartTable(3); }
            public static void AddDialogType(FlatBufferBuilder builder, int dialogType) { builder.AddInt(0, dialogType, 0); }
            public static void AddNetworkMode(FlatBufferBuilder builder, byte networkMode) { builder.AddByte(1, networkMode, 0); }
            public static void AddReason(FlatBufferBuilder builder, uint reason) { builder.AddUint(2, reason, 0); }
            public static Offset<ServerMessageError.FbServerMessageError> EndFbServerMessageError(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<ServerMessageError.FbServerMessageError>(o);
            }

            public ServerMessageError UnPack()
            {
                var _o = new ServerMessageError();
                UnPackTo(_o);
                return _o;
            }

            public ServerMessageError UnPackTo(ServerMessageError _o)
            {
                // The casts do no range check, so a number with no named member still becomes an
                // enum value holding that number.
                _o.dialogType = (LansaLix.DialogType)this.DialogType;
                _o.networkMode = (LansaLix.Ares.Networking.NetworkMode)this.NetworkMode;
                _o.reason = (DisconnectReason)this.Reason;
                return _o;
            }
            public static Offset<ServerMessageError.FbServerMessageError> Pack(FlatBufferBuilder builder, ServerMessageError _o, IFlatBufferContext context)
            {
                // A null message gives the default offset of 0.
                if (_o == null)
                    return default(Offset<ServerMessageError.FbServerMessageError>);
                // Every field is a scalar, so nothing needs building before the table starts.
                return CreateFbServerMessageError(
                  builder,
                  context,
                  (int)_o.dialogType,
                  (byte)_o.networkMode,
                  (uint)_o.reason);
            }
        }
    }
}

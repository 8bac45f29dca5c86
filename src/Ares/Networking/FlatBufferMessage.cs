/*
 * Converts top-level network messages between their object form and a FlatBuffers byte array. A
 * message is a FlatBufferMessage holding an FbMessageTypeUnion, whose tag selects one payload
 * class. Serializing runs SerializeToBinary, then FbFlatBufferMessage.Pack, then
 * FbMessageTypeUnion.Pack; this packs the payload first and then writes a two-field root table
 * holding a tag byte and the payload offset. Deserializing reads the root table through the
 * FbFlatBufferMessage accessor struct, and UnPackTo rebuilds the objects by switching on the
 * stored tag. GetBytes wraps a payload object, serializes it and asserts that UdpMessage classes
 * the result as a flatbuffer message.
 */
using System;
using FlatBuffers;

namespace LansaLix.Ares.Networking
{
    /// <summary>
    /// Uses the same tag-plus-object pairing as the server-reply union, here for the top-level
    /// message kinds; Type and Value must be set to a matching pair or Pack passes null onward.
    /// </summary>
    public class FbMessageTypeUnion
    { 
        public FbMessageType Type { get; set; }
        public object Value { get; set; }
    
        public FbMessageTypeUnion()
        {
            Type = FbMessageType.NONE;
            Value = null;
        }
    
        /// <summary>
        /// The as-cast returns null, rather than throwing, when Value is null or of another class.
        /// </summary>
        public T As<T>() where T : class {
            return Value as T;
        }
    
        
        public WorldState AsFbWorldState() { return this.As<WorldState>(); }
    
        
        public ClientConnectionObject AsFbClientConnectionObject() { return this.As<ClientConnectionObject>(); }
    
        
        public ClientProps AsFbClientProps() { return this.As<ClientProps>(); }
    
        
        public InitialWorldSync AsFbInitialWorldSync() { return this.As<InitialWorldSync>(); }
    
        
        /// <summary>
        /// The two frame-package variants store the generated object class (suffix T). They pack
        /// through the top-level accessor struct directly, not through a struct nested in the
        /// payload class.
        /// </summary>
        public FbCommandFramePackageMinimizedT AsFbCommandFramePackageMinimized() { return this.As<FbCommandFramePackageMinimizedT>(); }
    
        
        public FbWorldStateFramePackageMinimizedT AsFbWorldStateFramePackageMinimized() { return this.As<FbWorldStateFramePackageMinimizedT>(); }
    
        
        public ClientMessageDesync AsFbClientMessageDesync() { return this.As<ClientMessageDesync>(); }
    
        
        public ServerMessage AsFbServerMessage() { return this.As<ServerMessage>(); }
    
        
        public ClientPropsRequest AsFbClientPropsRequest() { return this.As<ClientPropsRequest>(); }
    
        
        public ClientRttPing AsFbClientRttPing() { return this.As<ClientRttPing>(); }
    
        
        public ClientMessageCheat AsFbClientMessageCheat() { return this.As<ClientMessageCheat>(); }
    
        
        public ClientMessageRefreshCosmeticsOwned AsFbClientMessageRefreshCosmeticsOwned() { return this.As<ClientMessageRefreshCosmeticsOwned>(); }
    
        
        public ClientMessageRequestFullSave AsFbClientMessageRequestFullSave() { return this.As<ClientMessageRequestFullSave>(); }
    
        
        public ClientMessageRefreshPartyMembership AsFbClientMessageRefreshPartyMembership() { return this.As<ClientMessageRefreshPartyMembership>(); }
    
        
        public ClientMessageKickPartyMember AsFbClientMessageKickPartyMember() { return this.As<ClientMessageKickPartyMember>(); }
    
        
        public ClientMessageSetLatestSaveGame AsFbClientMessageSetLatestSaveGame() { return this.As<ClientMessageSetLatestSaveGame>(); }
    
        /// <summary>
        /// Returns the payload table offset, or 0 for NONE and for any tag without a case here. It
        /// must run before the root table is started, which is why FbFlatBufferMessage.Pack calls
        /// it before CreateFbFlatBufferMessage. The FbServerMessage case packs the ServerMessage
        /// object through its own nested struct.
        /// </summary>
        public static int Pack(FlatBufferBuilder builder, FbMessageTypeUnion _o, IFlatBufferContext context)
        {
            switch (_o.Type)
            {
                default: return 0;
                case FbMessageType.FbWorldState: return WorldState.FbWorldState.Pack(builder, _o.AsFbWorldState(), context).Value;
                case FbMessageType.FbClientConnectionObject: return ClientConnectionObject.FbClientConnectionObject.Pack(builder, _o.AsFbClientConnectionObject(), context).Value;
                case FbMessageType.FbClientProps: return ClientProps.FbClientProps.Pack(builder, _o.AsFbClientProps(), context).Value;
                case FbMessageType.FbInitialWorldSync: return InitialWorldSync.FbInitialWorldSync.Pack(builder, _o.AsFbInitialWorldSync(), context).Value;
                case FbMessageType.FbCommandFramePackageMinimized: return FbCommandFramePackageMinimized.Pack(builder, _o.AsFbCommandFramePackageMinimized(), context).Value;
                case FbMessageType.FbWorldStateFramePackageMinimized: return FbWorldStateFramePackageMinimized.Pack(builder, _o.AsFbWorldStateFramePackageMinimized(), context).Value;
                case FbMessageType.FbClientMessageDesync: return ClientMessageDesync.FbClientMessageDesync.Pack(builder, _o.AsFbClientMessageDesync(), context).Value;
                case FbMessageType.FbServerMessage: return ServerMessage.FbServerMessage.Pack(builder, _o.AsFbServerMessage(), context).Value;
                case FbMessageType.FbClientPropsRequest: return ClientPropsRequest.FbClientPropsRequest.Pack(builder, _o.AsFbClientPropsRequest(), context).Value;
                case FbMessageType.FbClientRttPing: return ClientRttPing.FbClientRttPing.Pack(builder, _o.AsFbClientRttPing(), context).Value;
                case FbMessageType.FbClientMessageCheat: return ClientMessageCheat.FbClientMessageCheat.Pack(builder, _o.AsFbClientMessageCheat(), context).Value;
                case FbMessageType.FbClientMessageRefreshCosmeticsOwned: return ClientMessageRefreshCosmeticsOwned.FbClientMessageRefreshCosmeticsOwned.Pack(builder, _o.AsFbClientMessageRefreshCosmeticsOwned(), context).Value;
                case FbMessageType.FbClientMessageRequestFullSave: return ClientMessageRequestFullSave.FbClientMessageRequestFullSave.Pack(builder, _o.AsFbClientMessageRequestFullSave(), context).Value;
                case FbMessageType.FbClientMessageRefreshPartyMembership: return ClientMessageRefreshPartyMembership.FbClientMessageRefreshPartyMembership.Pack(builder, _o.AsFbClientMessageRefreshPartyMembership(), context).Value;
                case FbMessageType.FbClientMessageKickPartyMember: return ClientMessageKickPartyMember.FbClientMessageKickPartyMember.Pack(builder, _o.AsFbClientMessageKickPartyMember(), context).Value;
                case FbMessageType.FbClientMessageSetLatestSaveGame: return ClientMessageSetLatestSaveGame.FbClientMessageSetLatestSaveGame.Pack(builder, _o.AsFbClientMessageSetLatestSaveGame(), context).Value;
            }
        }
    }

    /// <summary>
    /// The object form of a whole message. The single message field may be null; Pack writes that
    /// as a NONE tag with no payload.
    /// </summary>
    public class FlatBufferMessage {
        public FbMessageTypeUnion message;
    
        /// <summary>
        /// Expects a buffer finished without a size prefix, so the first int must be the root
        /// offset. UnPack then turns the root table into a new FlatBufferMessage.
        /// </summary>
        public static FlatBufferMessage DeserializeFromBinary(byte[] fbBuffer) {
            return FbFlatBufferMessage.GetRootAsFbFlatBufferMessage(new ByteBuffer(fbBuffer)).UnPack();
        }
    
        public byte[] SerializeToBinary(IFlatBufferContext context = null) {
            // The initial capacity is 1 << 16 = 65536 bytes; the builder grows past this for
            // larger messages.
            var builder = new FlatBufferBuilder(1 << 16);
            // Pack finishes building the payload and root table before Finish runs. Finish then
            // writes the root offset that GetRootAsFbFlatBufferMessage reads back first.
            FbFlatBufferMessage.FinishFbFlatBufferMessageBuffer(builder, FbFlatBufferMessage.Pack(builder, this, context));
            // The builder fills its buffer from the end backwards, so ToSizedArray copies only the
            // used tail, from Position to the end, not the whole 65536-byte buffer.
            return builder.DataBuffer.ToSizedArray();
        }

        /// <summary>
        /// The tag is taken from the payload itself via GetFbMessageType, which keeps Type and
        /// Value paired without the caller choosing a tag.
        /// </summary>
        public static byte[] GetBytes(IFlatBufferMessageData payload, IFlatBufferContext context = null) {
            var result = new FlatBufferMessage {
                message = new FbMessageTypeUnion
                {
                    Type = payload.GetFbMessageType(),
                    Value = payload
                }
            }.SerializeToBinary(context);
        
            // Checks that UdpMessage.GetMessageType classifies the finished bytes as a flatbuffer
            // message.
            Log.Assert(LogGroups.Networking, UdpMessage.GetMessageType(result) == UdpMessageType.FlatBufferMessage);
        
            return result;
        }
        
        /// <summary>
        /// A view over a serialized message. Its accessors read directly from the ByteBuffer at the
        /// table position kept in __p, without building objects until UnPack is called.
        /// </summary>
        public struct FbFlatBufferMessage : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbFlatBufferMessage GetRootAsFbFlatBufferMessage(ByteBuffer _bb) { return GetRootAsFbFlatBufferMessage(_bb, new FbFlatBufferMessage()); }
            /// <summary>
            /// The first int at Position is the root table's offset relative to Position, so adding
            /// Position gives the absolute table position. For example, Position 0 with a stored
            /// int of 12 puts the table at byte 12.
            /// </summary>
            public static FbFlatBufferMessage GetRootAsFbFlatBufferMessage(ByteBuffer _bb, FbFlatBufferMessage obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbFlatBufferMessage __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }
        
            /// <summary>
            /// Field 0 uses vtable slot 4. __offset returns 0 when the slot is absent, which
            /// includes a tag that was skipped because it equalled the default, so an absent tag
            /// reads as NONE.
            /// </summary>
            public FbMessageType MessageType { get { int o = __p.__offset(4); return o != 0 ? (FbMessageType)__p.bb.Get(o + __p.bb_pos) : FbMessageType.NONE; } }
        
            /// <summary>
            /// Field 1 uses vtable slot 6 and holds an offset to the payload table. __union follows
            /// that offset and wraps the result as TTable without checking MessageType, so callers
            /// must choose TTable from MessageType. Returns null if the field is absent.
            /// </summary>
            public TTable? Message<TTable>() where TTable : struct, IFlatbufferObject { int o = __p.__offset(6); return o != 0 ? (TTable?)__p.__union<TTable>(o + __p.bb_pos) : null; }
        
        
            /// <summary>
            /// Each MessageAs accessor takes .Value of the nullable result, which throws
            /// InvalidOperationException when the payload field is absent.
            /// </summary>
            public WorldState.FbWorldState MessageAsFbWorldState() { return Message<WorldState.FbWorldState>().Value; }
        
            
            public ClientConnectionObject.FbClientConnectionObject MessageAsFbClientConnectionObject() { return Message<ClientConnectionObject.FbClientConnectionObject>().Value; }
        
            
            public ClientProps.FbClientProps MessageAsFbClientProps() { return Message<ClientProps.FbClientProps>().Value; }
        
            
            public InitialWorldSync.FbInitialWorldSync MessageAsFbInitialWorldSync() { return Message<InitialWorldSync.FbInitialWorldSync>().Value; }
        
            
            public FbCommandFramePackageMinimized MessageAsFbCommandFramePackageMinimized() { return Message<FbCommandFramePackageMinimized>().Value; }
        
            
            public FbWorldStateFramePackageMinimized MessageAsFbWorldStateFramePackageMinimized() { return Message<FbWorldStateFramePackageMinimized>().Value; }
        
            
            public ClientMessageDesync.FbClientMessageDesync MessageAsFbClientMessageDesync() { return Message<ClientMessageDesync.FbClientMessageDesync>().Value; }
        
            
            public ServerMessage.FbServerMessage MessageAsFbServerMessage() { return Message<ServerMessage.FbServerMessage>().Value; }
        
            
            public ClientPropsRequest.FbClientPropsRequest MessageAsFbClientPropsRequest() { return Message<ClientPropsRequest.FbClientPropsRequest>().Value; }
        
            
            public ClientRttPing.FbClientRttPing MessageAsFbClientRttPing() { return Message<ClientRttPing.FbClientRttPing>().Value; }
        
            
            public ClientMessageCheat.FbClientMessageCheat MessageAsFbClientMessageCheat() { return Message<ClientMessageCheat.FbClientMessageCheat>().Value; }
        
            public ClientMessageRefreshCosmeticsOwned.FbClientMessageRefreshCosmeticsOwned MessageAsFbClientMessageRefreshCosmeticsOwned() { return Message<ClientMessageRefreshCosmeticsOwned.FbClientMessageRefreshCosmeticsOwned>().Value; }
                        
            public ClientMessageRequestFullSave.FbClientMessageRequestFullSave MessageAsFbClientMessageRequestFullSave() { return Message<ClientMessageRequestFullSave.FbClientMessageRequestFullSave>().Value; }
            
            public ClientMessageRefreshPartyMembership.FbClientMessageRefreshPartyMembership MessageAsFbClientMessageRefreshPartyMembership() { return Message<ClientMessageRefreshPartyMembership.FbClientMessageRefreshPartyMembership>().Value; }
            
            public ClientMessageKickPartyMember.FbClientMessageKickPartyMember MessageAsFbClientMessageKickPartyMember() { return Message<ClientMessageKickPartyMember.FbClientMessageKickPartyMember>().Value; }
            
            public ClientMessageSetLatestSaveGame.FbClientMessageSetLatestSaveGame MessageAsFbClientMessageSetLatestSaveGame() { return Message<ClientMessageSetLatestSaveGame.FbClientMessageSetLatestSaveGame>().Value; }


            /// <summary>
            /// All values must already be in the builder before this starts the table, so
            /// messageOffset must come from a payload packed beforehand. Two fields are declared:
            /// tag and payload.
            /// </summary>
            public static Offset<FbFlatBufferMessage> CreateFbFlatBufferMessage(FlatBufferBuilder builder, IFlatBufferContext context,
                FbMessageType message_type = FbMessageType.NONE,
                int messageOffset = 0) {
                builder.StartTable(2);
                // The 4-byte offset is added before the 1-byte tag, largest field first, which
                // lets the table pack with less padding; the add order does not change the field
                // ids.
                FbFlatBufferMessage.AddMessage(builder, messageOffset);
                FbFlatBufferMessage.AddMessageType(builder, message_type);
                return FbFlatBufferMessage.EndFbFlatBufferMessage(builder);
            }
        
              public static void StartFbFlatBufferMessage(FlatBufferBuilder builder) { builder.StartTable(2); }
              /// <summary>
              /// A value equal to the given default 0 is not written unless the builder forces
              /// defaults, and readers return the default for a missing field. So a tag byte of 0
              /// or a payload offset of 0 reads back as NONE or null.
              /// </summary>
              public static void AddMessageType(FlatBufferBuilder builder, FbMessageType messageType) { builder.AddByte(0, (byte)messageType, 0); }
              public static void AddMessage(FlatBufferBuilder builder, int messageOffset) { builder.AddOffset(1, messageOffset, 0); }
              public static Offset<FbFlatBufferMessage> EndFbFlatBufferMessage(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbFlatBufferMessage>(o);
              }
              public static void FinishFbFlatBufferMessageBuffer(FlatBufferBuilder builder, Offset<FbFlatBufferMessage> offset) { builder.Finish(offset.Value); }
              /// <summary>
              /// A size-prefixed buffer starts with a 4-byte length, so
              /// GetRootAsFbFlatBufferMessage, which reads the root offset at Position, can only
              /// read it once Position is moved past that prefix.
              /// </summary>
              public static void FinishSizePrefixedFbFlatBufferMessageBuffer(FlatBufferBuilder builder, Offset<FbFlatBufferMessage> offset) { builder.FinishSizePrefixed(offset.Value); }

            public FlatBufferMessage UnPack() {
                var _o = new FlatBufferMessage();
                return UnPackTo(_o);
            }

            /// <summary>
            /// Replaces any existing message on the supplied object with a new union. Each case
            /// unpacks the payload table into its object class; if the payload field is missing,
            /// Value becomes null while the tag is kept. Message is resolved twice per case, once
            /// for the HasValue test and once to unpack.
            /// </summary>
            public FlatBufferMessage UnPackTo(FlatBufferMessage _o)
            {
                _o.message = new FbMessageTypeUnion();
                _o.message.Type = MessageType;
                switch (MessageType)
                {
                    case FbMessageType.FbWorldState: _o.message.Value = Message<WorldState.FbWorldState>().HasValue ? Message<WorldState.FbWorldState>().Value.UnPack() : null; break;
                    case FbMessageType.FbClientConnectionObject: _o.message.Value = Message<ClientConnectionObject.FbClientConnectionObject>().HasValue ? Message<ClientConnectionObject.FbClientConnectionObject>().Value.UnPack() : null; break;
                    case FbMessageType.FbClientProps: _o.message.Value = Message<ClientProps.FbClientProps>().HasValue ? Message<ClientProps.FbClientProps>().Value.UnPack() : null; break;
                    case FbMessageType.FbInitialWorldSync: _o.message.Value = Message<InitialWorldSync.FbInitialWorldSync>().HasValue ? Message<InitialWorldSync.FbInitialWorldSync>().Value.UnPack() : null; break;
                    case FbMessageType.FbCommandFramePackageMinimized: _o.message.Value = Message<FbCommandFramePackageMinimized>().HasValue ? Message<FbCommandFramePackageMinimized>().Value.UnPack() : null; break;
                    case FbMessageType.FbWorldStateFramePackageMinimized: _o.message.Value = Message<FbWorldStateFramePackageMinimized>().HasValue ? Message<FbWorldStateFramePackageMinimized>().Value.UnPack() : null; break;
                    case FbMessageType.FbClientMessageDesync: _o.message.Value = Message<ClientMessageDesync.FbClientMessageDesync>().HasValue ? Message<ClientMessageDesync.FbClientMessageDesync>().Value.UnPack() : null; break;
                    case FbMessageType.FbServerMessage: _o.message.Value = Message<ServerMessage.FbServerMessage>().HasValue ? Message<ServerMessage.FbServerMessage>().Value.UnPack() : null; break;
                    case FbMessageType.FbClientPropsRequest: _o.message.Value = Message<ClientPropsRequest.FbClientPropsRequest>().HasValue ? Message<ClientPropsRequest.FbClientPropsRequest>().Value.UnPack() : null; break;
                    case FbMessageType.FbClientRttPing: _o.message.Value = Message<ClientRttPing.FbClientRttPing>().HasValue ? Message<ClientRttPing.FbClientRttPing>().Value.UnPack() : null; break;
                    case FbMessageType.FbClientMessageCheat: _o.message.Value = Message<ClientMessageCheat.FbClientMessageCheat>().HasValue ? Message<ClientMessageCheat.FbClientMessageCheat>().Value.UnPack() : null; break;
                    case FbMessageType.FbClientMessageRefreshCosmeticsOwned: _o.message.Value = Message<ClientMessageRefreshCosmeticsOwned.FbClientMessageRefreshCosmeticsOwned>().HasValue ? Message<ClientMessageRefreshCosmeticsOwned.FbClientMessageRefreshCosmeticsOwned>().Value.UnPack() : null; break;
                    case FbMessageType.FbClientMessageRequestFullSave: _o.message.Value = Message<ClientMessageRequestFullSave.FbClientMessageRequestFullSave>().HasValue ? Message<ClientMessageRequestFullSave.FbClientMessageRequestFullSave>().Value.UnPack() : null; break;
                    case FbMessageType.FbClientMessageRefreshPartyMembership: _o.message.Value = Message<ClientMessageRefreshPartyMembership.FbClientMessageRefreshPartyMembership>().HasValue ? Message<ClientMessageRefreshPartyMembership.FbClientMessageRefreshPartyMembership>().Value.UnPack() : null; break;
                    case FbMessageType.FbClientMessageKickPartyMember: _o.message.Value = Message<ClientMessageKickPartyMember.FbClientMessageKickPartyMember>().HasValue ? Message<ClientMessageKickPartyMember.FbClientMessageKickPartyMember>().Value.UnPack() : null; break;
                    case FbMessageType.FbClientMessageSetLatestSaveGame: _o.message.Value = Message<ClientMessageSetLatestSaveGame.FbClientMessageSetLatestSaveGame>().HasValue ? Message<ClientMessageSetLatestSaveGame.FbClientMessageSetLatestSaveGame>().Value.UnPack() : null; break;
                    // NONE, and any tag byte with no case here (for example one written from a
                    // newer schema), leaves Value null while Type still holds the raw tag.
                    default: break;
                }
                return _o;
            }
        
            /// <summary>
            /// A null message yields the default offset 0, and a null union field becomes a NONE
            /// tag with payload offset 0. For example, a message holding an FbClientRttPing packs
            /// the ping table first, then the root table pointing to it.
            /// </summary>
            public static Offset<FbFlatBufferMessage> Pack(FlatBufferBuilder builder, FlatBufferMessage _o, IFlatBufferContext context) {
                if (_o == null) return default(Offset<FbFlatBufferMessage>);
                var _message_type = _o.message == null ? FbMessageType.NONE : _o.message.Type;
                // This call must happen before CreateFbFlatBufferMessage opens the root table,
                // because the builder cannot create the payload table while another table is open.
                var _message = _o.message == null ? 0 : FbMessageTypeUnion.Pack(builder, _o.message, context);
                return CreateFbFlatBufferMessage(
                builder,
                context,
                _message_type,
                _message);
            }
        }
    }
}

/*
 * Holds one server-reply payload in object form, as a tag plus an untyped value, and writes it
 * into a FlatBuffers builder. Callers set Type and Value to a matching pair. The As accessors cast
 * Value back to its concrete class. Pack switches on Type to pick the nested Fb struct whose Pack
 * serializes that class, and returns the raw table offset as an int. That int is meant to be
 * stored next to the Type byte as a FlatBuffers union field.
 */
using FlatBuffers;

namespace LansaLix.Ares.Networking
{
    /// <summary>
    /// Type and Value are set independently and nothing ties them together, so a Value of a
    /// different class than the one Type names makes that Type's As accessor return null.
    /// </summary>
    public class FbServerMessageTypeUnion
    { 
        public FbServerMessageType Type { get; set; }
        public object Value { get; set; }
    
        /// <summary>
        /// A new instance is empty (NONE with no value), which Pack turns into offset 0.
        /// </summary>
        public FbServerMessageTypeUnion()
        {
            Type = FbServerMessageType.NONE;
            Value = null;
        }
    
        /// <summary>
        /// Uses an as-cast, so a null Value, or one of another class, yields null instead of
        /// throwing; the class constraint is what the as-cast needs.
        /// </summary>
        public T As<T>() where T : class {
            return Value as T;
        }
    
        public ServerMessageStandard AsFbServerMessageStandard() { return this.As<ServerMessageStandard>(); }
    
        public ServerMessageError AsFbServerMessageError() { return this.As<ServerMessageError>(); }
    
        public ServerMessageDesyncReply AsFbServerMessageDesyncReply() { return this.As<ServerMessageDesyncReply>(); }

        public ServerMessageAcknowledgeFullSave AsFbServerMessageAcknowledgeFullSave() { return this.As<ServerMessageAcknowledgeFullSave>(); }
        
        public ServerMessageHealthReply AsFbServerMessageHealthReply() { return this.As<ServerMessageHealthReply>(); }

        public ServerMessageSetLatestSaveGameReply AsFbServerMessageSetLatestSaveGameReply() { return this.As<ServerMessageSetLatestSaveGameReply>(); }
    
        public ServerMessageKickPartyMember AsFbServerMessageKickPartyMember() { return this.As<ServerMessageKickPartyMember>(); }
        
        public ServerMessagePartyRefresh AsFbServerMessagePartyRefresh() { return this.As<ServerMessagePartyRefresh>(); }
        
        public ServerMessageRenameCharacter AsFbServerMessageRenameCharacter() { return this.As<ServerMessageRenameCharacter>(); }

        public ServerMessageOnlineSessionCount AsFbServerMessageOnlineSessionCount() { return this.As<ServerMessageOnlineSessionCount>(); }

        public ServerMessageAppliedOfflineProgress AsFbServerMessageAppliedOfflineProgress() { return this.As<ServerMessageAppliedOfflineProgress>(); }
    
        /// <summary>
        /// Returns the table offset written for Value: the int inside the typed Offset that the
        /// nested Pack returns. For example, Type FbServerMessageError with a ServerMessageError
        /// value goes to ServerMessageError.FbServerMessageError.Pack. A mismatched Value reaches
        /// the nested Pack as null because of the as-cast. Call this while no table is open in the
        /// builder, since FlatBuffers cannot build one table inside another.
        /// </summary>
        public static int Pack(FlatBufferBuilder builder, FbServerMessageTypeUnion _o, IFlatBufferContext context)
        {
            switch (_o.Type)
            {
                // Although default comes first, it still only matches tags with no case below,
                // NONE included, and gives offset 0.
                default: return 0;
                case FbServerMessageType.FbServerMessageStandard: return ServerMessageStandard.FbServerMessageStandard.Pack(builder, _o.AsFbServerMessageStandard(), context).Value;
                case FbServerMessageType.FbServerMessageError: return ServerMessageError.FbServerMessageError.Pack(builder, _o.AsFbServerMessageError(), context).Value;
                case FbServerMessageType.FbServerMessageDesyncReply: return ServerMessageDesyncReply.FbServerMessageDesyncReply.Pack(builder, _o.AsFbServerMessageDesyncReply(), context).Value;
                case FbServerMessageType.FbServerMessageAcknowledgeFullSave: return ServerMessageAcknowledgeFullSave.FbServerMessageAcknowledgeFullSave.Pack(builder, _o.AsFbServerMessageAcknowledgeFullSave(), context).Value;
                case FbServerMessageType.FbServerMessageHealthReply: return ServerMessageHealthReply.FbServerMessageHealthReply.Pack(builder, _o.AsFbServerMessageHealthReply(), context).Value;
                case FbServerMessageType.FbServerMessageSetLatestSaveGameReply: return ServerMessageSetLatestSaveGameReply.FbServerMessageSetLatestSaveGameReply.Pack(builder, _o.AsFbServerMessageSetLatestSaveGameReply(), context).Value;
                case FbServerMessageType.FbServerMessageKickPartyMember: return ServerMessageKickPartyMember.FbServerMessageKickPartyMember.Pack(builder, _o.AsFbServerMessageKickPartyMember(), context).Value;
                case FbServerMessageType.FbServerMessagePartyRefresh: return ServerMessagePartyRefresh.FbServerMessagePartyRefresh.Pack(builder, _o.AsFbServerMessagePartyRefresh(), context).Value;
                case FbServerMessageType.FbServerMessageRenameCharacter: return ServerMessageRenameCharacter.FbServerMessageRenameCharacter.Pack(builder, _o.AsFbServerMessageRenameCharacter(), context).Value;
                case FbServerMessageType.FbServerMessageOnlineSessionCount: return ServerMessageOnlineSessionCount.FbServerMessageOnlineSessionCount.Pack(builder, _o.AsFbServerMessageOnlineSessionCount(), context).Value;
                case FbServerMessageType.FbServerMessageAppliedOfflineProgress: return ServerMessageAppliedOfflineProgress.FbServerMessageAppliedOfflineProgress.Pack(builder, _o.AsFbServerMessageAppliedOfflineProgress(), context).Value;
            }
        }
    }

}

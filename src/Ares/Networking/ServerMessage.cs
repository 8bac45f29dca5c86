/*
 * Carries one server reply between its object form and its FlatBuffers form. The object side keeps
 * the reply in a union whose tag the reply reports itself. The nested FbServerMessage struct reads
 * a received table through GetRootAsFbServerMessage, MessageType and Message, and turns it back
 * into objects through UnPack. UnPackTo picks the body's own UnPack by that tag. Pack writes the
 * reply body first and then a two-slot table holding the tag byte and the body offset, and a
 * receiver narrows the result with GetServerMessageType and GetMessage.
 */
using System;
using FlatBuffers;

namespace LansaLix.Ares.Networking
{

/// <summary>
/// Wraps exactly one server reply as a FlatBuffers union, meaning a type tag plus a value. The tag
/// comes from the reply itself (IServerMessage.GetServerMessageType).
/// </summary>
public class ServerMessage : IFlatBufferMessageData
{
  /// <summary>
  /// Null after the parameterless constructor until UnPackTo fills it. In that state Pack writes a
  /// NONE tag and no body, while GetServerMessageType needs it to be set.
  /// </summary>
  public FbServerMessageTypeUnion message;

  public ServerMessage() {
  }

  public ServerMessage(
      IServerMessage setServerMessage)
  {
    // The tag is taken from the reply itself, so tag and value always agree; a null reply makes
    // this throw before anything is stored.
    message = new FbServerMessageTypeUnion()
    {
      Type = setServerMessage.GetServerMessageType(),
      Value = setServerMessage
    };
  }

  public FbMessageType GetFbMessageType()
  {
    return FbMessageType.FbServerMessage;
  }

  public FbServerMessageType GetServerMessageType()
  {
    return message.Type;
  }

  /// <summary>
  /// Returns null if the stored value is not a T.
  /// </summary>
  public T GetMessage<T>()
    where T : class, IServerMessage
  {
    // An as-cast, so asking for a type other than the stored one gives null instead of throwing; a
    // wrong type and a missing body both show up as null.
    return message.Value as T;
  }

  public struct FbServerMessage : IFlatbufferObject
  {
    private Table __p;
    public ByteBuffer ByteBuffer { get { return __p.bb; } }
    public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
    public static ServerMessage.FbServerMessage GetRootAsFbServerMessage(ByteBuffer _bb) { return GetRootAsFbServerMessage(_bb, new ServerMessage.FbServerMessage()); }
    /// <summary>
    /// The four bytes at the buffer's position hold the root table's offset relative to that
    /// position; for example, position 8 holding 16 puts the table at 24.
    /// </summary>
    public static ServerMessage.FbServerMessage GetRootAsFbServerMessage(ByteBuffer _bb, ServerMessage.FbServerMessage obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
    public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
    public ServerMessage.FbServerMessage __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

    /// <summary>
    /// Slot 0 holds the tag as a single byte; an absent slot reads as NONE, which is also what Pack
    /// writes when there is no union.
    /// </summary>
    public FbServerMessageType MessageType { get { int o = __p.__offset(4); return o != 0 ? (FbServerMessageType)__p.bb.Get(o + __p.bb_pos) : FbServerMessageType.NONE; } }
    /// <summary>
    /// Returns null when the body slot is absent; TTable must match the tag, because the bytes at
    /// that offset are read as whatever type is asked for.
    /// </summary>
    public TTable? Message<TTable>() where TTable : struct, IFlatbufferObject { int o = __p.__offset(6); return o != 0 ? (TTable?)__p.__union<TTable>(o + __p.bb_pos) : null; }

    public static Offset<ServerMessage.FbServerMessage> CreateFbServerMessage(FlatBufferBuilder builder,
      IFlatBufferContext context,
      FbServerMessageType message_type = FbServerMessageType.NONE,
      int messageOffset = 0) {
      // The body offset must already exist, as the builder refuses to start a nested object while
      // this table is open. The 4-byte offset is added before the 1-byte tag, following the
      // generated order of larger fields first.
      builder.StartTable(2);
      ServerMessage.FbServerMessage.AddMessage(builder, messageOffset);
      ServerMessage.FbServerMessage.AddMessageType(builder, message_type);
      return ServerMessage.FbServerMessage.EndFbServerMessage(builder);
    }

    public static void StartFbServerMessage(FlatBufferBuilder builder) { builder.StartTable(2); }
    public static void AddMessageType(FlatBufferBuilder builder, FbServerMessageType messageType) { builder.AddByte(0, (byte)messageType, 0); }
    public static void AddMessage(FlatBufferBuilder builder, int messageOffset) { builder.AddOffset(1, messageOffset, 0); }
    public static Offset<ServerMessage.FbServerMessage> EndFbServerMessage(FlatBufferBuilder builder) {
      int o = builder.EndTable();
      return new Offset<ServerMessage.FbServerMessage>(o);
    }
    public ServerMessage UnPack() {
      var _o = new ServerMessage();
      return this.UnPackTo(_o);
    }
    public ServerMessage UnPackTo(ServerMessage _o) {
      // A fresh union replaces whatever _o held, so a reused instance keeps nothing of its
      // previous reply.
      _o.message = new FbServerMessageTypeUnion();
      _o.message.Type = this.MessageType;
      // Each case unpacks the body with the struct that matches the tag. NONE, an unlisted tag or
      // an absent body leave Value null while Type still holds the tag that was read.
      switch (this.MessageType) {
        case FbServerMessageType.FbServerMessageStandard:
          _o.message.Value = this.Message<ServerMessageStandard.FbServerMessageStandard>().HasValue ? this.Message<ServerMessageStandard.FbServerMessageStandard>().Value.UnPack() : null;
          break;
        case FbServerMessageType.FbServerMessageError:
          _o.message.Value = this.Message<ServerMessageError.FbServerMessageError>().HasValue ? this.Message<ServerMessageError.FbServerMessageError>().Value.UnPack() : null;
          break;
        case FbServerMessageType.FbServerMessageDesyncReply:
          _o.message.Value = this.Message<ServerMessageDesyncReply.FbServerMessageDesyncReply>().HasValue ? this.Message<ServerMessageDesyncReply.FbServerMessageDesyncReply>().Value.UnPack() : null;
          break;
        case FbServerMessageType.FbServerMessageAcknowledgeFullSave:
          _o.message.Value = this.Message<ServerMessageAcknowledgeFullSave.FbServerMessageAcknowledgeFullSave>().HasValue ? this.Message<ServerMessageAcknowledgeFullSave.FbServerMessageAcknowledgeFullSave>().Value.UnPack() : null;
          break;
        case FbServerMessageType.FbServerMessageHealthReply:
          _o.message.Value = this.Message<ServerMessageHealthReply.FbServerMessageHealthReply>().HasValue ? this.Message<ServerMessageHealthReply.FbServerMessageHealthReply>().Value.UnPack() : null;
          break;
        case FbServerMessageType.FbServerMessageSetLatestSaveGameReply:
          _o.message.Value = this.Message<ServerMessageSetLatestSaveGameReply.FbServerMessageSetLatestSaveGameReply>().HasValue ? this.Message<ServerMessageSetLatestSaveGameReply.FbServerMessageSetLatestSaveGameReply>().Value.UnPack() : null;
          break;
        case FbServerMessageType.FbServerMessageKickPartyMember:
          _o.message.Value = this.Message<ServerMessageKickPartyMember.FbServerMessageKickPartyMember>().HasValue ? this.Message<ServerMessageKickPartyMember.FbServerMessageKickPartyMember>().Value.UnPack() : null;
          break;
        case FbServerMessageType.FbServerMessagePartyRefresh:
          _o.message.Value = this.Message<ServerMessagePartyRefresh.FbServerMessagePartyRefresh>().HasValue ? this.Message<ServerMessagePartyRefresh.FbServerMessagePartyRefresh>().Value.UnPack() : null;
          break;
        case FbServerMessageType.FbServerMessageRenameCharacter:
          _o.message.Value = this.Message<ServerMessageRenameCharacter.FbServerMessageRenameCharacter>().HasValue ? this.Message<ServerMessageRenameCharacter.FbServerMessageRenameCharacter>().Value.UnPack() : null;
          break;
        case FbServerMessageType.FbServerMessageOnlineSessionCount:
          _o.message.Value = this.Message<ServerMessageOnlineSessionCount.FbServerMessageOnlineSessionCount>().HasValue ? this.Message<ServerMessageOnlineSessionCount.FbServerMessageOnlineSessionCount>().Value.UnPack() : null;
          break;
        case FbServerMessageType.FbServerMessageAppliedOfflineProgress:
          _o.message.Value = this.Message<ServerMessageAppliedOfflineProgress.FbServerMessageAppliedOfflineProgress>().HasValue ? this.Message<ServerMessageAppliedOfflineProgress.FbServerMessageAppliedOfflineProgress>().Value.UnPack() : null;
          break;
        default: break;
      }
      return _o;
    }
    public static Offset<ServerMessage.FbServerMessage> Pack(FlatBufferBuilder builder, ServerMessage _o, IFlatBufferContext context) {
      // A null reply gives the default offset of 0, which a parent's AddOffset with default 0
      // leaves out.
      if (_o == null) return new Offset<ServerMessage.FbServerMessage>();
      var _message_type = _o.message == null ? FbServerMessageType.NONE : _o.message.Type;
      // The union body is packed here, before CreateFbServerMessage opens its table, because
      // nothing nested may be built while a table is open.
      var _message = _o.message == null ? 0 : FbServerMessageTypeUnion.Pack(builder, _o.message, context);
      return CreateFbServerMessage(
        builder,
        context,
        _message_type,
        _message);
    }
  }
}

}  // namespace LansaLix.Ares.Networking

using static LansaLix.Ares.Networking.WebSocketMessage;

namespace LansaLix.EcsEventSystem
{
    /// <summary>
    /// A chat event as the chat screen reads it: the incoming message and the filter it goes to.
    /// </summary>
    public interface IChatMessageBase
    {
        ChatMessageIncoming GetMessage();
        ChatSystemFilterType GetChatSystemFilterType();
    }
}

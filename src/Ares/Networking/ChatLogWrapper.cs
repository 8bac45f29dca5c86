/*
 * Wraps an array of incoming chat messages; the second constructor keeps the caller's array
 * reference, not a copy.
 */
using System;

namespace LansaLix.Ares.Networking
{
	[Serializable]
	public class ChatLogWrapper
	{
		public WebSocketMessage.ChatMessageIncoming[] chatMessages = new WebSocketMessage.ChatMessageIncoming[0];

		public ChatLogWrapper(){}

		public ChatLogWrapper(WebSocketMessage.ChatMessageIncoming[] chatMessages)
		{
			this.chatMessages = chatMessages;
		}
	}
}

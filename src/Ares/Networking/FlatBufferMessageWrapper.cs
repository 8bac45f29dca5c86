/*
 * Adapts a flat-buffer payload and its optional context to IUdpMessage, serializing through
 * FlatBufferMessage.GetBytes on every request for bytes.
 */
namespace LansaLix.Ares.Networking;

public sealed class FlatBufferMessageWrapper : IUdpMessage
{
	private IFlatBufferMessageData payload;

	private IFlatBufferContext context;

	public FlatBufferMessageWrapper(IFlatBufferMessageData setPayload, IFlatBufferContext setContext = null)
	{
		payload = setPayload;
		context = setContext;
	}

	public byte[] GetUdpMessageBytes()
	{
		return FlatBufferMessage.GetBytes(payload, context);
	}
}

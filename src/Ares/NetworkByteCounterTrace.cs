using System;

namespace LansaLix.Ares
{
	/// <summary>
	/// The server's byte totals per interval (UDP, HTTP and web socket), traced beside
	/// ServerTimingTrace; like it, it records nothing in this build.
	/// </summary>
	public sealed class NetworkByteCounterTrace
	{
		public NetworkByteCounterTrace(int setIntervalMs)
		{
		}

		public void AddBytes(int counterId, UInt32 udpBytesSent, UInt32 udpBytesReceived, UInt32 httpBytesSent, UInt32 httpBytesReceived, UInt32 webSocketBytesSent, UInt32 webSocketBytesReceived)
		{
		}
	}
}

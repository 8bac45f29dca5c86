/*
 * Trace record for debugging requests; the constant names the request header that carries the
 * client trace id.
 */
using System;

namespace LansaLix.Ares.Networking
{
	public class DebugEvent
	{
		public const string RequestHeaderClientTraceId = "ArtemisClientRequest-TraceId";

		public string    traceId  = "";
		public string    sourceId = "";
		public string    playerId = "";
		public string    state    = "";
		public string    data     = "";
		/// <summary>
		/// The initializer runs per instance, stamping the UTC creation time.
		/// </summary>
		public DateTime  timestamp = DateTime.UtcNow;
	}
}

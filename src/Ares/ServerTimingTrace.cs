#define LANSALIX_LOGGING_ENABLED

namespace LansaLix.Ares
{
	#if UNITY_EDITOR || SERVER
	public sealed class ServerTimingTrace
	{
		public ServerTimingTrace(int setIntervalMs)
		{
		}

		public void BeginUpdate()
		{
		}

		public void BeginEnetService()
		{
		}

		public void EndEnetService()
		{
		}

		public void BeginSimFrame()
		{
		}

		public void EndSimFrame()
		{
		}

		public void BeginWorldSync()
		{
		}

		public void EndWorldSync()
		{
		}
	}
	#else // UNITY_EDITOR || SERVER
	public sealed class ServerTimingTrace
	{
		public ServerTimingTrace(int setIntervalMs)
		{

		}

		public void BeginUpdate() { }

		public void BeginEnetService() { }
		public void EndEnetService() { }

		public void BeginSimFrame() { }
		public void EndSimFrame() { }

		public void BeginWorldSync() { }
		public void EndWorldSync() { }
	}
	#endif // UNITY_EDITOR || SERVER
}

/*
 * Forwards log lines to the Unity console, mapping warnings to LogWarning, errors to LogError and
 * the other levels to Log. With errorsOnly set, every level but Error is dropped, and options are
 * ignored.
 */
using UnityEngine;

namespace LansaLix.Logging
{
	internal class LogProviderUnityConsole : ILogProvider
	{
		private bool errorsOnly;

		public LogProviderUnityConsole( bool setErrorsOnly )
		{
			errorsOnly = setErrorsOnly;
		}

		public void Verbose(string log, LogOptions options)
		{
			if (!errorsOnly)
			{
				UnityEngine.Debug.Log(log);
			}
		}

		public void Debug(string log, LogOptions options)
		{
			if (!errorsOnly)
			{
				UnityEngine.Debug.Log(log);
			}
		}

		public void Info(string log, LogOptions options)
		{
			if (!errorsOnly)
			{
				UnityEngine.Debug.Log(log);
			}
		}

		public void Warning(string log, LogOptions options)
		{
			if (!errorsOnly)
			{
				UnityEngine.Debug.LogWarning(log);
			}
		}

		public void Error(string log, LogOptions options)
		{
			UnityEngine.Debug.LogError(log);
		}

		public void CloseLog()
		{
		}
	}
}

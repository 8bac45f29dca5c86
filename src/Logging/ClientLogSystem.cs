/*
 * Chooses where client logs go at startup. In the Unity editor they go to the console, an editor
 * log file and, in play mode, memory. In a built player they go to one file, configured from the
 * client config file in development builds or from the fixed production config otherwise. Init
 * builds the providers, then RefreshLogSettings picks the active config, hands the providers to
 * the base class and sets LogPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QFSW.QC;
using UnityEngine;

namespace LansaLix.Logging
{
	public class ClientLogSystem : LogSystem
	{
		/// <summary>
		/// Cap on log files passed to DeleteExcessLogs by both the editor and development paths.
		/// </summary>
		const int MaxNumLogFiles = 10;

		static readonly string PersistantDataPath = "%AppData%\\..\\LocalLow\\LansaLix\\Inkbound";

		readonly LogConfig EditorLogConfig = new()
		{
			// log everything
			logGroups = (LogGroups)(-1),
			logLevel = LogLevel.All,

			showDebugLogs = ShowDebugLogs.Show,
			logToFile = true,
			fileDir = Path.Combine(PersistantDataPath, "debug-logs-editor"),
			fileName = "",
			filePostfix = "-Editor",
			appendToFile = true
		};

		/// <summary>
		/// Keeps earlier logs under a prev-logs folder, limited to 10 * 1024 * 1024 = 10,485,760
		/// bytes.
		/// </summary>
		readonly LogConfig ProductionLogConfig = new()
		{
			// log everything
			logGroups = (LogGroups)(-1),
			logLevel = LogLevel.All,

			showDebugLogs = ShowDebugLogs.ShowRecent,
			logToFile = true,
			fileDir = PersistantDataPath,
			fileName = "logfile.log",
			filePostfix = "",
			keepOld = true,
			maxNumBytesOfOldToKeep = 10 * 1024 * 1024, // Ten megabytes
			fileDirNameKeepOld = "prev-logs",
		};

		private LogProviderUnityConsole _loggerConsole;
		private LogProviderFile _loggerEditor;
		private LogProviderFile _loggerRuntime;
		private LogProviderMemory _loggerMemory; // optional memory logger

		private LogConfig _configRuntime;

		public override void Init()
		{
			try
			{
				if (Application.isEditor)
				{
					_loggerConsole = new LogProviderUnityConsole(false);
					_loggers.Add(_loggerConsole);

					_loggerEditor = CreateLogProviderFile(GetEditorLogConfig());
					_loggers.Add(_loggerEditor);

					// The memory provider exists only when the editor is in play mode, which is
					// also when RefreshLogSettings withholds the editor file provider.
					if (EditorPlayMode.IsPlaying)
					{
						_loggerMemory = new LogProviderMemory();
						_loggers.Add(_loggerMemory);
					}

					DeleteExcessLogs(_loggerEditor.GetFilePath(), MaxNumLogFiles);
				}
				else
				{
					if (CoreUtilShared.IsDevelopmentBuild())
					{
						SetDevRuntimeSettings();
					}
					else
					{
						_configRuntime = ProductionLogConfig;
						_loggerRuntime = CreateLogProviderFile(_configRuntime);
						LogPath = _loggerRuntime.GetFilePath();
					}
				}
			}
			catch (Exception e)
			{
				// A failure while building providers is logged rather than thrown, so
				// RefreshLogSettings still runs with whatever providers were made.
				Error(
					LogGroups.Engine,
					LogOptions.None,
					$"Exception configuring Log: {e}",
					nameof(Init),
					"ClientLogSystem.cs",
					0,
					true
				);
			}

			RefreshLogSettings();
		}

		public override void OnError(string msg)
		{
		}

		protected override void LogFormatException(Exception ex, string msg)
		{
			UnityEngine.Debug.LogError($"Log Format Exception: {ex} for message {msg}");
		}

		static LogConfig LoadRuntimeConfig()
		{
			var defaultConfig = ClientConfig.GetDefaultFallback();
			return ClientConfig.LoadFromFile(ClientConfig.GetConfigFilePath(), defaultConfig, false).logConfig;
		}

		void SetDevRuntimeSettings()
		{
			_configRuntime = LoadRuntimeConfig();

			_loggerRuntime = CreateLogProviderFile(_configRuntime);

			if (_loggerMemory != null)
			{
				foreach (var entry in _loggerMemory.GetLogs())
				{
					_loggerRuntime.Write(entry.log, entry.options);
				}

				_loggerMemory.CloseLog();
				_loggerMemory = null;
			}

			// Outside the editor the console provider gets errorsOnly true, so only errors reach
			// the console, and non-debug builds get no console provider at all.
			_loggerConsole = UnityEngine.Debug.isDebugBuild ? new LogProviderUnityConsole(!Application.isEditor) : null;

			RefreshLogSettings();

			// Runs after RefreshLogSettings because that call sets LogPath to the runtime file
			// just created.
			DeleteExcessLogs(LogPath, MaxNumLogFiles);
		}

		void RefreshLogSettings()
		{
			// The runtime config wins when it is set or when running outside the editor. An editor
			// with no runtime config therefore gets the editor config, while a player whose setup
			// threw gets null and keeps its current settings.
			var config = _configRuntime != null || !Application.isEditor ? _configRuntime : GetEditorLogConfig();
			if (config != null)
			{
				SetLogSettings(config);
			}

			var editorLogger = EditorPlayMode.IsPlaying ? null : _loggerEditor;
			SetLogProviders(_loggerConsole, editorLogger, _loggerRuntime, _loggerMemory);

			LogPath = _loggerRuntime?.GetFilePath() ?? _loggerEditor?.GetFilePath();

			if (LogPath == null && Application.isEditor)
			{
				LogPath = Environment.ExpandEnvironmentVariables("%APPDATA%\\..\\Local\\Unity\\Editor\\Editor.log");
			}
		}

		private LogConfig GetEditorLogConfig()
		{
			return EditorLogConfig.CopyTo(new LogConfig(), null);
		}
	}
}

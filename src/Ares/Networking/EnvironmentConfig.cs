/*
 * Holds the endpoint and key settings for a backend environment and serves them through the
 * getters of the HTTP request and web socket configuration interfaces. An instance comes from
 * EnvironmentConfig.json through LoadFromFile, or is built by the localhost and remote-host
 * factories. The environment string is only parsed into EnvironmentType when GetEnvironmentType is
 * called. Callers holding the nested IReadonly view can only copy the config or read its type.
 */
using System;
using Newtonsoft.Json;
using LansaLix.ReplaySystem.IO;

namespace LansaLix.Ares.Networking
{
	public sealed class EnvironmentConfig : EnvironmentConfig.IReadonly, IHttpRequestConfiguration, IWebSocketConfiguration
	{
		public const string FileName = "EnvironmentConfig.json";

		public string apiRootCore;
		public string apiRootOther;
		public string apiVersion;
		public string environmentAuthenticationKey;
		public string webSocketConnectionUrl;
		public string analyticsStreamName;
		public string apiKey;
		public string environment;
		
		public string GetApiRootCore()
		{
			return apiRootCore;
		}

		public string GetApiRootOther()
		{
			return apiRootOther;
		}

		public string GetApiVersion()
		{
			return apiVersion;
		}

		public string GetEnvironmentAuthKey()
		{
			return environmentAuthenticationKey;
		}

		public string GetWebSocketConnectionUrl()
		{
			return webSocketConnectionUrl;
		}

		public string GetAnalyticsStreamName()
		{
			return analyticsStreamName;
		}
		
		public string GetApiKey()
		{
			return apiKey;
		}

		public EnvironmentType GetEnvironmentType()
		{
			// Null, empty or unmatched text maps to Unknown, and the match is case-sensitive, so
			// "Production" parses but "production" does not. A numeric string also parses, so "4"
			// gives Production.
			if (!string.IsNullOrEmpty(environment))
			{
				if (Enum.TryParse(environment, out EnvironmentType environmentType))
				{
					return environmentType;
				}
			}

			return EnvironmentType.Unknown;
		}

		public EnvironmentConfig Copy()
		{
			return new EnvironmentConfig(apiRootCore, apiRootOther, apiVersion, environmentAuthenticationKey, webSocketConnectionUrl, analyticsStreamName, apiKey, environment);
		}
		
		public EnvironmentConfig(string apiRootCore, string apiRootOther, string apiVersion, string environmentAuthenticationKey, string webSocketConnectionUrl, string analyticsStreamName, string apiKey, string environment)
		{
			this.apiRootCore = apiRootCore;
			this.apiRootOther = apiRootOther;
			this.apiVersion = apiVersion;
			this.environmentAuthenticationKey = environmentAuthenticationKey;
			this.webSocketConnectionUrl = webSocketConnectionUrl;
			this.analyticsStreamName = analyticsStreamName;
			this.apiKey = apiKey;
			this.environment = environment;
		}

		public static EnvironmentConfig LoadFromFile(string configPath)
		{
			EnvironmentConfig config = null;
			// A missing or unreadable file, or bad JSON, is logged and yields null, so callers
			// must check the result.
			try
			{
				string json = File.ReadAllText(configPath);
				config = JsonSerializerShared.Deserialize<EnvironmentConfig>(json);
			}
			catch (Exception e)
			{
				Log.Error(LogGroups.Engine, $"Failed to parse EnvironmentConfig file {configPath}. Exception: {e}");
			}

			return config;
		}
		
		public static EnvironmentConfig CreateLocalhost(int port)
		{
			return new EnvironmentConfig
			(
				$"http://localhost:{port}",
				$"http://localhost:{port}",
				string.Empty,
				string.Empty,
				string.Empty,
				string.Empty,
				string.Empty,
				string.Empty
			);
		}
		
		/// <summary>
		/// Works like CreateLocalhost, but both roots use the given host and port.
		/// </summary>
		public static EnvironmentConfig CreateDesktopRemote(string ip, int port)
		{
			return new EnvironmentConfig
			(
				$"http://{ip}:{port}",
				$"http://{ip}:{port}",
				string.Empty,
				string.Empty,
				string.Empty,
				string.Empty,
				string.Empty,
				string.Empty
			);
		}
		
		/// <summary>
		/// The environment string is matched against these names; Unknown is 0 and is also the
		/// fallback.
		/// </summary>
		public enum EnvironmentType
		{
			Unknown = 0,
			Staging,
			StagingBot,
			StagingN1,
			Production,
			ProductionBot,
			Development,
			DevelopmentBot,
			DevelopmentN1,
			DevelopmentN2,
		}

		#region IReadonly
		
		public interface IReadonly
		{
			EnvironmentConfig Copy();
			EnvironmentType GetEnvironmentType();
		}
		
		#endregion
	}
}

/*
 * Base for backend HTTP service clients. The constructor stores the request transport, and each
 * subclass supplies the route prefix and core flag that its request methods put into each request.
 * The nested ReportingMetadata groups run, stage, encounter and connection details as plain
 * fields.
 */
using Newtonsoft.Json;

namespace LansaLix.Ares.Networking
{
	public abstract class BackendServiceBase
	{
		public class ReportingMetadata
		{
			public int challengeRating;
			public int runDifficultyLevel;
			public int rtt;

			/// <summary>
			/// Strings default to empty, so a fresh instance never carries null text fields.
			/// </summary>
			public string playerPosition              = "";
			public string worldType                   = "";
			public string worldDisplayName            = "";
			public string stage                       = "";
			public string stageDisplayName            = "";
			public string stageProgressionDataId      = "";
			public string encounterGuid               = "";
			public string encounterName               = "";
			public string chunkGuid                   = "";
			public string chunkName                   = "";
			public string runDifficultyTierName       = "";
			public string runType                     = "";
			public string serverRegion                = "";
		}

		protected IHttpRequest HttpRequest { get; }

		protected abstract string BaseResource { get; }
		protected abstract bool IsCore { get; }

		public BackendServiceBase(IHttpRequest httpRequest) { HttpRequest = httpRequest; }
	}
}

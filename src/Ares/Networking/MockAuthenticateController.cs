/*
 * Stands in for a login handler: it claims routes ending in "access/authenticate", reads the
 * request body as authentication data, sets a fixed token and the build number given at
 * construction, and returns that data serialized as an immediate success reply.
 */
using System;
using System.Threading.Tasks;
using LansaLix.Ares.Networking;

namespace LansaLix.Ares.Networking
{
	//this is meant to simulate loginController.cs
	public sealed class MockAuthenticateController : IHttpListenerController
	{
		private string buildNumber = String.Empty;

		public MockAuthenticateController(string setBuildNumber)
		{
			buildNumber = setBuildNumber;
		}

		public bool CanHandleRequest(string route)
		{
			// A plain suffix test, so any prefix before the route text is accepted and case must
			// match.
			return route.EndsWith("access/authenticate");
		}

		public Task<HttpReply> HandleRequest(HttpRequestBase.RequestNonCloudParams request)
		{
			HttpRequestBase.AuthenticationData loginData = JsonSerializerShared.Deserialize<HttpRequestBase.AuthenticationData>(request.body);

			loginData.SetToken("MockToken");
			loginData.buildNumber = buildNumber;

			return Task.FromResult(HttpReply.CreateSuccess(JsonSerializerShared.Serialize(loginData)));
		}
	}
}

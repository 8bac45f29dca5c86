/*
 * Base for HTTP listeners that route each request to the first registered controller that says it
 * can handle the endpoint. A request no controller claims gets the unhandled 404 reply. Subclasses
 * supply starting, stopping and port queries.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LansaLix;
using LansaLix.ReplaySystem;

namespace LansaLix.Ares.Networking
{
	public abstract class HttpListenerBase : IHttpListener
	{
		private List<IHttpListenerController> _controllers = new List<IHttpListenerController>();

		public void AddController(IHttpListenerController controller)
		{
			// The order controllers are added in sets their priority, since HandleRequest stops at
			// the first match.
			_controllers.Add(controller);
		}

		protected async Task<HttpReply> HandleRequest(HttpRequestBase.RequestNonCloudParams request)
		{
			foreach (IHttpListenerController controller in _controllers)
			{
				if (controller.CanHandleRequest(request.endpoint))
				{
					return await controller.HandleRequest(request).RecPlayAwait<HttpReply>(RecPlayConfigKey.HttpListenerLocal);
				}
			}
			return HttpReply.CreateUnhandled();
		}
		
		public abstract bool Start(int port, bool remote = false);
		public abstract bool Start(int portRangeMin, int portRangeMax);
		public abstract bool IsListening();
		public abstract int GetPort();
		public abstract void Stop();
	}
}

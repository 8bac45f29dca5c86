/*
 * In-process listener that registers with a MockNetworkPorts manager instead of opening a socket.
 * It answers SendRequest calls through the inherited controller routing. When the listener is not
 * listening, the callback gets a 408 timeout error.
 */
using System.Threading.Tasks;
using LansaLix;
using LansaLix.ReplaySystem;

namespace LansaLix.Ares.Networking
{
	public sealed class HttpListenerLocal : HttpListenerBase
	{
		MockNetworkPorts _manager = null;

		bool _isListening = false;
		int _port = -1;

		public HttpListenerLocal(MockNetworkPorts manager)
		{
			_manager = manager;
		}

		public override bool Start(int port, bool remote = false)
		{
			// Fails without changing state if another server already holds the port.
			if (_manager.HasServerAtPort(port))
			{
				return false;
			}

			_port = port;
			_manager.Connect(this);
			_isListening = true;
			return true;
		}

		public override bool Start(int portRangeMin, int portRangeMax)
		{
			// Tries ports from min to max inclusive and stops at the first free one. For example,
			// range 5000 to 5002 with 5000 taken binds 5001; a range with min above max returns
			// false at once.
			for (int port = portRangeMin; port <= portRangeMax; ++port)
			{
				if (Start(port, remote: false))
				{
					return true;
				}
			}
			return false;			
		}

		public override bool IsListening()
		{
			return _isListening;
		}

		public override int GetPort()
		{
			return _port;
		}

		public override void Stop()
		{
			_manager.Disconnect(this);
			_isListening = false;
			return;
		}

		public async void SendRequest(HttpRequestBase.RequestNonCloudParams request, OnCompleteDelegate onComplete)
		{
			// The listening check comes after this delay, so a Stop during the delay still yields
			// the timeout error.
			await Task.Delay(10).RecPlayAwait(RecPlayConfigKey.HttpListenerLocal);

			if (!_isListening)
			{
				onComplete?.Invoke(RequestResult.CreateError("REQUEST_TIMEOUT", 408), string.Empty);
				return;
			}

			HttpReply reply = await HandleRequest(request).RecPlayAwait<HttpReply>(RecPlayConfigKey.HttpListenerLocal);
			if(!reply.result.Success)
			{
				DialogType dialogType = DialogType.HttpError_UnknownOrInvalidError;
				// The error is rebuilt so its dialog type follows the shared error-key map, with
				// HttpError_UnknownOrInvalidError used for keys the map does not contain.
				if(HttpRequestBase.ErrorResponseKeyToDialogTypeEnum.ContainsKey(reply.result.Error.ErrorKey))
				{
					dialogType = HttpRequestBase.ErrorResponseKeyToDialogTypeEnum[reply.result.Error.ErrorKey];
				}
				reply.result.SetError(new RequestError(reply.result.Error.ErrorKey, reply.result.Error.ErrorCode, dialogType));
			}

			Log.Assert(LogGroups.Engine, ThreadUtil.IsCurrentlyInMainThread(), "");
			onComplete?.Invoke(reply.result, reply.replyBody);

		}
	}
}

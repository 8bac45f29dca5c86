/*
 * Keeps one backend service per network mode, each built at construction from the HTTP request
 * object the switcher returns for that mode. Callers pick a service by mode or by an object
 * reporting its current mode. Get falls back to the Default-mode service, with an error log, when
 * the slot for a mode is empty. GetDefault returns the Default service in every case and logs when
 * asked for another mode, while GetDefaultOrNull returns null for any mode but Default.
 */
using System;
using LansaLix;

namespace LansaLix.Ares.Networking
{
	public class BackendServiceSwitcher<T> where T : BackendServiceBase
	{
		T[] backendServices;

		public T Default => Get(NetworkMode.Default);

		public BackendServiceSwitcher(HttpRequestSwitcher httpRequests, Func<IHttpRequest, T> createBackendService)
		{
			backendServices = new T[NetworkModeExt.Values.Count];

			for (var i = 0; i < backendServices.Length; i++)
			{
				// Slot i must match the mode's GetIndex, because Get looks services up by that
				// index.
				Log.Assert(LogGroups.Networking, i == NetworkModeExt.Values[i].value.GetIndex());
				backendServices[i] = createBackendService(httpRequests.Get(NetworkModeExt.Values[i].value));
				Log.Assert(LogGroups.Networking, backendServices[i] != null);
			}
		}

		public T GetCur(IHasNetworkMode networkModeProvider)
		{
			return Get(networkModeProvider.CurrentNetworkMode);
		}

		public T Get(NetworkMode mode)
		{
			T backendService = backendServices.GetValueOrDefault(mode.GetIndex());
			
			if (backendService == null)
			{
				Log.Error(LogGroups.Networking, $"BackendServiceSwitcher: BackendService not set for mode {mode}");
				backendService = backendServices[NetworkMode.Default.GetIndex()];
			}

			return backendService;
		}

		public T GetDefaultOrNull(NetworkMode mode)
		{
			if (mode != NetworkMode.Default)
			{
				Log.Error(LogGroups.Networking, $"Expected mode Default: {mode}");
				return null;	
			}
			
			return Default;
		}
		
		public T GetDefaultOrNull(IHasNetworkMode networkModeProvider)
		{
			return GetDefaultOrNull(networkModeProvider.CurrentNetworkMode);
		}
		
		public T GetDefault(NetworkMode mode)
		{
			if (mode != NetworkMode.Default)
			{
				Log.Error(LogGroups.Networking, $"Expected mode Default: {mode}");
			}
			
			return Default;
		}
		
		public T GetDefault(IHasNetworkMode networkModeProvider)
		{
			return GetDefault(networkModeProvider.CurrentNetworkMode);
		}
	}
}

/*
 * Sets a client on an IMaliciousBytesHandler for the length of a scope: a constructor sets it by
 * id or by entity handle, and Dispose clears it. With a null handler, including a
 * default-constructed struct, both steps do nothing.
 */
using System;
using LansaLix.Ares;

namespace LansaLix
{
	public struct SetMaliciousBytesHandlerClientToBlameInThisScope : IDisposable
	{
		IMaliciousBytesHandler handler;

		public SetMaliciousBytesHandlerClientToBlameInThisScope( IMaliciousBytesHandler setHandler, uint setClientId )
		{
			handler = setHandler;
			handler?.SetMaliciousBytesHandlerClientToBlame( setClientId );
		}

		public SetMaliciousBytesHandlerClientToBlameInThisScope( IMaliciousBytesHandler setHandler, EntityHandle setClientEntHandle )
		{
			handler = setHandler;
			handler?.SetMaliciousBytesHandlerClientToBlame( setClientEntHandle );
		}

		public void Dispose()
		{
			handler?.ClearMaliciousBytesHandlerClientToBlame();
		}
	}
}

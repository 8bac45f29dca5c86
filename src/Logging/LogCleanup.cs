/*
 * Shuts down the logging system when this component is destroyed.
 */
using UnityEngine;

namespace LansaLix.Logging
{
	public class LogCleanup : MonoBehaviour
	{
		private void OnDestroy()
		{
			Log.Shutdown();
		}
	}
}

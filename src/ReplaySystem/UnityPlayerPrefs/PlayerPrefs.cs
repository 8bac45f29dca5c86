/*
 * Mirrors Unity PlayerPrefs with two guards: on a headless client nothing reaches Unity, and
 * otherwise every call goes through the external-call helper. Getters hand their result by ref to
 * the replay helper, which may overwrite it, while writes, deletes and Save skip the replay helper
 * entirely. On a headless client, overloads with a default return that default directly, while
 * those without one return 0, 0.0f, an empty string or false.
 */
namespace LansaLix.ReplaySystem.UnityPlayerPrefs
{
	public static class PlayerPrefs
	{
		public static void DeleteAll()
		{
			if (CoreUtilShared.IsHeadlessClient()) { return; }
			ThreadUtil.CallExternalLib(UnityEngine.PlayerPrefs.DeleteAll);
		}
		public static void DeleteKey(string key)
		{
			if (CoreUtilShared.IsHeadlessClient()) { return; }
			ThreadUtil.CallExternalLib(() => UnityEngine.PlayerPrefs.DeleteKey(key));
		}

		public static float GetFloat(string key, float defaultValue)
		{
			if (CoreUtilShared.IsHeadlessClient()) { return defaultValue; }
			// Here 0.0f is only the external-call fallback. The caller's defaultValue is already
			// passed to Unity, so a missing key yields it before the replay helper sees it; for
			// example, GetFloat("k", 1.5f) gives 1.5f.
			float retValue = ThreadUtil.CallExternalLibFunc(() => UnityEngine.PlayerPrefs.GetFloat(key, defaultValue), 0.0f);
			ReplayHelper.Replay.RecPlayPlayerPrefsGetFloat(ref retValue);
			return retValue;
		}

		public static float GetFloat(string key)
		{
			if (CoreUtilShared.IsHeadlessClient()) { return 0.0f; }
			float retValue = ThreadUtil.CallExternalLibFunc(() => UnityEngine.PlayerPrefs.GetFloat(key), 0.0f);
			ReplayHelper.Replay.RecPlayPlayerPrefsGetFloat(ref retValue);
			return retValue;
		}

		public static int GetInt(string key, int defaultValue)
		{
			if (CoreUtilShared.IsHeadlessClient()) { return defaultValue; }
			int retValue = ThreadUtil.CallExternalLibFunc(() => UnityEngine.PlayerPrefs.GetInt(key, defaultValue), 0);
			ReplayHelper.Replay.RecPlayPlayerPrefsGetInt(ref retValue);
			return retValue;
		}

		public static int GetInt(string key)
		{
			// This matches Unity's own result for a missing key, so headless and normal clients
			// both read 0 when nothing is stored.
			if (CoreUtilShared.IsHeadlessClient()) { return 0; }
			int retValue = ThreadUtil.CallExternalLibFunc(() => UnityEngine.PlayerPrefs.GetInt(key), 0);
			ReplayHelper.Replay.RecPlayPlayerPrefsGetInt(ref retValue);
			return retValue;
		}

		public static string GetString(string key, string defaultValue)
		{
			if (CoreUtilShared.IsHeadlessClient()) { return defaultValue; }
			string retValue = ThreadUtil.CallExternalLibFunc(() => UnityEngine.PlayerPrefs.GetString(key, defaultValue), string.Empty);
			ReplayHelper.Replay.RecPlayPlayerPrefsGetString(ref retValue);
			return retValue;
		}

		public static string GetString(string key)
		{
			if (CoreUtilShared.IsHeadlessClient()) { return ""; }
			string retValue = ThreadUtil.CallExternalLibFunc(() => UnityEngine.PlayerPrefs.GetString(key), string.Empty);
			ReplayHelper.Replay.RecPlayPlayerPrefsGetString(ref retValue);
			return retValue;
		}

		public static bool HasKey(string key)
		{
			if (CoreUtilShared.IsHeadlessClient()) { return false; }
			bool retValue = ThreadUtil.CallExternalLibFunc(() => UnityEngine.PlayerPrefs.HasKey(key), false);
			ReplayHelper.Replay.RecPlayPlayerPrefsHasKey(ref retValue);
			return retValue;
		}

		public static void Save()
		{
			// Like the setters, Save does nothing on a headless client, so a headless client never
			// changes stored prefs.
			if (CoreUtilShared.IsHeadlessClient()) { return; }
			ThreadUtil.CallExternalLib(UnityEngine.PlayerPrefs.Save);
		}

		public static void SetFloat(string key, float value)
		{
			if (CoreUtilShared.IsHeadlessClient()) { return; }
			ThreadUtil.CallExternalLib(() => UnityEngine.PlayerPrefs.SetFloat(key, value));
		}

		public static void SetInt(string key, int value)
		{
			if (CoreUtilShared.IsHeadlessClient()) { return; }
			ThreadUtil.CallExternalLib(() => UnityEngine.PlayerPrefs.SetInt(key, value));
		}

		public static void SetString(string key, string value)
		{
			if (CoreUtilShared.IsHeadlessClient()) { return; }
			ThreadUtil.CallExternalLib(() => UnityEngine.PlayerPrefs.SetString(key, value));
		}
	}
}

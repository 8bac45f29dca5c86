/*
 * Builds the multipart form-data file parts attached to reports. Each getter wraps a log, a
 * screenshot, a crash dump, the player upgrade state or a zipped save game in a FormDataFile
 * tagged with a MultipartFormDataKey. Each returns null when its source is missing, so callers can
 * leave that part out. GetMaxLogFileSize then reports how much room is left for a log after the
 * request text and the other parts.
 */
using System.IO;
using System.Text;
using System.Threading.Tasks;
using LansaLix.Logging;
using LansaLix.ReplaySystem;

namespace LansaLix.Ares.Networking;

public static class FormDataHelper
{
	public static HttpRequestBase.FormDataFile GetLogFile(LogFileBytes logBytes)
	{
		HttpRequestBase.FormDataFile result = null;
		if (logBytes != null)
		{
			result = new HttpRequestBase.FormDataFile
			{
				FileName = Path.GetFileName(logBytes.FilePath),
				Bytes = logBytes.Bytes,
				Key = HttpRequestBase.MultipartFormDataKey.LogFile
			};
		}
		return result;
	}

	public static HttpRequestBase.FormDataFile GetScreenshotFile(string screenshotFilePath)
	{
		HttpRequestBase.FormDataFile result = null;
		if (File.Exists(screenshotFilePath) && new FileInfo(screenshotFilePath) is FileInfo fileInfo)
		{
			result = new HttpRequestBase.FormDataFile
			{
				FileName = Path.GetFileName(fileInfo.FullName),
				Bytes = GetFileBytes(fileInfo.FullName),
				Key = HttpRequestBase.MultipartFormDataKey.Screenshot
			};
		}
		return result;
	}

	public static HttpRequestBase.FormDataFile GetCrashDumpFile(string crashDumpFilePath)
	{
		HttpRequestBase.FormDataFile result = null;
		// Crash dumps are sent under the LogFile key, the same key that GetLogFile uses.
		if (File.Exists(crashDumpFilePath))
		{
			result = new HttpRequestBase.FormDataFile
			{
				FileName = Path.GetFileName(crashDumpFilePath),
				Bytes = GetFileBytes(crashDumpFilePath),
				Key = HttpRequestBase.MultipartFormDataKey.LogFile
			};
		}
		return result;
	}

	public static HttpRequestBase.FormDataFile GetPlayerState(EntityHandle playerUnitHandle, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
	{
		HttpRequestBase.FormDataFile result = null;
		if (playerUnitHandle.IsValid)
		{
			// The upgrade state is serialized to JSON and encoded as ASCII; an empty serialization
			// produces no part.
			string s = JsonSerializerShared.Serialize(PlayerUpgradeStateHelper.GetPlayerUpgradeState(playerUnitHandle, worldStateRo, assetLibrary));
			if (!string.IsNullOrEmpty(s))
			{
				result = new HttpRequestBase.FormDataFile
				{
					FileName = "PlayerState",
					Bytes = Encoding.ASCII.GetBytes(s),
					Key = HttpRequestBase.MultipartFormDataKey.PlayerState
				};
			}
		}
		return result;
	}

	public static async Task<HttpRequestBase.FormDataFile> GetSaveGame(GameFsmSystem.State.IReadonly gameFsm, WorldClient.IReadonly worldClient, NetworkSystem.State.IReadonly network, IPlayerAccountSystemStateReadonly playerAccount, string buildNumber, string commitHash, SharedDataLoader.AssetLibrary assetLibrary)
	{
		HttpRequestBase.FormDataFile result = null;
		if (SaveGameSystemHelper.TryGetSaveGameBytes(gameFsm, worldClient, network, playerAccount, buildNumber, commitHash, assetLibrary, out var serializedBytes))
		{
			// The save bytes are zipped on another thread at the Fastest level under the entry
			// name SaveGame.sav and sent as SaveGame.zip; RecPlayAwait is given 5000.
			byte[] zippedBytes = await CoreUtilShared.ZipBytesInThread("SaveGame.sav", serializedBytes, System.IO.Compression.CompressionLevel.Fastest).RecPlayAwait(5000);
			result = new HttpRequestBase.FormDataFile
			{
				FileName = "SaveGame.zip",
				Bytes = zippedBytes,
				Key = HttpRequestBase.MultipartFormDataKey.SaveGame
			};
		}
		return result;
	}

	/// <summary>
	/// The budget is 9961472 minus the request text length and the byte length of every other part,
	/// with null parts counting as zero. For example, 1000 characters of text plus a 2000000-byte
	/// screenshot leave 7960472. The result goes negative when the inputs already exceed the
	/// budget.
	/// </summary>
	public static int GetMaxLogFileSize(string requestText, params HttpRequestBase.FormDataFile[] otherFormDatas)
	{
		int usedSize = requestText?.Length ?? 0;
		foreach (HttpRequestBase.FormDataFile formDataFile in otherFormDatas)
		{
			usedSize += formDataFile?.Bytes?.Length ?? 0;
		}
		return 9961472 - usedSize;
	}

	/// <summary>
	/// The file is opened with FileShare.ReadWrite, so it can be read while another writer still
	/// holds it open.
	/// </summary>
	private static byte[] GetFileBytes(string filepath)
	{
		using FileStream input = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		using BinaryReader binaryReader = new BinaryReader(input);
		using MemoryStream memoryStream = new MemoryStream();
		binaryReader.BaseStream.CopyTo(memoryStream);
		return memoryStream.ToArray();
	}
}

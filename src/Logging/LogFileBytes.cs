/*
 * Carries a log file's path and contents, possibly zipped, or, when reading failed, an error
 * message with empty bytes.
 */
namespace LansaLix.Logging
{
	/**
	 * Class encapsulating the contents of a log file.
	 */
	public sealed class LogFileBytes
	{
		public LogFileBytes(string filePath, bool isZipped, byte[] bytes)
		{
			FilePath = filePath;
			IsZipped = isZipped;
			Bytes = bytes;
			ErrorMsg = "";
		}

		public LogFileBytes(string filePath, string errorMsg)
		{
			FilePath = filePath;
			IsZipped = false;
			Bytes = new byte[]{};
			ErrorMsg = errorMsg;
		}

		public string FilePath { get; private set; }
		public bool IsZipped { get; private set; }
		public byte[] Bytes { get; private set; }
		public string ErrorMsg { get; private set; }
		/// <summary>
		/// An error constructor given a null or empty message still reports no error.
		/// </summary>
		public bool HasError => !string.IsNullOrEmpty(ErrorMsg);
	}
}

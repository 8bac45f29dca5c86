/*
 * Error report metadata with the build number, S3 log and replay file names, replay size and
 * creation date text.
 */
using System;

namespace LansaLix.Ares.Networking
{
	[Serializable]
	public class ErrorDetail
	{
		public string buildNumber = "";
		public string s3LogFileName = "";
		public string s3ReplayFileName = "";
		public string createdDate = "";

		public int s3ReplayFileByteCount = 0;

		/// <summary>
		/// Null or empty text gives DateTime.MinValue; other text goes to DateTime.Parse, which
		/// throws FormatException if it cannot parse it.
		/// </summary>
		public DateTime GetCreatedDate()
		{
			if (string.IsNullOrEmpty(createdDate)) return DateTime.MinValue;
			return DateTime.Parse(createdDate);
		}
	}
}

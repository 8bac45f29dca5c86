/*
 * Data classes for error reports exchanged with a service. An ErrorsWrapper holds Error entries,
 * each with its text, hash, ErrorDetail items and ErrorComment threads. ErrorCollected holds the
 * file names and signed upload URLs for a replay and a log.
 */
using System;

namespace LansaLix.Ares.Networking;

[Serializable]
public class ErrorComment
{
	public string comment = "";

	public string createdBy = "";

	public string createdDate = "";

	/// <summary>
	/// Returns DateTime.MinValue when createdDate is null or empty; any other text goes to
	/// DateTime.Parse, which throws on text it cannot parse.
	/// </summary>
	public DateTime GetCreatedDate()
	{
		if (string.IsNullOrEmpty(createdDate))
		{
			return DateTime.MinValue;
		}
		return DateTime.Parse(createdDate);
	}
}
[Serializable]
public class Error
{
	public int count;

	public int filteredCount;

	public string errorTextHash = "";

	public string errorText = "";

	public ErrorDetail[] details = new ErrorDetail[0];

	public string source = "";

	public string status = "";

	public string jiraUrl = "";

	public string fixedInBuild = "";

	public string newComment = "";

	public ErrorComment[] comments = new ErrorComment[0];

	public string updatedBy = "";
}
[Serializable]
public class ErrorCollected
{
	public string id = "";

	public string s3ReplayFileName = "";

	public string s3ReplayUploadSignedUrl = "";

	public int s3ReplayFileByteCount;

	public string s3LogFileName = "";

	public string s3LogUploadSignedUrl = "";
}
public class ErrorsWrapper
{
	public Error[] errors = new Error[0];
}

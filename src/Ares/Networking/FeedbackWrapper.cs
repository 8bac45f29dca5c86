/*
 * FeedbackWrapper carries a feedback count beside an array of FeedbackCollected records, each
 * holding the sender, message, status, labels, creation time and replay upload details.
 */
using System;

namespace LansaLix.Ares.Networking;

[Serializable]
public class FeedbackCollected
{
	public int id;

	public string buildNumber = "";

	public string status = "";

	public string senderDisplayName = "";

	public string message = "";

	public string labels = "";

	public string jiraUrl = "";

	public string slackTs = "";

	public DateTime createdUtc = DateTime.MinValue;

	public string s3ReplayFileName = "";

	public string s3ReplayUploadSignedUrl = "";
}
public sealed class FeedbackWrapper
{
	public int feedbackCount;

	public FeedbackCollected[] feedback = new FeedbackCollected[0];
}

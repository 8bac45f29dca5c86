/*
 * Holds one error to report: its kind, message and optional exception, all fixed at construction.
 * A report counts as valid when its type is not None, and as severe for the Exception or Desync
 * types.
 */
using System;
using LansaLix;
using LansaLix.Logging;

namespace LansaLix.Logging
{
	/**
	* An error we want to report.
	*/
	public sealed class ErrorReported
	{
		public readonly ErrorReportedType type;
		public readonly string message = "";
		public readonly Exception exception;

		public ErrorReported()
		{
		}

		public ErrorReported(ErrorReportedType type, string message, Exception exception = null)
		{
			this.type = type;
			this.message = message;
			this.exception = exception;
		}

		public bool IsValid()
		{
			return type != ErrorReportedType.None;
		}

		public bool IsSevere()
		{
			return type == ErrorReportedType.Exception ||
				   type == ErrorReportedType.Desync;
		}
	}
}

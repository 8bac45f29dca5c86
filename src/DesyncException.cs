/*
 * Exception whose message is the supplied desync report, marked serializable with a matching
 * deserialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace LansaLix
{
	[Serializable]
	public class DesyncException : Exception
	{
		public DesyncException(string desyncReport)
			: base(desyncReport)
		{
		}

		/// <summary>
		/// Rebuilds the exception from serialized data; required for the Serializable attribute to
		/// round-trip.
		/// </summary>
		protected DesyncException(SerializationInfo info, StreamingContext ctxt)
			: base(info, ctxt)
		{
		}
	}
}

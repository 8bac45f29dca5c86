/*
 * Serializable holder for one free-text comment, empty by default.
 */
using System;

namespace LansaLix.Ares.SharedSOs{
	
	[Serializable]
	public sealed class DataComment{
		public string comment = "";
	}
}

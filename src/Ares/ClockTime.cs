/*
 * Holds an hours, minutes and seconds triple from serialized data, with read-only accessors and no
 * range checks or conversion.
 */
using System;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace LansaLix.Ares
{
	[Serializable]
	public class ClockTime
	{
		[SerializeField]
		private int hours;
		[SerializeField]
		private int minutes;
		[SerializeField]
		private int seconds;

		public int Hours
		{
			get { return hours; }
		}

		public int Minutes
		{
			get { return minutes; }
		}

		public int Seconds
		{
			get { return seconds; }
		}
	}
}

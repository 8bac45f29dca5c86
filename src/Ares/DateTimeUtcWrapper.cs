/*
 * Stores a date and time as six serialized integers and rebuilds a DateTime marked as UTC. The
 * constructor and ToDateTime convert in both directions at one-second precision.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares
{
	[Serializable]
	public class DateTimeUtcWrapper
	{
		[SerializeField]
		private int year;
		[SerializeField]
		private int month;
		[SerializeField]
		private int day;
		[SerializeField]
		private int hours;
		[SerializeField]
		private int minutes;
		[SerializeField]
		private int seconds;
		
		public int Year { get { return year; } }
		public int Month { get { return month; } }
		public int Day { get { return day; } }
		
		public int Hours { get { return hours; } }
		public int Minutes { get { return minutes; } }
		public int Seconds { get { return seconds; } }

		public DateTimeUtcWrapper()
		{

		}
		
		/// <summary>
		/// Copies the fields without checking the input's Kind, so a local time is stored as if it
		/// were UTC; milliseconds are dropped.
		/// </summary>
		public DateTimeUtcWrapper(DateTime dateTime)
		{
			year = dateTime.Year;
			month = dateTime.Month;
			day = dateTime.Day;
			hours = dateTime.Hour;
			minutes = dateTime.Minute;
			seconds = dateTime.Second;
		}

		public DateTime ToDateTime()
		{
			// A default-constructed instance holds all zeros, and DateTime throws
			// ArgumentOutOfRangeException for month 0 or day 0.
			return new DateTime(year, month, day, hours, minutes, seconds, DateTimeKind.Utc);
		}
	}
}

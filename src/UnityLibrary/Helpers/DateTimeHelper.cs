using System;

namespace UnityLibrary.Helpers
{
	/// <summary>
	/// Countdown texts: "1d 02:03:04" / "02:03:04", or the simple "26:03:04" / "1563:04".
	/// </summary>
	public static class DateTimeHelper
	{
		public static string TimeSpanToString(TimeSpan timeSpan)
		{
			var time = string.Format("{0:00}:{1:00}:{2:00}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
			return timeSpan.Days > 0 ? string.Format("{0}d {1}", timeSpan.Days, time) : time;
		}

		/// <summary>
		/// Total hours, minutes and seconds; without hours, total minutes and seconds.
		/// </summary>
		public static string TimeSpanToSimpleString(TimeSpan timeSpan, bool showHours)
		{
			return showHours ?
				string.Format("{0:00}:{1:00}:{2:00}", (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds) :
				string.Format("{0:00}:{1:00}", (int)timeSpan.TotalMinutes, timeSpan.Seconds);
		}
	}
}

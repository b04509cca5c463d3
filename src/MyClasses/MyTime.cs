using System;

namespace MyClasses
{
	/// <summary>
	/// Unix times in milliseconds (UTC), the unit AnalyticsManager and the save slots count in.
	/// </summary>
	public static class MyTime
	{
		private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static long CurrentUnixTime
		{
			get { return _ToUnixTime(DateTime.UtcNow); }
		}

		/// <summary>
		/// The coming local midnight, so Tomorrow - Current is what is left of the user's day.
		/// </summary>
		public static long TomorrowUnixTime
		{
			get { return _ToUnixTime(DateTime.Today.AddDays(1).ToUniversalTime()); }
		}

		/// <summary>
		/// A time without a kind (a server date parsed from text) is taken as UTC.
		/// </summary>
		public static long ConvertDateTimeToUnixTime(DateTime dateTime)
		{
			if (dateTime.Kind == DateTimeKind.Local)
			{
				return _ToUnixTime(dateTime.ToUniversalTime());
			}
			return _ToUnixTime(DateTime.SpecifyKind(dateTime, DateTimeKind.Utc));
		}

		/// <summary>
		/// A time without a kind is taken as local time; a UTC time is used as it is.
		/// </summary>
		public static long ConvertDateLocalTimeToUnixTime(DateTime dateTime)
		{
			if (dateTime.Kind == DateTimeKind.Utc)
			{
				return _ToUnixTime(dateTime);
			}
			return _ToUnixTime(DateTime.SpecifyKind(dateTime, DateTimeKind.Local).ToUniversalTime());
		}

		/// <summary>
		/// The inverse of the conversions above; the result is UTC.
		/// </summary>
		public static DateTime GetTimeSinceUnixEpoch(long unixTime)
		{
			return EPOCH.AddMilliseconds(unixTime);
		}

		private static long _ToUnixTime(DateTime utc)
		{
			return (long)(utc - EPOCH).TotalMilliseconds;
		}
	}
}

/*
 * Converts between Unix-epoch seconds and DateTime values, and reports the current UTC second and
 * the local offset in minutes.
 */
using System;

public static class TimeManager
{
	public static readonly long MIN_SEC		= 60;
	public static readonly long HOUR_SEC	= 3600;
	public static readonly long DAY_SEC		= 86400;
    public static DateTime ToLocalTime(long utcTime)
    {
        // Adds the current local offset to the seconds before converting, so the result is local
        // wall time, e.g. 0 at UTC+9 gives 09:00 on the epoch date.
        TimeSpan diff = DateTime.Now - DateTime.UtcNow;
        var unixTime = utcTime + (long)diff.TotalSeconds;
        return ToCSharpTime(unixTime);
    }

    public static long ToUTCTime(DateTime date)
    {
        DateTime unixStart = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        return Convert.ToInt64((date - unixStart).TotalSeconds);
    }

    public static long ToUTCTime(string date_str)
    {
        DateTime dt = DateTime.Parse(date_str);
        // Rebuilds the parsed value with Kind Utc, so the string's wall time is counted as UTC
        // whatever zone the device is in.
        DateTime dtUtc = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, DateTimeKind.Utc);
        DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        return Convert.ToInt64((dtUtc - unixEpoch).TotalSeconds);
    }

	public static long ToUtcTime(System.DateTime dateTime)
	{
		System.DateTime unixStart = new System.DateTime(1970, 1, 1, 0, 0, 0, 0);
		return System.Convert.ToInt64((dateTime - unixStart).TotalSeconds);
	}

	public static long GetCurrentUTCTime()
	{
		return ToUtcTime(System.DateTime.UtcNow);
	}

	public static int GetLocalDateDiffMinutesUTC()
	{
		System.DateTime utcTime = System.DateTime.UtcNow;
		System.DateTime localTime = System.DateTime.Now;

		System.TimeSpan timeDiff = localTime - utcTime;
		// Only the Hours and Minutes parts are used, e.g. an offset of +5:30 gives 330.
		int hours = timeDiff.Hours;
		int minutes = timeDiff.Minutes;

		return hours*60 + minutes;
	}

	public static System.DateTime ToCSharpTime(long unixTime)
	{
		System.DateTime unixStart = new System.DateTime(1970, 1, 1, 0, 0, 0, 0);
		return unixStart.AddSeconds(System.Convert.ToDouble(unixTime));
	}
}

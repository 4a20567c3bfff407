using System;

namespace Torlara.Utils
{
    internal class TimeManip
    {
        private static readonly DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        // Milliseconds since 1970 UTC.
        internal static long ToUnixTime(DateTime date)
        {
            return (long)(date.ToUniversalTime() - unixEpoch).TotalMilliseconds;
        }

        internal static DateTime ToHumanTime(long unixTime)
        {
            return unixEpoch.AddMilliseconds(unixTime);
        }

        internal static DateTime ToHumanTime(string unixTime)
        {
            return ToHumanTime(long.Parse(unixTime));
        }

        internal static bool IsDateInRange(DateTime date, DateTime start, DateTime end)
        {
            return date >= start && date <= end;
        }
    }
}

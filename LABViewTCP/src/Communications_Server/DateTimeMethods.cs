/*
 * Converts between DateTime and the server's time format, a double count of seconds after the
 * fixed UTC moment in epoch; ConvertServerTimeToNormal adds seconds to epoch, and
 * ConvertNowTimeToServer subtracts epoch from DateTime.Now.
 */
using System;

namespace LABViewTCP
{
    class DateTimeMethods
    {
        private static readonly DateTime epoch = new DateTime(1904, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
        public static double ConvertNowTimeToServer()
        {
            return (DateTime.Now - epoch).TotalSeconds;
        }
        public static DateTime ConvertServerTimeToNormal(double secondsSinceEpoch)
        {
            return epoch.AddSeconds(secondsSinceEpoch);
        }
        public static double SecondsSinceMidnightToday(double secondsSinceEpoch)
        {
            DateTime t = DateTimeMethods.ConvertServerTimeToNormal(secondsSinceEpoch);
            DateTime midnightToday = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0,0, 0, System.DateTimeKind.Utc);
            double secondsSinceMidnight = (t - midnightToday).TotalSeconds;
            // A difference that is not positive is wrapped forward by one day, so −60 seconds
            // becomes 86340 and exactly 0 becomes 86400.
            if (secondsSinceMidnight > 0) return secondsSinceMidnight;
            else return 86400 + secondsSinceMidnight;
        }

    }
}

using System;
using System.Collections.Generic;
using System.Globalization;

namespace NetAppUtils
{
    public static class Utils
    {
        /// <summary>
        /// Converts seconds since 1970-01-01 into a UTC DateTime.
        /// </summary>
        public static DateTime FromUnixTime(long seconds)
        {
            return DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime;
        }

        /// <summary>
        /// Reads the value under key as type T.
        /// </summary>
        public static T GetAs<T>(Dictionary<string, string> values, string key)
        {
            return (T) Convert.ChangeType(values[key], typeof(T), CultureInfo.InvariantCulture);
        }
    }
}

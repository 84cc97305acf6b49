using System;
using System.Globalization;

namespace MissionLorsatec
{
    public static class Converter
    {
        /// <summary>
        /// No offset is stored. Parsing assumes UTC, and precision is whole seconds.
        /// </summary>
        const string dateFormat = "yyyy-MM-dd HH:mm:ss";

        public static string bytesToHex(byte[] bytes)
        {
            return Module1.hashToString(bytes);
        }

        public static int toInt(string text, int @default)
        {
            return Module1.parseIntOrDefault(text, @default);
        }

        public static string intToString(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// text of a UTC time, as the module keeps its timestamp
        /// </summary>
        public static string dateTimeToString(DateTime utc)
        {
            return utc.ToString(dateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// the UTC time dateTimeToString wrote, DateTime.MinValue when the text is not one
        /// </summary>
        public static ValueType parseDateTime(string text)
        {
            DateTime time;
            // AssumeUniversal with AdjustToUniversal yields a UTC-kind value, which makes
            // subtraction from DateTime.UtcNow consistent.
            if (DateTime.TryParseExact(text, dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out time))
                return time;
            return DateTime.MinValue;
        }
    }
}

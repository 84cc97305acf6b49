using System;
using System.Globalization;
using System.Management;

namespace FleetAgentCommon
{
    public static class Utilities
    {
        public static string HashBytesToString(byte[] hash)
        {
            return Module1.hashToString(hash);
        }

        /// <summary>
        /// Negative, overflowing, null or non-numeric text gives the default.
        /// </summary>
        public static uint str2uint(string text, uint @default)
        {
            uint value;
            return uint.TryParse(text, out value) ? value : @default;
        }

        public static int str2int(string text, int @default)
        {
            return Module1.parseIntOrDefault(text, @default);
        }

        /// <summary>
        /// date of a WMI datetime property (DMTF text)
        /// </summary>
        public static DateTime getDateFromString(string dmtf)
        {
            // DMTF text such as WMI datetime properties return; badly formed text throws.
            return ManagementDateTimeConverter.ToDateTime(dmtf);
        }

        public static string ToIso8601(ValueType date)
        {
            // The argument must be a boxed DateTime; null or another type throws. No zone suffix
            // is written.
            return ((DateTime)date).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}

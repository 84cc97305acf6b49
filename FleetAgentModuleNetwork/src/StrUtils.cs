using System.Globalization;

public static class StrUtils
{
    public static string ToHexString(byte[] bytes)
    {
        return Module1.hashToString(bytes);
    }

    /// <summary>
    /// link speed in bits per second as text, e.g. "1 Gbps"
    /// </summary>
    public static string FormatSpeed(long bitsPerSecond)
    {
        return scale(bitsPerSecond, 1000, new[] { "bps", "Kbps", "Mbps", "Gbps", "Tbps" });
    }

    /// <summary>
    /// byte count as text, e.g. "1.5 MB"
    /// </summary>
    public static string FormatByteCount(long bytes)
    {
        return scale(bytes, 1024, new[] { "B", "KB", "MB", "GB", "TB" });
    }

    /// <summary>
    /// Divides by step until the value is below step or the last unit is reached. Example: 1536000
    /// bytes gives 1500, then 1.46, so "1.5 MB". Negative values stay in the base unit.
    /// </summary>
    private static string scale(long value, int step, string[] units)
    {
        double scaled = value;
        int unit = 0;
        while (scaled >= step && unit < units.Length - 1)
        {
            scaled /= step;
            unit++;
        }
        // Invariant culture always gives '.' as the decimal sign and at most one decimal digit.
        return scaled.ToString("0.#", CultureInfo.InvariantCulture) + " " + units[unit];
    }
}

using System.Globalization;

namespace NetSpeedMonitor.Core.Formatting;

/// <summary>
/// Human-readable formatting of transfer rates and byte totals.
/// Uses binary (1024) multiples for bytes and decimal (1000) for bits,
/// and never uses locale-dependent separators (always ".").
/// </summary>
public static class SpeedFormatter
{
    private static readonly string[] ByteUnits = ["B/s", "KB/s", "MB/s", "GB/s"];
    private static readonly string[] BitUnits = ["bps", "Kbps", "Mbps", "Gbps"];
    private static readonly string[] SizeUnits = ["B", "KB", "MB", "GB", "TB"];

    /// <summary>Formats a rate. Bytes mode: 1 KB = 1024 B (matches Windows). Bits mode: 1 Kbps = 1000 bits (matches ISPs).</summary>
    public static string FormatSpeed(double bytesPerSec, bool bits, int precision)
    {
        if (double.IsNaN(bytesPerSec) || bytesPerSec < 0)
            bytesPerSec = 0;
        // Anything outside 0–3 decimals is clamped, so a bad settings value can't produce a format
        // string such as "F-1".
        precision = Math.Clamp(precision, 0, 3);

        double baseValue = bits ? 1000.0 : 1024.0;
        string[] units = bits ? BitUnits : ByteUnits;
        // In bits mode the rate is multiplied by 8 before scaling: 1,250,000 B/s becomes
        // 10,000,000 bps, which prints as "10.0 Mbps" at precision 2.
        double value = bits ? bytesPerSec * 8.0 : bytesPerSec;

        int unit = 0;
        // The test uses the value rounded to the decimals it would be printed with, so a value
        // like 1023.7 B/s moves up to "1.00 KB/s" instead of printing as "1024 B/s". The last unit
        // is the cap; larger values stay in GB/s or Gbps with more digits.
        while (unit < units.Length - 1 && Math.Round(value, Decimals(value, unit, precision)) >= baseValue)
        {
            value /= baseValue;
            unit++;
        }

        int decimals = Decimals(value, unit, precision);
        return value.ToString("F" + decimals, CultureInfo.InvariantCulture) + " " + units[unit];
    }

    /// <summary>Formats a byte total as B / KB / MB / GB / TB (binary multiples).</summary>
    public static string FormatBytes(long bytes)
    {
        if (bytes < 0)
            bytes = 0;

        double value = bytes;
        int unit = 0;
        // Same carry-over rule as FormatSpeed, with a fixed precision of 2 and TB as the largest
        // unit; for example 1,572,864 bytes gives "1.50 MB".
        while (unit < SizeUnits.Length - 1 && Math.Round(value, Decimals(value, unit, 2)) >= 1024.0)
        {
            value /= 1024.0;
            unit++;
        }

        int decimals = Decimals(value, unit, 2);
        return value.ToString("F" + decimals, CultureInfo.InvariantCulture) + " " + SizeUnits[unit];
    }

    /// <summary>
    /// Values in the base unit always print as whole numbers. From 100 upward no decimals are
    /// shown, and from 10 to 99 at most one, so the text stays short: 512.3 KB prints "512 KB",
    /// 42.37 prints "42.4" and 3.14159 prints "3.14" at precision 2.
    /// </summary>
    private static int Decimals(double value, int unitIndex, int precision)
    {
        if (unitIndex == 0)
            return 0;
        if (value >= 100)
            return 0;
        if (value >= 10)
            return Math.Min(1, precision);
        return precision;
    }
}

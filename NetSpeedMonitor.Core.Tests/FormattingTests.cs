/*
 * Pins down SpeedFormatter's output: which unit it picks, how many decimals it shows and how it
 * handles out-of-range input.
 */
using NetSpeedMonitor.Core.Formatting;
using Xunit;

namespace NetSpeedMonitor.Core.Tests;

public class FormattingTests
{
    /// <summary>
    /// Bytes use 1024 steps and bits 1000 steps: 1,250,000 B/s is 10,000,000 bps, shown as "10.0
    /// Mbps". The decimals shrink as the integer part grows, and zero, negative or NaN input shows
    /// as zero.
    /// </summary>
    [Theory]
    [InlineData(1536, false, 2, "1.50 KB/s")]
    [InlineData(1_250_000, true, 2, "10.0 Mbps")]
    [InlineData(1023.7, false, 2, "1.00 KB/s")]   // rounds up into the next unit
    [InlineData(512.3 * 1024, false, 2, "512 KB/s")]
    [InlineData(3.14159 * 1024 * 1024, false, 9, "3.142 MB/s")] // precision clamped to 3
    [InlineData(5.0 * 1024 * 1024 * 1024 * 1024, false, 2, "5120 GB/s")] // GB/s is the cap
    [InlineData(-5, false, 2, "0 B/s")]
    [InlineData(double.NaN, true, 2, "0 bps")]
    public void FormatSpeed_PicksUnitAndDecimals(double rate, bool bits, int precision, string expected) =>
        Assert.Equal(expected, SpeedFormatter.FormatSpeed(rate, bits, precision));

    /// <summary>
    /// 1,572,864 is 1.5 × 1024 × 1024, hence "1.50 MB"; terabytes are the largest unit, and
    /// negative input shows as "0 B".
    /// </summary>
    [Theory]
    [InlineData(1_572_864L, "1.50 MB")]
    [InlineData(1023L, "1023 B")]
    [InlineData(3L * 1024 * 1024 * 1024 * 1024 * 1024, "3072 TB")]
    [InlineData(-1L, "0 B")]
    public void FormatBytes_UsesBinaryUnitsUpToTerabytes(long bytes, string expected) =>
        Assert.Equal(expected, SpeedFormatter.FormatBytes(bytes));
}

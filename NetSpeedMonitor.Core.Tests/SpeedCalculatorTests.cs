/*
 * Drives SpeedCalculator with hand-made counter readings and timestamps. Each Update takes
 * download and upload byte counters plus a stamp. It yields a sample that is valid only when a
 * baseline exists, the gap is positive and within the limit, and the counters did not run
 * backward.
 */
using NetSpeedMonitor.Core.Monitoring;
using Xunit;

namespace NetSpeedMonitor.Core.Tests;

public class SpeedCalculatorTests
{
    // One timestamp tick per millisecond keeps the arithmetic readable.
    private static SpeedCalculator Calc() => new(maxGapSeconds: 10, timestampFrequency: 1000);

    [Fact]
    public void RateFromCounters_NeedsABaselineFirst()
    {
        var calc = Calc();
        Assert.False(calc.Update(1000, 500, 0).Valid);

        // 2000 bytes over 2000 ticks, which is 2 s, gives 1000 B/s down. 1000 bytes over the same
        // 2 s gives 500 B/s up.
        var s = calc.Update(3000, 1500, 2000);
        Assert.True(s.Valid);
        Assert.Equal(1000, s.DownBytesPerSec);
        Assert.Equal(500, s.UpBytesPerSec);
        Assert.Equal(2000UL, s.DownDelta);
    }

    [Fact]
    public void ThirtyTwoBitWrap_CountsTheBytesAcrossTheBoundary()
    {
        var calc = Calc();
        calc.Update(0xFFFF_FF00, 0, 0);
        // From 0xFFFF_FF00 up to 2^32 is 256 bytes, and 0x100 more after the wrap makes 512.
        var s = calc.Update(0x100, 0, 1000);
        Assert.True(s.Valid);
        Assert.Equal(512UL, s.DownDelta);
    }

    [Fact]
    public void BackwardJump_IsRejectedButBecomesTheNewBaseline()
    {
        var calc = Calc();
        calc.Update(5_000_000, 100, 0);
        // The drop gives no rate, but 1000 becomes the new baseline, so the next delta is 2000 −
        // 1000 = 1000.
        Assert.False(calc.Update(1000, 200, 1000).Valid);
        var next = calc.Update(2000, 300, 2000);
        Assert.True(next.Valid);
        Assert.Equal(1000UL, next.DownDelta);
    }

    [Fact]
    public void LongGapAndStaleStamps_GiveNoRate()
    {
        var calc = Calc();
        calc.Update(0, 0, 0);
        Assert.False(calc.Update(100, 100, 11_000).Valid);   // 11 s gap
        Assert.False(calc.Update(200, 200, 11_000).Valid);   // same stamp
        // The stamp gap is 12,000 − 11,000, or 1 s, which is inside the 10 s limit.
        Assert.True(calc.Update(300, 300, 12_000).Valid);    // the gap moved the baseline
    }

    [Fact]
    public void Reset_DropsTheBaseline()
    {
        var calc = Calc();
        calc.Update(0, 0, 0);
        calc.Reset();
        Assert.False(calc.Update(1_000_000, 0, 1000).Valid);
        // After Reset, the reading at 1000 ticks only sets the baseline. 100 bytes over the next 1
        // s gives 100 B/s.
        Assert.Equal(100, calc.Update(1_000_100, 0, 2000).DownBytesPerSec);
    }
}

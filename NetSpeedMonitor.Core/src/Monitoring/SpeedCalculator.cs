using System.Diagnostics;

namespace NetSpeedMonitor.Core.Monitoring;

/// <summary>
/// default means no rate: returned for the first reading, out-of-order stamps, backward counters
/// and long gaps.
/// </summary>
public readonly record struct TrafficSample(
    bool Valid, double DownBytesPerSec, double UpBytesPerSec,
    ulong DownDelta, ulong UpDelta);

// Pure delta→rate conversion. Counter readings are monotonic unsigned ints that
// wrap at 2^32 on some drivers; a flapping NIC or sleep/wake produces garbage
// deltas, so implausible deltas and oversized time gaps both report !Valid
// while the new reading becomes the baseline for the next sample.
public sealed class SpeedCalculator(double maxGapSeconds = 10.0, long? timestampFrequency = null)
{
    private readonly long _frequency = timestampFrequency ?? Stopwatch.Frequency;
    private readonly double _maxGapSeconds = maxGapSeconds;
    private bool _hasBaseline;
    private ulong _lastRx, _lastTx;
    private long _lastStamp;

    /// <summary>
    /// Only drops the baseline; the next Update stores a reading and returns an invalid sample.
    /// </summary>
    public void Reset() => _hasBaseline = false;

    public TrafficSample Update(ulong rxBytes, ulong txBytes, long stamp)
    {
        if (!_hasBaseline) { Store(rxBytes, txBytes, stamp); return default; }

        // A stamp equal to or older than the last gives zero or negative seconds; it is rejected
        // without moving the baseline.
        if (stamp <= _lastStamp) return default;
        double seconds = (stamp - _lastStamp) / (double)_frequency;

        bool rxOk = TryDelta(_lastRx, rxBytes, out var rxDelta);
        bool txOk = TryDelta(_lastTx, txBytes, out var txDelta);
        // The baseline advances even when this sample is rejected, so one bad reading costs one
        // sample, not every later one.
        Store(rxBytes, txBytes, stamp);

        // Both counters must be usable; one bad direction invalidates the whole sample.
        if (!rxOk || !txOk || seconds > _maxGapSeconds) return default;

        return new TrafficSample(true, rxDelta / seconds, txDelta / seconds, rxDelta, txDelta);
    }

    private void Store(ulong rx, ulong tx, long stamp)
    {
        _lastRx = rx; _lastTx = tx; _lastStamp = stamp; _hasBaseline = true;
    }

    // Counters are documented-monotonic but IPv4 octet counters on some NIC
    // drivers wrap at 2^32, so a current value below the previous one is not
    // subtracted directly. A wrap is detected by a large previous value
    // falling back to a small current one across the 32-bit boundary; other
    // backward jumps are rejected.
    private static bool TryDelta(ulong previous, ulong current, out ulong delta)
    {
        if (current >= previous) { delta = current - previous; return true; }
        // 2^32 wrap: previous crossed the boundary, current restarted near zero.
        if (previous > 0xC000_0000UL && previous <= 0xFFFF_FFFFUL && current < 0x4000_0000UL)
        {
            // For example previous 0xFFFF_FF00 and current 0x100: 0xFF + 1 + 0x100 = 512 bytes.
            delta = 0xFFFF_FFFFUL - previous + 1 + current;
            return true;
        }
        delta = 0;
        return false; // reset / NIC restart / flap — re-baseline, don't guess
    }
}

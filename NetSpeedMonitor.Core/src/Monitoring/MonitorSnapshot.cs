namespace NetSpeedMonitor.Core.Monitoring;

/// <summary>Rates for one adapter over the last refresh interval, in bytes per second.</summary>
public sealed record AdapterStat(
    AdapterInfo Info,
    double DownBytesPerSec,
    double UpBytesPerSec,
    bool Selected);

/// <summary>One immutable sample handed to the UI.</summary>
public sealed record MonitorSnapshot(
    double DownBytesPerSec,
    double UpBytesPerSec,
    long SessionDownBytes,
    long SessionUpBytes,
    string AdapterText,
    bool Connected,
    IReadOnlyList<AdapterStat> Adapters);

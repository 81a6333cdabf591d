using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using NetSpeedMonitor.Core.Diagnostics;
using NetSpeedMonitor.Core.Storage;

namespace NetSpeedMonitor.Core.Monitoring;

// Background tick engine. One task per monitor; shared state (calculators,
// session counters) under a gate. A network-change event invalidates the
// adapter catalog, but the periodic 30s refresh is the safety net since
// NetworkChange notifications miss plenty of address changes.
public sealed class NetworkMonitor : IDisposable
{
    private readonly object _gate = new();
    private readonly Dictionary<string, SpeedCalculator> _calculators = new();
    private readonly HistoryStore _history;
    private readonly CancellationTokenSource _cts = new();

    /// <summary>
    /// Volatile because Configure runs on the caller's thread while the tick loop reads these
    /// without the gate.
    /// </summary>
    private volatile bool _auto = true;
    private volatile string _adapterId = "";
    private volatile int _intervalMs = 1000;
    private volatile bool _catalogDirty = true;

    /// <summary>
    /// Replaced as a whole array and never mutated, so a tick's local copy stays consistent while
    /// another refresh swaps it.
    /// </summary>
    private AdapterInfo[] _adapters = [];
    private PeriodicTimer? _timer;
    private Task? _loop;
    private long _lastCatalogStamp;
    private long _sessionDown, _sessionUp;

    public event Action<MonitorSnapshot>? SnapshotReady;

    public NetworkMonitor(HistoryStore history)
    {
        _history = history;
        NetworkChange.NetworkAddressChanged += OnNetworkChanged;
        NetworkChange.NetworkAvailabilityChanged += OnNetworkChanged;
    }

    public void Configure(bool autoAdapter, string? adapterId, int intervalMs)
    {
        _auto = autoAdapter;
        _adapterId = adapterId ?? "";
        _intervalMs = intervalMs;
        // A running loop picks up the new interval through the timer's
        // settable Period; a timer disposed in the meantime is ignored.
        var timer = _timer;
        if (timer is not null)
        {
            try { timer.Period = TimeSpan.FromMilliseconds(intervalMs); }
            catch (ObjectDisposedException) { }
        }
    }

    public void Start()
    {
        // A second Start is ignored; the monitor cannot be restarted after Dispose cancels the
        // token.
        if (_loop is not null) return;
        _loop = Task.Run(() => LoopAsync(_cts.Token));
    }

    // Called on wake-from-sleep: the counters jump from stale to current and
    // would otherwise read as a multi-GB/s spike.
    public void ResetBaselines()
    {
        lock (_gate)
            foreach (var c in _calculators.Values) c.Reset();
        _catalogDirty = true;
    }

    public void ResetSession()
    {
        lock (_gate) { _sessionDown = 0; _sessionUp = 0; }
    }

    // Discovery and manual selection enumerate even before the first tick,
    // so the UI can populate its adapter picker at any time.
    public IReadOnlyList<AdapterInfo> GetAdapters()
    {
        // Can run on the caller's thread concurrently with a tick; both build a fresh array and
        // the last write wins.
        if (_adapters.Length == 0) RefreshCatalog();
        return _adapters;
    }

    private void OnNetworkChanged(object? sender, EventArgs e) => _catalogDirty = true;

    private async Task LoopAsync(CancellationToken ct)
    {
        using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(_intervalMs));
        _timer = timer;
        try
        {
            // Ticking at once establishes the calculator baselines, so the first real speed
            // appears one interval later instead of two.
            SafeTick();
            while (await timer.WaitForNextTickAsync(ct).ConfigureAwait(false))
                SafeTick();
        }
        catch (OperationCanceledException) { }
        finally { _timer = null; }
    }

    private void SafeTick()
    {
        try { Tick(); }
        catch (Exception ex)
        {
            // A sleeping/just-woken NIC throws from GetIPStatistics; never let
            // one bad tick kill the loop — next tick rebuilds the catalog.
            Logger.Error("Monitor tick failed", ex);
            _catalogDirty = true;
        }
    }

    private void RefreshCatalog()
    {
        var list = new List<AdapterInfo>();
        foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
        {
            try
            {
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                bool hasGateway = false;
                try
                {
                    hasGateway = nic.GetIPProperties().GatewayAddresses
                        .Any(g => !g.Address.Equals(IPAddress.Any) && !g.Address.Equals(IPAddress.IPv6Any));
                }
                catch { } // some drivers throw on unsupported property queries
                list.Add(new AdapterInfo
                {
                    Id = nic.Id,
                    Name = nic.Name,
                    Description = nic.Description,
                    Type = nic.NetworkInterfaceType,
                    IsUp = nic.OperationalStatus == OperationalStatus.Up,
                    HasGateway = hasGateway,
                    IsVirtual = AdapterClassifier.IsVirtual(nic.Name, nic.Description, nic.NetworkInterfaceType),
                    IsVpn = AdapterClassifier.IsVpn(nic.Name, nic.Description, nic.NetworkInterfaceType),
                    Nic = nic
                });
            }
            catch (Exception ex)
            {
                Logger.Error("Adapter skipped", ex);
            }
        }
        _adapters = [.. list];
        _catalogDirty = false;
        // Stopwatch ticks, not wall clock, so clock changes don't force or suppress the 30s
        // refresh.
        _lastCatalogStamp = Stopwatch.GetTimestamp();
    }

    private void Tick()
    {
        var now = Stopwatch.GetTimestamp();
        // Elapsed ticks divided by Frequency gives seconds; for example 45,000,000 ticks at
        // 1,000,000/s is 45s, past the 30s limit.
        if (_catalogDirty || (now - _lastCatalogStamp) / (double)Stopwatch.Frequency > 30 || _adapters.Length == 0)
            RefreshCatalog();

        var adapters = _adapters;
        var samples = new Dictionary<string, TrafficSample>(adapters.Length);

        // Pruning calculators of vanished adapters and sampling share one
        // gate acquisition.
        lock (_gate)
        {
            // Materialised with ToList because removing keys while enumerating the dictionary
            // would throw.
            foreach (var key in _calculators.Keys.Where(k => adapters.All(a => a.Id != k)).ToList())
                _calculators.Remove(key);

            foreach (var a in adapters)
            {
                // A down adapter loses its calculator, so when it comes back the first sample only
                // rebuilds the baseline.
                if (!a.IsUp || a.Nic is null) { _calculators.Remove(a.Id); continue; }
                ulong rx, tx;
                try
                {
                    // The counters report longs; a transient driver glitch
                    // returning a negative reading is clamped to zero instead
                    // of failing the tick.
                    var stats = a.Nic.GetIPStatistics();
                    rx = (ulong)Math.Max(0L, stats.BytesReceived);
                    tx = (ulong)Math.Max(0L, stats.BytesSent);
                }
                catch (Exception)
                {
                    _catalogDirty = true; // NIC vanished mid-tick; rebuild next tick
                    continue;
                }
                if (!_calculators.TryGetValue(a.Id, out var calc))
                    _calculators[a.Id] = calc = new SpeedCalculator(Math.Max(10, _intervalMs / 1000.0 * 5));
                samples[a.Id] = calc.Update(rx, tx, now);
            }
        }

        // Selection uses the catalog snapshot, so samples and selection refer to the same
        // adapters.
        var selected = AdapterSelector.Select(adapters, _auto, _adapterId);
        var selectedIds = selected.Select(s => s.Id).ToHashSet();

        double down = 0, up = 0;
        long deltaDown = 0, deltaUp = 0;
        foreach (var s in selected)
        {
            // Selected adapters without a valid sample (new baseline, gap, counter reset) add
            // nothing to speed or totals.
            if (!samples.TryGetValue(s.Id, out var v) || !v.Valid) continue;
            down += v.DownBytesPerSec;
            up += v.UpBytesPerSec;
            deltaDown += (long)v.DownDelta;
            deltaUp += (long)v.UpDelta;
        }
        long totalDown, totalUp;
        lock (_gate)
        {
            _sessionDown += deltaDown;
            _sessionUp += deltaUp;
            totalDown = _sessionDown;
            totalUp = _sessionUp;
        }

        // Idle ticks don't touch the history store; the day is taken from local time, so traffic
        // after midnight goes to the new date.
        if (deltaDown > 0 || deltaUp > 0)
            _history.Add(DateOnly.FromDateTime(DateTime.Now), deltaDown, deltaUp);

        var adapterStats = adapters.Select(a =>
        {
            samples.TryGetValue(a.Id, out var v);
            // default(TrafficSample) has Valid false, so adapters with no sample show 0.
            return new AdapterStat(a, v.Valid ? v.DownBytesPerSec : 0, v.Valid ? v.UpBytesPerSec : 0,
                                   selectedIds.Contains(a.Id));
        }).ToList();

        bool connected = selected.Any(a => a.IsUp);
        string name = selected.Count == 0 ? "" : string.Join(", ", selected.Select(a => a.Name));
        SnapshotReady?.Invoke(new MonitorSnapshot(down, up, totalDown, totalUp, name, connected, adapterStats));
    }

    public void Dispose()
    {
        NetworkChange.NetworkAddressChanged -= OnNetworkChanged;
        NetworkChange.NetworkAvailabilityChanged -= OnNetworkChanged;
        _cts.Cancel();
        // Waits at most 2s for the loop; exceptions from the wait are swallowed so Dispose never
        // throws.
        try { _loop?.Wait(2000); } catch { }
        _cts.Dispose();
    }
}

/*
 * Runs a real NetworkMonitor against this machine's adapters, with history kept in a temp folder.
 * Snapshots must list exactly the adapters the monitor reports and mark the same ones
 * AdapterSelector picks automatically. Delivery must stop once the monitor is disposed.
 */
using System.Collections.Concurrent;
using NetSpeedMonitor.Core.Monitoring;
using NetSpeedMonitor.Core.Storage;
using Xunit;

namespace NetSpeedMonitor.Core.Tests;

public class MonitorTests
{
    [Fact]
    public void Monitor_DeliversSnapshotsOfThisMachinesAdapters_UntilDisposed()
    {
        using var dir = new TempDir();
        var snapshots = new BlockingCollection<MonitorSnapshot>();
        var monitor = new NetworkMonitor(new HistoryStore(dir.File("history.json")));
        monitor.Configure(autoAdapter: true, adapterId: null, intervalMs: 500);
        monitor.SnapshotReady += snapshots.Add;
        monitor.Start();

        Assert.True(snapshots.TryTake(out _, TimeSpan.FromSeconds(5)));
        // The first snapshot is thrown away and the second is checked, so at least one interval
        // has passed since Start.
        Assert.True(snapshots.TryTake(out var snap, TimeSpan.FromSeconds(5)));

        var adapters = monitor.GetAdapters();
        Assert.Equal(adapters.Select(a => a.Id), snap!.Adapters.Select(a => a.Info.Id));
        // Auto mode with an empty id must select what the selector returns, and Connected holds
        // only when something is selected.
        var expected = AdapterSelector.Select(adapters, true, "").Select(a => a.Id);
        Assert.Equal(expected, snap.Adapters.Where(a => a.Selected).Select(a => a.Info.Id));
        Assert.Equal(expected.Any(), snap.Connected);
        Assert.True(snap.SessionDownBytes >= 0 && snap.DownBytesPerSec >= 0);

        monitor.Dispose();
        // Drain whatever was queued before Dispose returned. Then 1.5 s, three 500 ms intervals,
        // with no new snapshot shows that the timer stopped.
        while (snapshots.TryTake(out _)) { }
        Assert.False(snapshots.TryTake(out _, TimeSpan.FromSeconds(1.5)));
    }
}

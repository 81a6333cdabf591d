/*
 * Turns controller snapshots into the dashboard's bindable text, its adapter rows and its usage
 * tables. The constructor subscribes to the controller's snapshots. Each snapshot raises Sample,
 * but the text, the rows and the usage totals are updated only while the view model is attached.
 * Adapter rows are kept by id in a dictionary and mirrored in an observable collection: they are
 * added on first sight and removed once a snapshot no longer lists them. Changes made by the user
 * go through Apply, which edits a cloned settings object and passes it to the controller.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using NetSpeedMonitor.App.Services;
using NetSpeedMonitor.Core.Formatting;
using NetSpeedMonitor.Core.Localization;
using NetSpeedMonitor.Core.Monitoring;
using NetSpeedMonitor.Core.Settings;
using NetSpeedMonitor.Core.Storage;

namespace NetSpeedMonitor.App.ViewModels;

/// <summary>What the statistics dashboard shows: live speeds, usage history and adapters.</summary>
public sealed class DashboardViewModel : ViewModelBase
{
    private readonly AppController _app;
    /// <summary>
    /// This holds the same row objects as Adapters, so the two must always be added to and removed
    /// from together.
    /// </summary>
    private readonly Dictionary<string, AdapterRowViewModel> _rows = new();
    /// <summary>
    /// Set by Attach and cleared by Detach; while false, snapshots feed only the Sample event.
    /// </summary>
    private bool _attached;
    private string _down = "", _up = "", _totalDown = "", _totalUp = "", _adapterText = "", _status = "";
    private IReadOnlyList<UsageRow> _periods = [];
    private IReadOnlyList<UsageRow> _daily = [];

    public DashboardViewModel(AppController app)
    {
        _app = app;
        app.SnapshotReceived += OnSnapshot;
    }

    /// <summary>Every snapshot's download and upload rate, whether or not the window is shown.</summary>
    public event Action<double, double>? Sample;

    public string Down { get => _down; private set => Set(ref _down, value); }
    public string Up { get => _up; private set => Set(ref _up, value); }
    public string TotalDown { get => _totalDown; private set => Set(ref _totalDown, value); }
    public string TotalUp { get => _totalUp; private set => Set(ref _totalUp, value); }
    public string AdapterText { get => _adapterText; private set => Set(ref _adapterText, value); }
    public string Status { get => _status; private set => Set(ref _status, value); }

    /// <summary>Today, this week, this month and the total, labelled in the Date column.</summary>
    public IReadOnlyList<UsageRow> Periods { get => _periods; private set => Set(ref _periods, value); }
    public IReadOnlyList<UsageRow> Daily { get => _daily; private set => Set(ref _daily, value); }

    public ObservableCollection<AdapterRowViewModel> Adapters { get; } = [];

    public bool AutoAdapter
    {
        get => _app.Settings.AutoAdapter;
        set
        {
            // Only switching automatic choice on is applied here; picking a row switches it off.
            if (value && !_app.Settings.AutoAdapter) Apply(s => s.AutoAdapter = true);
            else Raise(nameof(AutoAdapter));
        }
    }

    public void Attach()
    {
        _attached = true;
        // Showing the controller's last snapshot right away fills the window without waiting for
        // the next tick; nothing is shown if no snapshot exists yet.
        if (_app.Last is { } last) Show(last);
        RefreshUsage();
    }

    public void Detach() => _attached = false;

    public void RefreshUsage()
    {
        var history = _app.History;
        // The local date is used, so the day boundaries follow the machine's clock and time zone.
        var today = DateOnly.FromDateTime(DateTime.Now);
        Periods =
        [
            Row(Loc.Instance["usage.today"], history.Today(today)),
            Row(Loc.Instance["usage.week"], history.ThisWeek(today, CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek)),
            Row(Loc.Instance["usage.month"], history.ThisMonth(today)),
            Row(Loc.Instance["usage.total"], history.Total()),
        ];
        // This covers the 30 days up to today, each labelled with an ISO-style date that does not
        // depend on the locale.
        Daily = history.LastDays(today, 30)
            .Select(d => Row(d.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), new UsageTotals(d.Down, d.Up)))
            .ToList();
    }

    /// <summary>
    /// All three columns are byte counts; Sum is download plus upload as given by UsageTotals.
    /// </summary>
    private static UsageRow Row(string label, UsageTotals t) =>
        new(label, SpeedFormatter.FormatBytes(t.Down), SpeedFormatter.FormatBytes(t.Up), SpeedFormatter.FormatBytes(t.Sum));

    private void OnSnapshot(MonitorSnapshot s)
    {
        // Sample is raised before the attached check so that a listener such as the graph keeps
        // receiving data while the window is hidden.
        Sample?.Invoke(s.DownBytesPerSec, s.UpBytesPerSec);
        if (!_attached) return;
        Show(s);
        // History grows with every tick, so the usage tab follows it.
        RefreshUsage();
    }

    private void Show(MonitorSnapshot s)
    {
        var settings = _app.Settings;
        // Only the exact value "bits" selects bits; any other unit string formats as bytes.
        bool bits = settings.Unit == "bits";
        Down = SpeedFormatter.FormatSpeed(s.DownBytesPerSec, bits, settings.Precision);
        Up = SpeedFormatter.FormatSpeed(s.UpBytesPerSec, bits, settings.Precision);
        TotalDown = SpeedFormatter.FormatBytes(s.SessionDownBytes);
        TotalUp = SpeedFormatter.FormatBytes(s.SessionUpBytes);
        AdapterText = s.AdapterText;
        Status = Loc.Instance[s.Connected ? "status.connected" : "status.disconnected"];

        foreach (var stat in s.Adapters)
        {
            if (!_rows.TryGetValue(stat.Info.Id, out var row))
            {
                _rows[stat.Info.Id] = row = new AdapterRowViewModel(stat.Info, SelectAdapter);
                Adapters.Add(row);
            }
            row.Update(stat, bits, settings.Precision);
            // SetChosen is used instead of IsSelected so that a selection read from the snapshot
            // does not call SelectAdapter and write the settings again.
            row.SetChosen(stat.Selected);
        }
        // ToList takes a copy before removal, because removing items from Adapters while
        // enumerating it would throw. For example, with rows A and B and a snapshot that lists
        // only A, B is removed from both the dictionary and the collection.
        foreach (var gone in Adapters.Where(r => s.Adapters.All(a => a.Info.Id != r.Id)).ToList())
        {
            _rows.Remove(gone.Id);
            Adapters.Remove(gone);
        }
        // The setting may have changed elsewhere, so the checkbox binding re-reads it on every
        // snapshot shown.
        Raise(nameof(AutoAdapter));
    }

    /// <summary>
    /// Picking a row turns automatic choice off and stores that adapter's id in one settings
    /// change.
    /// </summary>
    private void SelectAdapter(string id) => Apply(s =>
    {
        s.AutoAdapter = false;
        s.AdapterId = id;
    });

    private void Apply(Action<AppSettings> change)
    {
        // Editing a clone leaves the current settings object untouched until ApplySettings
        // receives the new one.
        var settings = _app.Settings.Clone();
        change(settings);
        _app.ApplySettings(settings);
        Raise(nameof(AutoAdapter));
    }
}

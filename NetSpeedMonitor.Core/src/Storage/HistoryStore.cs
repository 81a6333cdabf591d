using System.Globalization;
using System.Text.Json;
using NetSpeedMonitor.Core.Diagnostics;

namespace NetSpeedMonitor.Core.Storage;

/// <summary>Bytes downloaded and uploaded on one day.</summary>
public sealed class DayUsage
{
    public long Down { get; set; }
    public long Up { get; set; }
}

/// <summary>Aggregated totals for a period.</summary>
public readonly record struct UsageTotals(long Down, long Up)
{
    public long Sum => Down + Up;
}

public readonly record struct DailyUsage(DateOnly Date, long Down, long Up);

/// <summary>Durable per-day usage history.
/// <see cref="Add"/> only updates the in-memory totals; the file is rewritten
/// when <see cref="SaveIfDirty"/> is called and something has changed.</summary>
public sealed class HistoryStore
{
    /// <summary>
    /// Keys are invariant "yyyy-MM-dd" strings; keys that fail to parse are kept and saved but
    /// never counted by any total.
    /// </summary>
    private readonly Dictionary<string, DayUsage> _days = new();
    private readonly string _path;
    private readonly object _gate = new();
    private bool _dirty;

    public HistoryStore(string? path = null)
    {
        _path = path ?? AppPaths.HistoryFile;
        Load();
    }

    /// <summary>Add a batch of bytes to a given day. No-op when neither delta is positive.</summary>
    public void Add(DateOnly day, long down, long up)
    {
        // Negative deltas are clamped to zero below, so a batch with one negative side still
        // records the positive side.
        if (down <= 0 && up <= 0)
        {
            return;
        }
        var key = day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        lock (_gate)
        {
            if (!_days.TryGetValue(key, out var usage))
            {
                _days[key] = usage = new DayUsage();
            }
            usage.Down += Math.Max(0, down);
            usage.Up += Math.Max(0, up);
            _dirty = true;
        }
    }

    public UsageTotals Today(DateOnly today) => Sum(d => d == today);

    public UsageTotals ThisWeek(DateOnly today, DayOfWeek firstDay)
    {
        // Walk back from today until the first day of the user's week.
        var offset = ((int)today.DayOfWeek - (int)firstDay + 7) % 7;
        var start = today.AddDays(-offset);
        return Sum(d => d >= start && d <= today);
    }

    public UsageTotals ThisMonth(DateOnly today) =>
        Sum(d => d.Year == today.Year && d.Month == today.Month);

    public UsageTotals Total() => Sum(_ => true);

    /// <summary>One row per day for the last <paramref name="count"/> days (zero-filled).</summary>
    public List<DailyUsage> LastDays(DateOnly today, int count)
    {
        // A negative count throws here; zero gives an empty list. Rows run newest first, starting
        // with today.
        var rows = new List<DailyUsage>(count);
        lock (_gate)
        {
            for (var i = 0; i < count; i++)
            {
                var day = today.AddDays(-i);
                _days.TryGetValue(day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                    out var usage);
                rows.Add(new DailyUsage(day, usage?.Down ?? 0, usage?.Up ?? 0));
            }
        }
        return rows;
    }

    public void Clear()
    {
        lock (_gate)
        {
            _days.Clear();
            _dirty = true;
        }
        SaveIfDirty();
    }

    public void SaveIfDirty()
    {
        string json;
        lock (_gate)
        {
            // Serialising under the lock gives a consistent snapshot; the file write happens
            // outside it so Add is not blocked on disk I/O.
            if (!_dirty)
            {
                return;
            }
            json = JsonSerializer.Serialize(_days);
            // Cleared before writing, so an Add during the write marks the store dirty again and
            // is saved next time.
            _dirty = false;
        }
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            var tmp = _path + ".tmp";
            // Writing a temporary file and then moving it over the target keeps a crash mid-write
            // from truncating the existing history.
            File.WriteAllText(tmp, json);
            File.Move(tmp, _path, overwrite: true); // atomic replace
        }
        catch (Exception ex)
        {
            // Retry on the next save rather than losing the data in memory.
            lock (_gate)
            {
                // Setting the flag again means the in-memory totals are written on the next save.
                _dirty = true;
            }
            Logger.Error("Could not save history", ex);
        }
    }

    private UsageTotals Sum(Func<DateOnly, bool> filter)
    {
        long down = 0, up = 0;
        lock (_gate)
        {
            foreach (var (key, usage) in _days)
            {
                if (DateOnly.TryParseExact(key, "yyyy-MM-dd", CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out var day) && filter(day))
                {
                    // Sums are unchecked longs, so totals wrap past long.MaxValue rather than
                    // throwing.
                    down += usage.Down;
                    up += usage.Up;
                }
            }
        }
        return new UsageTotals(down, up);
    }

    private void Load()
    {
        try
        {
            if (!File.Exists(_path))
            {
                return;
            }
            var loaded = JsonSerializer.Deserialize<Dictionary<string, DayUsage>>(File.ReadAllText(_path));
            if (loaded != null)
            {
                foreach (var pair in loaded)
                {
                    // Entries are copied one by one; a null value in the file would be stored and
                    // fail later when summed.
                    _days[pair.Key] = pair.Value;
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error("Could not read history; starting fresh", ex);
            // The unreadable file is moved aside so the next save does not overwrite it and it
            // stays available for inspection.
            try { File.Move(_path, _path + ".bad", overwrite: true); } catch { /* best effort */ }
        }
    }
}

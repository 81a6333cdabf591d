/*
 * Exercises HistoryStore, which keeps per-day download and upload totals in a JSON file. The tests
 * cover adding, period totals, zero-filled day lists, saving and reloading, clearing, and recovery
 * from a corrupt file. Each test works in its own TempDir, and "today" is passed in explicitly so
 * the period boundaries are fixed.
 */
using NetSpeedMonitor.Core.Storage;
using Xunit;

namespace NetSpeedMonitor.Core.Tests;

public class HistoryStoreTests
{
    // A Wednesday: the week starting Monday runs from the 14th.
    private static readonly DateOnly Today = new(2026, 12, 16);

    [Fact]
    public void Totals_SumTheirPeriods()
    {
        using var dir = new TempDir();
        var store = new HistoryStore(dir.File("history.json"));
        // Two adds on one day sum to 150 down and 15 up.
        store.Add(Today, 100, 10);
        store.Add(Today, 50, 5);
        store.Add(new DateOnly(2026, 12, 14), 1000, 0);   // Monday, this week
        store.Add(new DateOnly(2026, 12, 13), 0, 2000);   // Sunday, last week
        store.Add(new DateOnly(2026, 11, 30), 7, 7);      // last month

        Assert.Equal(new UsageTotals(150, 15), store.Today(Today));
        // A Monday week covers the 14th to the 16th (down 1150, up 15); a Sunday week also takes
        // in the 13th's 2000 up.
        Assert.Equal(new UsageTotals(1150, 15), store.ThisWeek(Today, DayOfWeek.Monday));
        Assert.Equal(new UsageTotals(1150, 2015), store.ThisWeek(Today, DayOfWeek.Sunday));
        // The month excludes 30 November.
        Assert.Equal(new UsageTotals(1150, 2015), store.ThisMonth(Today));
        // Down 150 + 1000 + 7 = 1157 and up 15 + 2000 + 7 = 2022, which sum to 3179.
        Assert.Equal(3179, store.Total().Sum);
    }

    [Fact]
    public void Add_IgnoresEmptyBatches_AndClampsANegativeSide()
    {
        using var dir = new TempDir();
        var store = new HistoryStore(dir.File("history.json"));
        // The negative side is clamped to 0, which leaves an empty batch; the next line keeps 40
        // up and drops the -3 down.
        store.Add(Today, 0, -5);
        store.Add(Today, -3, 40);
        Assert.Equal(new UsageTotals(0, 40), store.Total());
        // The file exists afterwards, so the non-empty add marked the store dirty.
        store.SaveIfDirty();
        Assert.True(File.Exists(dir.File("history.json")));
    }

    [Fact]
    public void LastDays_ListsNewestFirst_ZeroFilled()
    {
        using var dir = new TempDir();
        var store = new HistoryStore(dir.File("history.json"));
        store.Add(Today.AddDays(-2), 5, 6);

        // Three rows from today backwards, with days that have no data filled with zeros.
        var rows = store.LastDays(Today, 3);
        Assert.Equal([Today, Today.AddDays(-1), Today.AddDays(-2)], rows.Select(r => r.Date));
        Assert.Equal(new DailyUsage(Today.AddDays(-2), 5, 6), rows[2]);
        Assert.Equal(0, rows[0].Down + rows[0].Up);
    }

    [Fact]
    public void SavedHistory_LoadsBack_AndClearEmptiesTheFile()
    {
        using var dir = new TempDir();
        var path = dir.File("history.json");
        var store = new HistoryStore(path);
        store.Add(Today, 123, 456);
        store.SaveIfDirty();

        // A second store on the same path reads the saved file back.
        Assert.Equal(new UsageTotals(123, 456), new HistoryStore(path).Today(Today));

        // Clear also empties the file, as a fresh store on the path shows.
        store.Clear();
        Assert.Equal(0, new HistoryStore(path).Total().Sum);
    }

    [Fact]
    public void UnreadableFile_IsMovedAside_AndTheStoreStartsEmpty()
    {
        using var dir = new TempDir();
        var path = dir.File("history.json");
        // Unparsable JSON: the store starts empty and renames the file to ".bad" with its contents
        // unchanged.
        File.WriteAllText(path, "{ not json");

        var store = new HistoryStore(path);
        Assert.Equal(0, store.Total().Sum);
        Assert.False(File.Exists(path));
        Assert.Equal("{ not json", File.ReadAllText(path + ".bad"));
    }
}

/*
 * Checks that SettingsStore round-trips values and that AppSettings.Normalize repairs bad input.
 * Saved values load back unchanged. Unknown choices reset to defaults and numbers are clamped into
 * range. Blank or null strings take their defaults. A file that cannot be parsed is renamed with a
 * .bad suffix, and defaults are returned instead.
 */
using NetSpeedMonitor.Core.Settings;
using Xunit;

namespace NetSpeedMonitor.Core.Tests;

public class SettingsTests
{
    [Fact]
    public void SavedSettings_LoadBack()
    {
        using var dir = new TempDir();
        var path = dir.File("settings.json");
        // A negative ManualX must come back unclamped.
        var s = new AppSettings { Language = "ar", Unit = "bits", ManualX = -1200, AdapterId = "{42}", AutoAdapter = false };
        SettingsStore.Save(s, path);

        var loaded = SettingsStore.Load(path);
        Assert.Equal(("ar", "bits", -1200, "{42}", false),
            (loaded.Language, loaded.Unit, loaded.ManualX, loaded.AdapterId, loaded.AutoAdapter));
    }

    [Fact]
    public void Normalize_ResetsUnknownChoicesAndClampsRanges()
    {
        var s = new AppSettings
        {
            Language = "de", Theme = "Dark", Layout = "diagonal", Unit = "nibbles", RefreshIntervalMs = 1500,
            FontSize = 0, BackgroundOpacity = 2, Precision = 7, WidgetWidth = 900, FontFamily = " ",
            DownloadColor = null!, AdapterId = null!,
        };
        s.Normalize();

        // Unknown names reset to "system", "horizontal" or "bytes", and an interval of 1500 is not
        // kept but becomes 1000.
        Assert.Equal(("system", "system", "horizontal", "bytes", 1000), (s.Language, s.Theme, s.Layout, s.Unit, s.RefreshIntervalMs));
        // FontSize 0 rises to 8, opacity 2 drops to 1, precision 7 drops to 3, and width 900 drops
        // to 600.
        Assert.Equal((8d, 1d, 3, 600d), (s.FontSize, s.BackgroundOpacity, s.Precision, s.WidgetWidth));
        Assert.Equal(("Segoe UI", "#2ECC71", ""), (s.FontFamily, s.DownloadColor, s.AdapterId));
    }

    [Fact]
    public void Load_NormalizesWhatTheFileHolds()
    {
        using var dir = new TempDir();
        var path = dir.File("settings.json");
        File.WriteAllText(path, """{ "FontSize": 99, "Precision": -2 }""");

        var loaded = SettingsStore.Load(path);
        // FontSize 99 clamps to 32 and Precision −2 to 0. ShowDownload, absent from the JSON,
        // keeps its default of true.
        Assert.Equal((32d, 0, true), (loaded.FontSize, loaded.Precision, loaded.ShowDownload));
    }

    [Fact]
    public void UnreadableFile_IsMovedAside_AndDefaultsAreUsed()
    {
        using var dir = new TempDir();
        var path = dir.File("settings.json");
        File.WriteAllText(path, "garbage");

        var loaded = SettingsStore.Load(path);
        Assert.Equal(1000, loaded.RefreshIntervalMs);
        // The unparseable original is moved aside rather than left in place.
        Assert.False(File.Exists(path));
        Assert.True(File.Exists(path + ".bad"));
    }
}

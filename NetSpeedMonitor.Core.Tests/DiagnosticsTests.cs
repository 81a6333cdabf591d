/*
 * Checks where diagnostics data lives and how the error log rotates. A portable.txt beside the
 * test assembly keeps DataDirectory under the build folder.
 */
using NetSpeedMonitor.Core.Diagnostics;
using Xunit;

namespace NetSpeedMonitor.Core.Tests;

public class DiagnosticsTests
{
    [Fact]
    public void PortableMarker_KeepsDataBesideTheExecutable()
    {
        // The test project ships a portable.txt next to its assembly, so no test writes to the
        // user's profile.
        Assert.Equal(Path.Combine(AppContext.BaseDirectory, "data"), AppPaths.DataDirectory);
        Assert.StartsWith(AppPaths.DataDirectory, AppPaths.SettingsFile);
    }

    [Fact]
    public void ErrorLog_RotatesPastItsSize()
    {
        Directory.CreateDirectory(AppPaths.DataDirectory);
        // Fills the log to 600 KiB, past its rotation size, before logging one error.
        File.WriteAllText(Logger.LogFile, new string('x', 600 * 1024));

        Logger.Error("disk full", new IOException("boom"));

        // The full old log moves unchanged to ".old", and the new log holds only the new entry.
        Assert.Equal(600 * 1024, new FileInfo(Logger.LogFile + ".old").Length);
        var text = File.ReadAllText(Logger.LogFile);
        Assert.Contains("disk full", text);
        Assert.Contains("boom", text);
        Assert.True(text.Length < 1024);
    }
}

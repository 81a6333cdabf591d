namespace NetSpeedMonitor.Core;

/// <summary>Where persistent files live. Normally %APPDATA%\NetSpeedMonitor;
/// dropping a "portable.txt" next to the executable switches to a
/// self-contained "data" folder.</summary>
public static class AppPaths
{
    /// <summary>
    /// Resolved once at type initialisation, so creating or deleting portable.txt only takes effect
    /// after a restart.
    /// </summary>
    public static string DataDirectory { get; } = Resolve();

    public static string SettingsFile => Path.Combine(DataDirectory, "settings.json");

    public static string HistoryFile => Path.Combine(DataDirectory, "history.json");

    private static string Resolve()
    {
        // Any failure probing the executable folder falls back to the per-user location instead of
        // failing startup.
        try
        {
            var local = AppContext.BaseDirectory;
            if (File.Exists(Path.Combine(local, "portable.txt")))
            {
                return Path.Combine(local, "data");
            }
        }
        catch { /* fall through to the default location */ }

        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "NetSpeedMonitor");
    }
}

using System.Text.Json;

namespace NetSpeedMonitor.Core.Settings;

/// <summary>All user preferences in one place. Persistence is tolerant of
/// missing properties in old settings files.</summary>
public sealed class AppSettings
{
    // ---------------- General ----------------
    public string Language { get; set; } = "system";   // "system" | "en" | "ar" | "fr"
    public bool StartWithWindows { get; set; }
    public bool StartMinimized { get; set; } = true;
    public bool MinimizeToTray { get; set; } = true;

    // ---------------- Appearance ----------------
    public string Theme { get; set; } = "system";      // "system" | "dark" | "light"
    public string FontFamily { get; set; } = "Segoe UI";
    public double FontSize { get; set; } = 12;
    public string DownloadColor { get; set; } = "#2ECC71";
    public string UploadColor { get; set; } = "#3498DB";
    /// <summary>Empty string means "follow the theme".</summary>
    public string BackgroundColor { get; set; } = "";
    public bool TransparentBackground { get; set; } = true;
    public double BackgroundOpacity { get; set; } = 0.85;

    // ---------------- Widget ----------------
    public bool ShowDownload { get; set; } = true;
    public bool ShowUpload { get; set; } = true;
    public string Layout { get; set; } = "horizontal"; // "horizontal" | "vertical"
    public bool WidgetVisible { get; set; } = true;
    public bool AutoPosition { get; set; } = true;
    public bool AlwaysOnTop { get; set; } = true;
    /// <summary>
    /// Zero means the widget sizes itself automatically; Normalize caps the value at 600.
    /// </summary>
    public double WidgetWidth { get; set; } // 0 = automatic
    public int ManualX { get; set; }
    public int ManualY { get; set; }
    public bool LockPosition { get; set; }
    public bool DashboardOnDoubleClick { get; set; } = true;

    // ---------------- Monitoring ----------------
    public int RefreshIntervalMs { get; set; } = 1000;
    public bool AutoAdapter { get; set; } = true;
    /// <summary>Adapter id when <see cref="AutoAdapter"/> is off.</summary>
    public string AdapterId { get; set; } = "";

    // ---------------- Units ----------------
    public string Unit { get; set; } = "bytes";          // "bytes" | "bits"
    public int Precision { get; set; } = 2;              // decimal places

    /// <summary>A fresh MemberwiseClone, so the settings window can edit a copy
    /// and only commit on OK.</summary>
    public AppSettings Clone() => (AppSettings)MemberwiseClone();

    /// <summary>Clamp values this build does not understand back to defaults, so a
    /// hand-edited or downgraded settings file can never produce a broken UI.</summary>
    public void Normalize()
    {
        // Matching is ordinal and case-sensitive, so "Dark" is reset to "system".
        bool Allowed(string value, params string[] allowed) => allowed.Contains(value);

        if (!Allowed(Language, "system", "en", "ar", "fr")) Language = "system";
        if (!Allowed(Theme, "system", "dark", "light")) Theme = "system";
        if (!Allowed(Layout, "horizontal", "vertical")) Layout = "horizontal";
        if (!Allowed(Unit, "bytes", "bits")) Unit = "bytes";
        // Only these three intervals are accepted; any other value, including a near match such as
        // 1500, falls back to 1000.
        if (RefreshIntervalMs is not (500 or 1000 or 2000)) RefreshIntervalMs = 1000;

        // Math.Clamp returns NaN for a NaN input, so a NaN read from the file is not replaced by
        // these clamps.
        FontSize = Math.Clamp(FontSize, 8, 32);
        BackgroundOpacity = Math.Clamp(BackgroundOpacity, 0, 1);
        Precision = Math.Clamp(Precision, 0, 3);
        WidgetWidth = Math.Clamp(WidgetWidth, 0, 600);
        if (string.IsNullOrWhiteSpace(FontFamily)) FontFamily = "Segoe UI";
        // These ??= guards cover explicit JSON nulls, which overwrite the initialiser defaults
        // during deserialisation.
        DownloadColor ??= "#2ECC71";
        UploadColor ??= "#3498DB";
        BackgroundColor ??= "";
        AdapterId ??= "";
    }
}

/// <summary>Loads and saves <see cref="AppSettings"/> as JSON in the app data folder.</summary>
public static class SettingsStore
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

    public static AppSettings Load(string? path = null)
    {
        path ??= AppPaths.SettingsFile;
        try
        {
            if (File.Exists(path))
            {
                // Missing properties keep their initialiser defaults, which lets older files load
                // unchanged.
                var loaded = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(path));
                if (loaded != null)
                {
                    loaded.Normalize();
                    return loaded;
                }
            }
        }
        catch (Exception ex)
        {
            Diagnostics.Logger.Error("Could not read settings, using defaults", ex);
            // The bad file is renamed so the next Save does not overwrite it; settings from a JSON
            // "null" document skip this and silently use defaults.
            try { File.Move(path, path + ".bad", overwrite: true); } catch { /* keep for diagnostics */ }
        }
        return new AppSettings();
    }

    public static void Save(AppSettings settings, string? path = null)
    {
        path ??= AppPaths.SettingsFile;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            var tmp = path + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(settings, Options));
            // Temporary file plus move replaces settings in one step, so a crash never leaves a
            // half-written file.
            File.Move(tmp, path, overwrite: true);
        }
        catch (Exception ex)
        {
            // Failures are only logged; the caller's in-memory settings stay as they were and are
            // not retried.
            Diagnostics.Logger.Error("Could not save settings", ex);
        }
    }
}

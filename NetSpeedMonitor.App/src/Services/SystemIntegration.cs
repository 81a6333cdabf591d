using Microsoft.Win32;
using NetSpeedMonitor.Core.Diagnostics;

namespace NetSpeedMonitor.App.Services;

/// <summary>Per-user Windows settings: start with Windows and the light/dark preferences.</summary>
public static class SystemIntegration
{
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string RunValue = "NetSpeedMonitor";
    private const string PersonalizeKey = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

    public static bool IsStartupEnabled()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(RunKey);
            return key?.GetValue(RunValue) is string;
        }
        catch (Exception ex)
        {
            Logger.Error("Could not read the startup entry", ex);
            return false;
        }
    }

    public static void SetStartup(bool enabled)
    {
        try
        {
            using var key = Registry.CurrentUser.CreateSubKey(RunKey);
            // Quoted, so a path with spaces starts the right program.
            if (enabled) key.SetValue(RunValue, $"\"{Environment.ProcessPath}\"");
            else key.DeleteValue(RunValue, throwOnMissingValue: false);
        }
        catch (Exception ex)
        {
            Logger.Error("Could not change the startup entry", ex);
        }
    }

    /// <summary>Windows' "default Windows mode"; dark when the value is absent.</summary>
    public static bool TaskbarUsesLightTheme() => ReadPersonalize("SystemUsesLightTheme", 0) != 0;

    /// <summary>Windows' "default app mode"; light when the value is absent, as on Windows itself.</summary>
    public static bool AppsUseLightTheme() => ReadPersonalize("AppsUseLightTheme", 1) != 0;

    private static int ReadPersonalize(string name, int fallback)
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(PersonalizeKey);
            return key?.GetValue(name) is int value ? value : fallback;
        }
        catch
        {
            return fallback;
        }
    }
}

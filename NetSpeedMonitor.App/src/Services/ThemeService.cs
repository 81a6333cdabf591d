using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using NetSpeedMonitor.Core.Settings;

namespace NetSpeedMonitor.App.Services;

/// <summary>
/// Light or dark for the app's own windows: fills the "Theme.*" brushes that the windows use as
/// DynamicResource, and the title bar colour that DWM draws.
/// </summary>
public static class ThemeService
{
    private static bool _light = true;

    public static void Apply(AppSettings settings)
    {
        _light = settings.Theme switch
        {
            "light" => true,
            "dark" => false,
            _ => SystemIntegration.AppsUseLightTheme(),
        };

        var res = Application.Current.Resources;
        res["Theme.Background"] = ColorUtil.Brush(_light ? Color.FromRgb(0xF3, 0xF3, 0xF3) : Color.FromRgb(0x20, 0x20, 0x20));
        res["Theme.Panel"] = ColorUtil.Brush(_light ? Colors.White : Color.FromRgb(0x2B, 0x2B, 0x2B));
        res["Theme.Foreground"] = ColorUtil.Brush(_light ? Color.FromRgb(0x1B, 0x1B, 0x1B) : Color.FromRgb(0xF0, 0xF0, 0xF0));
        res["Theme.Muted"] = ColorUtil.Brush(_light ? Color.FromRgb(0x60, 0x60, 0x60) : Color.FromRgb(0xA0, 0xA0, 0xA0));
        // The dashboard draws speeds and the graph in the widget's colours.
        res["Theme.Download"] = ColorUtil.Brush(ColorUtil.Parse(settings.DownloadColor, Color.FromRgb(0x2E, 0xCC, 0x71)));
        res["Theme.Upload"] = ColorUtil.Brush(ColorUtil.Parse(settings.UploadColor, Color.FromRgb(0x34, 0x98, 0xDB)));

        foreach (Window window in Application.Current.Windows)
            AttachTitleBar(window);
    }

    public static void AttachTitleBar(Window window)
    {
        var hwnd = new WindowInteropHelper(window).Handle;
        // A window without a handle yet gets its title bar from SourceInitialized.
        if (hwnd == IntPtr.Zero) return;
        int dark = _light ? 0 : 1;
        Native.DwmSetWindowAttribute(hwnd, Native.DWMWA_USE_IMMERSIVE_DARK_MODE, ref dark, sizeof(int));
    }
}

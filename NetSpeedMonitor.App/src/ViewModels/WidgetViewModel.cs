/*
 * Holds the widget window's bindable state: formatted strings, brushes, font, visibility and
 * orientation, each raised through the base class's Set. Apply stores the settings and recomputes
 * every visual value, then reformats the last speeds so that unit and precision changes appear
 * without waiting for a snapshot. Update formats the download and upload speeds with the stored
 * settings and remembers them for the next Apply.
 */
using System.Windows;
using System.Windows.Media;
using NetSpeedMonitor.App.Services;
using NetSpeedMonitor.Core.Formatting;
using NetSpeedMonitor.Core.Settings;

namespace NetSpeedMonitor.App.ViewModels;

/// <summary>
/// Everything the widget window binds to. Values are pre-formatted strings,
/// so XAML doesn't need converters and updates are a plain property set.
/// </summary>
public sealed class WidgetViewModel : ViewModelBase
{
    /// <summary>
    /// Holds default settings until the first Apply; Update reads the unit and precision from it.
    /// </summary>
    private AppSettings _s = new();

    private string _downText = "↓ 0 B/s";
    private string _upText = "↑ 0 B/s";
    private Brush _downBrush = Brushes.LightGreen;
    private Brush _upBrush = Brushes.LightSkyBlue;
    private Brush _background = Brushes.Transparent;
    private FontFamily _fontFamily = new("Segoe UI");
    private double _fontSize = 12;
    private Visibility _downVisibility;
    private Visibility _upVisibility;
    private System.Windows.Controls.Orientation _orientation;

    /// <summary>
    /// The last speeds passed to Update, reused by Apply to reformat the text.
    /// </summary>
    private double _lastDown;
    private double _lastUp;

    public string DownText
    {
        get => _downText;
        private set => Set(ref _downText, value);
    }

    public string UpText
    {
        get => _upText;
        private set => Set(ref _upText, value);
    }

    public Brush DownBrush
    {
        get => _downBrush;
        private set => Set(ref _downBrush, value);
    }

    public Brush UpBrush
    {
        get => _upBrush;
        private set => Set(ref _upBrush, value);
    }

    public Brush WidgetBackground
    {
        get => _background;
        private set => Set(ref _background, value);
    }

    public FontFamily WidgetFont
    {
        get => _fontFamily;
        private set => Set(ref _fontFamily, value);
    }

    public double WidgetFontSize
    {
        get => _fontSize;
        private set => Set(ref _fontSize, value);
    }

    public Visibility DownVisibility
    {
        get => _downVisibility;
        private set => Set(ref _downVisibility, value);
    }

    public Visibility UpVisibility
    {
        get => _upVisibility;
        private set => Set(ref _upVisibility, value);
    }

    public System.Windows.Controls.Orientation WidgetOrientation
    {
        get => _orientation;
        private set => Set(ref _orientation, value);
    }

    /// <summary>
    /// Applies all visual settings. lightTaskbar/forceStacked are runtime observations,
    /// not persisted: "system" theme follows the taskbar's own brightness, and a
    /// vertical taskbar always displays the two lines stacked.
    /// </summary>
    public void Apply(AppSettings s, bool lightTaskbar, bool forceStacked)
    {
        _s = s;

        // The given RGB colors are the fallbacks passed to ColorUtil.Parse for the download and
        // upload colors.
        DownBrush = ColorUtil.Brush(ColorUtil.Parse(s.DownloadColor, Color.FromRgb(0x2E, 0xCC, 0x71)));
        UpBrush = ColorUtil.Brush(ColorUtil.Parse(s.UploadColor, Color.FromRgb(0x34, 0x98, 0xDB)));

        // The light look comes from the "light" theme, or from "system" when the taskbar is light;
        // any other value gives the dark look.
        bool light = s.Theme == "light" || (s.Theme == "system" && lightTaskbar);
        var fallback = light ? Color.FromRgb(0xF3, 0xF3, 0xF3) : Color.FromRgb(0x20, 0x20, 0x20);
        var bg = ColorUtil.Parse(s.BackgroundColor, fallback);
        // Alpha 1 (not 0) keeps the window hit-testable: fully transparent areas
        // pass clicks through, which would break right-click/drag on the widget.
        byte alpha = s.TransparentBackground
            ? (byte)1
            : (byte)Math.Round(s.BackgroundOpacity * 255);
        // Opacity is scaled to 0..255 with Math.Round, so 0.5 gives 127.5, which rounds to the
        // even value 128; the RGB comes from the parsed color or the theme fallback.
        WidgetBackground = ColorUtil.Brush(Color.FromArgb(alpha, bg.R, bg.G, bg.B));

        // An unusable font name falls back to Segoe UI rather than failing the whole Apply.
        try { WidgetFont = new FontFamily(s.FontFamily); }
        catch { WidgetFont = new FontFamily("Segoe UI"); }

        WidgetFontSize = s.FontSize;
        DownVisibility = s.ShowDownload ? Visibility.Visible : Visibility.Collapsed;
        UpVisibility = s.ShowUpload ? Visibility.Visible : Visibility.Collapsed;
        // A vertical taskbar forces the vertical stack whatever the Layout setting says.
        WidgetOrientation = forceStacked || s.Layout == "vertical"
            ? System.Windows.Controls.Orientation.Vertical
            : System.Windows.Controls.Orientation.Horizontal;

        // Reformats the last speeds with the new unit and precision.
        Update(_lastDown, _lastUp);
    }

    public void Update(double downBytesPerSec, double upBytesPerSec)
    {
        _lastDown = downBytesPerSec;
        _lastUp = upBytesPerSec;
        // Bits are used only for the exact value "bits"; any other value formats the speed as
        // bytes.
        bool bits = _s.Unit == "bits";
        DownText = "↓ " + SpeedFormatter.FormatSpeed(downBytesPerSec, bits, _s.Precision);
        UpText = "↑ " + SpeedFormatter.FormatSpeed(upBytesPerSec, bits, _s.Precision);
    }
}

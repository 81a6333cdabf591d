using System.Windows.Media;

namespace NetSpeedMonitor.App.Services;

public static class ColorUtil
{
    /// <summary>"#RRGGBB", "#AARRGGBB" or a named colour; anything else gives the fallback.</summary>
    public static Color Parse(string text, Color fallback)
    {
        if (string.IsNullOrWhiteSpace(text)) return fallback;
        try
        {
            return ColorConverter.ConvertFromString(text.Trim()) is Color c ? c : fallback;
        }
        catch (FormatException)
        {
            return fallback;
        }
    }

    /// <summary>Frozen, so it can be shared between windows and costs no change tracking.</summary>
    public static SolidColorBrush Brush(Color color)
    {
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        return brush;
    }
}

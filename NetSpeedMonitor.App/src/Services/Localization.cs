/*
 * Supplies XAML helpers for localized, direction-aware UI. The t markup extension turns a key into
 * a one-way binding on the Loc.Instance indexer, so bound text is re-read whenever that indexer
 * reports a change. Two one-way converters map a boolean to a FlowDirection or a Visibility value.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using NetSpeedMonitor.Core.Localization;

namespace NetSpeedMonitor.App.Services;

/// <summary>Binds to a Loc key, e.g. Text="{t Key=menu.exit}".</summary>
[MarkupExtensionReturnType(typeof(string))]
public sealed class TExtension : MarkupExtension
{
    public string Key { get; set; } = "";

    public TExtension() { }
    public TExtension(string key) => Key = key;

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        // The path [Key] indexes Loc.Instance, and ProvideValue on the Binding yields the binding
        // expression for the target property.
        return new Binding($"[{Key}]")
        {
            Source = Loc.Instance,
            Mode = BindingMode.OneWay,
        }.ProvideValue(serviceProvider);
    }
}

/// <summary>Maps a right-to-left flag to the matching FlowDirection.</summary>
public sealed class RtlConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
        => value is true ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

    /// <summary>
    /// One-way only: converting back throws.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

/// <summary>Maps true to Visible and anything else to Collapsed.</summary>
public sealed class BoolToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
        => value is true ? Visibility.Visible : Visibility.Collapsed;

    public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

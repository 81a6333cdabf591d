using System.Diagnostics;
using System.Windows;
using System.Windows.Media;

namespace NetSpeedMonitor.App.Views;

/// <summary>
/// Download and upload of the last two minutes as two lines, scaled to the largest value shown.
/// Samples are kept by time, so the span is the same whatever the refresh interval.
/// </summary>
public sealed class TrafficGraph : FrameworkElement
{
    private const double SpanSeconds = 120;

    public static readonly DependencyProperty DownBrushProperty = DependencyProperty.Register(
        nameof(DownBrush), typeof(Brush), typeof(TrafficGraph),
        new FrameworkPropertyMetadata(Brushes.LimeGreen, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty UpBrushProperty = DependencyProperty.Register(
        nameof(UpBrush), typeof(Brush), typeof(TrafficGraph),
        new FrameworkPropertyMetadata(Brushes.DodgerBlue, FrameworkPropertyMetadataOptions.AffectsRender));

    private readonly Queue<(long Stamp, double Down, double Up)> _samples = new();

    public Brush DownBrush
    {
        get => (Brush)GetValue(DownBrushProperty);
        set => SetValue(DownBrushProperty, value);
    }

    public Brush UpBrush
    {
        get => (Brush)GetValue(UpBrushProperty);
        set => SetValue(UpBrushProperty, value);
    }

    public void AddSample(double down, double up)
    {
        long now = Stopwatch.GetTimestamp();
        _samples.Enqueue((now, down, up));
        while (Age(_samples.Peek().Stamp, now) > SpanSeconds) _samples.Dequeue();
        InvalidateVisual();
    }

    protected override void OnRender(DrawingContext dc)
    {
        // A transparent fill makes the whole area part of the element, not only the lines.
        dc.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
        if (_samples.Count < 2 || ActualWidth <= 0 || ActualHeight <= 0) return;

        long now = Stopwatch.GetTimestamp();
        double max = Math.Max(1, _samples.Max(s => Math.Max(s.Down, s.Up)));
        dc.DrawGeometry(null, new Pen(DownBrush, 1.5), Line(s => s.Down, now, max));
        dc.DrawGeometry(null, new Pen(UpBrush, 1.5), Line(s => s.Up, now, max));
    }

    private StreamGeometry Line(Func<(long Stamp, double Down, double Up), double> value, long now, double max)
    {
        var geometry = new StreamGeometry();
        using (var ctx = geometry.Open())
        {
            bool first = true;
            foreach (var s in _samples)
            {
                // The newest sample sits at the right edge; two minutes ago is the left edge.
                var p = new Point(ActualWidth * (1 - Age(s.Stamp, now) / SpanSeconds),
                                  ActualHeight * (1 - value(s) / max));
                if (first) ctx.BeginFigure(p, false, false);
                else ctx.LineTo(p, true, true);
                first = false;
            }
        }
        geometry.Freeze();
        return geometry;
    }

    private static double Age(long stamp, long now) => (now - stamp) / (double)Stopwatch.Frequency;
}

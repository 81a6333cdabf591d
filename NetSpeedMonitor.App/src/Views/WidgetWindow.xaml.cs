using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using NetSpeedMonitor.App.Services;
using NetSpeedMonitor.App.ViewModels;

namespace NetSpeedMonitor.App.Views;

public partial class WidgetWindow : Window
{
    private const int WM_MOUSEACTIVATE = 0x0021;
    private const int WM_DISPLAYCHANGE = 0x007E;
    private const int WM_SETTINGCHANGE = 0x001A;
    // WM_TASKBARCREATED is broadcast to every top-level window when Windows Explorer restarts, which
    // wipes the widget's placement inside the taskbar. RegisterWindowMessage is idempotent and cheap.
    private static readonly uint WM_TASKBARCREATED = Native.RegisterWindowMessage("TaskbarCreated");

    private readonly AppController _app;

    public WidgetViewModel ViewModel { get; } = new();

    public IntPtr Handle { get; private set; }

    public WidgetWindow(AppController app)
    {
        _app = app;
        InitializeComponent();
        DataContext = ViewModel;

        SourceInitialized += OnSourceInitialized;
        // Repositions after any size change, such as settings applied after construction or
        // font/scale changes.
        SizeChanged += (_, _) => _app.RepositionWidget();

        MouseLeftButtonDown += OnMouseDown;
        MouseRightButtonUp += OnRightClick;
    }

    private void OnSourceInitialized(object? sender, EventArgs e)
    {
        Handle = new WindowInteropHelper(this).Handle;

        // WS_EX_NOACTIVATE keeps the widget from ever stealing focus or becoming the foreground window.
        // WS_EX_TOOLWINDOW keeps it out of Alt+Tab.
        int exStyle = Native.GetWindowLong(Handle, Native.GWL_EXSTYLE);
        // Both styles are required together; removing WS_EX_APPWINDOW keeps the widget off the
        // taskbar button list.
        exStyle |= Native.WS_EX_NOACTIVATE | Native.WS_EX_TOOLWINDOW;
        exStyle &= ~Native.WS_EX_APPWINDOW;
        Native.SetWindowLong(Handle, Native.GWL_EXSTYLE, exStyle);

        HwndSource.FromHwnd(Handle)?.AddHook(WndProc);
    }

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg == WM_MOUSEACTIVATE)
        {
            // Answering MA_NOACTIVATE stops a click from activating the window even though
            // WS_EX_NOACTIVATE is set.
            handled = true;
            return new IntPtr(Native.MA_NOACTIVATE);
        }
        if (msg == WM_TASKBARCREATED)
        {
            // Explorer restarts wipe the widget's taskbar placement, so the controller has to
            // restore it.
            _app.OnExplorerRestarted();
        }
        else if (msg == WM_DISPLAYCHANGE || msg == WM_SETTINGCHANGE)
        {
            // Display and setting changes arrive in bursts while the taskbar is still moving; the
            // delayed reposition waits until that settles.
            _app.ScheduleReposition(600);
        }
        return IntPtr.Zero;
    }

    private void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        // A double click opens the dashboard and never starts a drag.
        if (e.ClickCount >= 2)
        {
            _app.ShowDashboard();
            return;
        }
        if (_app.Settings.LockPosition)
        {
            return;
        }
        try
        {
            // DragMove blocks until the button is released, so the rectangle read afterward is the
            // final position.
            DragMove();
        }
        catch (InvalidOperationException)
        {
            // DragMove throws if the left mouse button is no longer pressed.
            return;
        }
        // The Win32 rectangle is in physical pixels, not WPF device-independent units.
        if (Native.GetWindowRect(Handle, out var r))
        {
            _app.OnWidgetDragged(r.Left, r.Top);
        }
    }

    private void OnRightClick(object sender, MouseButtonEventArgs e)
    {
        var menu = _app.BuildWpfMenu();
        menu.PlacementTarget = this;
        menu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
        menu.IsOpen = true;
        // Handled stops the event so no other context menu opens as well.
        e.Handled = true;
    }

    // ---- metrics --------------------------------------------------------

    /// <summary>
    /// Applies sizing rules that depend on settings (orientation, fixed width) and the measured
    /// width of the widest possible speed string.
    /// </summary>
    public void UpdateMetrics()
    {
        var s = _app.Settings;
        var vertical = ViewModel.WidgetOrientation == Orientation.Vertical;

        // Upload as its own full line when vertical; inline when horizontal.
        UpBlock.Margin = vertical ? new Thickness(0) : new Thickness(10, 0, 0, 0);

        // Measure the widest realistic speed ("↓ 888.8 MB/s") with WPF text metrics so the column can
        // be wide enough to hold it without ever truncating.
        var dpi = VisualTreeHelper.GetDpi(this);
        // With precision 2 and bits the sample is "888.88 Mbps"; with precision 0 and bytes it is
        // "888 MB/s". Eights are used as the widest digits, and three integer digits cover "88.8".
        var sample = "888" + (s.Precision > 0 ? "." + new string('8', s.Precision) : "") + " " +
                     (s.Unit == "bits" ? "Mbps" : "MB/s");
        // Both columns use the download width, so up and down values line up.
        var measured = MeasureText("↓ " + sample, dpi.PixelsPerDip);
        DownBlock.MinWidth = measured;
        UpBlock.MinWidth = measured;

        if (s.WidgetWidth > 0)
        {
            // A fixed width only sizes height to content; zero or less lets the widget size itself
            // both ways.
            SizeToContent = SizeToContent.Height;
            Width = s.WidgetWidth;
        }
        else
        {
            SizeToContent = SizeToContent.WidthAndHeight;
        }
    }

    private double MeasureText(string text, double pixelsPerDip)
    {
        var typeface = new Typeface(
            ViewModel.WidgetFont,
            FontStyles.Normal,
            FontWeights.SemiBold,
            FontStretches.Normal);
        var ft = new FormattedText(
            text,
            System.Globalization.CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight,
            typeface,
            ViewModel.WidgetFontSize,
            Brushes.Black,
            pixelsPerDip);
        // Rounded up so fractional widths never clip the last glyph.
        return Math.Ceiling(ft.WidthIncludingTrailingWhitespace);
    }
}

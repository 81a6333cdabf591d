/*
 * Coordinates the app on the UI thread. The constructor loads settings, the language and the
 * network monitor. Start then creates the tray, widget and dashboard and wires up the timers and
 * system events. Monitor snapshots arrive on another thread and are marshalled through the
 * dispatcher to OnSnapshot, which fans them out to the widget, the tray tooltip and
 * SnapshotReceived subscribers. Every settings change goes through ApplySettings, which
 * normalizes, saves and replaces the whole Settings object, then re-applies language, theme,
 * startup, monitor and widget layout. RepositionWidget places the widget next to the taskbar's
 * notification area or at a clamped manual spot, and hides it when the taskbar is hidden or a
 * fullscreen or presentation state is reported.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;
using NetSpeedMonitor.App.ViewModels;
using NetSpeedMonitor.App.Views;
using NetSpeedMonitor.Core.Diagnostics;
using NetSpeedMonitor.Core.Formatting;
using NetSpeedMonitor.Core.Localization;
using NetSpeedMonitor.Core.Monitoring;
using NetSpeedMonitor.Core.Settings;
using NetSpeedMonitor.Core.Storage;

namespace NetSpeedMonitor.App.Services;

/// <summary>
/// Central coordinator: owns settings, monitoring, widget, tray, dashboard.
/// All UI surfaces talk to the app through this class.
/// </summary>
public sealed class AppController : IDisposable
{
    /// <summary>
    /// Captured at construction, so the controller must be created while Application.Current
    /// exists; every BeginInvoke below queues work on this dispatcher.
    /// </summary>
    private readonly Dispatcher _ui = Application.Current.Dispatcher;
    /// <summary>
    /// Every 60 seconds the history is saved in the background, and memory is trimmed when the
    /// dashboard is not visible.
    /// </summary>
    private readonly DispatcherTimer _saveTimer = new() { Interval = TimeSpan.FromSeconds(60) };
    /// <summary>
    /// One-shot debounce timer: each ScheduleReposition restarts it, so a burst of requests
    /// produces a single ApplyWidgetSettings and RepositionWidget after the last delay.
    /// </summary>
    private readonly DispatcherTimer _repositionTimer = new();

    /// <summary>
    /// Stopwatch timestamp of the last snapshot-driven reposition; because it starts at zero, the
    /// first snapshot repositions at once.
    /// </summary>
    private long _lastWidgetTick;
    /// <summary>
    /// Taskbar orientation seen by the last auto-positioning pass, passed to the view model to
    /// force the stacked layout.
    /// </summary>
    private bool _taskbarVertical;
    private bool _exiting;
    private bool _disposed;
    private SettingsWindow? _settingsWindow;
    private TrayService? _tray;

    public AppSettings Settings { get; private set; }
    public HistoryStore History { get; }
    public NetworkMonitor Monitor { get; }
    public MonitorSnapshot? Last { get; private set; }

    public WidgetWindow? Widget { get; private set; }
    public DashboardWindow? Dashboard { get; private set; }

    public event Action<MonitorSnapshot>? SnapshotReceived;

    public AppController()
    {
        Settings = SettingsStore.Load();
        // Startup registration is read from the system rather than taken from the saved file, so
        // the menu check mark matches the real state.
        Settings.StartWithWindows = SystemIntegration.IsStartupEnabled();
        Loc.Instance.SetLanguage(Settings.Language);

        History = new HistoryStore();
        Monitor = new NetworkMonitor(History);
        Monitor.Configure(Settings.AutoAdapter, Settings.AdapterId, Settings.RefreshIntervalMs);

        // Texts are functions, so they are resolved each time a menu is built and pick up the
        // current language; the startup entry also reads its check state from Settings at build
        // time.
        MenuEntries = new List<MenuEntry>
        {
            new(() => Loc.Instance["menu.toggle"], ToggleWidget),
            new(() => Loc.Instance["menu.stats"], ShowDashboard),
            new(() => Loc.Instance["menu.settings"], ShowSettings),
            new(() => Loc.Instance["menu.reset"], ResetStatistics),
            new(() => Loc.Instance["menu.resetpos"], ResetWidgetPosition),
            new(() => Loc.Instance["menu.startup"], ToggleStartup,
                IsChecked: () => Settings.StartWithWindows, SeparatorBefore: true),
            new(() => Loc.Instance["menu.about"], ShowAbout, SeparatorBefore: true),
            new(() => Loc.Instance["menu.exit"], Exit),
        };
    }

    public void Start()
    {
        ThemeService.Apply(Settings);

        _tray = new TrayService(this);

        Widget = new WidgetWindow(this);
        // Layout settings are applied before Show, so the window first appears with its configured
        // fonts, colors and orientation.
        ApplyWidgetSettings();
        // Show runs before the visibility is set, so the window exists and RepositionWidget can
        // get a non-zero handle even when the widget starts hidden.
        Widget.Show();
        Widget.Visibility = Settings.WidgetVisible ? Visibility.Visible : Visibility.Collapsed;
        RepositionWidget();

        // The handler is attached before Start, so no early snapshot is missed.
        Monitor.SnapshotReady += OnSnapshotFromThread;
        Monitor.Start();

        _saveTimer.Tick += (_, _) =>
        {
            // Persist off the UI thread: large usage dictionaries take a moment to serialize.
            _ = Task.Run(History.SaveIfDirty);
            // Trimming is skipped while the dashboard is open.
            if (Dashboard is not { IsVisible: true }) MemoryTrimmer.Trim();
        };
        _saveTimer.Start();

        // One-shot timer that trims memory once, ten seconds after start.
        var warmup = new DispatcherTimer { Interval = TimeSpan.FromSeconds(10) };
        warmup.Tick += (_, _) => { warmup.Stop(); MemoryTrimmer.Trim(); };
        warmup.Start();

        _repositionTimer.Tick += (_, _) => { _repositionTimer.Stop(); ApplyWidgetSettings(); RepositionWidget(); };


        // These static SystemEvents handlers are removed again in Dispose.
        SystemEvents.PowerModeChanged += OnPowerModeChanged;
        SystemEvents.DisplaySettingsChanged += OnDisplayChanged;
        SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;

        // With StartMinimized, only the tray and the widget appear.
        if (!Settings.StartMinimized) ShowDashboard();

        // The About dialog is queued rather than shown here, so Start returns before the dialog's
        // modal loop begins.
        if (Environment.GetCommandLineArgs().Contains("--about"))
            _ui.BeginInvoke(ShowAbout);
    }

    private void OnSnapshotFromThread(MonitorSnapshot s)
    {
        // Marshals the snapshot from the monitor's thread to the UI dispatcher without making the
        // sender wait; OnSnapshot touches WPF objects and must run on the UI thread.
        _ui.BeginInvoke(DispatcherPriority.Normal, () => OnSnapshot(s));
    }

    private void OnSnapshot(MonitorSnapshot s)
    {
        // Snapshots queued before Dispose can still be delivered; this drops them.
        if (_disposed) return;
        Last = s;

        Widget?.ViewModel.Update(s.DownBytesPerSec, s.UpBytesPerSec);

        bool bits = Settings.Unit == "bits";
        _tray?.SetTooltip(
            SpeedFormatter.FormatSpeed(s.DownBytesPerSec, bits, Settings.Precision),
            SpeedFormatter.FormatSpeed(s.UpBytesPerSec, bits, Settings.Precision));

        long now = Stopwatch.GetTimestamp();
        // Limits repositioning to once per second of Stopwatch time; with a 500 ms refresh, for
        // example, only every second snapshot moves the widget, which still catches taskbar
        // changes without a Win32 pass on each snapshot.
        if ((now - _lastWidgetTick) / (double)Stopwatch.Frequency >= 1.0)
        {
            _lastWidgetTick = now;
            RepositionWidget();
        }

        // Subscribers get the snapshot after the widget and the tooltip have been updated.
        SnapshotReceived?.Invoke(s);
    }

    public void ApplyWidgetSettings()
    {
        if (Widget == null) return;
        // Reads the taskbar's light or dark theme afresh on each call, together with the last
        // observed taskbar orientation.
        Widget.ViewModel.Apply(Settings, SystemIntegration.TaskbarUsesLightTheme(), _taskbarVertical);
        Widget.UpdateMetrics();
    }

    public void RepositionWidget()
    {
        var hwnd = Widget?.Handle ?? IntPtr.Zero;
        // With no widget or no window handle yet, there is nothing to place.
        if (hwnd == IntPtr.Zero) return;

        bool visible = Settings.WidgetVisible;

        int x, y;
        bool fullscreen = false;
        RECT wr;
        // The widget's current size is used for both clamping and placement; if its rect can't be
        // read, the widget is left as it is.
        if (!Native.GetWindowRect(hwnd, out wr)) return;
        int w = wr.Width, h = wr.Height;

        if (!Settings.AutoPosition)
        {
            var probe = new RECT
            {
                Left = Settings.ManualX, Top = Settings.ManualY,
                Right = Settings.ManualX + w, Bottom = Settings.ManualY + h
            };
            // Flag 2 is the Win32 nearest-monitor default, so a saved spot that is now off every
            // screen still maps to the closest monitor.
            var mon = Native.MonitorFromRect(ref probe, 2);
            var mi = new MONITORINFO { cbSize = Marshal.SizeOf<MONITORINFO>() };
            x = Settings.ManualX;
            y = Settings.ManualY;
            if (Native.GetMonitorInfo(mon, ref mi))
            {
                // Math.Max keeps the upper bound at or above the lower one, because Math.Clamp
                // throws when max is below min. For example, a monitor spanning 0..1920 with a
                // widget width of 100 and ManualX 1900 gives x 1820, and a widget wider than the
                // monitor is pinned at its left edge.
                x = Math.Clamp(x, mi.rcMonitor.Left, Math.Max(mi.rcMonitor.Left, mi.rcMonitor.Right - w));
                y = Math.Clamp(y, mi.rcMonitor.Top, Math.Max(mi.rcMonitor.Top, mi.rcMonitor.Bottom - h));
            }
        }
        else
        {
            // Shell_TrayWnd is the primary taskbar; if it is missing or its rect can't be read,
            // the widget keeps its current spot and is hidden through the fullscreen flag.
            var tray = Native.FindWindow("Shell_TrayWnd", null);
            RECT tbr;
            if (tray == IntPtr.Zero || !Native.GetWindowRect(tray, out tbr))
            {
                fullscreen = true;
                x = wr.Left; y = wr.Top;
            }
            else
            {
                var tbMon = Native.MonitorFromWindow(tray, 2);
                var tbMi = new MONITORINFO { cbSize = Marshal.SizeOf<MONITORINFO>() };
                bool haveTbMon = Native.GetMonitorInfo(tbMon, ref tbMi);

                // A taskbar that is narrower than it is tall is docked on the left or right.
                bool vertical = tbr.Width < tbr.Height;
                // When the orientation flips, the view model must switch to the stacked layout
                // before the widget's new size is known, so a fresh apply-and-reposition pass is
                // queued, while this pass finishes with the old size.
                if (_taskbarVertical != vertical)
                {
                    _taskbarVertical = vertical;
                    _ui.BeginInvoke(() => { ApplyWidgetSettings(); RepositionWidget(); });
                }

                // The taskbar barely overlaps its monitor (auto-hidden or off-screen):
                // hide the widget with it.
                if (haveTbMon)
                {
                    // Overlap is measured across the taskbar's thickness. For example, an
                    // auto-hidden bottom taskbar with Top 1078 on a monitor ending at 1080
                    // overlaps by 2 pixels, which is below 8, so the widget is hidden.
                    int overlap = vertical
                        ? Math.Min(tbr.Right, tbMi.rcMonitor.Right) - Math.Max(tbr.Left, tbMi.rcMonitor.Left)
                        : Math.Min(tbr.Bottom, tbMi.rcMonitor.Bottom) - Math.Max(tbr.Top, tbMi.rcMonitor.Top);
                    if (overlap < 8) fullscreen = true;
                }

                // The notification area is a child window of the taskbar and is used only when it
                // is found with a non-empty rect.
                var trayNotify = Native.FindWindowEx(tray, IntPtr.Zero, "TrayNotifyWnd", null);
                RECT tnr = default;
                bool haveStatus = trayNotify != IntPtr.Zero
                    && Native.GetWindowRect(trayNotify, out tnr) && tnr.Width > 0 && tnr.Height > 0;

                if (!vertical)
                {
                    // When the notification area is missing, a fixed offset of 190 from the
                    // taskbar's right edge is used instead. For example, taskbar right 1920 and
                    // widget width 100 give 1730 - 100 - 4 = 1626, and x never goes left of the
                    // taskbar's left edge.
                    int notifyStart = haveStatus ? tnr.Left : tbr.Right - 190;
                    x = notifyStart - w - 4;
                    x = Math.Max(x, tbr.Left);
                    y = tbr.Top + (tbr.Height - h) / 2;
                }
                else
                {
                    // On a vertical taskbar the widget is centered across the taskbar's width and
                    // placed 4 pixels above the notification area, or 140 pixels above the bottom
                    // edge when that area is not found, never above the taskbar's top.
                    x = tbr.Left + (tbr.Width - w) / 2;
                    int notifyStart = haveStatus ? tnr.Top : tbr.Bottom - 140;
                    y = notifyStart - h - 4;
                    y = Math.Max(y, tbr.Top);
                }
            }
        }

        // Busy, Direct3D fullscreen and presentation mode hide the widget.
        if (Native.SHQueryUserNotificationState(out int notificationState) == 0
            && notificationState is Native.QUNS_PRESENTATION_MODE or Native.QUNS_BUSY
                  or Native.QUNS_RUNNING_D3D_FULL_SCREEN)
            fullscreen = true;

        // The widget is shown only when the user wants it and no hiding condition was found; the
        // notification-state check above applies to manual positions as well.
        var desired = visible && !fullscreen ? Visibility.Visible : Visibility.Collapsed;
        // Widget is non-null here because a non-zero handle was obtained from it; visibility is
        // assigned only when it changes.
        if (Widget!.Visibility != desired) Widget.Visibility = desired;
        // A hidden widget is not moved, so the computed x and y go unused.
        if (desired != Visibility.Visible) return;

        // Auto-positioned widgets are always topmost so they stay above the taskbar; manually
        // placed ones follow AlwaysOnTop.
        bool onTop = Settings.AutoPosition || Settings.AlwaysOnTop;
        // SWP_NOSIZE makes the zero width and height be ignored, and SWP_NOACTIVATE keeps the
        // widget from taking focus.
        Native.SetWindowPos(hwnd, onTop ? Native.HWND_TOPMOST : Native.HWND_NOTOPMOST,
            x, y, 0, 0, Native.SWP_NOACTIVATE | Native.SWP_NOSIZE);
    }

    public void ScheduleReposition(int delayMs)
    {
        // Queued through the dispatcher so callers on any thread can use it, since the
        // DispatcherTimer belongs to the UI thread; the most recent delay wins.
        _ui.BeginInvoke(() =>
        {
            _repositionTimer.Stop();
            _repositionTimer.Interval = TimeSpan.FromMilliseconds(delayMs);
            _repositionTimer.Start();
        });
    }

    public void OnExplorerRestarted()
    {
        Logger.Error("Explorer restarted - re-attaching the widget");
        // The 1.5-second delay gives the new taskbar time to appear before the widget is placed
        // against it.
        ScheduleReposition(1500);
    }

    public void OnWidgetDragged(int x, int y)
    {
        // Edits go on a clone because ApplySettings replaces Settings as a whole; dragging
        // switches to manual mode at the dropped spot.
        var s = Settings.Clone();
        s.AutoPosition = false;
        s.ManualX = x;
        s.ManualY = y;
        ApplySettings(s);
    }

    public void ResetWidgetPosition()
    {
        var s = Settings.Clone();
        // Only AutoPosition changes; the stored manual coordinates remain until a later drag
        // overwrites them.
        s.AutoPosition = true;
        ApplySettings(s);
    }

    public void ToggleWidget()
    {
        var s = Settings.Clone();
        s.WidgetVisible = !s.WidgetVisible;
        ApplySettings(s);
    }

    public void ApplySettings(AppSettings newSettings)
    {
        // Normalize runs before the object becomes current and is saved, so the rest of the app
        // only ever sees normalized values.
        newSettings.Normalize();
        Settings = newSettings;
        SettingsStore.Save(Settings);

        Loc.Instance.SetLanguage(Settings.Language);
        ThemeService.Apply(Settings);

        // The startup registration is written only when it differs from the current system state.
        if (SystemIntegration.IsStartupEnabled() != Settings.StartWithWindows)
            SystemIntegration.SetStartup(Settings.StartWithWindows);

        Monitor.Configure(Settings.AutoAdapter, Settings.AdapterId, Settings.RefreshIntervalMs);

        // Widget styling and position come last, after the language and theme are in place.
        ApplyWidgetSettings();
        RepositionWidget();
    }

    private void ToggleStartup()
    {
        var s = Settings.Clone();
        s.StartWithWindows = !s.StartWithWindows;
        ApplySettings(s);
    }

    public void ShowDashboard()
    {
        // Queued so it can be called from tray or menu callbacks; a single dashboard instance is
        // created on first use and reused afterwards.
        _ui.BeginInvoke(() =>
        {
            Dashboard ??= new DashboardWindow(this);
            if (!Dashboard.IsVisible) Dashboard.Show();
            if (Dashboard.WindowState == WindowState.Minimized)
                Dashboard.WindowState = WindowState.Normal;
            // Toggling Topmost on and off raises the window above others without leaving it
            // topmost.
            Dashboard.Topmost = true;
            Dashboard.Topmost = false;
            Dashboard.Activate();
        });
    }

    public void ShowSettings()
    {
        _ui.BeginInvoke(() =>
        {
            // A settings window that is already visible is only brought forward; otherwise a new
            // one is created.
            if (_settingsWindow is { IsVisible: true })
            {
                _settingsWindow.Activate();
                return;
            }
            _settingsWindow = new SettingsWindow(this);
            // Clearing the field on close means the next call builds a fresh window.
            _settingsWindow.Closed += (_, _) => _settingsWindow = null;
            _settingsWindow.Show();
            _settingsWindow.Activate();
        });
    }

    public void ShowAbout()
    {
        // Modal, so this call blocks until the dialog is closed.
        new AboutWindow().ShowDialog();
    }

    public void ResetStatistics()
    {
        // Right-to-left languages get mirrored reading order and alignment in the message box.
        var options = Loc.Instance.IsRtl
            ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign
            : MessageBoxOptions.None;
        // No is the default button, and any answer other than Yes leaves the statistics untouched.
        if (MessageBox.Show(Loc.Instance["reset.confirm"], Loc.Instance["menu.reset"],
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, options)
            != MessageBoxResult.Yes) return;

        // The session counters, the stored history and the dashboard's usage view are reset in
        // that order.
        Monitor.ResetSession();
        History.Clear();
        Dashboard?.RefreshUsage();
    }

    /// <summary>
    /// Tray uses a Win32 popup menu; the WPF context menu on the widget uses the
    /// same logical structure so behavior stays identical across surfaces.
    /// </summary>
    public IReadOnlyList<MenuEntry> MenuEntries { get; }

    public ContextMenu BuildWpfMenu()
    {
        // A new menu is built on each call, so its texts, check marks and flow direction reflect
        // the current language and settings.
        var menu = new ContextMenu
        {
            FlowDirection = Loc.Instance.IsRtl ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
        };
        foreach (var e in MenuEntries)
        {
            if (e.SeparatorBefore) menu.Items.Add(new Separator());
            var item = new MenuItem
            {
                Header = e.Text(),
                IsChecked = e.IsChecked?.Invoke() ?? false,
            };
            // foreach gives each iteration its own e, so each item invokes its own entry's action.
            item.Click += (_, _) => e.Action();
            menu.Items.Add(item);
        }
        return menu;
    }

    private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
    {
        // On resume, the monitor's baselines are reset and the widget is repositioned after 3
        // seconds.
        if (e.Mode == PowerModes.Resume)
        {
            Monitor.ResetBaselines();
            ScheduleReposition(3000);
        }
    }

    private void OnDisplayChanged(object? sender, EventArgs e)
    {
        // Monitor layout changed; the taskbar may have moved across screens.
        ScheduleReposition(800);
    }

    private void OnUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
    {
        // Only general, color and window preference changes re-apply the theme and widget, and
        // that work is queued to the UI dispatcher before any WPF object is touched.
        if (e.Category is UserPreferenceCategory.General or UserPreferenceCategory.Color
            or UserPreferenceCategory.Window)
        {
            _ui.BeginInvoke(() =>
            {
                ThemeService.Apply(Settings);
                ApplyWidgetSettings();
                RepositionWidget();
            });
        }
    }

    public bool IsExiting => _exiting;

    public void Exit()
    {
        // Guards against a second exit, for example one triggered from the tray and then from the
        // widget menu.
        if (_exiting) return;
        _exiting = true;
        Dispose();
        Application.Current.Shutdown();
    }

    public void Dispose()
    {
        // Runs only once, even when both Exit and a later direct call reach it.
        if (_disposed) return;
        _disposed = true;

        SystemEvents.PowerModeChanged -= OnPowerModeChanged;
        SystemEvents.DisplaySettingsChanged -= OnDisplayChanged;
        SystemEvents.UserPreferenceChanged -= OnUserPreferenceChanged;

        // The save timer is stopped and the monitor disposed before the final history and settings
        // save.
        _saveTimer.Stop();
        Monitor.Dispose();
        History.SaveIfDirty();
        SettingsStore.Save(Settings);

        // The tray and windows are closed last, after the data has been persisted.
        _tray?.Dispose();
        Widget?.Close();
        _settingsWindow?.Close();
        Dashboard?.Close();
    }
}

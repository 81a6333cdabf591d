using System.Runtime.InteropServices;
using System.Windows.Interop;
using NetSpeedMonitor.Core.Localization;

namespace NetSpeedMonitor.App.Services;

/// <summary>The notification-area icon, its tooltip and its Win32 popup menu.</summary>
public sealed class TrayService : IDisposable
{
    private const int WM_TRAY = 0x8000 + 1; // WM_APP + 1: the icon's callback message
    private const int WM_LBUTTONDBLCLK = 0x0203;
    private const int WM_RBUTTONUP = 0x0205;
    private static readonly uint WM_TASKBARCREATED = Native.RegisterWindowMessage("TaskbarCreated");

    private readonly AppController _app;
    private readonly HwndSource _window;
    private Native.NOTIFYICONDATA _icon;

    public TrayService(AppController app)
    {
        _app = app;
        // A hidden top-level window rather than a message-only one: only top-level windows get the
        // TaskbarCreated broadcast.
        _window = new HwndSource(new HwndSourceParameters("NetSpeedMonitor.Tray") { Width = 0, Height = 0, WindowStyle = 0 });
        _window.AddHook(WndProc);

        _icon = new Native.NOTIFYICONDATA
        {
            cbSize = Marshal.SizeOf<Native.NOTIFYICONDATA>(),
            hWnd = _window.Handle,
            uID = 1,
            uFlags = Native.NIF_MESSAGE | Native.NIF_ICON | Native.NIF_TIP,
            uCallbackMessage = WM_TRAY,
            hIcon = Native.LoadIcon(IntPtr.Zero, Native.IDI_APPLICATION),
            szTip = Loc.Instance["app.name"],
        };
        Native.Shell_NotifyIcon(Native.NIM_ADD, ref _icon);
    }

    public void SetTooltip(string down, string up)
    {
        _icon.szTip = Loc.Instance.Format("tray.tooltip", down, up);
        Native.Shell_NotifyIcon(Native.NIM_MODIFY, ref _icon);
    }

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg == WM_TRAY)
        {
            int mouse = (int)lParam.ToInt64() & 0xFFFF;
            if (mouse == WM_RBUTTONUP) ShowMenu();
            else if (mouse == WM_LBUTTONDBLCLK && _app.Settings.DashboardOnDoubleClick) _app.ShowDashboard();
            handled = true;
        }
        else if (msg == WM_TASKBARCREATED)
        {
            // A restarted Explorer has forgotten every icon.
            Native.Shell_NotifyIcon(Native.NIM_ADD, ref _icon);
        }
        return IntPtr.Zero;
    }

    private void ShowMenu()
    {
        var entries = _app.MenuEntries;
        var menu = Native.CreatePopupMenu();
        try
        {
            for (int i = 0; i < entries.Count; i++)
            {
                var entry = entries[i];
                if (entry.SeparatorBefore) Native.AppendMenu(menu, Native.MF_SEPARATOR, UIntPtr.Zero, null);
                uint flags = Native.MF_STRING | (entry.IsChecked?.Invoke() == true ? Native.MF_CHECKED : 0);
                // Ids start at 1: TrackPopupMenuEx returns 0 when the menu is dismissed.
                Native.AppendMenu(menu, flags, (UIntPtr)(uint)(i + 1), entry.Text());
            }

            Native.GetCursorPos(out var pt);
            // Without the owner in the foreground the menu would not close on a click elsewhere.
            Native.SetForegroundWindow(_window.Handle);
            uint tpm = Native.TPM_RETURNCMD | Native.TPM_RIGHTBUTTON | (Loc.Instance.IsRtl ? Native.TPM_LAYOUTRTL : 0);
            int chosen = Native.TrackPopupMenuEx(menu, tpm, pt.X, pt.Y, _window.Handle, IntPtr.Zero);
            Native.PostMessage(_window.Handle, 0, IntPtr.Zero, IntPtr.Zero);

            // Run after this message returns, so Exit can dispose this window outside its own
            // window procedure and a modal dialog does not nest inside it.
            if (chosen > 0) _window.Dispatcher.BeginInvoke(entries[chosen - 1].Action);
        }
        finally
        {
            Native.DestroyMenu(menu);
        }
    }

    public void Dispose()
    {
        Native.Shell_NotifyIcon(Native.NIM_DELETE, ref _icon);
        _window.Dispose();
    }
}

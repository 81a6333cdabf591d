/*
 * Declares the Win32 structs, constants and P/Invoke entry points that the app's services call
 * directly. The shell tray icon, popup menu, DWM title bar, working-set trim and colour dialog all
 * go through these declarations. Every struct uses sequential layout, so its fields must stay in
 * Win32's order for the native side to read them. Callers fill the size field of a struct such as
 * NOTIFYICONDATA or CHOOSECOLOR from Marshal.SizeOf before passing it by ref.
 */
using System.Runtime.InteropServices;

namespace NetSpeedMonitor.App.Services;

/// <summary>Win32 rectangle in physical pixels.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct RECT
{
    /// <summary>
    /// Screen coordinates with Right and Bottom just past the last pixel, so a rectangle from Left
    /// 100 to Right 1380 has Width 1280.
    /// </summary>
    public int Left, Top, Right, Bottom;

    public readonly int Width => Right - Left;
    public readonly int Height => Bottom - Top;
}

[StructLayout(LayoutKind.Sequential)]
public struct MONITORINFO
{
    /// <summary>
    /// Must hold Marshal.SizeOf&lt;MONITORINFO&gt;() before GetMonitorInfo, or Win32 rejects the
    /// call; rcWork is the monitor area minus the taskbar and docked bars.
    /// </summary>
    public int cbSize;
    public RECT rcMonitor;
    public RECT rcWork;
    public uint dwFlags;
}

/// <summary>Every Win32 call of the app, with Win32's own names and values.</summary>
public static class Native
{
    /// <summary>
    /// Passed to AllowSetForegroundWindow to let any process bring a window to the front.
    /// </summary>
    public const int ASFW_ANY = -1;

    /// <summary>
    /// GWL_EXSTYLE selects the extended style word for Get/SetWindowLong. TOOLWINDOW keeps a window
    /// off the taskbar and Alt+Tab, APPWINDOW forces a taskbar button, and NOACTIVATE lets clicks
    /// go through without activating the window.
    /// </summary>
    public const int GWL_EXSTYLE = -20;
    public const int WS_EX_TOOLWINDOW = 0x00000080;
    public const int WS_EX_APPWINDOW = 0x00040000;
    public const int WS_EX_NOACTIVATE = 0x08000000;
    /// <summary>
    /// A WM_MOUSEACTIVATE reply meaning "do not activate, but still deliver the click".
    /// </summary>
    public const int MA_NOACTIVATE = 3;

    /// <summary>
    /// Special insert-after values for SetWindowPos, not real window handles.
    /// </summary>
    public static readonly IntPtr HWND_TOPMOST = new(-1);
    public static readonly IntPtr HWND_NOTOPMOST = new(-2);
    public const uint SWP_NOSIZE = 0x0001;
    public const uint SWP_NOACTIVATE = 0x0010;

    /// <summary>
    /// States from SHQueryUserNotificationState in which a full-screen program, Direct3D game or
    /// presentation owns the screen.
    /// </summary>
    public const int QUNS_BUSY = 2;
    public const int QUNS_RUNNING_D3D_FULL_SCREEN = 3;
    public const int QUNS_PRESENTATION_MODE = 4;

    /// <summary>
    /// Takes a 4-byte int, 1 for a dark title bar and 0 for light, as ThemeService passes it.
    /// </summary>
    public const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;

    // Notification-area icon.
    public const uint NIM_ADD = 0, NIM_MODIFY = 1, NIM_DELETE = 2;
    /// <summary>
    /// Marks which NOTIFYICONDATA fields the shell should read; fields without a flag are ignored.
    /// </summary>
    public const uint NIF_MESSAGE = 0x1, NIF_ICON = 0x2, NIF_TIP = 0x4;
    /// <summary>
    /// A resource ordinal passed as a pointer; with a null instance, LoadIcon returns the stock
    /// application icon.
    /// </summary>
    public static readonly IntPtr IDI_APPLICATION = new(32512);

    // Popup menu.
    public const uint MF_STRING = 0x0, MF_CHECKED = 0x8, MF_SEPARATOR = 0x800;
    /// <summary>
    /// RETURNCMD makes TrackPopupMenuEx return the chosen item id instead of posting WM_COMMAND,
    /// and LAYOUTRTL mirrors the menu for right-to-left languages.
    /// </summary>
    public const uint TPM_RIGHTBUTTON = 0x2, TPM_RETURNCMD = 0x100, TPM_LAYOUTRTL = 0x8000;

    // Colour dialog.
    public const int CC_RGBINIT = 0x1, CC_FULLOPEN = 0x2;

    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X, Y;
    }

    /// <summary>
    /// Unicode, so each ByValTStr is an inline UTF-16 buffer of SizeConst characters; the tooltip
    /// holds 128 including its terminator.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct NOTIFYICONDATA
    {
        public int cbSize;
        public IntPtr hWnd;
        public uint uID;
        public uint uFlags;
        public uint uCallbackMessage;
        public IntPtr hIcon;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string szTip;
        public uint dwState;
        public uint dwStateMask;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string szInfo;
        /// <summary>
        /// One Win32 union: a balloon timeout or the NOTIFYICON version, depending on the call.
        /// </summary>
        public uint uTimeoutOrVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string szInfoTitle;
        public uint dwInfoFlags;
        public Guid guidItem;
        public IntPtr hBalloonIcon;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct CHOOSECOLOR
    {
        public int lStructSize;
        public IntPtr hwndOwner;
        public IntPtr hInstance;
        /// <summary>
        /// A COLORREF (0x00BBGGRR), read as the initial colour and written back with the user's
        /// choice.
        /// </summary>
        public int rgbResult;
        /// <summary>
        /// Points to sixteen COLORREFs that the dialog reads and writes, so the array must not move
        /// during the call.
        /// </summary>
        public IntPtr lpCustColors;
        public int Flags;
        public IntPtr lCustData;
        public IntPtr lpfnHook;
        public IntPtr lpTemplateName;
    }

    [DllImport("user32.dll")]
    public static extern bool AllowSetForegroundWindow(int dwProcessId);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern uint RegisterWindowMessage(string lpString);

    /// <summary>
    /// Explicit W entry points, since no CharSet picks one; extended styles fit in the 32-bit int
    /// these return.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "GetWindowLongW")]
    public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll", EntryPoint = "SetWindowLongW")]
    public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

    [DllImport("user32.dll")]
    public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

    [DllImport("user32.dll")]
    public static extern IntPtr MonitorFromRect(ref RECT lprc, uint dwFlags);

    [DllImport("user32.dll")]
    public static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern IntPtr FindWindow(string lpClassName, string? lpWindowName);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern IntPtr FindWindowEx(IntPtr hWndParent, IntPtr hWndChildAfter, string lpszClass, string? lpszWindow);

    /// <summary>
    /// Returns an HRESULT; pquns is only meaningful when that is 0.
    /// </summary>
    [DllImport("shell32.dll")]
    public static extern int SHQueryUserNotificationState(out int pquns);

    [DllImport("user32.dll")]
    public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

    [DllImport("user32.dll")]
    public static extern bool SetForegroundWindow(IntPtr hWnd);

    [DllImport("user32.dll")]
    public static extern IntPtr GetActiveWindow();

    [DllImport("user32.dll")]
    public static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll")]
    public static extern bool GetCursorPos(out POINT lpPoint);

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    public static extern bool Shell_NotifyIcon(uint dwMessage, ref NOTIFYICONDATA lpData);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern IntPtr LoadIcon(IntPtr hInstance, IntPtr lpIconName);

    [DllImport("user32.dll")]
    public static extern IntPtr CreatePopupMenu();

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern bool AppendMenu(IntPtr hMenu, uint uFlags, UIntPtr uIDNewItem, string? lpNewItem);

    /// <summary>
    /// With TPM_RETURNCMD it returns the chosen item id, or 0 when the menu is dismissed.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern int TrackPopupMenuEx(IntPtr hMenu, uint uFlags, int x, int y, IntPtr hwnd, IntPtr lptpm);

    [DllImport("user32.dll")]
    public static extern bool DestroyMenu(IntPtr hMenu);

    /// <summary>
    /// Returns an HRESULT; cbAttribute is the byte size of pvAttribute.
    /// </summary>
    [DllImport("dwmapi.dll")]
    public static extern int DwmSetWindowAttribute(IntPtr hwnd, int dwAttribute, ref int pvAttribute, int cbAttribute);

    /// <summary>
    /// Passing -1 for both sizes pages out as much of the process as Windows can.
    /// </summary>
    [DllImport("kernel32.dll")]
    public static extern bool SetProcessWorkingSetSize(IntPtr hProcess, IntPtr dwMinimumWorkingSetSize, IntPtr dwMaximumWorkingSetSize);

    /// <summary>
    /// False when the user cancels, and also on error; rgbResult only holds a choice when it
    /// returns true.
    /// </summary>
    [DllImport("comdlg32.dll", CharSet = CharSet.Unicode, EntryPoint = "ChooseColorW")]
    public static extern bool ChooseColor(ref CHOOSECOLOR lpcc);
}

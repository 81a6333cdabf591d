/*
 * Shows the app version in an about window with a themed title bar. The window raises itself above
 * other windows when it loads. Two buttons open fixed web pages through the shell, and a failure
 * to open one is logged rather than shown to the user.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using NetSpeedMonitor.App.Services;
using NetSpeedMonitor.Core.Diagnostics;
using NetSpeedMonitor.Core.Localization;

namespace NetSpeedMonitor.App.Views;

public partial class AboutWindow : Window
{
    public const string WebsiteUrl = "https://author.example";
    public const string FacebookUrl = "https://www.facebook.com/example.author";

    public AboutWindow()
    {
        InitializeComponent();

        // ToString(3) gives major.minor.build; "1.0.0" is used when the assembly carries no
        // version.
        var version = typeof(AboutWindow).Assembly.GetName().Version?.ToString(3) ?? "1.0.0";
        VersionText.Text = Loc.Instance.Format("about.version", version);

        // SourceInitialized fires once the native window handle exists, which the title-bar call
        // needs.
        SourceInitialized += (_, _) => ThemeService.AttachTitleBar(this);

        // Toggling Topmost pulls a window that was opened from the tray icon or a hotkey above an
        // unrelated foreground application.
        Loaded += (_, _) =>
        {
            Topmost = true;
            Topmost = false;
            Activate();
        };
    }

    private static void Open(string url)
    {
        try
        {
            // UseShellExecute must be true for a URL to open in the default browser; without it,
            // .NET tries to start the URL as an executable.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            // A failure is only logged, and the window stays open.
            Logger.Error("Could not open " + url, ex);
        }
    }

    private void OnWebsite(object sender, RoutedEventArgs e) => Open(WebsiteUrl);
    private void OnFacebook(object sender, RoutedEventArgs e) => Open(FacebookUrl);
    private void OnClose(object sender, RoutedEventArgs e) => Close();
}

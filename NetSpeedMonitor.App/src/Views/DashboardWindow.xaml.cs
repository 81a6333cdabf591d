/*
 * Hosts the dashboard and owns its view model, which forwards every sample to the graph. The view
 * model is attached while the window is visible and detached while it is hidden. Minimizing hides
 * the window when minimize-to-tray is on. Closing only hides it unless the app is exiting.
 */
using System.ComponentModel;
using System.Windows;
using NetSpeedMonitor.App.Services;
using NetSpeedMonitor.App.ViewModels;

namespace NetSpeedMonitor.App.Views;

public partial class DashboardWindow : Window
{
    private readonly AppController _app;
    private readonly DashboardViewModel _vm;

    public DashboardWindow(AppController app)
    {
        _app = app;
        InitializeComponent();

        _vm = new DashboardViewModel(app);
        DataContext = _vm;
        // The graph is subscribed for the window's whole lifetime, so it keeps collecting samples
        // while the window is hidden.
        _vm.Sample += Graph.AddSample;

        SourceInitialized += (_, _) => ThemeService.AttachTitleBar(this);

        IsVisibleChanged += (_, _) =>
        {
            if (IsVisible) _vm.Attach();
            else _vm.Detach();
        };

        StateChanged += (_, _) =>
        {
            if (WindowState == WindowState.Minimized && _app.Settings.MinimizeToTray)
            {
                Hide();
                // Resetting the state to Normal means the next Show opens the window restored
                // instead of minimized.
                WindowState = WindowState.Normal;
            }
        };
    }

    public void RefreshUsage() => _vm.RefreshUsage();

    protected override void OnClosing(CancelEventArgs e)
    {
        // Closing the dashboard only hides it - the app keeps running in the tray.
        if (!_app.IsExiting)
        {
            e.Cancel = true;
            Hide();
            return;
        }
        // Detaching before the real close stops further updates to the view model.
        _vm.Detach();
        base.OnClosing(e);
    }
}

using System.Windows;
using NetSpeedMonitor.App.Services;
using NetSpeedMonitor.App.ViewModels;

namespace NetSpeedMonitor.App.Views;

public partial class SettingsWindow : Window
{
    public SettingsWindow(AppController app)
    {
        InitializeComponent();

        var vm = new SettingsViewModel(app);
        // Closing is driven by the view model, for example after saving or cancelling.
        vm.CloseRequested += Close;

        SourceInitialized += (_, _) => ThemeService.AttachTitleBar(this);

        DataContext = vm;
    }
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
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

    // Enter runs OK while a text box may still have the focus, and its binding only updates on lost
    // focus; Click comes before the command, so the typed value reaches the settings first. A value
    // the binding refuses, such as an empty box, still leaves the previous one.
    private void OnOk(object sender, RoutedEventArgs e) =>
        (Keyboard.FocusedElement as TextBox)?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
}

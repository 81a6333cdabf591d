using System.Windows.Input;

namespace NetSpeedMonitor.App.ViewModels;

/// <summary>A button command that is always enabled and runs one action.</summary>
public sealed class RelayCommand(Action<object?> execute) : ICommand
{
    public event EventHandler? CanExecuteChanged { add { } remove { } }

    public bool CanExecute(object? parameter) => true;

    public void Execute(object? parameter) => execute(parameter);
}

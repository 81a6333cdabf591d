/*
 * Describes one menu item, shared by the tray and widget menus.
 */
namespace NetSpeedMonitor.App.Services;

public sealed record MenuEntry(
    Func<string> Text,
    Action Action,
    Func<bool>? IsChecked = null,
    bool SeparatorBefore = false);

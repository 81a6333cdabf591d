using System.ComponentModel;
using System.Globalization;

namespace NetSpeedMonitor.Core.Localization;

// Bindings go through this instance so they receive change notification.
// The indexer binds `{Binding [key], Source=...}` and notifies all
// keys on language switch.
public sealed class Loc : INotifyPropertyChanged
{
    /// <summary>
    /// Single shared instance so every binding sees the same language switch.
    /// </summary>
    public static Loc Instance { get; } = new();

    private static readonly string[] Codes = ["en", "ar", "fr"];
    /// <summary>
    /// Index into Codes and into the string tables used by Strings.Get; must stay in the same order
    /// as Codes.
    /// </summary>
    private int _lang; // 0 en, 1 ar, 2 fr

    public event PropertyChangedEventHandler? PropertyChanged;

    public string this[string key] => Strings.Get(key, _lang);

    public string Language => Codes[_lang];

    /// <summary>
    /// Index 1 is Arabic, the only right-to-left language.
    /// </summary>
    public bool IsRtl => _lang == 1;

    /// <summary>
    /// Uses the current culture, so numbers follow the system's conventions, not the chosen display
    /// language.
    /// </summary>
    public string Format(string key, params object?[] args) =>
        string.Format(CultureInfo.CurrentCulture, this[key], args);

    public void SetLanguage(string setting)
    {
        // Any other value, including an empty setting, follows the system UI language.
        int next = setting switch
        {
            "en" => 0,
            "ar" => 1,
            "fr" => 2,
            _ => FromSystem()
        };
        // An unchanged language is skipped only once something is subscribed; before that the
        // index is still set, so an early call isn't lost.
        if (next == _lang && PropertyChanged != null) return;
        _lang = next;
        // "Item[]" tells bindings that every indexer value changed, refreshing all localized
        // strings at once.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsRtl)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Language)));
    }

    private static int FromSystem() => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName switch
    {
        "ar" => 1,
        "fr" => 2,
        _ => 0
    };
}

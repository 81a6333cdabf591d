/*
 * Backs the settings window. Every control edits a private clone of the controller's settings.
 * Apply passes a further clone to AppController.ApplySettings, then reloads the normalised result
 * and raises a change for every property, so a new language relabels all choice lists. Colour
 * edits go through GetColor and SetColor, keyed by "download", "upload" or anything else for the
 * background. The colour dialog uses a pinned static array, so its custom colours survive from one
 * window to the next.
 */
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Media;
using NetSpeedMonitor.App.Services;
using NetSpeedMonitor.Core.Localization;
using NetSpeedMonitor.Core.Monitoring;
using NetSpeedMonitor.Core.Settings;

namespace NetSpeedMonitor.App.ViewModels;

/// <summary>One entry of a choice list: the stored value and the Loc key of its label.</summary>
public sealed class Choice(string value, string key) : ViewModelBase
{
    /// <summary>
    /// The string stored in the settings; the label is looked up again on every read of Text.
    /// </summary>
    public string Value { get; } = value;
    public string Text => Loc.Instance[key];

    /// <summary>
    /// Re-reads the label after a language change, since Text itself never changes reference.
    /// </summary>
    public void Relabel() => Raise(nameof(Text));
}

/// <summary>
/// The settings window edits a copy of the live settings; nothing reaches the program until OK or
/// Apply hands a clone of it to the controller.
/// </summary>
public sealed class SettingsViewModel : ViewModelBase
{
    /// <summary>
    /// A fresh instance read only for the default colours.
    /// </summary>
    private static readonly AppSettings Defaults = new();
    // The colour dialog's sixteen custom colours, kept for the session.
    private static readonly int[] CustomColors = new int[16];

    private readonly AppController _app;

    /// <summary>
    /// Adapters and fonts are read once here, so the lists do not refresh while the window stays
    /// open.
    /// </summary>
    public SettingsViewModel(AppController app)
    {
        _app = app;
        Settings = app.Settings.Clone();
        Adapters = app.Monitor.GetAdapters();

        // OK applies first, then asks the view to close; Cancel only asks to close, so unapplied
        // edits in the clone are dropped.
        OkCommand = new RelayCommand(_ => { Apply(); CloseRequested?.Invoke(); });
        ApplyCommand = new RelayCommand(_ => Apply());
        CancelCommand = new RelayCommand(_ => CloseRequested?.Invoke());
        // The parameter must be a string; any value other than "download" or "upload" edits the
        // background colour.
        ChooseColorCommand = new RelayCommand(p => ChooseColor((string)p!));
        // Resets one slot to its default, e.g. "upload" copies Defaults.UploadColor into
        // Settings.UploadColor and refreshes UploadSwatch.
        DefaultColorCommand = new RelayCommand(p => SetColor((string)p!, GetColor((string)p!, Defaults)));
    }

    public event Action? CloseRequested;

    /// <summary>The copy being edited; every control binds to one of its properties.</summary>
    public AppSettings Settings { get; private set; }

    public IReadOnlyList<Choice> Languages { get; } =
        [new("system", "lang.system"), new("en", "lang.en"), new("ar", "lang.ar"), new("fr", "lang.fr")];
    public IReadOnlyList<Choice> Themes { get; } =
        [new("system", "theme.system"), new("dark", "theme.dark"), new("light", "theme.light")];
    public IReadOnlyList<Choice> Layouts { get; } = [new("horizontal", "layout.h"), new("vertical", "layout.v")];
    public IReadOnlyList<Choice> Units { get; } = [new("bytes", "unit.bytes"), new("bits", "unit.bits")];
    /// <summary>
    /// Offered as-is; any value outside these lists comes only from the settings themselves.
    /// </summary>
    public IReadOnlyList<int> RefreshIntervals { get; } = [500, 1000, 2000];
    /// <summary>
    /// Zero to three decimals, the range SpeedFormatter keeps.
    /// </summary>
    public IReadOnlyList<int> Precisions { get; } = [0, 1, 2, 3];
    public IReadOnlyList<AdapterInfo> Adapters { get; }
    public IReadOnlyList<string> Fonts { get; } =
        System.Windows.Media.Fonts.SystemFontFamilies.Select(f => f.Source).Order().ToList();

    /// <summary>
    /// A transparent fallback shows no colour for an empty or unparsable value; each read builds a
    /// new frozen brush.
    /// </summary>
    public Brush DownloadSwatch => ColorUtil.Brush(ColorUtil.Parse(Settings.DownloadColor, Colors.Transparent));
    public Brush UploadSwatch => ColorUtil.Brush(ColorUtil.Parse(Settings.UploadColor, Colors.Transparent));
    public Brush BackgroundSwatch => ColorUtil.Brush(ColorUtil.Parse(Settings.BackgroundColor, Colors.Transparent));
    /// <summary>
    /// An empty background colour shows the localised "default" label instead of a blank.
    /// </summary>
    public string BackgroundText => Settings.BackgroundColor == "" ? Loc.Instance["set.bgDefault"] : Settings.BackgroundColor;

    public ICommand OkCommand { get; }
    public ICommand ApplyCommand { get; }
    public ICommand CancelCommand { get; }
    /// <summary>Parameter: "download", "upload" or "background".</summary>
    public ICommand ChooseColorCommand { get; }
    public ICommand DefaultColorCommand { get; }

    private void Apply()
    {
        // A clone, so edits after Apply don't reach the live settings unapplied.
        _app.ApplySettings(Settings.Clone());
        // Editing goes on from the applied values, as Normalize corrected them.
        Settings = _app.Settings.Clone();
        // Relabel and Raise("") must come after reloading Settings, so bindings pick up the new
        // object and any new language.
        foreach (var choice in Languages.Concat(Themes).Concat(Layouts).Concat(Units)) choice.Relabel();
        Raise("");
    }

    /// <summary>
    /// Any value other than "download" or "upload" reads the background.
    /// </summary>
    private static string GetColor(string which, AppSettings s) => which switch
    {
        "download" => s.DownloadColor,
        "upload" => s.UploadColor,
        _ => s.BackgroundColor,
    };

    private void SetColor(string which, string value)
    {
        switch (which)
        {
            case "download": Settings.DownloadColor = value; Raise(nameof(DownloadSwatch)); break;
            case "upload": Settings.UploadColor = value; Raise(nameof(UploadSwatch)); break;
            // The background has a text label as well as a swatch, so both are refreshed.
            default: Settings.BackgroundColor = value; Raise(nameof(BackgroundSwatch)); Raise(nameof(BackgroundText)); break;
        }
    }

    private void ChooseColor(string which)
    {
        // The dialog opens on the current colour, or on white when that is empty or unparsable.
        var current = ColorUtil.Parse(GetColor(which, Settings), Colors.White);
        // Pinned so the dialog can write to a fixed address; freed in finally, even if the call
        // throws.
        var custom = GCHandle.Alloc(CustomColors, GCHandleType.Pinned);
        try
        {
            // For #3498DB, R 0x34, G 0x98 and B 0xDB pack into the COLORREF 0xDB9834.
            var cc = new Native.CHOOSECOLOR
            {
                lStructSize = Marshal.SizeOf<Native.CHOOSECOLOR>(),
                hwndOwner = Native.GetActiveWindow(),
                // COLORREF is 0x00BBGGRR.
                rgbResult = current.R | current.G << 8 | current.B << 16,
                lpCustColors = custom.AddrOfPinnedObject(),
                Flags = Native.CC_RGBINIT | Native.CC_FULLOPEN,
            };
            // A cancelled dialog leaves the setting untouched.
            if (!Native.ChooseColor(ref cc)) return;
            var c = cc.rgbResult;
            // Unpacks the COLORREF back to #RRGGBB, e.g. 0xDB9834 gives "#3498DB"; any alpha in
            // the old value is lost.
            SetColor(which, $"#{c & 0xFF:X2}{(c >> 8) & 0xFF:X2}{(c >> 16) & 0xFF:X2}");
        }
        finally
        {
            custom.Free();
        }
    }
}

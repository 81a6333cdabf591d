/*
 * Holds one adapter's display state, keyed by an Id fixed at construction. Update copies name,
 * description, a VPN or virtual label, up or down status and formatted speeds from a stat. A user
 * who sets IsSelected to true triggers the callback given at construction. SetChosen changes the
 * same flag from code without invoking that callback.
 */
using NetSpeedMonitor.Core.Localization;
using NetSpeedMonitor.Core.Monitoring;

namespace NetSpeedMonitor.App.ViewModels;

/// <summary>
/// One row of the "monitored adapters" list, refreshed in place through <see cref="Update"/>.
/// </summary>
public sealed class AdapterRowViewModel : ViewModelBase
{
    private readonly Action<string> _onSelect;
    private bool _selected;
    private bool _isUp;
    private string _speed = "";
    private string _status = "";

    /// <summary>
    /// Only the Id is taken from info here; every other field stays empty until the first Update
    /// call.
    /// </summary>
    public AdapterRowViewModel(AdapterInfo info, Action<string> onSelect)
    {
        Id = info.Id;
        _onSelect = onSelect;
    }

    public string Id { get; }
    public string Name { get; private set; } = "";
    public string Description { get; private set; } = "";
    public string Tags { get; private set; } = "";

    public string Speed { get => _speed; private set => Set(ref _speed, value); }
    public string Status { get => _status; private set => Set(ref _status, value); }
    public bool IsUp { get => _isUp; private set => Set(ref _isUp, value); }

    /// <summary>Setting it to true reports the row via the selection callback.</summary>
    public bool IsSelected
    {
        get => _selected;
        set
        {
            // The callback runs only when Set returns true and the new value is true; clearing the
            // flag never reports anything.
            if (!Set(ref _selected, value)) return;
            if (value) _onSelect(Id);
        }
    }

    /// <summary>Updates the selection flag without re-triggering the selection callback.</summary>
    public void SetChosen(bool chosen)
    {
        if (_selected == chosen) return;
        _selected = chosen;
        Raise(nameof(IsSelected));
    }

    public void Update(AdapterStat st, bool bits, int precision)
    {
        var info = st.Info;
        Name = info.Name;
        Description = info.Description;

        var labels = new List<string>();
        // A VPN adapter gets only the VPN label even if it is also virtual, so Tags holds at most
        // one label and is empty for a plain adapter.
        if (info.IsVpn) labels.Add(Loc.Instance["adapters.vpn"]);
        else if (info.IsVirtual) labels.Add(Loc.Instance["adapters.virtual"]);
        Tags = string.Join(", ", labels);

        // These three properties have plain private setters that raise nothing themselves, so
        // change notifications are sent here on every update.
        Raise(nameof(Name));
        Raise(nameof(Description));
        Raise(nameof(Tags));

        IsUp = info.IsUp;
        Status = Loc.Instance[info.IsUp ? "adapters.up" : "adapters.down"];
        // A down adapter shows an empty speed instead of zero rates. For an up adapter both rates
        // use the same unit and precision, in the form "↓ x   ↑ y".
        Speed = info.IsUp
            ? "↓ " + Core.Formatting.SpeedFormatter.FormatSpeed(st.DownBytesPerSec, bits, precision)
                  + "   ↑ " + Core.Formatting.SpeedFormatter.FormatSpeed(st.UpBytesPerSec, bits, precision)
            : "";
    }
}

using System.Net.NetworkInformation;

namespace NetSpeedMonitor.Core.Monitoring;

/// <summary>A network interface as the monitor sees it.</summary>
public sealed class AdapterInfo
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public required string Description { get; init; }
    public required NetworkInterfaceType Type { get; init; }
    public required bool IsUp { get; init; }
    public required bool HasGateway { get; init; }
    public required bool IsVirtual { get; init; }
    public required bool IsVpn { get; init; }

    /// <summary>The live interface object.</summary>
    internal NetworkInterface Nic { get; init; } = null!;

    /// <summary>Name shown when choosing an adapter by hand.</summary>
    public string DisplayName
    {
        // Showing both name and description disambiguates adapters with generic names.
        get => Name == Description || string.IsNullOrEmpty(Description)
            ? Name
            : $"{Name} ({Description})";
    }
}

/*
 * Classifies a network adapter as VPN or virtual by lowercasing its name and description and
 * searching the joined text for marker substrings, with interface-type checks as a fallback. The
 * two checks are independent, so one adapter can be both.
 */
using System.Net.NetworkInformation;

namespace NetSpeedMonitor.Core.Monitoring;

/// <summary>Recognises VPN and virtual adapters. Pure functions over
/// names/descriptions, which makes them trivially testable.</summary>
public static class AdapterClassifier
{
    private static readonly string[] VirtualMarkers =
    {
        "virtual", "vmware", "virtualbox", "hyper-v", "vethernet", "loopback",
        "bluetooth", "pseudo", "isatap", "teredo", "6to4", "npcap", "miniport",
        "wi-fi direct", "docker", "wsl"
    };

    private static readonly string[] VpnMarkers =
    {
        "vpn", "tap-windows", "tap-", "wireguard", "wintun", "openvpn",
        "nordlynx", "tailscale", "zerotier", "fortinet", "cisco anyconnect",
        "pulse secure", "globalprotect", "proton", "mullvad", "expressvpn"
    };

    public static bool IsVpn(string name, string description, NetworkInterfaceType type)
    {
        // Joining with a space lets a marker match in either field, e.g. "Ethernet 2" plus
        // "WireGuard Tunnel" becomes "ethernet 2 wireguard tunnel", which contains "wireguard".
        var text = (name + " " + description).ToLowerInvariant();
        if (VpnMarkers.Any(text.Contains))
        {
            return true;
        }
        // Point-to-point links are treated as VPN connections.
        return type is NetworkInterfaceType.Ppp;
    }

    public static bool IsVirtual(string name, string description, NetworkInterfaceType type)
    {
        // Loopback or Tunnel types count as virtual whatever the names say, so the text search
        // runs only for other types.
        if (type is NetworkInterfaceType.Loopback or NetworkInterfaceType.Tunnel)
        {
            return true;
        }
        var text = (name + " " + description).ToLowerInvariant();
        return VirtualMarkers.Any(text.Contains);
    }
}

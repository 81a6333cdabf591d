using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace NetSpeedMonitor.Core.Monitoring;

// Deliberately pure (no OS state reads) so adapter-selection semantics are
// testable headlessly; it works only on the flags already stored in AdapterInfo.
public static class AdapterSelector
{
    /// <summary>
    /// Returns a new list and never null; an empty list means no adapter qualifies, which callers
    /// report as disconnected.
    /// </summary>
    public static List<AdapterInfo> Select(IReadOnlyList<AdapterInfo> adapters,
                                           bool auto, string adapterId)
    {
        // A manual id that no longer exists falls through to automatic selection instead of
        // showing nothing.
        if (!auto && !string.IsNullOrEmpty(adapterId))
        {
            var manual = adapters.FirstOrDefault(a => a.Id == adapterId);
            if (manual is not null) return [manual];
        }
        // Loopback never contributes internet speed; interfaces without a
        // gateway are link-local/host-only carriers (a Hyper-V vSwitch with no
        // VM traffic, a Tailscale/ZeroTier overlay) — including them double
        // counts whatever physical adapter shares the path.
        var candidates = adapters
            .Where(a => a.IsUp && a.HasGateway && a.Type != NetworkInterfaceType.Loopback)
            .ToList();
        // Physical NICs win over VPN *and* virtual adapters, so an always-on
        // tunnel cannot hide the real LAN/Wi‑Fi adapter. Shared tunnel bytes
        // (VPN traffic rides the physical NIC too) are expected.
        var physical = candidates.Where(a => !a.IsVirtual && !a.IsVpn).ToList();
        // If only VPN or virtual adapters carry a gateway, they are used rather than reporting
        // zero.
        return physical.Count > 0 ? physical : candidates;
    }
}

/*
 * Checks how AdapterClassifier flags VPN and virtual adapters and how AdapterSelector picks the
 * adapters to measure. Nic builds each AdapterInfo with flags computed by the real classifier, so
 * the selector tests depend on classification too. Automatic mode prefers physical adapters that
 * are up, have a gateway and are not loopback, falling back to VPN or virtual ones. Manual mode
 * uses the given id, or falls back when no adapter has it.
 */
using System.Net.NetworkInformation;
using NetSpeedMonitor.Core.Monitoring;
using Xunit;

namespace NetSpeedMonitor.Core.Tests;

public class AdapterTests
{
    /// <summary>
    /// Defaults describe a qualifying physical adapter: Ethernet, up and with a gateway; each test
    /// overrides one field.
    /// </summary>
    private static AdapterInfo Nic(string id, string name, string description = "",
        NetworkInterfaceType type = NetworkInterfaceType.Ethernet, bool up = true, bool gateway = true) => new()
    {
        Id = id, Name = name, Description = description, Type = type, IsUp = up, HasGateway = gateway,
        IsVirtual = AdapterClassifier.IsVirtual(name, description, type),
        IsVpn = AdapterClassifier.IsVpn(name, description, type),
    };

    private static readonly AdapterInfo Lan = Nic("lan", "Ethernet", "Realtek PCIe GbE");
    private static readonly AdapterInfo Vpn = Nic("vpn", "Work", "WireGuard Tunnel");
    /// <summary>
    /// Classified from its name and description, since its type is plain Ethernet.
    /// </summary>
    private static readonly AdapterInfo HyperV = Nic("hv", "vEthernet (Default Switch)", "Hyper-V Virtual Ethernet Adapter");

    [Fact]
    public void Classifier_RecognisesVpnAndVirtualAdapters()
    {
        Assert.True(Vpn.IsVpn);
        Assert.True(HyperV.IsVirtual);
        Assert.False(Lan.IsVpn || Lan.IsVirtual);
        // The type alone decides these two: PPP counts as VPN and Tunnel as virtual, with empty
        // descriptions.
        Assert.True(AdapterClassifier.IsVpn("Dial-up", "", NetworkInterfaceType.Ppp));
        Assert.True(AdapterClassifier.IsVirtual("eth", "", NetworkInterfaceType.Tunnel));
    }

    [Fact]
    public void Automatic_PrefersPhysicalAdapters()
    {
        // With a physical adapter present, the VPN and virtual adapters are left out.
        var chosen = AdapterSelector.Select([Vpn, HyperV, Lan], auto: true, adapterId: "");
        Assert.Equal(["lan"], chosen.Select(a => a.Id));
    }

    [Fact]
    public void Automatic_FallsBackToVpnOrVirtual_WhenNoPhysicalAdapterQualifies()
    {
        var chosen = AdapterSelector.Select([Vpn, HyperV], auto: true, adapterId: "");
        // The fallback keeps every remaining candidate, in input order.
        Assert.Equal(["vpn", "hv"], chosen.Select(a => a.Id));
    }

    [Fact]
    public void Automatic_SkipsDownGatewayLessAndLoopbackAdapters()
    {
        var down = Nic("down", "Wi-Fi", up: false);
        var noGateway = Nic("nogw", "Ethernet 2", gateway: false);
        var loop = Nic("lo", "lo", type: NetworkInterfaceType.Loopback);
        // Each adapter fails one rule, so automatic mode chooses none rather than something
        // unusable.
        Assert.Empty(AdapterSelector.Select([down, noGateway, loop], auto: true, adapterId: ""));
    }

    [Fact]
    public void Manual_UsesTheChosenId_AndFallsBackWhenItVanished()
    {
        Assert.Equal(["vpn"], AdapterSelector.Select([Lan, Vpn], auto: false, adapterId: "vpn").Select(a => a.Id));
        // An id that no longer exists behaves like automatic mode and picks the physical adapter.
        Assert.Equal(["lan"], AdapterSelector.Select([Lan, Vpn], auto: false, adapterId: "gone").Select(a => a.Id));
    }
}

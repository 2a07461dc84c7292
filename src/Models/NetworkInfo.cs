namespace Galvaza.Shared.Environment.Models;

/// <summary>
/// Represents network information for a system.
/// </summary>
public sealed record NetworkInfo
{
    /// <summary>
    /// Gets the host name of the network.
    /// </summary>
    public required string HostName { get; init; }

    /// <summary>
    /// Gets the domain name of the network.
    /// </summary>
    public required string DomainName { get; init; }

    /// <summary>
    /// Gets a value indicating whether the network is available.
    /// </summary>
    public required bool IsNetworkAvailable { get; init; }

    /// <summary>
    /// Gets the node type of the network.
    /// </summary>
    public required string NodeType { get; init; }

    /// <summary>
    /// Gets a value indicating whether the network is a WINS proxy.
    /// </summary>
    public required bool IsWinsProxy { get; init; }

    /// <summary>
    /// Gets the DHCP scope name of the network.
    /// </summary>
    public required string DhcpScopeName { get; init; }

    /// <summary>
    /// Gets the network interfaces available on the system.
    /// </summary>
    public required IReadOnlyList<NetworkInterfaceInfo> Interfaces { get; init; }

    /// <summary>
    /// Gets the number of active network interfaces on the system.
    /// </summary>
    public int ActiveInterfaceCount => Interfaces.Count(i =>
        string.Equals(i.OperationalStatus, "Up", StringComparison.OrdinalIgnoreCase));
}

namespace Galvaza.Shared.Environment.Models;

/// <summary>
/// Network interface information</summary>
public sealed record NetworkInterfaceInfo {
    /// <summary>
    /// Interface ID
    /// </summary>
    public required string Id { get; init; }
    /// <summary>
    /// Interface name
    /// </summary>
    public required string Name { get; init; }
    /// <summary>
    /// Description
    /// </summary>
    public required string Description { get; init; }
    /// <summary>
    /// Operational status
    /// </summary>
    public required string OperationalStatus { get; init; }
    /// <summary>
    /// Network type
    /// </summary>
    public required string NetworkInterfaceType { get; init; }
    /// <summary>
    /// Speed in bits per second
    /// </summary>
    public required long Speed { get; init; }
    /// <summary>
    /// MAC address
    /// </summary>
    public required string PhysicalAddress { get; init; }
    /// <summary>
    /// Is receive only
    /// </summary>
    public required bool IsReceiveOnly { get; init; }
    /// <summary>
    /// Supports multicast
    /// </summary>
    public required bool SupportsMulticast { get; init; }
    /// <summary>
    /// Unicast addresses
    /// </summary>
    public required IReadOnlyList<string> UnicastAddresses { get; init; }
    /// <summary>
    /// Gateway addresses
    /// </summary>
    public required IReadOnlyList<string> GatewayAddresses { get; init; }
    /// <summary>
    /// DNS addresses
    /// </summary>
    public required IReadOnlyList<string> DnsAddresses { get; init; }
    /// <summary>
    /// DHCP server addresses
    /// </summary>
    public required IReadOnlyList<string> DhcpServerAddresses { get; init; }
}

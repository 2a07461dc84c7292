namespace Galvaza.Shared.Environment.Models;

/// <summary>
/// Represents information about GPUs in the system.
/// </summary>
public sealed record GpuInfo
{
    /// <summary>
    /// Gets the list of available GPU devices.
    /// </summary>
    public required IReadOnlyList<GpuDeviceInfo> Devices { get; init; }

    /// <summary>
    /// Gets the number of GPU devices.
    /// </summary>
    public int DeviceCount => Devices.Count;

    /// <summary>
    /// Gets a value indicating whether a GPU is present in the system.
    /// </summary>
    public bool HasGpu => Devices.Count > 0;
}

namespace Galvaza.Shared.Environment.Models;

/// <summary>
/// Represents information about a single graphics adapter (GPU device).
/// </summary>
public sealed record GpuDeviceInfo
{
    /// <summary>
    /// Gets the name of the GPU device.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Gets the driver version of the GPU device.
    /// </summary>
    public string DriverVersion { get; init; } = string.Empty;

    /// <summary>
    /// Gets the adapter RAM of the GPU device in bytes.
    /// </summary>
    public long? AdapterRamBytes { get; init; }

    /// <summary>
    /// Gets the video processor of the GPU device.
    /// </summary>
    public string VideoProcessor { get; init; } = string.Empty;

    /// <summary>
    /// Gets the PNP device ID of the GPU device.    
    /// </summary>
    public string PnpDeviceId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the status of the GPU device.
    /// </summary>
    public string Status { get; init; } = string.Empty;

    /// <summary>
    /// Gets the video mode description of the GPU device.
    /// </summary>
    public string VideoModeDescription { get; init; } = string.Empty;
}

namespace Galvaza.Shared.Environment.Models;

/// <summary>
/// Represents information about a disk drive and its storage capacity.
/// </summary>
public sealed record DriveStorageInfo
{
    /// <summary>
    /// Gets the name of the drive.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Gets the volume label of the drive.
    /// </summary>
    public required string VolumeLabel { get; init; }
    
    /// <summary>
    /// Gets the type of the drive.
    /// </summary>
    public required string DriveType { get; init; }

    /// <summary>
    /// Gets the format of the drive.
    /// </summary>
    public required string DriveFormat { get; init; }

    /// <summary>
    /// Gets a value indicating whether the drive is ready.
    /// </summary>
    public required bool IsReady { get; init; }

    /// <summary>
    /// Gets the total size of the drive in bytes.
    /// </summary>
    public required long TotalSizeBytes { get; init; }

    /// <summary>
    /// Gets the available free space on the drive in bytes (respects user quota).
    /// </summary>
    public required long AvailableFreeSpaceBytes { get; init; }

    /// <summary>
    /// Gets the total free space on the drive in bytes.
    /// </summary>
    public required long TotalFreeSpaceBytes { get; init; }

    /// <summary>
    /// Gets the used space on the drive in bytes.
    /// </summary>
    public required long UsedSizeBytes { get; init; }

    /// <summary>
    /// Gets the percentage of free space available on the drive.
    /// </summary>
    public required double FreeSpacePercentage { get; init; }
}

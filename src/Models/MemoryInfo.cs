namespace Galvaza.Shared.Environment.Models;

/// <summary>
/// Represents memory information for a system.
/// </summary>
public sealed record MemoryInfo
{
    /// <summary>
    /// Gets the total available memory in bytes.
    /// </summary>
    public required long TotalAvailableMemoryBytes { get; init; }

    /// <summary>
    /// Gets the memory load in bytes.
    /// </summary>
    public required long MemoryLoadBytes { get; init; }

    /// <summary>
    /// Gets the memory load percentage.
    /// </summary>
    public required double MemoryLoadPercentage { get; init; }
    
    /// <summary>
    /// Gets the process's working set in bytes.
    /// </summary>
    public required long ProcessWorkingSetBytes { get; init; }

    /// <summary>
    /// Gets the process's private memory in bytes.
    /// </summary>
    public required long ProcessPrivateMemoryBytes { get; init; }

    /// <summary>
    /// Gets the total memory allocated by the garbage collector in bytes.
    /// </summary>
    public required long GCTotalMemoryBytes { get; init; }

    /// <summary>
    /// Gets the total number of bytes allocated, as reported by the garbage collector.
    /// </summary>
    public required long GCTotalAllocatedBytes { get; init; }
}

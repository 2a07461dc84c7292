namespace Galvaza.Shared.Environment.Models;

/// <summary>
/// Process information for the current process</summary>
public sealed record ProcessInfo {
    /// <summary>
    /// Process ID
    /// </summary>
    public required int ProcessId { get; init; }
    /// <summary>
    /// Process name
    /// </summary>
    public required string ProcessName { get; init; }
    /// <summary>
    /// Process start time
    /// </summary>
    public required DateTimeOffset? StartTime { get; init; }
    /// <summary>
    /// Process uptime
    /// </summary>
    public required TimeSpan? Uptime { get; init; }
    /// <summary>
    /// Working set memory (bytes)
    /// </summary>
    public required long WorkingSet64 { get; init; }
    /// <summary>
    /// Private bytes memory
    /// </summary>
    public required long PrivateMemory64 { get; init; }
    /// <summary>
    /// Peak working set
    /// </summary>
    public required long PeakWorkingSet64 { get; init; }
    /// <summary>
    /// Thread count
    /// </summary>
    public required int ThreadCount { get; init; }
    /// <summary>
    /// Handle count
    /// </summary>
    public required int HandleCount { get; init; }
    /// <summary>
    /// Total processor time
    /// </summary>
    public required TimeSpan TotalProcessorTime { get; init; }
}

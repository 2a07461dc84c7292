/*
 * Immutable record holding one combined load snapshot: CPU and memory percentages, busy and
 * constrained flags, process thread and working-set figures, drive counts and a timestamp. Every
 * property is required, so each object initializer must set all ten.
 */
namespace Galvaza.Shared.Environment.Models;

public sealed record SystemLoadInfo
{
    public required double CpuUsagePercentage { get; init; }

    public required double ProcessCpuUsagePercentage { get; init; }

    public required double MemoryLoadPercentage { get; init; }

    public required bool IsCpuBusy { get; init; }

    public required bool IsMemoryConstrained { get; init; }

    public required int ProcessThreadCount { get; init; }

    public required long ProcessWorkingSetBytes { get; init; }

    public required int TotalDrivesCount { get; init; }

    public required int LowSpaceDrivesCount { get; init; }

    /// <summary>
    /// DateTimeOffset keeps the UTC offset alongside the recorded time.
    /// </summary>
    public required DateTimeOffset RecordedAt { get; init; }
}

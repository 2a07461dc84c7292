namespace Galvaza.Shared.Environment.Models;

/// <summary>
/// System information related to the current process</summary>
public sealed record SystemInfo {
    /// <summary>
    /// Machine name
    /// </summary>
    public required string MachineName { get; init; }
    /// <summary>
    /// Processor count
    /// </summary>
    public required int ProcessorCount { get; init; }
    /// <summary>
    /// System page size Memory management page size (4KB or 8KB on most platforms)
    /// </summary>
    public required int SystemPageSize { get; init; }
    /// <summary>
    /// OS description
    /// </summary>
    public required string OSDescription { get; init; }
    /// <summary>
    /// OS architecture
    /// </summary>
    public required string OSArchitecture { get; init; }
    /// <summary>
    /// Process architecture
    /// </summary>
    public required string ProcessArchitecture { get; init; }
    /// <summary>
    /// Framework description
    /// </summary>
    public required string FrameworkDescription { get; init; }
    /// <summary>
    /// OS version
    /// </summary>
    public required string OSVersion { get; init; }
    /// <summary>
    /// Is 64-bit operating system
    /// </summary>
    public required bool Is64BitOperatingSystem { get; init; }
    /// <summary>
    /// Is 64-bit process
    /// </summary>
    public required bool Is64BitProcess { get; init; }
    /// <summary>
    /// System directory
    /// </summary>
    public required string SystemDirectory { get; init; }
    /// <summary>
    /// Current working directory
    /// </summary>
    public required string CurrentDirectory { get; init; }
    /// <summary>
    /// User name
    /// </summary>
    public required string UserName { get; init; }
    /// <summary>
    /// User domain name
    /// </summary>
    public required string UserDomainName { get; init; }
    /// <summary>
    /// Is user interactive
    /// </summary>
    public required bool IsUserInteractive { get; init; }
    /// <summary>
    /// System uptime Time since last system boot
    /// </summary>
    public required TimeSpan SystemUptime { get; init; }
    /// <summary>
    /// Platform
    /// </summary>
    public required string Platform { get; init; }
}

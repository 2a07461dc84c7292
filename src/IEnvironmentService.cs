/*
 * Defines the contract for reading and expanding environment variables and for returning host
 * snapshots: system, process, memory, drive, network and GPU details, plus CPU usage and a
 * combined load record. The CPU usage and load queries also come in task-returning variants that
 * take a sample duration and a cancellation token.
 */
using System.Runtime.CompilerServices;
using Galvaza.Shared.Environment.Models;

namespace Galvaza.Shared.Environment;

public interface IEnvironmentService
{
    string GetVariable(string variableName, string defaultValue = "");

    /// <summary>
    /// The three caller-info parameters are filled in by the compiler at each call site when left
    /// out, so an implementation receives the calling member, source file and line without the
    /// caller passing them.
    /// </summary>
    string GetRequiredVariable(
        string variableName,
        [CallerMemberName] string memberName = "",
        [CallerFilePath] string filePath = "",
        [CallerLineNumber] int callerLineNumber = 0);

    bool HasVariable(string variableName);

    IReadOnlyDictionary<string, string> GetVariables();

    string ExpandVariables(string source);

    SystemInfo GetSystemInfo();

    ProcessInfo GetProcessInfo();

    MemoryInfo GetMemoryInfo();

    IReadOnlyList<DriveStorageInfo> GetDriveInfo();

    NetworkInfo GetNetworkInfo();

    IReadOnlyList<NetworkInterfaceInfo> GetNetworkInterfaces();

    GpuInfo GetGpuInfo();

    IReadOnlyList<GpuDeviceInfo> GetGpuDevices();

    double GetCpuUsage();

    /// <summary>
    /// The token defaults to none, so a caller passing only sampleDuration cannot cancel the call.
    /// </summary>
    Task<double> GetCpuUsageAsync(TimeSpan sampleDuration, CancellationToken cancellationToken = default);

    SystemLoadInfo GetSystemLoad();

    Task<SystemLoadInfo> GetSystemLoadAsync(TimeSpan sampleDuration, CancellationToken cancellationToken = default);
}

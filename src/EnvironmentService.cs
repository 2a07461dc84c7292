/*
 * Reads process environment variables and gathers snapshots of the operating system, process,
 * memory, drives, network adapters, GPUs and CPU load into model objects. Most probes wrap each
 * platform call in its own try/catch, so one unreadable property leaves a default (empty string,
 * zero, false or null) instead of failing the whole snapshot. GPU data comes from WMI with a
 * PowerShell fallback on Windows, from lspci on Linux and from system_profiler on macOS, by
 * parsing their JSON or text output. The synchronous CPU reading is a delta against the previous
 * sample, which is held in two fields, seeded by the constructor and guarded by a lock. The
 * asynchronous reading takes its own pair of samples around a delay. The load summaries combine
 * the CPU, memory, process and drive readings and apply fixed thresholds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Management;
using System.Text.Json;
using System.Runtime.CompilerServices;
using System.Threading;
using Galvaza.Shared.Environment.Models;

namespace Galvaza.Shared.Environment;

/// <summary>
/// Provides implementation of the <see cref="IEnvironmentService"/> interface
/// with thread-safe singleton access and high-performance environment variable operations.
/// </summary>
public class EnvironmentService : IEnvironmentService
{
    /// <summary>
    /// Stopwatch timestamp of the previous CPU sample. It pairs with _lastCpuTotalProcessorTime,
    /// and after construction both are read and replaced only inside the lock in GetCpuUsage.
    /// </summary>
    private long _lastCpuSampleTicks;
    /// <summary>
    /// Total processor time the process had used at the moment of the previous sample; the next
    /// synchronous reading subtracts it.
    /// </summary>
    private TimeSpan _lastCpuTotalProcessorTime;
    /// <summary>
    /// Keeps the read-compute-update sequence of the two baseline fields atomic, so concurrent
    /// callers cannot mix one caller's timestamp with another's processor time.
    /// </summary>
    private readonly object _cpuLock = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="EnvironmentService"/> class.
    /// </summary>
    public EnvironmentService()
    {
        // Seeds the CPU baseline so the first GetCpuUsage call measures from construction. Without
        // it, the first delta would start from a zero timestamp and zero processor time.
        InitializeCpuSampling();
    }

    /// <summary>
    /// Lazy with its default thread-safety mode builds at most one instance, even when Instance is
    /// first touched from several threads. A container registration of EnvironmentService
    /// constructs its own, separate object with its own CPU baseline.
    /// </summary>
    private static readonly Lazy<EnvironmentService> DefaultInstance = new(() =>
        new EnvironmentService()
    );

    /// <summary>
    /// Gets the thread-safe singleton instance of the <see cref="EnvironmentService"/>.
    /// </summary>
    public static EnvironmentService Instance => DefaultInstance.Value;

    /// <summary>
    /// Retrieves the current value of an environment variable.
    /// </summary>
    /// <param name="variableName">The name of the environment variable.</param>
    /// <param name="defaultValue">The optional default value returned if the variable is missing.</param>
    /// <returns>The string value assigned to the specified environment variable, or <paramref name="defaultValue"/> if unassigned.</returns>
    public string GetVariable(string variableName, string defaultValue = "")
    {
        // A missing variable yields defaultValue. A variable set to an empty string yields the
        // empty string, because ?? replaces only null.
        ArgumentNullException.ThrowIfNull(variableName);
        return System.Environment.GetEnvironmentVariable(variableName) ?? defaultValue;
    }

    /// <summary>
    /// Retrieves the current value of an environment variable, or throws an exception if unassigned.
    /// </summary>
    /// <param name="variableName">The name of the required environment variable.</param>
    /// <param name="memberName">The caller member name, auto-filled by the compiler.</param>
    /// <param name="filePath">The file path of the caller, auto-filled by the compiler.</param>
    /// <param name="callerLineNumber">The line number of the caller, auto-filled by the compiler.</param>
    /// <returns>The string value assigned to the specified environment variable.</returns>
    /// <exception cref="EnvironmentException">Thrown when the variable is not found.</exception>
    public string GetRequiredVariable(
        string variableName,
        [CallerMemberName] string memberName = "",
        [CallerFilePath] string filePath = "",
        [CallerLineNumber] int callerLineNumber = 0)
    {
        // The caller attributes are filled in at the call site, so a failure from a Run method
        // calling with "API_KEY" reads: The environment variable "API_KEY" is not found in "Run"
        // at "<caller file>":<line>. A variable that is set but empty counts as present and
        // returns empty.
        ArgumentNullException.ThrowIfNull(variableName);
        return System.Environment.GetEnvironmentVariable(variableName)
            ?? throw new EnvironmentException($"The environment variable \"{variableName}\" is not found in \"{memberName}\" at \"{filePath}\":{callerLineNumber}.");
    }

    /// <summary>
    /// Checks whether an environment variable exists.
    /// </summary>
    /// <param name="variableName">The name of the environment variable.</param>
    /// <returns><see langword="true"/> if the variable exists; otherwise, <see langword="false"/>.</returns>
    public bool HasVariable(string variableName)
    {
        ArgumentNullException.ThrowIfNull(variableName);
        // Presence is judged only by a non-null lookup, so a variable holding an empty string
        // still reports true.
        return System.Environment.GetEnvironmentVariable(variableName) is not null;
    }

    /// <summary>
    /// Gets all environment variables of the current process as a dictionary.
    /// </summary>
    /// <remarks>
    /// Defaulting to case-insensitive comparison to align with standard environment variable handling on Windows.
    /// </remarks>
    /// <returns>A read-only dictionary containing all active environment variables.</returns>
    public IReadOnlyDictionary<string, string> GetVariables()
    {
        // Keys compare case-insensitively on every platform. Where variable names are
        // case-sensitive, two names differing only in case collapse into one key, and whichever is
        // enumerated later wins.
        var dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // The non-generic IDictionary returned here yields DictionaryEntry items, so each key and
        // value arrives as object and must be type-tested.
        foreach (System.Collections.DictionaryEntry entry in System.Environment.GetEnvironmentVariables())
        {
            // Only entries whose key and value are both strings are copied; anything else is
            // skipped silently.
            if (entry.Key is string key && entry.Value is string value)
            {
                // Indexer assignment rather than Add means a case-only duplicate overwrites
                // instead of throwing.
                dictionary[key] = value;
            }
        }

        // The result is a fresh copy, so later changes to the process environment are not
        // reflected in it.
        return dictionary;
    }

    /// <summary>
    /// Expands any environment variables embedded in the supplied text string.
    /// </summary>
    /// <param name="source">The string containing formatted variable references (e.g. "%PATH%").</param>
    /// <returns>The resulting string with variables replaced by their values.</returns>
    public string ExpandVariables(string source)
    {
        ArgumentNullException.ThrowIfNull(source);
        // References use the %NAME% form; a reference to an undefined variable is left in the text
        // unchanged.
        return System.Environment.ExpandEnvironmentVariables(source);
    }

    /// <summary>
    /// Retrieves comprehensive technical details about the current operating system and underlying runtime.
    /// </summary>
    public SystemInfo GetSystemInfo()
    {
        // The first matching check wins, and any platform other than these three, for example
        // FreeBSD, is reported as "Other".
        var platform = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "Windows" :
                       RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? "Linux" :
                       RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "macOS" : "Other";

        // SystemUptime comes from TickCount64, the milliseconds since the system started;
        // 90,000,000 ms becomes a TimeSpan of 25 hours.
        return new SystemInfo
        {
            MachineName = System.Environment.MachineName,
            ProcessorCount = System.Environment.ProcessorCount,
            SystemPageSize = System.Environment.SystemPageSize,
            OSDescription = RuntimeInformation.OSDescription,
            OSArchitecture = RuntimeInformation.OSArchitecture.ToString(),
            ProcessArchitecture = RuntimeInformation.ProcessArchitecture.ToString(),
            FrameworkDescription = RuntimeInformation.FrameworkDescription,
            OSVersion = System.Environment.OSVersion.ToString(),
            Is64BitOperatingSystem = System.Environment.Is64BitOperatingSystem,
            Is64BitProcess = System.Environment.Is64BitProcess,
            SystemDirectory = System.Environment.SystemDirectory,
            CurrentDirectory = System.Environment.CurrentDirectory,
            UserName = System.Environment.UserName,
            UserDomainName = System.Environment.UserDomainName,
            IsUserInteractive = System.Environment.UserInteractive,
            SystemUptime = TimeSpan.FromMilliseconds(System.Environment.TickCount64),
            Platform = platform
        };
    }

    /// <summary>
    /// Retrieves detailed metrics for the current application process (PID, memory footprint, timing).
    /// </summary>
    public ProcessInfo GetProcessInfo()
    {
        // The Process handle is disposed when the method exits; the object initializer below reads
        // all its properties before that happens.
        using var process = Process.GetCurrentProcess();
        // Nullable, so callers can tell an unreadable start time from a real one.
        DateTimeOffset? startTime = null;
        TimeSpan? uptime = null;

        try
        {
            startTime = process.StartTime;
            // Uptime is set only when StartTime was read, so both stay null together when
            // StartTime throws.
            uptime = DateTimeOffset.Now - startTime.Value;
        }
        catch
        {
            // Ignore inaccessible StartTime on restricted runtime environments.
        }

        // Zero here means either no handles or an unreadable count; callers cannot tell these
        // apart.
        int handleCount = 0;
        try
        {
            handleCount = process.HandleCount;
        }
        catch
        {
            // HandleCount is not supported on all platforms.
        }

        // Falls back to zero when processor time cannot be read, matching the handle-count
        // pattern.
        TimeSpan totalProcessorTime = TimeSpan.Zero;
        try
        {
            totalProcessorTime = process.TotalProcessorTime;
        }
        catch
        {
            // In some containerized environments, process stats may be restricted.
        }

        // The remaining process properties, such as WorkingSet64 and Threads.Count, are read
        // outside any try block, so an exception from them reaches the caller.
        return new ProcessInfo
        {
            ProcessId = System.Environment.ProcessId,
            ProcessName = process.ProcessName,
            StartTime = startTime,
            Uptime = uptime,
            WorkingSet64 = process.WorkingSet64,
            PrivateMemory64 = process.PrivateMemorySize64,
            PeakWorkingSet64 = process.PeakWorkingSet64,
            ThreadCount = process.Threads.Count,
            HandleCount = handleCount,
            TotalProcessorTime = totalProcessorTime
        };
    }

    /// <summary>
    /// Retrieves current system memory statistics utilizing the .NET <see cref="GC.GetGCMemoryInfo"/> API along with process metrics.
    /// </summary>
    public MemoryInfo GetMemoryInfo()
    {
        // The GC reports these figures as of its most recent collection, so they can lag behind
        // the current state.
        var gcInfo = GC.GetGCMemoryInfo();
        var totalAvailable = gcInfo.TotalAvailableMemoryBytes;
        var loadBytes = gcInfo.MemoryLoadBytes;

        // Memory load as a percentage of the available total. For example, 6 GiB loaded of 8 GiB
        // available gives 75. The result is clamped to 0–100, and a zero total short-circuits to 0
        // instead of dividing.
        double loadPercent = totalAvailable > 0
            ? Math.Min(100, Math.Max(0, (double)loadBytes / totalAvailable * 100))
            : 0;

        // A separate Process read supplies the working-set and private-memory figures.
        using var process = Process.GetCurrentProcess();

        // Percentages are rounded to two decimals. GetTotalMemory(false) does not force a
        // collection, and GetTotalAllocatedBytes(false) returns the fast, non-precise count.
        return new MemoryInfo
        {
            TotalAvailableMemoryBytes = totalAvailable,
            MemoryLoadBytes = loadBytes,
            MemoryLoadPercentage = Math.Round(loadPercent, 2),
            ProcessWorkingSetBytes = process.WorkingSet64,
            ProcessPrivateMemoryBytes = process.PrivateMemorySize64,
            GCTotalMemoryBytes = GC.GetTotalMemory(false),
            GCTotalAllocatedBytes = GC.GetTotalAllocatedBytes(false)
        };
    }

    /// <summary>
    /// Retrieves physical and network drive storage statistics for system-level disk capacity planning.
    /// </summary>
    public IReadOnlyList<DriveStorageInfo> GetDriveInfo()
    {
        // When drive enumeration itself fails, this empty list is returned rather than an
        // exception.
        var drives = new List<DriveStorageInfo>();
        DriveInfo[] systemDrives;

        try
        {
            systemDrives = DriveInfo.GetDrives();
        }
        catch
        {
            return drives;
        }

        foreach (var drive in systemDrives)
        {
            // These defaults stay for drives that are not ready. If a property throws partway
            // through, values read before it remain; for example, the label and format are kept
            // while all sizes stay zero.
            bool isReady = false;
            string label = string.Empty;
            string format = string.Empty;
            long total = 0;
            long available = 0;
            long totalFree = 0;

            try
            {
                // IsReady is checked first because the size and format properties of a drive that
                // is not ready throw.
                isReady = drive.IsReady;
                if (isReady)
                {
                    label = drive.VolumeLabel;
                    format = drive.DriveFormat;
                    total = drive.TotalSize;
                    available = drive.AvailableFreeSpace;
                    totalFree = drive.TotalFreeSpace;
                }
            }
            catch
            {
                // Ignore errors for unavailable or locked removable drives.
            }

            // Used space is total minus space available to the current user, clamped at zero. For
            // example, 500 GB total with 40 GB available gives 460 GB used and 8.00 percent free.
            // A zero total gives 0 percent free rather than a division by zero.
            long used = Math.Max(0, total - available);
            double percentFree = total > 0
                ? Math.Min(100, Math.Max(0, (double)available / total * 100))
                : 0;

            // Every enumerated drive is added, including drives that are not ready, which appear
            // with zero sizes and empty label and format.
            drives.Add(new DriveStorageInfo
            {
                Name = drive.Name,
                VolumeLabel = label,
                DriveType = drive.DriveType.ToString(),
                DriveFormat = format,
                IsReady = isReady,
                TotalSizeBytes = total,
                AvailableFreeSpaceBytes = available,
                TotalFreeSpaceBytes = totalFree,
                UsedSizeBytes = used,
                FreeSpacePercentage = Math.Round(percentFree, 2)
            });
        }

        return drives;
    }

    /// <summary>
    /// Retrieves global network statistics and connectivity information for the device.
    /// </summary>
    public NetworkInfo GetNetworkInfo()
    {
        // These defaults are returned when the global IP properties cannot be read.
        string hostName = string.Empty;
        string domainName = string.Empty;
        string nodeType = string.Empty;
        bool isWinsProxy = false;
        string dhcpScopeName = string.Empty;

        // A single try covers all five properties, so a failure on a later one keeps the earlier
        // values and leaves the rest at their defaults.
        try
        {
            var properties = IPGlobalProperties.GetIPGlobalProperties();
            hostName = properties.HostName;
            domainName = properties.DomainName;
            nodeType = properties.NodeType.ToString();
            isWinsProxy = properties.IsWinsProxy;
            dhcpScopeName = properties.DhcpScopeName;
        }
        catch
        {
            // IPGlobalProperties can be restricted on some platforms.
        }

        bool isAvailable = false;
        try
        {
            // Availability is probed separately, so a failure here does not discard the host and
            // domain data above.
            isAvailable = NetworkInterface.GetIsNetworkAvailable();
        }
        catch
        {
            // Fallback if restricted.
        }

        // Adapter enumeration contains its own failures, so this call is outside any try block
        // here.
        var interfaces = GetNetworkInterfaces();

        return new NetworkInfo
        {
            HostName = hostName,
            DomainName = domainName,
            IsNetworkAvailable = isAvailable,
            NodeType = nodeType,
            IsWinsProxy = isWinsProxy,
            DhcpScopeName = dhcpScopeName,
            Interfaces = interfaces
        };
    }

    /// <summary>
    /// Retrieves detailed configuration and status of all local network interface adapters.
    /// </summary>
    public IReadOnlyList<NetworkInterfaceInfo> GetNetworkInterfaces()
    {
        // Returned empty when adapter enumeration fails.
        var list = new List<NetworkInterfaceInfo>();
        NetworkInterface[] interfaces;

        try
        {
            interfaces = NetworkInterface.GetAllNetworkInterfaces();
        }
        catch
        {
            return list;
        }

        foreach (var nic in interfaces)
        {
            // The outer try isolates each adapter: an exception from Id, Name, Description or the
            // status enums drops only that adapter from the list.
            try
            {
                var unicastAddrs = new List<string>();
                var gateways = new List<string>();
                var dnsServers = new List<string>();
                var dhcpServers = new List<string>();

                // The inner try keeps whatever was collected before a failure. For example, if the
                // DNS list throws, the unicast and gateway lists already filled are still reported
                // while the DNS and DHCP lists stay empty.
                try
                {
                    var properties = nic.GetIPProperties();

                    if (properties.UnicastAddresses is not null)
                    {
                        foreach (var unicast in properties.UnicastAddresses)
                        {
                            if (unicast.Address is not null)
                            {
                                unicastAddrs.Add(unicast.Address.ToString());
                            }
                        }
                    }

                    if (properties.GatewayAddresses is not null)
                    {
                        foreach (var gateway in properties.GatewayAddresses)
                        {
                            if (gateway.Address is not null)
                            {
                                gateways.Add(gateway.Address.ToString());
                            }
                        }
                    }

                    if (properties.DnsAddresses is not null)
                    {
                        foreach (var dns in properties.DnsAddresses)
                        {
                            if (dns is not null)
                            {
                                dnsServers.Add(dns.ToString());
                            }
                        }
                    }

                    // DhcpServerAddresses is not supported on macOS.
                    if (!OperatingSystem.IsMacOS() && properties.DhcpServerAddresses is not null)
                    {
                        // Skipped on macOS by the check above, so DhcpServerAddresses stays empty
                        // there.
                        foreach (var dhcp in properties.DhcpServerAddresses)
                        {
                            if (dhcp is not null)
                            {
                                dhcpServers.Add(dhcp.ToString());
                            }
                        }
                    }
                }
                catch
                {
                    // Restricted or unsupported on certain platforms.
                }

                // The hardware address is formatted as uppercase hex pairs joined by hyphens, so
                // bytes 00 1A 2B become "00-1A-2B". An adapter with no address bytes keeps an
                // empty string.
                string physicalAddr = string.Empty;
                try
                {
                    var macAddr = nic.GetPhysicalAddress()?.GetAddressBytes();
                    if (macAddr is not null && macAddr.Length > 0)
                    {
                        physicalAddr = string.Join("-", macAddr.Select(b => b.ToString("X2")));
                    }
                }
                catch
                {
                    // Ignore failures.
                }

                // Link speed as reported by the adapter, in bits per second; zero when it cannot
                // be read.
                long speed = 0;
                try
                {
                    speed = nic.Speed;
                }
                catch
                {
                    // Speed is restricted on some platforms.
                }

                bool isReceiveOnly = false;
                try
                {
                    isReceiveOnly = nic.IsReceiveOnly;
                }
                catch
                {
                    // Restricted on some platforms.
                }

                bool supportsMulticast = false;
                try
                {
                    supportsMulticast = nic.SupportsMulticast;
                }
                catch
                {
                    // Restricted on some platforms.
                }

                // The four address lists are passed as the live List instances built above.
                list.Add(new NetworkInterfaceInfo
                {
                    Id = nic.Id,
                    Name = nic.Name,
                    Description = nic.Description,
                    OperationalStatus = nic.OperationalStatus.ToString(),
                    NetworkInterfaceType = nic.NetworkInterfaceType.ToString(),
                    Speed = speed,
                    PhysicalAddress = physicalAddr,
                    IsReceiveOnly = isReceiveOnly,
                    SupportsMulticast = supportsMulticast,
                    UnicastAddresses = unicastAddrs,
                    GatewayAddresses = gateways,
                    DnsAddresses = dnsServers,
                    DhcpServerAddresses = dhcpServers
                });
            }
            catch
            {
                // Skip inaccessible adapters safely.
            }
        }

        return list;
    }

    /// <summary>
    /// Retrieves graphics card (GPU) hardware details cross-platform (Windows, Linux, macOS).
    /// </summary>
    public GpuInfo GetGpuInfo()
    {
        // Wraps the device list in a GpuInfo; an empty list means detection found nothing or
        // failed.
        return new GpuInfo
        {
            Devices = GetGpuDevices()
        };
    }

    /// <summary>
    /// Enumerates installed physical graphics display adapters across all host operating system platforms.
    /// </summary>
    public IReadOnlyList<GpuDeviceInfo> GetGpuDevices()
    {
        // Each platform helper appends into this shared list. On any other platform it is returned
        // empty.
        var list = new List<GpuDeviceInfo>();

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            GetWindowsGpuDevices(list);
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            GetLinuxGpuDevices(list);
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            GetMacGpuDevices(list);
        }

        return list;
    }

    /// <summary>
    /// Returns the calling environment's CPU exact process utilization percentage.
    /// </summary>
    /// <returns>The percentage of CPU usage (0-100).</returns>
    public double GetCpuUsage()
    {
        // The lock covers the whole reading, including the possible 20 ms sleep, so concurrent
        // callers queue behind each other.
        lock (_cpuLock)
        {
            // The timestamp is taken before processor time is read, matching the order used when
            // the baseline is seeded.
            long currentTicks = Stopwatch.GetTimestamp();
            TimeSpan currentTotalProcessorTime;

            try
            {
                using var process = Process.GetCurrentProcess();
                currentTotalProcessorTime = process.TotalProcessorTime;
            }
            catch
            {
                // An early return leaves the baseline untouched, so the next successful call
                // measures across the longer interval.
                return 0;
            }

            // Wall-clock seconds since the previous sample, whether that sample came from the
            // constructor or from an earlier call on any thread.
            double elapsedSec = Stopwatch.GetElapsedTime(_lastCpuSampleTicks, currentTicks).TotalSeconds;

            // An interval under 10 ms would make the ratio noisy. After the sleep, the interval is
            // at least 20 ms plus the time already elapsed.
            if (elapsedSec < 0.01)
            {
                // To avoid rapid fluctuations or division issues, if sampled too quickly,
                // we wait a brief 20ms window in this call and take a fresh sample.
                Thread.Sleep(20);
                currentTicks = Stopwatch.GetTimestamp();

                try
                {
                    using var process = Process.GetCurrentProcess();
                    currentTotalProcessorTime = process.TotalProcessorTime;
                }
                catch
                {
                    return 0;
                }

                elapsedSec = Stopwatch.GetElapsedTime(_lastCpuSampleTicks, currentTicks).TotalSeconds;
            }

            // Processor seconds used since the baseline are divided by wall seconds times core
            // count, so the figure is a share of the whole machine. For example, 0.5 s of CPU over
            // 1 s on 4 cores gives 0.5 / (1 × 4) × 100 = 12.5.
            double processDeltaSec = (currentTotalProcessorTime - _lastCpuTotalProcessorTime).TotalSeconds;
            double usage = elapsedSec > 0
                ? (processDeltaSec / (elapsedSec * System.Environment.ProcessorCount)) * 100.0
                : 0;

            // The baseline moves only after a successful reading. Each caller therefore measures
            // only the interval since the previous caller, not since its own last call.
            _lastCpuSampleTicks = currentTicks;
            _lastCpuTotalProcessorTime = currentTotalProcessorTime;

            // The value is rounded and then clamped to 0–100, which covers brief overshoot from
            // timer granularity.
            return Math.Min(100.0, Math.Max(0.0, Math.Round(usage, 2)));
        }
    }

    /// <summary>
    /// Asynchronously samples current process CPU utilization percentage by measuring consumption over a defined active timespan.
    /// </summary>
    public async Task<double> GetCpuUsageAsync(TimeSpan sampleDuration, CancellationToken cancellationToken = default)
    {
        // Zero or negative durations are replaced with 100 ms, so the division below always has a
        // real interval.
        if (sampleDuration <= TimeSpan.Zero)
        {
            sampleDuration = TimeSpan.FromMilliseconds(100);
        }

        // Uses local samples only: no lock is taken and the shared baseline used by GetCpuUsage is
        // neither read nor moved.
        TimeSpan startCpu;
        try
        {
            using var process = Process.GetCurrentProcess();
            startCpu = process.TotalProcessorTime;
        }
        catch
        {
            return 0;
        }

        long startTicks = Stopwatch.GetTimestamp();
        // A cancelled token makes Task.Delay throw, and the exception propagates to the caller
        // instead of returning a value.
        await Task.Delay(sampleDuration, cancellationToken).ConfigureAwait(false);

        TimeSpan endCpu;
        try
        {
            using var process = Process.GetCurrentProcess();
            endCpu = process.TotalProcessorTime;
        }
        catch
        {
            return 0;
        }

        // Elapsed time is measured from timestamps rather than taken from sampleDuration, because
        // the delay can run longer than requested.
        long endTicks = Stopwatch.GetTimestamp();
        double elapsedSec = Stopwatch.GetElapsedTime(startTicks, endTicks).TotalSeconds;
        double cpuDeltaSec = (endCpu - startCpu).TotalSeconds;

        // Same formula as GetCpuUsage. For example, 0.05 s of CPU over a 0.1 s sample on 2 cores
        // gives 0.05 / (0.1 × 2) × 100 = 25.
        double usage = elapsedSec > 0
            ? (cpuDeltaSec / (elapsedSec * System.Environment.ProcessorCount)) * 100.0
            : 0;

        return Math.Min(100.0, Math.Max(0.0, Math.Round(usage, 2)));
    }

    /// <summary>
    /// Gets a consolidated system load and resource summary snapshot.
    /// </summary>
    public SystemLoadInfo GetSystemLoad()
    {
        // Uses the synchronous delta, so the value covers the time since the previous GetCpuUsage
        // call on this instance, and the call may sleep 20 ms.
        double cpuUsage = GetCpuUsage();
        var memoryInfo = GetMemoryInfo();
        var processInfo = GetProcessInfo();
        var drives = GetDriveInfo();

        // Counts ready drives with under 10 percent free space. Drives that are not ready report 0
        // percent free but are excluded here, although they still count toward TotalDrivesCount.
        int lowSpaceCount = drives.Count(d => d.IsReady && d.FreeSpacePercentage < 10.0);

        // Both CPU fields receive the same process-level value. The busy and memory-constrained
        // flags use strict greater-than checks against 80 and 85.
        return new SystemLoadInfo
        {
            CpuUsagePercentage = cpuUsage,
            ProcessCpuUsagePercentage = cpuUsage,
            MemoryLoadPercentage = memoryInfo.MemoryLoadPercentage,
            IsCpuBusy = cpuUsage > 80.0,
            IsMemoryConstrained = memoryInfo.MemoryLoadPercentage > 85.0,
            ProcessThreadCount = processInfo.ThreadCount,
            ProcessWorkingSetBytes = processInfo.WorkingSet64,
            TotalDrivesCount = drives.Count,
            LowSpaceDrivesCount = lowSpaceCount,
            RecordedAt = DateTimeOffset.UtcNow
        };
    }

    /// <summary>
    /// Asynchronously retrieves a consolidated system load and resource summary using accurate CPU sampling.
    /// </summary>
    public async Task<SystemLoadInfo> GetSystemLoadAsync(TimeSpan sampleDuration, CancellationToken cancellationToken = default)
    {
        // Differs from GetSystemLoad only in the CPU source. Cancellation can interrupt only this
        // sampling step, since the later readings are synchronous.
        double cpuUsage = await GetCpuUsageAsync(sampleDuration, cancellationToken).ConfigureAwait(false);
        var memoryInfo = GetMemoryInfo();
        var processInfo = GetProcessInfo();
        var drives = GetDriveInfo();

        int lowSpaceCount = drives.Count(d => d.IsReady && d.FreeSpacePercentage < 10.0);

        // RecordedAt is taken in UTC after all the readings have completed.
        return new SystemLoadInfo
        {
            CpuUsagePercentage = cpuUsage,
            ProcessCpuUsagePercentage = cpuUsage,
            MemoryLoadPercentage = memoryInfo.MemoryLoadPercentage,
            IsCpuBusy = cpuUsage > 80.0,
            IsMemoryConstrained = memoryInfo.MemoryLoadPercentage > 85.0,
            ProcessThreadCount = processInfo.ThreadCount,
            ProcessWorkingSetBytes = processInfo.WorkingSet64,
            TotalDrivesCount = drives.Count,
            LowSpaceDrivesCount = lowSpaceCount,
            RecordedAt = DateTimeOffset.UtcNow
        };
    }

    /// <summary>
    /// The attribute informs the platform-compatibility analyzer. The OperatingSystem.IsWindows
    /// checks inside still guard the calls at run time.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private static void GetWindowsGpuDevices(List<GpuDeviceInfo> list)
    {
        try
        {
            if (OperatingSystem.IsWindows())
            {
                // WQL query that asks Win32_VideoController only for the seven properties read
                // below.
                using var searcher = new ManagementObjectSearcher(
                    "SELECT Name, DriverVersion, AdapterRAM, VideoProcessor, PNPDeviceID, Status, VideoModeDescription FROM Win32_VideoController");

                using var collection = searcher.Get();
                // The collection is non-generic, so each item is cast before its properties are
                // indexed.
                foreach (var mo in collection.Cast<ManagementObject>())
                {
                    try
                    {
                        // Adapters with a missing or blank name are skipped entirely.
                        string name = mo["Name"]?.ToString() ?? string.Empty;
                        if (string.IsNullOrWhiteSpace(name))
                        {
                            continue;
                        }

                        string driverVer = mo["DriverVersion"]?.ToString() ?? string.Empty;
                        string videoProc = mo["VideoProcessor"]?.ToString() ?? string.Empty;
                        string pnp = mo["PNPDeviceID"]?.ToString() ?? string.Empty;
                        string status = mo["Status"]?.ToString() ?? string.Empty;
                        string vidMode = mo["VideoModeDescription"]?.ToString() ?? string.Empty;

                        long? adapterRam = null;
                        // A conversion failure on AdapterRAM leaves the RAM size null while the
                        // rest of the adapter is still recorded.
                        if (mo["AdapterRAM"] is not null)
                        {
                            try
                            {
                                adapterRam = Convert.ToInt64(mo["AdapterRAM"]);
                            }
                            catch
                            {
                                // Parsing error on some vendor integrations.
                            }
                        }

                        list.Add(new GpuDeviceInfo
                        {
                            Name = name,
                            DriverVersion = driverVer,
                            AdapterRamBytes = adapterRam,
                            VideoProcessor = videoProc,
                            PnpDeviceId = pnp,
                            Status = status,
                            VideoModeDescription = vidMode
                        });
                    }
                    catch
                    {
                        // Skip malformed adapter descriptors.
                    }
                }
            }
        }
        catch
        {
            // Fallback below via PowerShell.
        }

        // The fallback runs whenever WMI produced nothing, whether the query threw or returned no
        // named adapters.
        if (list.Count == 0 && OperatingSystem.IsWindows())
        {
            GetWindowsGpuDevicesViaPowerShell(list);
        }
    }

    /// <summary>
    /// Queries the same WMI class through PowerShell's CIM cmdlet, emitting compact JSON with the
    /// same property names the WMI path reads.
    /// </summary>
    private static void GetWindowsGpuDevicesViaPowerShell(List<GpuDeviceInfo> list)
    {
        try
        {
            using var proc = new Process();
            proc.StartInfo.FileName = "powershell";
            proc.StartInfo.Arguments = "-NoProfile -Command \"Get-CimInstance Win32_VideoController | Select-Object Name, DriverVersion, AdapterRAM, VideoProcessor, PNPDeviceID, Status, VideoModeDescription | ConvertTo-Json -Compress\"";
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.CreateNoWindow = true;
            proc.Start();

            // Reading all output before waiting avoids a deadlock on a full output pipe. ReadToEnd
            // itself has no timeout; the 3 s limit applies only to WaitForExit afterward.
            string jsonStr = proc.StandardOutput.ReadToEnd();
            proc.WaitForExit(3000);

            if (!string.IsNullOrWhiteSpace(jsonStr))
            {
                using var doc = JsonDocument.Parse(jsonStr);
                var root = doc.RootElement;

                // ConvertTo-Json emits a bare object for a single adapter and an array for
                // several, so both shapes are accepted. Any other JSON kind adds nothing.
                if (root.ValueKind == JsonValueKind.Array)
                {
                    foreach (var elem in root.EnumerateArray())
                    {
                        AddGpuFromJsonElement(list, elem);
                    }
                }
                else if (root.ValueKind == JsonValueKind.Object)
                {
                    AddGpuFromJsonElement(list, root);
                }
            }
        }
        catch
        {
            // Ignore failures in PowerShell fallbacks.
        }
    }

    /// <summary>
    /// Maps one JSON adapter record to a GpuDeviceInfo. A record without a string Name is dropped,
    /// and other missing or non-string fields become empty strings.
    /// </summary>
    private static void AddGpuFromJsonElement(List<GpuDeviceInfo> list, JsonElement elem)
    {
        string name = string.Empty;
        if (elem.TryGetProperty("Name", out var nProp) && nProp.ValueKind == JsonValueKind.String)
        {
            name = nProp.GetString() ?? string.Empty;
        }

        if (string.IsNullOrWhiteSpace(name))
        {
            return;
        }

        string driverVer = elem.TryGetProperty("DriverVersion", out var dProp) && dProp.ValueKind == JsonValueKind.String
            ? dProp.GetString() ?? ""
            : "";
            
        string videoProc = elem.TryGetProperty("VideoProcessor", out var vProp) && vProp.ValueKind == JsonValueKind.String
            ? vProp.GetString() ?? ""
            : "";

        string pnp = elem.TryGetProperty("PNPDeviceID", out var pProp) && pProp.ValueKind == JsonValueKind.String
            ? pProp.GetString() ?? ""
            : "";

        string status = elem.TryGetProperty("Status", out var sProp) && sProp.ValueKind == JsonValueKind.String
            ? sProp.GetString() ?? ""
            : "";

        string vidMode = elem.TryGetProperty("VideoModeDescription", out var mProp) && mProp.ValueKind == JsonValueKind.String
            ? mProp.GetString() ?? ""
            : "";

        long? adapterRam = null;
        // GetInt64 throws on a non-integral or out-of-range number. That exception ends processing
        // in the caller's catch, keeping adapters added earlier and dropping the rest.
        if (elem.TryGetProperty("AdapterRAM", out var ramProp) && ramProp.ValueKind == JsonValueKind.Number)
        {
            adapterRam = ramProp.GetInt64();
        }

        list.Add(new GpuDeviceInfo
        {
            Name = name,
            DriverVersion = driverVer,
            AdapterRamBytes = adapterRam,
            VideoProcessor = videoProc,
            PnpDeviceId = pnp,
            Status = status,
            VideoModeDescription = vidMode
        });
    }

    /// <summary>
    /// Parses lspci -vmm output, where device records are separated by blank lines and each line
    /// holds a tag, a colon and a value.
    /// </summary>
    private static void GetLinuxGpuDevices(List<GpuDeviceInfo> list)
    {
        try
        {
            using var proc = new Process();
            proc.StartInfo.FileName = "lspci";
            proc.StartInfo.Arguments = "-vmm";
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.CreateNoWindow = true;
            proc.Start();

            string outStr = proc.StandardOutput.ReadToEnd();
            // Output is read before waiting, as on Windows; the 1 s limit applies only after
            // ReadToEnd returns.
            proc.WaitForExit(1000);

            if (!string.IsNullOrWhiteSpace(outStr))
            {
                // Records are split on blank lines in either line-ending style.
                var entries = outStr.Split(["\n\n", "\r\n\r\n"], StringSplitOptions.RemoveEmptyEntries);
                foreach (var entry in entries)
                {
                    // Splitting on '\n' alone can leave a trailing '\r' on each line, which the
                    // Trim calls below remove from the values.
                    var lines = entry.Split('\n');
                    string className = string.Empty;
                    string vendor = string.Empty;
                    string device = string.Empty;

                    foreach (var line in lines)
                    {
                        // Prefix matching means subsystem lines such as "SVendor:" and "SDevice:"
                        // do not overwrite the primary vendor and device.
                        if (line.StartsWith("Class:", StringComparison.OrdinalIgnoreCase))
                        {
                            className = line["Class:".Length..].Trim();
                        }
                        else if (line.StartsWith("Vendor:", StringComparison.OrdinalIgnoreCase))
                        {
                            vendor = line["Vendor:".Length..].Trim();
                        }
                        else if (line.StartsWith("Device:", StringComparison.OrdinalIgnoreCase))
                        {
                            device = line["Device:".Length..].Trim();
                        }
                    }

                    // Case-insensitive substring tests on the class, so "VGA compatible
                    // controller", "3D controller" and "Display controller" all qualify.
                    if (className.Contains("VGA", StringComparison.OrdinalIgnoreCase) ||
                        className.Contains("3D", StringComparison.OrdinalIgnoreCase) ||
                        className.Contains("Display", StringComparison.OrdinalIgnoreCase))
                    {
                        // Vendor and device are joined with a space, and Trim handles a missing
                        // part. Status is always "OK" because lspci reports none.
                        string combinedName = $"{vendor} {device}".Trim();
                        if (!string.IsNullOrWhiteSpace(combinedName))
                        {
                            list.Add(new GpuDeviceInfo
                            {
                                Name = combinedName,
                                Status = "OK"
                            });
                        }
                    }
                }
            }
        }
        catch
        {
            // Ignore parsing failure.
        }
    }

    /// <summary>
    /// Scans system_profiler display output for "Chipset Model:" lines, at whatever indentation
    /// they appear.
    /// </summary>
    private static void GetMacGpuDevices(List<GpuDeviceInfo> list)
    {
        try
        {
            using var proc = new Process();
            proc.StartInfo.FileName = "system_profiler";
            proc.StartInfo.Arguments = "SPDisplaysDataType";
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.CreateNoWindow = true;
            proc.Start();

            string outStr = proc.StandardOutput.ReadToEnd();
            proc.WaitForExit(2000);

            if (!string.IsNullOrWhiteSpace(outStr))
            {
                // Each matching line yields one device. For example, "Chipset Model: Example GPU"
                // becomes a device named "Example GPU" with status "OK".
                var lines = outStr.Split('\n');
                foreach (var line in lines)
                {
                    var trimmed = line.Trim();
                    if (trimmed.StartsWith("Chipset Model:", StringComparison.OrdinalIgnoreCase))
                    {
                        string model = trimmed["Chipset Model:".Length..].Trim();
                        if (!string.IsNullOrWhiteSpace(model))
                        {
                            list.Add(new GpuDeviceInfo
                            {
                                Name = model,
                                Status = "OK"
                            });
                        }
                    }
                }
            }
        }
        catch
        {
            // Ignore parsing failure.
        }
    }

    /// <summary>
    /// Called only from the constructor, before the instance can be shared, so it writes the
    /// baseline without taking the lock.
    /// </summary>
    private void InitializeCpuSampling()
    {
        _lastCpuSampleTicks = Stopwatch.GetTimestamp();
        try
        {
            using var process = Process.GetCurrentProcess();
            _lastCpuTotalProcessorTime = process.TotalProcessorTime;
        }
        catch
        {
            // With a zero baseline, the first successful GetCpuUsage counts all processor time
            // since process start against the time since construction, which can exceed 100 before
            // the clamp.
            _lastCpuTotalProcessorTime = TimeSpan.Zero;
        }
    }
}

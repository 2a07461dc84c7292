/*
 * Checks each reading of EnvironmentService against the same figure taken straight from .NET APIs
 * on the running machine. The readings covered are system, process, memory, drives, network, CPU
 * usage and combined load. The tests assume Linux, with a drive named "/" and a loopback interface
 * at 127.0.0.1. The CPU tests spin the processor first so that measured usage is above zero.
 */
using System.Diagnostics;

namespace Galvaza.Shared.Environment.Tests;

public class ReadingTests
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so each test works with a fresh service.
    /// </summary>
    private readonly EnvironmentService _service = new();

    [Fact]
    public void System_info_describes_this_machine()
    {
        var info = _service.GetSystemInfo();

        Assert.Equal(System.Environment.MachineName, info.MachineName);
        Assert.Equal(System.Environment.ProcessorCount, info.ProcessorCount);
        Assert.Equal("Linux", info.Platform);
        Assert.Equal(System.Environment.UserName, info.UserName);
        Assert.Contains(".NET", info.FrameworkDescription);
        Assert.True(info.SystemUptime > TimeSpan.Zero);
    }

    [Fact]
    public void Process_info_describes_the_current_process()
    {
        var info = _service.GetProcessInfo();

        Assert.Equal(System.Environment.ProcessId, info.ProcessId);
        Assert.False(string.IsNullOrEmpty(info.ProcessName));
        Assert.True(info.StartTime <= DateTimeOffset.Now);
        Assert.True(info.Uptime > TimeSpan.Zero);
        Assert.True(info.WorkingSet64 > 0);
        Assert.True(info.ThreadCount > 0);
        Assert.True(info.TotalProcessorTime > TimeSpan.Zero);
    }

    [Fact]
    public void Memory_info_gives_a_percentage_and_process_figures()
    {
        var info = _service.GetMemoryInfo();

        Assert.True(info.TotalAvailableMemoryBytes > 0);
        Assert.InRange(info.MemoryLoadPercentage, 0, 100);
        Assert.True(info.ProcessWorkingSetBytes > 0);
        Assert.True(info.ProcessPrivateMemoryBytes > 0);
        Assert.True(info.GCTotalMemoryBytes > 0);
        Assert.True(info.GCTotalAllocatedBytes > 0);
    }

    [Fact]
    public void Drive_info_lists_every_drive_with_used_space_and_free_percentage()
    {
        var drives = _service.GetDriveInfo();
        // Assert.Single fails if no drive, or more than one, is named "/".
        var root = Assert.Single(drives, d => d.Name == "/");

        Assert.Equal(DriveInfo.GetDrives().Length, drives.Count);
        Assert.True(root.IsReady);
        Assert.Equal(new DriveInfo("/").TotalSize, root.TotalSizeBytes);
        // Used space is total minus free, e.g. 100 GB total with 25 GB free gives 75 GB used.
        Assert.Equal(root.TotalSizeBytes - root.AvailableFreeSpaceBytes, root.UsedSizeBytes);
        // The free share is rounded to two places, so 25 GB free of 100 GB gives 25.00.
        Assert.Equal(Math.Round(root.AvailableFreeSpaceBytes * 100.0 / root.TotalSizeBytes, 2), root.FreeSpacePercentage);
    }

    [Fact]
    public void Network_info_lists_the_interfaces_with_their_state()
    {
        var info = _service.GetNetworkInfo();
        var loopback = Assert.Single(info.Interfaces, i => i.UnicastAddresses.Contains("127.0.0.1"));

        Assert.Equal(System.Net.Dns.GetHostName(), info.HostName);
        // The interfaces must come in the same order as GetNetworkInterfaces returns them.
        Assert.Equal(_service.GetNetworkInterfaces().Select(i => i.Name), info.Interfaces.Select(i => i.Name));
        Assert.Equal("Up", loopback.OperationalStatus);
        Assert.Equal("Loopback", loopback.NetworkInterfaceType);
        Assert.True(info.ActiveInterfaceCount >= 1);
        // Interfaces with an empty physical address are skipped. The rest must be uppercase hex
        // pairs joined by hyphens, such as "00-1A-2B".
        Assert.All(info.Interfaces.Where(i => i.PhysicalAddress != ""),
            i => Assert.Matches("^[0-9A-F]{2}(-[0-9A-F]{2})*$", i.PhysicalAddress));
    }

    [Fact]
    public void Cpu_usage_rises_with_work_since_the_previous_call()
    {
        var watch = Stopwatch.StartNew();
        // Spinning for about 200 ms burns CPU time before the reading is taken.
        while (watch.ElapsedMilliseconds < 200)
        {
        }

        // The lower bound of 0.01 makes the spin above show up as nonzero usage.
        Assert.InRange(_service.GetCpuUsage(), 0.01, 100);
    }

    [Fact]
    public async Task Sampled_cpu_usage_measures_a_busy_thread_over_its_window()
    {
        using var stop = new CancellationTokenSource();
        // The thread spins until the token is cancelled, so the 200 ms sampling window sees work.
        var busy = new Thread(() =>
        {
            while (!stop.IsCancellationRequested)
            {
            }
        });
        busy.Start();

        try
        {
            Assert.InRange(await _service.GetCpuUsageAsync(TimeSpan.FromMilliseconds(200)), 0.01, 100);
        }
        finally
        {
            // Cancelling and joining in finally ends the thread even when the assertion fails.
            stop.Cancel();
            busy.Join();
        }
    }

    [Fact]
    public async Task Sampled_cpu_usage_uses_100_ms_for_a_zero_window_and_honours_cancellation()
    {
        var watch = Stopwatch.StartNew();
        await _service.GetCpuUsageAsync(TimeSpan.Zero);
        // A zero window must still wait about 100 ms. Checking for 95 leaves room for timer slack.
        Assert.True(watch.ElapsedMilliseconds >= 95);

        // A token that is already cancelled must throw well before the 5-second window would end.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(
            () => _service.GetCpuUsageAsync(TimeSpan.FromSeconds(5), new CancellationToken(true)));
    }

    [Fact]
    public async Task System_load_combines_cpu_memory_process_and_drives()
    {
        // A ready drive counts as low on space when its size is zero or under 10% of it is free,
        // e.g. 5 GB free of 100 GB counts.
        var lowSpace = DriveInfo.GetDrives()
            .Count(d => d.IsReady && (d.TotalSize == 0 || d.AvailableFreeSpace * 100.0 / d.TotalSize < 10));

        // The sync reading and the async reading with a zero window must both meet the same rules.
        foreach (var load in new[] { _service.GetSystemLoad(), await _service.GetSystemLoadAsync(TimeSpan.Zero) })
        {
            Assert.Equal(DriveInfo.GetDrives().Length, load.TotalDrivesCount);
            Assert.Equal(lowSpace, load.LowSpaceDrivesCount);
            // CPU counts as busy above 80%, and memory as constrained above 85%.
            Assert.Equal(load.CpuUsagePercentage > 80, load.IsCpuBusy);
            Assert.Equal(load.MemoryLoadPercentage > 85, load.IsMemoryConstrained);
            Assert.InRange(load.MemoryLoadPercentage, 0, 100);
            Assert.True(load.ProcessThreadCount > 0);
        }
    }
}

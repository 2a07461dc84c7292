/*
 * Tests GPU reading on Linux by putting a shell script named lspci in front of the real one, so
 * the service parses canned records instead of the machine's hardware. Each test instance gets its
 * own temp folder and saves PATH at construction. Dispose puts PATH back and deletes the folder,
 * so a changed PATH never leaks into later tests.
 */
namespace Galvaza.Shared.Environment.Tests;

/// <summary>
/// Puts a folder of its own first on PATH, where a small lspci script prints records written by
/// the test.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("linux")]
public sealed class GpuTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("galvaza-lspci-").FullName;
    private readonly string? _path = System.Environment.GetEnvironmentVariable("PATH");

    public void Dispose()
    {
        // A null saved value removes PATH again, which matches the state before the test.
        System.Environment.SetEnvironmentVariable("PATH", _path);
        Directory.Delete(_folder, true);
    }

    [Fact]
    public void Gpu_info_keeps_the_display_records_of_lspci()
    {
        // The records mix CRLF and LF line endings. Of the three, only the VGA and 3D controller
        // records are expected back as devices; the Ethernet controller record must be dropped.
        File.WriteAllText(Path.Combine(_folder, "records"),
            "Slot:\t00:02.0\r\nClass:\tVGA compatible controller\r\nVendor:\tIntel Corporation\r\nDevice:\tUHD Graphics 620\r\n\r\n" +
            "Slot:\t00:1f.6\nClass:\tEthernet controller\nVendor:\tIntel Corporation\nDevice:\tEthernet Connection\n\n" +
            "Slot:\t01:00.0\nClass:\t3D controller\nVendor:\tNVIDIA Corporation\nDevice:\tGP108M\n");
        var lspci = Path.Combine(_folder, "lspci");
        File.WriteAllText(lspci, $"#!/bin/sh\ncat '{_folder}/records'\n");
        // The script needs user read and execute bits, or the shell cannot run it.
        File.SetUnixFileMode(lspci, UnixFileMode.UserRead | UnixFileMode.UserExecute);
        // Putting the folder first makes this script win over any lspci installed on the machine.
        System.Environment.SetEnvironmentVariable("PATH", $"{_folder}:{_path}");

        var info = new EnvironmentService().GetGpuInfo();

        Assert.Equal(["Intel Corporation UHD Graphics 620", "NVIDIA Corporation GP108M"], info.Devices.Select(d => d.Name));
        Assert.All(info.Devices, d => Assert.Equal("OK", d.Status));
        Assert.Equal(2, info.DeviceCount);
        Assert.True(info.HasGpu);
    }

    [Fact]
    public void Gpu_info_is_empty_without_lspci()
    {
        // With PATH holding only the folder, which has no lspci script here, no lspci can be
        // found, and the service must return no devices rather than fail.
        System.Environment.SetEnvironmentVariable("PATH", _folder);

        var service = new EnvironmentService();

        Assert.Empty(service.GetGpuDevices());
        Assert.False(service.GetGpuInfo().HasGpu);
    }
}

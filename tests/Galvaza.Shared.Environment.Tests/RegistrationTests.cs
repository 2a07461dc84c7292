/*
 * Checks the DI registration and the static helper. Each container hands out one
 * EnvironmentService of its own, separate from the shared static instance, while EnvironmentHelper
 * reads through that shared instance.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Galvaza.Shared.Environment.Tests;

public class RegistrationTests
{
    [Fact]
    public void Container_resolves_one_service_per_container()
    {
        using var first = new ServiceCollection().AddGalvazaEnvironment().BuildServiceProvider();
        using var second = new ServiceCollection().AddGalvazaEnvironment().BuildServiceProvider();

        var service = Assert.IsType<EnvironmentService>(first.GetRequiredService<IEnvironmentService>());
        // The same object within one container and a different one from another container means
        // one service per container.
        Assert.Same(service, first.GetRequiredService<IEnvironmentService>());
        Assert.NotSame(service, second.GetRequiredService<IEnvironmentService>());
        Assert.NotSame(EnvironmentService.Instance, service);
        // Calling the extension directly on a null collection must throw.
        Assert.Throws<ArgumentNullException>(() => ServiceCollectionExtensions.AddGalvazaEnvironment(null!));
    }

    [Fact]
    public void Helper_reads_through_the_shared_instance()
    {
        // A GUID-based name cannot clash with an existing variable or with another test.
        var name = $"GALVAZA_TEST_{Guid.NewGuid():N}";
        System.Environment.SetEnvironmentVariable(name, "value");

        Assert.Same(EnvironmentService.Instance, EnvironmentHelper.Service);
        Assert.Equal("value", EnvironmentHelper.GetVariables()[name]);
        // The percent-wrapped name is replaced by its value, and the angle brackets around it
        // stay.
        Assert.Equal("<value>", EnvironmentHelper.ExpandVariables($"<%{name}%>"));
        Assert.Equal(System.Environment.ProcessId, EnvironmentHelper.ProcessInfo.ProcessId);
        Assert.Equal(System.Environment.ProcessorCount, EnvironmentHelper.SystemInfo.ProcessorCount);
        Assert.Equal(DriveInfo.GetDrives().Length, EnvironmentHelper.DriveInfo.Count);
        Assert.Equal(DriveInfo.GetDrives().Length, EnvironmentHelper.SystemLoad.TotalDrivesCount);
        Assert.Contains(EnvironmentHelper.NetworkInterfaces, i => i.UnicastAddresses.Contains("127.0.0.1"));
    }
}

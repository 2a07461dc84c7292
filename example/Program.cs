/*
 * Builds a DI container with the environment registration and resolves the environment service
 * from it. It prints each reading the service offers: system, process, memory, drives, network
 * interfaces, GPU devices, instant and sampled CPU usage, and combined load. It then expands a
 * text holding variables and shows the message of the exception a missing required variable
 * raises.
 */
using Galvaza.Shared.Environment;
using Microsoft.Extensions.DependencyInjection;

using var provider = new ServiceCollection().AddGalvazaEnvironment().BuildServiceProvider();
var environment = provider.GetRequiredService<IEnvironmentService>();

Console.WriteLine(environment.GetSystemInfo());
Console.WriteLine(environment.GetProcessInfo());
Console.WriteLine(environment.GetMemoryInfo());
foreach (var drive in environment.GetDriveInfo())
{
    Console.WriteLine(drive);
}

var network = environment.GetNetworkInfo();
Console.WriteLine(network);
foreach (var nic in network.Interfaces)
{
    Console.WriteLine($"  {nic.Name} {nic.OperationalStatus} {nic.NetworkInterfaceType} {nic.PhysicalAddress} [{string.Join(", ", nic.UnicastAddresses)}]");
}

var gpu = environment.GetGpuInfo();
Console.WriteLine($"GPU devices: {gpu.DeviceCount}");
foreach (var device in gpu.Devices)
{
    Console.WriteLine($"  {device}");
}

Console.WriteLine($"CPU usage: {environment.GetCpuUsage()} %");
Console.WriteLine($"CPU usage over 200 ms: {await environment.GetCpuUsageAsync(TimeSpan.FromMilliseconds(200))} %");
Console.WriteLine(environment.GetSystemLoad());
Console.WriteLine(environment.ExpandVariables("HOME is %HOME%; %GALVAZA_EXAMPLE_NOT_SET% stays as written."));

try
{
    // The variable is expected to be unset, so this call throws and only the catch block prints.
    environment.GetRequiredVariable("GALVAZA_EXAMPLE_NOT_SET");
}
catch (EnvironmentException exception)
{
    Console.WriteLine(exception.Message);
}

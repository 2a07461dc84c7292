using System;
using Microsoft.Extensions.DependencyInjection;

namespace Galvaza.Shared.Environment;

/// <summary>
/// Provides extension methods for registering environment services into the .NET Dependency Injection container.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the default environment service implementation as a singleton.
    /// </summary>
    /// <param name="services">The dependency injection collection.</param>
    /// <returns>The same service collection.</returns>
    public static IServiceCollection AddGalvazaEnvironment(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        // A singleton means one CPU baseline per container, so GetCpuUsage intervals are shared by
        // every consumer that resolves the interface.
        services.AddSingleton<IEnvironmentService, EnvironmentService>();
        return services;
    }
}

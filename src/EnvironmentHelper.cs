using Galvaza.Shared.Environment.Models;

namespace Galvaza.Shared.Environment;

/// <summary>
/// Provides additional methods for <see cref="System.Environment" />.
/// </summary>
public static class EnvironmentHelper
{
    /// <summary>
    /// Every property below reads through the shared instance on each access, so two reads can
    /// return different snapshots.
    /// </summary>
    public static IEnvironmentService Service => EnvironmentService.Instance;

    public static SystemInfo SystemInfo => Service.GetSystemInfo();

    public static ProcessInfo ProcessInfo => Service.GetProcessInfo();

    public static MemoryInfo MemoryInfo => Service.GetMemoryInfo();

    public static IReadOnlyList<DriveStorageInfo> DriveInfo => Service.GetDriveInfo();

    public static NetworkInfo NetworkInfo => Service.GetNetworkInfo();

    public static IReadOnlyList<NetworkInterfaceInfo> NetworkInterfaces => Service.GetNetworkInterfaces();

    public static GpuInfo GpuInfo => Service.GetGpuInfo();

    public static IReadOnlyList<GpuDeviceInfo> GpuDevices => Service.GetGpuDevices();

    /// <summary>
    /// Takes an immediate reading with no sampling window; use GetCpuUsageAsync when a measured
    /// interval is needed.
    /// </summary>
    public static double CpuUsage => Service.GetCpuUsage();

    public static SystemLoadInfo SystemLoad => Service.GetSystemLoad();

    public static Task<double> GetCpuUsageAsync(TimeSpan sampleDuration, CancellationToken cancellationToken = default)
    {
        return Service.GetCpuUsageAsync(sampleDuration, cancellationToken);
    }

    public static Task<SystemLoadInfo> GetSystemLoadAsync(TimeSpan sampleDuration,
        CancellationToken cancellationToken = default)
    {
        return Service.GetSystemLoadAsync(sampleDuration, cancellationToken);
    }

    public static IReadOnlyDictionary<string, string> GetVariables()
    {
        return Service.GetVariables();
    }

    /// <summary>
    /// Delegates to the service, so the expansion rules and the handling of unknown names are those
    /// of the service.
    /// </summary>
    public static string ExpandVariables(string source)
    {
        return Service.ExpandVariables(source);
    }

    /// <summary>
    /// Retrieves the value of the specified environment variable; if not found, throws an exception.
    /// </summary>
    /// <param name="variable">The name of the environment variable to retrieve.</param>
    /// <param name="memberName">
    /// The name of the calling member. This value is automatically supplied by the compiler.
    /// </param>
    /// <param name="filePath">
    /// The path to the calling file. This value is automatically supplied by the compiler.
    /// </param>
    /// <param name="callerLineNumber">
    /// The line number in the calling file. This value is automatically supplied by the compiler.
    /// </param>
    /// <returns>
    /// The value of the environment variable.
    /// </returns>
    /// <exception cref="EnvironmentException">The specified environment variable is null.</exception>
    public static string GetEnv(
        this string variable,
        [System.Runtime.CompilerServices.CallerMemberName]
        string memberName = "",
        [System.Runtime.CompilerServices.CallerFilePath]
        string filePath = "",
        [System.Runtime.CompilerServices.CallerLineNumber]
        int callerLineNumber = 0)
    {
        // Only a missing variable (null) throws; a variable set to an empty string is returned as
        // is. The caller attributes make the message point at the call site, e.g. "... in \"Load\"
        // at \"C:\\src\\Config.cs\":42."
        return System.Environment.GetEnvironmentVariable(variable) ??
               throw new EnvironmentException(
                   $"The environment variable \"{variable}\" is not found in \"{memberName}\" at \"{filePath}\":{callerLineNumber}.");
    }

    /// <summary>
    /// Never throws: a null name or a missing variable both yield the fallback, which defaults to
    /// an empty string, so a missing variable cannot be told apart from one set to the default.
    /// </summary>
    public static string Env(this string? variable, string value = "")
    {
        return variable is null ? value : System.Environment.GetEnvironmentVariable(variable) ?? value;
    }

    public static T Check<T>(
        this T data,
        [System.Runtime.CompilerServices.CallerMemberName]
        string memberName = "",
        [System.Runtime.CompilerServices.CallerFilePath]
        string filePath = "",
        [System.Runtime.CompilerServices.CallerLineNumber]
        int callerLineNumber = 0)
    {
        // Only null fails the check; for a non-nullable value type the value is always returned.
        // The message names typeof(T), so a string argument reads "The System.String data is null
        // in ...".
        return data ??
               throw new EnvironmentException(
                   $"The {typeof(T)} {nameof(data)} is null in \"{memberName}\" at \"{filePath}\":{callerLineNumber}.");
    }

    /// <summary>
    /// Same lookup and message as GetEnv, so either name can be used where a missing variable must
    /// stop the caller.
    /// </summary>
    public static string EnvCheck(
        this string variable,
        [System.Runtime.CompilerServices.CallerMemberName]
        string memberName = "",
        [System.Runtime.CompilerServices.CallerFilePath]
        string filePath = "",
        [System.Runtime.CompilerServices.CallerLineNumber]
        int callerLineNumber = 0)
    {
        return System.Environment.GetEnvironmentVariable(variable) ??
               throw new EnvironmentException(
                   $"The environment variable \"{variable}\" is not found in \"{memberName}\" at \"{filePath}\":{callerLineNumber}.");
    }
}

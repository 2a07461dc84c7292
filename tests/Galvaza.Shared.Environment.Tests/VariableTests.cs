/*
 * Tests variable reading through the service and through string extension methods. Covered are
 * fallbacks, required reads that throw EnvironmentException naming the variable and the calling
 * member, file and line, and rejection of null names. Expansion must leave unknown names as
 * written. Each test uses fresh GUID-based names, so variables set elsewhere cannot interfere.
 */
using System.Runtime.CompilerServices;

namespace Galvaza.Shared.Environment.Tests;

public class VariableTests
{
    /// <summary>
    /// Setting null removes the variable, so SetUnique(null) returns a name known to be unset.
    /// </summary>
    private static string SetUnique(string? value)
    {
        var name = $"GALVAZA_TEST_{Guid.NewGuid():N}";
        System.Environment.SetEnvironmentVariable(name, value);
        return name;
    }

    /// <summary>
    /// Runs a call that must throw, and returns its message with the call site of this line, where
    /// the call's own caller attributes point too.
    /// </summary>
    private static (string Message, string Site) Fail(Func<string> call, [CallerMemberName] string member = "",
        [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
    {
        // The site is built as quoted member, "at", quoted file, a colon, the line and a full
        // stop, which is how the expected messages end.
        return (Assert.Throws<EnvironmentException>(call).Message, $"\"{member}\" at \"{file}\":{line}.");
    }

    [Fact]
    public void Service_reads_variables()
    {
        var service = new EnvironmentService();
        var name = SetUnique("value");
        var missing = SetUnique(null);

        Assert.Equal("value", service.GetVariable(name, "default"));
        Assert.Equal("default", service.GetVariable(missing, "default"));
        Assert.Equal("value", service.GetRequiredVariable(name));
        var (message, site) = Fail(() => service.GetRequiredVariable(missing));
        Assert.Equal($"The environment variable \"{missing}\" is not found in {site}", message);
        Assert.True(service.HasVariable(name));
        Assert.False(service.HasVariable(missing));
        // The lowercased name still finds the value, so lookups in the returned dictionary ignore
        // case.
        Assert.Equal("value", service.GetVariables()[name.ToLowerInvariant()]);
        // An unset name is kept as %name%, while the set one is replaced.
        Assert.Equal($"<value> %{missing}%", service.ExpandVariables($"<%{name}%> %{missing}%"));
    }

    [Fact]
    public void Service_rejects_null_names()
    {
        var service = new EnvironmentService();

        Assert.Throws<ArgumentNullException>(() => service.GetVariable(null!));
        Assert.Throws<ArgumentNullException>(() => service.GetRequiredVariable(null!));
        Assert.Throws<ArgumentNullException>(() => service.HasVariable(null!));
        Assert.Throws<ArgumentNullException>(() => service.ExpandVariables(null!));
    }

    [Fact]
    public void String_helpers_return_the_value_or_fail_at_the_call_site()
    {
        var name = SetUnique("value");
        var missing = SetUnique(null);

        Assert.Equal("value", name.GetEnv());
        Assert.Equal("value", name.EnvCheck());
        // GetEnv and EnvCheck must both fail with the same message and call site.
        foreach (var (message, site) in new[] { Fail(() => missing.GetEnv()), Fail(() => missing.EnvCheck()) })
        {
            Assert.Equal($"The environment variable \"{missing}\" is not found in {site}", message);
        }
    }

    [Fact]
    public void Env_falls_back_and_Check_rejects_null()
    {
        var name = SetUnique("value");

        Assert.Equal("value", name.Env("fallback"));
        Assert.Equal("fallback", SetUnique(null).Env("fallback"));
        // A null receiver also yields the fallback instead of throwing.
        Assert.Equal("fallback", ((string?)null).Env("fallback"));
        Assert.Equal("data", "data".Check());
        // Check on null throws, and its message names the type System.String.
        var message = Assert.Throws<EnvironmentException>(() => ((string?)null).Check()).Message;
        Assert.StartsWith("The System.String data is null in", message);
    }
}

namespace Galvaza.Shared.Environment;

/// <summary>
/// Represents an environment exception that is thrown when an environment variable or a checked value is null.
/// </summary>
public class EnvironmentException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="EnvironmentException" /> class.
    /// </summary>
    public EnvironmentException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EnvironmentException" /> class.
    /// </summary>
    /// <param name="message">The message to be displayed when the exception is thrown.</param>
    public EnvironmentException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EnvironmentException" /> class.
    /// </summary>
    /// <param name="message">The message to be displayed when the exception is thrown.</param>
    /// <param name="innerException">The exception that is the cause of the current exception.</param>
    public EnvironmentException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}

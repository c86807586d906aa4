/*
 * Exception carrying a message, and optionally an inner cause, for baseline files that are
 * missing, unrecognized or unparseable.
 */
namespace VelriLio.Maui.Baseline.Services;

public sealed class BaselineFileException : Exception
{
    public BaselineFileException(string message)
        : base(message)
    {
    }

    public BaselineFileException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}

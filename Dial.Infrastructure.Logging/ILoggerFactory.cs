namespace Dial.Infrastructure.Logging;

/// <summary>
/// Each logger names the type it logs for in every line.
/// </summary>
public interface ILoggerFactory
{
    ILogger CreateForType<T>();
}

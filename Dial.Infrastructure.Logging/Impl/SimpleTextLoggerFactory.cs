namespace Dial.Infrastructure.Logging.Impl;

/// <summary>
/// Appends to the log file, which is created on the first entry; its folder must exist. All
/// loggers of one factory share a lock, so their lines do not interleave.
/// </summary>
public class SimpleTextLoggerFactory : ILoggerFactory
{
    private readonly string _logFilePath;
    private readonly object _lock = new();

    public SimpleTextLoggerFactory(string logFilePath)
    {
        _logFilePath = logFilePath;
    }

    public ILogger CreateForType<T>()
    {
        return new TextLogger(typeof(T).Name, WriteLine);
    }

    private void WriteLine(string line)
    {
        lock (_lock)
        {
            File.AppendAllText(_logFilePath, line + Environment.NewLine);
        }
    }
}

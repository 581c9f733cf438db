namespace Dial.Infrastructure.Logging.Impl;

/// <summary>
/// Writes one line per entry: UTC time, level, the type logged for and the message.
/// </summary>
internal sealed class TextLogger : ILogger
{
    private readonly string _category;
    private readonly Action<string> _writeLine;

    public TextLogger(string category, Action<string> writeLine)
    {
        _category = category;
        _writeLine = writeLine;
    }

    public void Error(string message)
    {
        _writeLine($"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} ERROR {_category}: {message}");
    }
}

/*
 * Creates text loggers that write to the console, each tagged with the type's name without its
 * namespace.
 */
namespace Dial.Infrastructure.Logging.Impl;

public class ConsoleLoggerFactory : ILoggerFactory
{
    public ILogger CreateForType<T>()
    {
        return new TextLogger(typeof(T).Name, Console.WriteLine);
    }
}

/*
 * Logging contract that accepts only error messages, as plain text.
 */
namespace Dial.Infrastructure.Logging;

public interface ILogger
{
    void Error(string message);
}

/*
 * Exception that carries only the message passed to its constructor.
 */
namespace Dial.PlugIns.Models.Exceptions;

public class JsonInvalidException : Exception
{
    public JsonInvalidException(string message) : base(message)
    {
    }
}

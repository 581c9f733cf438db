/*
 * Exception type that adds nothing beyond the message given at construction.
 */
namespace Dial.PlugIns.Models.Exceptions;

public class LanguageMissingException : Exception
{
    public LanguageMissingException(string message) : base(message)
    {
    }
}

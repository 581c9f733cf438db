using System;

namespace LuminaireDataTools.Abstracts.Exceptions;

/// <summary>
/// Thrown when downloaded data cannot be written to a temporary file.
/// </summary>
public class UnableToCreateTempFileException : Exception
{
    public UnableToCreateTempFileException(string message) : base(message)
    {
    }
}

/*
 * Declares an exception type with no extra fields or behaviour, so its message and inner exception
 * work exactly as on the base Exception type.
 */
using System.Runtime.Serialization;

#pragma warning disable SYSLIB0051

namespace M3DToolBox.Exceptions;

[Serializable]
public class InvalidImageException : Exception
{
    #region Constructors

    public InvalidImageException() { }

    [Obsolete("This API supports obsolete formatter-based serialization. It should not be called or extended by application code.", DiagnosticId = "SYSLIB0051")]
    protected InvalidImageException(SerializationInfo info, StreamingContext context) : base(info, context) { }

    public InvalidImageException(string message) : base(message) { }

    public InvalidImageException(string message, Exception innerException) : base(message, innerException) { }

    #endregion
}

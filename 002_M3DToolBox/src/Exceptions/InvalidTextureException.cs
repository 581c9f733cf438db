/*
 * Declares a serializable exception type that only forwards its message, inner exception or
 * serialization data to the base Exception constructors.
 */
using System.Runtime.Serialization;

namespace M3DToolBox.Exceptions;

[Serializable]
public class InvalidTextureException : Exception
{
    #region Constructors

    public InvalidTextureException() { }

    #pragma warning disable SYSLIB0051
    [Obsolete("This API supports obsolete formatter-based serialization. It should not be called or extended by application code.", DiagnosticId = "SYSLIB0051")]
    protected InvalidTextureException(SerializationInfo info, StreamingContext context) : base(info, context) { }

    public InvalidTextureException(string message) : base(message) { }

    public InvalidTextureException(string message, Exception innerException) : base(message, innerException) { }

    #endregion
}

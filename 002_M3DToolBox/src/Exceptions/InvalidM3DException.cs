/*
 * Declares a serializable exception type carrying nothing beyond the base Exception state; each
 * constructor below is a direct pass-through to the same base overload.
 */
using System.Runtime.Serialization;

namespace M3DToolBox.Exceptions;

[Serializable]
public class InvalidM3DException : Exception
{
    #region Constructors

    public InvalidM3DException() { }

    #pragma warning disable SYSLIB0051
    /// <summary>
    /// Protected, so only derived types or serialization can call it; it copies stored message and
    /// inner exception back through the base constructor.
    /// </summary>
    [Obsolete("This API supports obsolete formatter-based serialization. It should not be called or extended by application code.", DiagnosticId = "SYSLIB0051")]
    protected InvalidM3DException(SerializationInfo info, StreamingContext context) : base(info, context) { }

    public InvalidM3DException(string message) : base(message) { }

    public InvalidM3DException(string message, Exception innerException) : base(message, innerException) { }

    #endregion
}

/*
 * Declares an exception type whose constructors mirror the four standard base Exception overloads
 * and add no state or checks of their own.
 */
using System.Runtime.Serialization;

namespace M3DToolBox.Exceptions;

[Serializable]
public class InvalidM4DException : Exception
{
    #region Constructors

    public InvalidM4DException() { }

#pragma warning disable SYSLIB0051
    [Obsolete("This API supports obsolete formatter-based serialization. It should not be called or extended by application code.", DiagnosticId = "SYSLIB0051")]
    protected InvalidM4DException(SerializationInfo info, StreamingContext context) : base(info, context) { }

    public InvalidM4DException(string message) : base(message) { }

    public InvalidM4DException(string message, Exception innerException) : base(message, innerException) { }

    #endregion
}

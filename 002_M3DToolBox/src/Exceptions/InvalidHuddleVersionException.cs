/*
 * Declares a serializable exception type that adds no state of its own; each constructor hands its
 * arguments unchanged to the matching base Exception constructor.
 */
using System.Runtime.Serialization;

namespace M3DToolBox.Exceptions;

[Serializable]
public class InvalidHuddleVersionException : Exception
{
    #region Constructors

    public InvalidHuddleVersionException() { }

    #pragma warning disable SYSLIB0051
    [Obsolete("This API supports obsolete formatter-based serialization. It should not be called or extended by application code.", DiagnosticId = "SYSLIB0051")]
    protected InvalidHuddleVersionException(SerializationInfo info, StreamingContext context)
        : base(info, context) { }

    public InvalidHuddleVersionException(string message) : base(message) { }

    public InvalidHuddleVersionException(string message, Exception innerException) : base(message, innerException) { }

    #endregion
}

/*
 * Declares a serializable exception type holding only base Exception state, with each constructor
 * forwarding its arguments unchanged to the base class.
 */
using System.Runtime.Serialization;

namespace M3DToolBox.Exceptions;

[Serializable]
public class ParsingException : Exception
{
    #region Constructors

    public ParsingException() { }

    #pragma warning disable SYSLIB0051
    [Obsolete("This API supports obsolete formatter-based serialization. It should not be called or extended by application code.", DiagnosticId = "SYSLIB0051")]
    protected ParsingException(SerializationInfo info, StreamingContext context) : base(info, context) { }

    public ParsingException(string message) : base(message) { }

    /// <summary>
    /// The wrapped exception becomes InnerException, so the original failure and its stack trace
    /// stay reachable from this one.
    /// </summary>
    public ParsingException(string message, Exception innerException) : base(message, innerException) { }

    #endregion
}

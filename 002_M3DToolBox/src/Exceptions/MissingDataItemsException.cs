/*
 * Declares an exception type that adds no fields, so catching it differs from catching Exception
 * only by its type; constructors pass straight to the base.
 */
using System.Runtime.Serialization;

namespace M3DToolBox.Exceptions;

[Serializable]
public class MissingDataItemsException : Exception
{
    #region Constructors

    public MissingDataItemsException() { }

    #pragma warning disable SYSLIB0051
    /// <summary>
    /// Used only by formatter-based deserialization; the obsolete base constructor it calls is why
    /// SYSLIB0051 is disabled just before it.
    /// </summary>
    [Obsolete("This API supports obsolete formatter-based serialization. It should not be called or extended by application code.", DiagnosticId = "SYSLIB0051")]
    protected MissingDataItemsException(SerializationInfo info, StreamingContext context)
        : base(info, context) { }

    public MissingDataItemsException(string message) : base(message) { }

    public MissingDataItemsException(string message, Exception innerException) : base(message, innerException) { }

    #endregion
}

#if NETFRAMEWORK
namespace System
{
    /// <summary>
    /// .NET Framework's ObsoleteAttribute lacks DiagnosticId and UrlFormat, which the
    /// [Obsolete] attributes of this program set; this one, defined in the assembly, takes
    /// precedence.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate, Inherited = false)]
    internal sealed class ObsoleteAttribute : Attribute
    {
        public ObsoleteAttribute(string message)
        {
            Message = message;
        }

        public string Message { get; }

        public string DiagnosticId { get; set; }

        public string UrlFormat { get; set; }
    }
}
#endif

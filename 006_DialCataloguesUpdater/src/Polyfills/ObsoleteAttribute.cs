#if NETFRAMEWORK || NETSTANDARD2_0
namespace System
{
    /// <summary>
    /// .NET Framework's and .NET Standard 2.0's ObsoleteAttribute lacks DiagnosticId and UrlFormat,
    /// which the [Obsolete] attributes of this program set; this one, defined in the assembly,
    /// takes precedence. One source file, also compiled into M3DToolBox (002) and Structure (020).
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

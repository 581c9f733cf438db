namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
#if AMALGAM
    internal
#else
    public
#endif
        sealed class RefSafetyRulesAttribute : Attribute
    {
        public readonly int Version;
        public RefSafetyRulesAttribute(int _version)
        {
            Version = _version;
        }
    }
}

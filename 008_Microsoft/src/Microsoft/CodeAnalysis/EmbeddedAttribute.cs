namespace Microsoft.CodeAnalysis
{
#if AMALGAM
    internal
#else
    public
#endif
        sealed class EmbeddedAttribute : System.Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EmbeddedAttribute"/> class.
        /// </summary>
        public EmbeddedAttribute() { }
    }
}

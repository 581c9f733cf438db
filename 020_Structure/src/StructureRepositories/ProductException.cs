using System;

namespace StructureRepositories
{
    /// <summary>
    /// The product itself is inconsistent, e.g. its embedded template does not match its
    /// constants.
    /// </summary>
    public class ProductException : Exception
    {
        public ProductException(string message) : base(message)
        {
        }
    }
}

using System;

namespace StructureRepositories
{
    /// <summary>
    /// A node or row that a save refers to is not in the database.
    /// </summary>
    public class ReferenceNotFoundException : Exception
    {
        public ReferenceNotFoundException(string message) : base(message)
        {
        }
    }
}

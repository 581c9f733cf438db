using System.Collections.Generic;
using Structure;

namespace StructureRepositories
{
    /// <summary>
    /// The attribute repository as DBA.GetAttributeRepository hands it out: the dynamic attributes
    /// of the catalogue.
    /// </summary>
    public interface IAttributeRepository
    {
        IEnumerable<DynamicAttribute> GetAll(bool transaction);

        /// <summary>
        /// Null when there is no such attribute.
        /// </summary>
        DynamicAttribute GetById(int id, bool transaction);

        /// <summary>
        /// ID -1 adds the attribute and sets its ID; any other ID overwrites it.
        /// </summary>
        void Upsert(DynamicAttribute attribute, bool transaction);

        void Delete(DynamicAttribute attribute, bool transaction);
    }
}

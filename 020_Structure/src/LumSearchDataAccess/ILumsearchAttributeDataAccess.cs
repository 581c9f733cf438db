/*
 * Contract for reading localized attribute and attribute group data by replication id, reading a
 * checksum of the imported XML, and saving attribute groups.
 */
namespace Structure.LumSearchDataAccess
{
    using System.Collections.Generic;

    using Structure.LumSearchDataAccess.DataStructure;

    public interface ILumsearchAttributeDataAccess
    {
        string GetImportedXmlCheckSum();

        AttributeGroup GetLocalizedGroupAttributeInitData(string attributeGroupReplicationId);

        ArticleAttribute GetLocalizedAttributeInitData(string attributeReplicationId);

        void SaveAttributeGroups(IList<AttributeGroup> attributeGroups); 
    }
}

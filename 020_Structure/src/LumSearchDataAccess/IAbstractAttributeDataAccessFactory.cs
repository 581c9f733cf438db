/*
 * Builds an IAttributeDataAccess instance for a given ArticleAttribute.
 */
using Structure.LumSearchDataAccess.DataStructure;

namespace Structure.LumSearchDataAccess
{
    public interface IAbstractAttributeDataAccessFactory
    {
        IAttributeDataAccess CreateDataAccess(ArticleAttribute attribute);
    }
}

/*
 * Declares an IAttributeDataAccess implementation whose one member, SaveAttributeData, takes an
 * attribute and an article id.
 */
using Structure.LumSearchDataAccess.DataStructure;
using System;

namespace Structure.LumSearchDataAccess {
    public class TaggedAttributeDataAccessDxb : IAttributeDataAccess {
        public bool SaveAttributeData(ArticleAttribute attribute, int articleId) {
            throw new NotImplementedException();
        }
    }
}

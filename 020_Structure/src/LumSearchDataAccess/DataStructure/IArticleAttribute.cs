/*
 * Contract for an article attribute with id, replication id, localized name, data state, nested
 * details, int-keyed translations and an untyped Data value.
 */
namespace Structure.LumSearchDataAccess.DataStructure
{
    using System.Collections.Generic;

    public interface IArticleAttribute
    {
        int Id { get; set; }

        string ReplicationId { get; set; }

        string LocalizedDisplayName { get; set; }

        DataState DataState { get; set; }

        List<ArticleAttribute> Details { get; set; }

        List<KeyValuePair<int, string>> Translations { get; set; } 

        object Data { get; set; }
    }
}

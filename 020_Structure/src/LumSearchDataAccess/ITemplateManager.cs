/*
 * Creates, loads by id, saves and deletes AttributeTemplate objects. Deletion accepts either the
 * template or its id.
 */
namespace Structure.LumSearchDataAccess
{
    using Structure.LumSearchDataAccess.DataStructure;

    public interface ITemplateManager
    {
        AttributeTemplate CreateTemplate();

        AttributeTemplate LoadTemplate(int id);

        void SaveTemplate(AttributeTemplate template);

        void DeleteTemplate(AttributeTemplate template);

        void DeleteTemplate(int id);
    }
}

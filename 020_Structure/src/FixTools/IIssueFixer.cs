/*
 * Contract for database repair steps: UpdateRequired reports from version information whether
 * FixIssue applies.
 */
namespace Structure.FixTools
{
    public interface IIssueFixer
    {
        void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation);
        bool UpdateRequired(DatabaseVersionInformation versionInformation);
    }
}

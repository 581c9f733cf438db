/*
 * Moves nodes of the ProjectRegion, OpenWorkspace, Templates and DcLampCatalog subtypes from
 * parent TopNode.Assigned to TopNode.Pool with a single UPDATE on NodeLink.ParentID. Only links
 * whose parent is Assigned are changed; links under other parents stay as they are.
 */
using StructureEnums;

namespace Structure.FixTools
{
    internal sealed class RegionalizationParentNodeFixer : IIssueFixer
    {
        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate,
            DatabaseVersionInformation versionInformation)
        {
            using (var dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate))
            {
                dba.OpenDBConnection();
                var regionSubNodeTypes = new[]
                    { (int)NodeSubTypes.ProjectRegion, (int)NodeSubTypes.OpenWorkspace, (int)NodeSubTypes.Templates }
                    .Select(x => x.ToString());

                // Placeholders: {0} is the comma list of three subtype IDs, {1} is DcLampCatalog,
                // {2} is the old parent and {3} is the new parent.
                var sqlStatement =
                    "UPDATE NodeLink SET NodeLink.ParentID = {3} WHERE (NodeLink.ChildID IN" +
                    "     (SELECT Node.ID FROM Node" +
                    "         WHERE NodeSubTypeID IN ({0})" +
                    "         OR NodeSubTypeID = {1}))" +
                    " AND NodeLink.ParentID = {2};";
                var commandText = string.Format(sqlStatement, string.Join(", ", regionSubNodeTypes), (int)NodeSubTypes.DcLampCatalog,
                    (int)TopNode.Assigned, (int)TopNode.Pool);

                dba.ExecuteDBNonQuery(commandText);
                dba.CloseDBConnection();
            }
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            return new Version(versionInformation.LastOpenendWithDmsVersion) <=
                   new Version(3, 9, 0, 0);
        }
    }
}

/*
 * For each parent node that has an information record of type 32 but none of type 69, adds a type
 * 69 record whose numeric value is derived from the type 32 value, and links it to that parent.
 * Existing records of both types are left as they are. The query result is read once and then
 * processed parent by parent inside one connection scope.
 */
using System.Data;
using Dial.Data.OleDatabases;
using StructureEnums;

namespace Structure.FixTools
{
    internal sealed class OverrideModelGeometryEnumFixer : IIssueFixer
    {
        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate,
            DatabaseVersionInformation versionInformation)
        {
            using (var dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate))
            {
                using (var dbaConnectionScope = new DbaConnectionScope(dba))
                {
                    using (var dt = GetCurrentInfoFromDbs(dbaConnectionScope.Dba))
                    {
                        ConvertOverrideInfosToNewEnumInfos(dbaConnectionScope.Dba, dt);
                    }
                }
            }
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            return Helper.IsSecondVersionBigger(versionInformation.LastOpenendWithDmsVersion, "3.9.0.1");
        }

        private DataTable GetCurrentInfoFromDbs(DBA dba)
        {
            // An information record linked to several parents appears once per parent, so each
            // parent is judged on its own links.
            const string sql =
                "SELECT Info.Id, InfoLink.ParentId, Info.NumericContent, Info.InformationTypeID FROM Information AS Info INNER JOIN InformationLink AS InfoLink ON Info.Id = InfoLink.ChildId WHERE Info.InformationTypeID = 32 OR Info.InformationTypeID = 69";
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            const bool v = false;

            return dba.ExecuteDBQuery(sql, parameters, v);
        }

        private void ConvertOverrideInfosToNewEnumInfos(DBA dba, DataTable dt)
        {
            var dataRows = dt.Rows.Cast<DataRow>();
            // Field<int> throws when ParentId is null or not an Int32.
            var rowsGroupedByParentId = dataRows.GroupBy(row => row.Field<int>("ParentId"));

            var oldEnumInfoTypeId = 32;
            var newEnumInfoTypeId = 69;

            foreach (var rows in rowsGroupedByParentId)
            {
                var infoTypeIdOfSiblings = rows.Select(row => row.Field<int>("InformationTypeID"));
                var possiblyDoubleInfo = rows.FirstOrDefault(row => row.Field<int>("InformationTypeID") == oldEnumInfoTypeId);

                // Example: parent 100 with {32} is converted; parent 101 with {32, 69} and parent
                // 102 with {69} are skipped, so a second run adds no duplicates.
                if (possiblyDoubleInfo == null || (infoTypeIdOfSiblings.Contains(newEnumInfoTypeId)))
                {
                    continue;
                }

                var parentId = rows.Key;
                // Only the first type 32 row of a parent is used; 0 maps to Overrideable, and any
                // other value, for example 1 or -1, maps to NotOverrideable.
                var value = possiblyDoubleInfo.Field<double>("NumericContent");
                var enumValue =
                    (value.Equals(0)
                        ? OverrideModelGeometryEnum.Overrideable
                        : OverrideModelGeometryEnum.NotOverrideable);
                // Each new record gets the next free Information ID and is saved before it is
                // linked to the parent.
                var newInfo = new Information
                {
                    ID = dba.GetNextFreeID(TableNames.Information.ToString()),
                    InformationTypeID = 69,
                    NumericContent = (double) enumValue,
                    Content = string.Empty
                };

                dba.SaveInformation(newInfo);
                dba.CreateLink(parentId, TableNames.NodeXNode, newInfo.ID, TableNames.Information);
            }
        }
    }
}

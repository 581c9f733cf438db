/*
 * Removes links of nodes that hang under no parent, then runs the DBA's general cleanup on the
 * same database. CleanupNodes collects every node with an ID above 10 that is never a child in
 * NodeLink, and calls DeleteLink with parent 0 for each. It then does the same for the subnodes of
 * node 0, all in one transaction that is rolled back and rethrown on any failure. CleanupDatabase
 * runs afterwards on a fresh connection, and because UpdateRequired returns true, the fix runs on
 * every pass.
 */
using System.Data;
using Dial.Data.OleDatabases;
using StructureEnums;

namespace Structure.FixTools
{
    internal sealed class OrphansFixer : IIssueFixer
    {
        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate,
            DatabaseVersionInformation versionInformation)
        {
            CleanupNodes(pathToDatabaseToUpdate, connectionStringTemplate);
            CleanupDatabase(pathToDatabaseToUpdate, connectionStringTemplate);
        }

        private void CleanupNodes(string pathToDatabaseToUpdate, string connectionStringTemplate)
        {
            using (var dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate))
            {
                try
                {
                    dba.OpenDBConnection();
                    dba.BeginTransaction();

                    // Find and delete all orphan nodes
                    const string sql =
                        "SELECT Node.ID AS NodeID, NodeType.[Label] AS NodeType FROM NodeType INNER JOIN (Node LEFT JOIN NodeLink ON Node.[ID] = NodeLink.[ChildID]) ON NodeType.ID = Node.NodeTypeID WHERE (((Node.ID)>10) AND ((NodeLink.ChildID) Is Null))";
                    var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    using (DataTable dtOrphanNodes = dba.ExecuteDBQuery(sql, parameters, true))
                    {
                        for (var i = 0; i < dtOrphanNodes.Rows.Count; i++)
                        {
                            var nodeId = Convert.ToInt32(dtOrphanNodes.Rows[i]["NodeID"]);
                            dba.DeleteLink(0, nodeId, TableNames.NodeXNode, true);
                        }

                        // Find and delete all subnodes without parents
                        var subNodes = dba.GetSubNodes(0);
                        foreach (var sn in subNodes)
                        {
                            dba.DeleteLink(0, sn.Id, TableNames.NodeXNode, true);
                        }

                        // Commit happens only after both loops succeed; an exception rolls back
                        // both, and rethrowing it means CleanupDatabase is never reached.
                        dba.EndTransaction();
                    }
                }
                catch
                {
                    dba.RollBackTransaction();
                    throw;
                }
                finally
                {
                    dba.CloseDBConnection();
                }
            }
        }

        private void CleanupDatabase(string pathToDatabaseToUpdate, string connectionStringTemplate)
        {
            using (var dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate))
            {
                try
                {
                    dba.OpenDBConnection();
                    // Runs without a transaction, and only after CleanupNodes has committed; the
                    // info cleanup runs before the database cleanup.
                    dba.CleanUpUnusedInfos();
                    dba.CleanUpDatabase();
                }
                finally
                {
                    dba.CloseDBConnection();
                }
            }
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            return true;
        }
    }
}

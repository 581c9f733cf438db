/*
 * Finds each node of type 2, subtype 0 that has two or more child nodes of the same type and
 * subtype, where each such child has at least one child of type 1, subtype 1. It then inserts a
 * new optional geometry combi between that parent and those children. The query result is first
 * grouped into a dictionary from parent ID to child IDs, and each qualifying parent is then
 * rewritten in its own transaction, with a log entry before and after. Parents with only one such
 * child are left unchanged.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Windows.Forms;
using StructureEnums;

namespace Structure.FixTools
{
    internal sealed class EquipmentFixer : IIssueFixer
    {
        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            using (var dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate))
            {
                using (var scope = new DbaConnectionScope(dba))
                {
                    // GROUP BY makes each row one distinct parent/child pair, and the two-level
                    // join keeps only children that have at least one grandchild of type 1,
                    // subtype 1.
                    string command = @"SELECT Node.ID AS LeoGC, Node_1.ID AS EqGC, Count(Node_2.ID) AS Anzahl
                    FROM (((Node INNER JOIN NodeLink ON Node.ID = NodeLink.ParentID) INNER JOIN Node AS Node_1 ON NodeLink.ChildID = Node_1.ID) INNER JOIN NodeLink AS NodeLink_1 ON Node_1.ID = NodeLink_1.ParentID) INNER JOIN Node AS Node_2 ON NodeLink_1.ChildID = Node_2.ID
                    WHERE (((Node_1.NodeTypeID)=2) AND ((Node_1.NodeSubTypeID)=0) AND ((Node.NodeTypeID)=2) AND ((Node.NodeSubTypeID)=0) AND ((Node_2.NodeTypeID)=1) AND ((Node_2.NodeSubTypeID)=1))
                    GROUP BY Node.ID, Node_1.ID ORDER BY Node.ID;";
                    using (var dt = scope.Dba.ExecuteDBQuery(command))
                    {
                        // Keyed by parent node ID; each list holds that parent's qualifying child
                        // IDs in the order the rows arrive, with no duplicates because the pairs
                        // are grouped.
                        var dictToFix = new Dictionary<int, List<int>>();
                        foreach (DataRow row in dt.Rows)
                        {
                            int geometryCombiGeometryId = Convert.ToInt32(row["LeoGC"]);
                            int equipmentGeometryId = Convert.ToInt32(row["EqGC"]);
                            if (!dictToFix.TryGetValue(geometryCombiGeometryId, out var gcsInFixList))
                            {
                                dictToFix[geometryCombiGeometryId] = new List<int> { equipmentGeometryId };
                            }
                            else
                            {
                                gcsInFixList.Add(equipmentGeometryId);
                            }
                        }

                        foreach (int gcId in dictToFix.Keys)
                        {
                            // A single child needs no grouping. Example: parent 10 with children
                            // 20 and 21 gets a new optional node N and the links 10→N, N→20 and
                            // N→21, and loses the links 10→20 and 10→21.
                            if (dictToFix[gcId].Count >= 2)
                            {
                                var lampOpt = new GeometryCombiOptional();
 
                                scope.Dba.AddLoggingInformation(LoggingEvent.DbUpdateStarted, Application.ProductVersion, "Contoso Lighting", $"GeometryCombi {gcId} has multiple equipments", false);
                                // Begun after the start log entry and ended after the finish log
                                // entry, so saving the new node, linking it to the parent and
                                // relinking all children of this one parent share one transaction.
                                scope.Dba.BeginTransaction();
                                // The returned ID is the new node that becomes the children's
                                // parent.
                                int optionalGcId = scope.Dba.SaveGeometryCombiOptional(lampOpt, true);

                                scope.Dba.CreateLink(gcId, TableNames.Geometrycombi, optionalGcId, TableNames.Geometrycombi, 0, true);

                                // delete old link and create optional links between geometry combis
                                foreach (int equId in dictToFix[gcId])
                                {
                                    scope.Dba.DeleteLink(gcId, equId, TableNames.Geometrycombi, true);
                                    scope.Dba.CreateLink(optionalGcId, TableNames.Geometrycombi, equId, TableNames.Geometrycombi, 0, true);
                                }

                                scope.Dba.AddLoggingInformation(LoggingEvent.DbUpdateFinished, Application.ProductVersion, "Contoso Lighting", $"GeometryCombi {gcId}: equipments are optional now", true);
                                scope.Dba.EndTransaction();
                            }
                        }
                    }
                }
            }
        }
        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            if (!Helper.IsSecondVersionBigger(versionInformation.LastOpenendWithDmsVersion, "3.3.9.9"))
                if (Helper.IsSecondVersionBigger(versionInformation.LastOpenendWithDmsVersion, "3.4.0.6"))
                    return true;
            return false;
        }
    }
}

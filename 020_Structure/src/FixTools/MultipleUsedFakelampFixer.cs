/*
 * Finds lamp geometry nodes that are linked under more than one parent geometry and gives every
 * extra parent its own copy of the lamp. The query returns (ParentGeometry, LampGeometry) pairs,
 * and rows are grouped by lamp, so each group with more than one row is handled by
 * FixMultipleFakeLamp. In that group the first parent keeps the original lamp, while each other
 * parent gets a newly saved copy, and its old link is swapped for a link to the copy inside a
 * transaction. Failures are added to the caller's error list and are not thrown.
 */
using System.Data;
using Structure;
using StructureEnums;

namespace Structure.FixTools
{
    internal sealed class MultipleUsedFakelampFixer : IIssueFixer
    {
        /// <summary>
        /// List owned by the caller; this class only appends to it.
        /// </summary>
        private readonly List<ErrorItem> _errors;
        private string _pathToDatabase;

        public MultipleUsedFakelampFixer(List<ErrorItem> errors)
        {
            _errors = errors;
        }


        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate,
            DatabaseVersionInformation versionInformation)
        {
            if (string.IsNullOrEmpty(pathToDatabaseToUpdate) || !System.IO.File.Exists(pathToDatabaseToUpdate))
            {
                return;
            }

            _pathToDatabase = pathToDatabaseToUpdate;
            using (var dba = new DBA(_pathToDatabase, false, connectionStringTemplate))
            {
                try
                {
                    dba.OpenDBConnection();

                    // Each result row pairs a parent node with a lamp geometry node linked below
                    // it; only lamp data with IsAbsolutePhotometry = 1 are included.
                    string loadOfQueryUsingLampId =
                        "SELECT Node.ID AS ParentGeometry, Link.ParentID AS LampGeometry FROM Node INNER JOIN (NodeLink INNER JOIN (LampData INNER JOIN Link ON LampData.ID = Link.ChildID) ON NodeLink.ChildID = Link.ParentID) ON Node.ID = NodeLink.ParentID WHERE (((Link.ChildTableNameID)=12) AND ((LampData.IsAbsolutePhotometry)=1) AND ((Node.NodeTypeID)=2) AND ((Node.NodeSubTypeID)=0)) ORDER BY Link.ParentID;";

                    using (DataTable rawAllFakeLamps =
                           dba.ExecuteDBQuery(loadOfQueryUsingLampId, null, false))
                    {
                        // Example: lamp 40 under parents 10, 11 and 12 forms a group of three, so
                        // parent 10 keeps lamp 40 and parents 11 and 12 each receive a copy; a
                        // lamp with one parent is left alone.
                        rawAllFakeLamps.Rows.Cast<DataRow>()
                            .GroupBy(row => row["LampGeometry"])
                            .Where(group => group.Count() > 1)
                            .ToList()
                            .ForEach(rows => FixMultipleFakeLamp(rows, dba));
                    }
                }
                catch (Exception e)
                {
                    // Catches failures from the query or grouping; the finally block closes the
                    // connection only if it is still open.
                    _errors.Add(new ErrorItem(e, "Exception occured in MultipleUsedFakelampFixer."));
                }
                finally
                {
                    if (dba.State == ConnectionState.Open)
                    {
                        dba.CloseDBConnection();
                    }
                }
            }
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            return Helper.IsSecondVersionBigger("3.7.99.9", versionInformation.LastOpenendWithDmsVersion) &&
                   !Helper.IsSecondVersionBigger("3.8.1.0", versionInformation.LastOpenendWithDmsVersion);
        }

        private void FixMultipleFakeLamp(IGrouping<object, DataRow> fakeLampsWithParentNodes, DBA dba)
        {
            // The group key is the boxed LampGeometry value, and this cast requires that column to
            // hold an Int32.
            var lampNodeId = (int)fakeLampsWithParentNodes.Key;

            var parentNodesUsingSameFakelamp =
                fakeLampsWithParentNodes
                    .ToList()
                    .Select(row => int.Parse(row["ParentGeometry"].ToString()));

            try
            {
                // The lamp is loaded once and used as the source for every copy in this group.
                var fakelampOfParent = dba.GetLampUsingFileCache(lampNodeId);

                foreach (var parentNodeId in parentNodesUsingSameFakelamp.Skip(1))
                {
                    // -1 means no copy has been saved yet, so the catch deletes a copy only when
                    // SaveLamp returned a positive ID.
                    var newLampNodeId = -1;
                    try
                    {
                        // The copy is saved before BeginTransaction, so the rollback below covers
                        // only the link changes, and the copy has to be removed separately with
                        // DeleteLamp. A failure for one parent does not stop the remaining
                        // parents.
                        newLampNodeId = dba.SaveLamp(fakelampOfParent, true);
                        dba.BeginTransaction();

                        //Actually only delete link, because all other records are still used on nodes other than parent geometry.
                        dba.DeleteLink(parentNodeId, lampNodeId, TableNames.NodeXNode, true);
                        dba.CreateLink(parentNodeId, TableNames.NodeXNode, newLampNodeId, TableNames.NodeXNode);
                        dba.EndTransaction();
                    }
                    catch (Exception e)
                    {
                        var message = "Exception in MultipleUsedFakelampFixer. Could not fix LampNode " +
                                      fakelampOfParent.ID;
                        _errors.Add(new ErrorItem(e, message));
                        dba.RollBackTransaction();
                        if (newLampNodeId > 0)
                        {
                            dba.DeleteLamp(newLampNodeId, true);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _errors.Add(new ErrorItem(e, "Exception occured in MultipleUsedFakelampFixer. While transaction."));
            }
        }
    }
}

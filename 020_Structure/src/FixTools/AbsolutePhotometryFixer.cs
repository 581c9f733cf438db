/*
 * Moves a language-dependent info link from a node to that node's single lamp when the lamp uses
 * absolute photometry. It runs only for databases whose last-opened version falls inside a fixed
 * window. FixIssue checks the file and the version window, then queries parent/child link pairs
 * matching fixed node and info type filters. For each pair it creates the new link on the lamp and
 * deletes the old one inside a transaction. Errors are appended to the list passed to the
 * constructor instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using StructureEnums;

namespace Structure.FixTools {
    internal sealed class AbsolutePhotometryFixer:IIssueFixer {
        /// <summary>
        /// Lower bound of the version window: Helper.IsSecondVersionBigger must report the
        /// last-opened version as bigger than this.
        /// </summary>
        private const string _lastVersionWithPoint = "3.7.99.9";
        /// <summary>
        /// Upper bound of the version window: the last-opened version must not be reported as
        /// bigger than this.
        /// </summary>
        private const string _lastVersionWithoutPoint = "3.8.1.0";

        /// <summary>
        /// Shared with the caller; errors are only appended, never removed.
        /// </summary>
        private readonly List<ErrorItem> _errors;
        /// <summary>
        /// Set only after the path check passes; UpdateRequired does not read it.
        /// </summary>
        private string _pathToDatabase;

        public AbsolutePhotometryFixer(List<ErrorItem> errors) {
            _errors = errors;
        }

        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation) {
            // An empty or missing path returns without recording any error.
            if (string.IsNullOrEmpty(pathToDatabaseToUpdate) || !System.IO.File.Exists(pathToDatabaseToUpdate)) {
                return;
            }
            _pathToDatabase = pathToDatabaseToUpdate;
            if (!UpdateRequired(versionInformation)) {
                return;
            }
            //PerformUpdate
            using (var dba = new DBA(_pathToDatabase,false,connectionStringTemplate)) {
                try {
                    dba.OpenDBConnection();
                    using (var links = dba.ExecuteDBQuery("SELECT LanguageDependentInfoLink.ParentID, LanguageDependentInfoLink.ChildID FROM LanguageDependentInfo INNER JOIN (Node INNER JOIN LanguageDependentInfoLink ON Node.ID = LanguageDependentInfoLink.ParentID) ON LanguageDependentInfo.ID = LanguageDependentInfoLink.ChildID WHERE (((Node.NodeTypeID)=1) AND ((Node.NodeSubTypeID)=1) AND ((LanguageDependentInfo.DialDefined)=1) AND ((LanguageDependentInfo.LanguageDependentInfoTypeID)=7));")) {
                        foreach (DataRow row in links.Rows) {
                            var parentID = (int)row["ParentID"];
                            var linkID = (int)row["ChildID"];
                            var lamps = dba.GetEquipmentLamps(parentID);
                            // Only pairs whose parent has exactly one lamp, with absolute
                            // photometry, are changed. A parent with zero or several lamps keeps
                            // its link.
                            if(lamps.Count == 1 && lamps[0].LampData.IsAbsolutePhotometry) {
                                //Update absolute marker
                                try {
                                    // The link is created before the old one is deleted, inside
                                    // one transaction. A failure rolls back both steps, leaving
                                    // the parent with its link; the error is recorded and the loop
                                    // continues with the next row.
                                    dba.BeginTransaction();
                                    dba.CreateLink(lamps[0].ID, TableNames.Node, linkID, TableNames.LanguageDependentInfo);
                                    dba.DeleteLink(parentID, TableNames.Node, linkID, TableNames.LanguageDependentInfo);
                                    dba.EndTransaction();
                                } catch (Exception ex) {
                                    _errors.Add(new ErrorItem(ex,"Exception occured in AbsolutePhotometryFixer. While transaction."));
                                    dba.RollBackTransaction();
                                }
                            }
                        }
                    }
                } catch (Exception ex) {
                    _errors.Add(new ErrorItem(ex,"Exception occured in AbsolutePhotometryFixer."));
                } finally {
                    // Closes only if the connection is open, since opening may itself have failed.
                    // The using block then disposes the DBA.
                    if (dba.State == ConnectionState.Open) {
                        dba.CloseDBConnection();
                    }
                }
            }
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation) {
            return Helper.IsSecondVersionBigger(_lastVersionWithPoint, versionInformation.LastOpenendWithDmsVersion) &&
                   !Helper.IsSecondVersionBigger(_lastVersionWithoutPoint, versionInformation.LastOpenendWithDmsVersion);
        }

        /// <summary>
        /// Holds nothing to release; each DBA lives only inside FixIssue's using block.
        /// </summary>
        public void Dispose() {
            
        }
    }
}

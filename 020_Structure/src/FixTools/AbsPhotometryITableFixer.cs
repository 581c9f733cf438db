/*
 * Finds stored LDT and IES photometry files with absolute photometry whose intensity table differs
 * from the lamp flux, corrects the table and writes the file back. FixIssue opens one DBA
 * connection and lazily filters the LDC items through GetFileNodeId, the file cache and
 * GetLdcData. It then re-exports each match with ExportLdt or ExportIes and saves it. Read
 * failures go straight into the shared error list, while per-file write failures are gathered and
 * added as one joined ErrorItem after the connection is closed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Dial.PhotometrySuite.Core.Public;
using Dial.PhotometrySuite.Export;
using Dial.PhotometrySuite.Export.Public;
using Dial.PhotometrySuite.Import;

namespace Structure.FixTools
{
    internal sealed class AbsPhotometryITableFixer : DbSetSyncFixer
    {
        /// <summary>
        /// Error list supplied by the caller and shared with it; failures in this class are
        /// appended here instead of being thrown out of FixIssue.
        /// </summary>
        private readonly List<ErrorItem> _errors;

        public AbsPhotometryITableFixer(List<ErrorItem> errors)
        {
            _errors = errors;
        }

        public override void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            using (var dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate))
            {
                var nonParsedFileNames = new List<string>();

                try
                {
                    dba.OpenDBConnection();
                    // The query is deferred, so loading, node lookup and parsing happen while the
                    // foreach enumerates it. An exception from GetFileNodeId or int.Parse is then
                    // raised outside the per-file try and ends the whole run through the outer
                    // catch. The extension test runs on the lowercased name, so "A.LDT" matches,
                    // and items that GetLdcData could not parse come back null and are dropped by
                    // the where clause.
                    var ldcFiles = from ldcItem in dba.GetLDCItems()
                                   let ldcFileName = ldcItem.Value.ToLower()
                                   where ldcFileName.EndsWith("ldt") || ldcFileName.EndsWith("ies")
                                   let fileNameId = ldcItem.Key
                                   let fileNodeId = GetFileNodeId(dba, fileNameId)
                                   let fileContent = dba.GetFileContentUsingFileCache(int.Parse(ldcItem.Tag.ToString()))
                                   let ldcData = GetLdcData(fileContent, ldcFileName)
                                   where ldcData != null && ldcData.IsAbsolutePhotometry && ldcData.ChangeLightDistribution.DoesIdOmegaDifferFromLampFlux(0.005)
                                   select new
                                   {
                                       FileNodeId = fileNodeId,
                                       LdcFileName = ldcFileName,
                                       LdcData = ldcData
                                   };

                    foreach (var ldcFile in ldcFiles)
                    {
                        try
                        {
                            var file = dba.GetFile(ldcFile.FileNodeId);
                            // Uses the same 0.005 tolerance as the filter above, so every file
                            // reaching this line was judged to differ under that threshold.
                            ldcFile.LdcData.ChangeLightDistribution.CorrectITableInCaseOfAbsPhotometry(0.005);

                            byte[] newFileContent;
                            if (ldcFile.LdcFileName.EndsWith("ldt"))
                            {
                                newFileContent = ExportLdt(ldcFile.LdcData);
                            }
                            else if (ldcFile.LdcFileName.EndsWith("ies"))
                            {
                                newFileContent = ExportIes(ldcFile.LdcData);
                            }
                            else
                            {
                                continue;
                            }

                            // Replaces the stored bytes with the freshly exported UTF-8 content,
                            // and the previous bytes are not kept.
                            file.BinaryContent = newFileContent;
                            dba.SaveFile(file);
                        }
                        catch (Exception ex)
                        {
                            var message = $"Failed to fix ldc '{ldcFile.LdcFileName}'. Exception: {ex.Message}";
                            // Collected here so that one failing file does not stop the remaining
                            // ones.
                            nonParsedFileNames.Add(message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    var message = $"AbsPhotometryITableFixer failed: {ex.Message}";
                    _errors.Add(new ErrorItem(ex, message));
                }
                finally
                {
                    dba.CloseDBConnection();
                    // Aggregate without a seed throws on an empty sequence, hence the Any check.
                    // Two messages "A" and "B" become "A\nB", reported as a single ErrorItem.
                    if (nonParsedFileNames.Any())
                    {
                        var aggregatedErrors =
                            nonParsedFileNames.Aggregate((aggregate, err) => aggregate + "\n" + err);
                        _errors.Add(new ErrorItem(new Exception(aggregatedErrors), aggregatedErrors));
                    }
                }
            }
        }

        public override bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            return Helper.IsSecondVersionBigger(versionInformation.LastOpenendWithDmsVersion, "3.10.3.0");
        }

        private static int GetFileNodeId(DBA dba, int filenameId)
        {
            // Finds the parent node that links to this filename record. First throws when no Link
            // row matches, and that exception surfaces during the query enumeration in FixIssue.
            string query = $"SELECT ParentId FROM Link Where ChildTableNameId = {26} AND ChildId = {filenameId}";
            using (var result = dba.ExecuteDBQuery(query))
            {
                return result.Rows.OfType<DataRow>().Select(row => row.Field<int>("ParentId")).First();
            }
        }
        
        /// <summary>
        /// Records the error and returns null on any parse failure, so one unreadable file only
        /// drops out of the candidate set.
        /// </summary>
        private IPhotometryData GetLdcData(byte[] ldc, string ldcFileName)
        {
            try
            {
                using (var memStreamLdt = (new MemoryStream(ldc)))
                {
                    return Dial.PhotometrySuite.Import.Module.CreatePhotometryParser(LorReturnMode.LumMode).Parse(memStreamLdt, false, 0.05);
                }
            }
            catch (Exception ex)
            {
                _errors.Add(new ErrorItem(ex, $"AbsPhotometryITableFixer: failed to read ldc '{ldcFileName}'"));
                return null;
            }
        }

        private static byte[] ExportLdt(IPhotometryData ldcData)
        {
            return Dial.PhotometrySuite.Export.Module.CreateLdtExport().ExportAsByteArray(ldcData, System.Text.Encoding.UTF8);
        }

        private static byte[] ExportIes(IPhotometryData ldcData)
        {
            return Dial.PhotometrySuite.Export.Module.CreateIesExport().ExportAsByteArray(ldcData, System.Text.Encoding.UTF8);
        }
    }
}

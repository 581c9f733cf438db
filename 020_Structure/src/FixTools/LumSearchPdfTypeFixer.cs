/*
 * Renames Information entries with InformationTypeID 19 from LUMsearchPDF1–LUMsearchPDF5 to
 * LUMsearchPDF0–LUMsearchPDF4, on a connection that is closed in finally.
 */
namespace Structure.FixTools
{
    /// <summary>
    /// Class for shifting the LUMsearch PDF information entries down by one index
    /// </summary>
    internal sealed class LumSearchPdfTypeFixer : IIssueFixer
    {
        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {

            // No path check is made before the connection is built, and a failure to open or
            // update is thrown to the caller.
            using (DBA dbWriter = new(pathToDatabaseToUpdate, false, connectionStringTemplate))
            {
                try
                {
                    // The updates run in ascending order so each entry moves exactly once. A PDF3
                    // entry becomes PDF2 in the third update, and the later updates only match
                    // PDF4 and PDF5. In descending order, entries would cascade all the way down
                    // to PDF0. Each call shifts the entries again, because nothing marks them as
                    // done.
                    dbWriter.OpenDBConnection();
                    //FIRST Replacement:
                    dbWriter.ExecuteDBNonQuery("UPDATE Information SET Content = 'LUMsearchPDF0' WHERE InformationTypeID = 19 AND Content = 'LUMsearchPDF1'", null, false);

                    //SECOND Replacement:
                    dbWriter.ExecuteDBNonQuery("UPDATE Information SET Content = 'LUMsearchPDF1' WHERE InformationTypeID = 19 AND Content = 'LUMsearchPDF2'", null, false);

                    //THIRD Replacement:
                    dbWriter.ExecuteDBNonQuery("UPDATE Information SET Content = 'LUMsearchPDF2' WHERE InformationTypeID = 19 AND Content = 'LUMsearchPDF3'", null, false);

                    //FOURTH Replacement:
                    dbWriter.ExecuteDBNonQuery("UPDATE Information SET Content = 'LUMsearchPDF3' WHERE InformationTypeID = 19 AND Content = 'LUMsearchPDF4'", null, false);
                    //FIFTH Replacement:
                    dbWriter.ExecuteDBNonQuery("UPDATE Information SET Content = 'LUMsearchPDF4' WHERE InformationTypeID = 19 AND Content = 'LUMsearchPDF5'", null, false);
                }
                finally
                {
                    dbWriter.CloseDBConnection();
                }
            }
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            // versions prior 3.9.1.0 has this inconsistency bug
            return Helper.IsSecondVersionBigger(versionInformation.LastOpenendWithDmsVersion, "3.9.1.0");
        }
    }
}

/*
 * Fills in missing article update GUIDs by calling SetMissingArticleUpdateGuids on a connection
 * opened for this call and closed in finally.
 */
namespace Structure.FixTools
{
    /// <summary>
    /// Implements <see cref="IIssueFixer"/> interface to provide postproc action.
    /// </summary>
    internal sealed class MissingArticleUpdateGuidFixer : IIssueFixer
    {
        //can't be readonly because of parameter
        private DBA _dba;

        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            _dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate);

            try
            {
                _dba.OpenDBConnection();
                _dba.SetMissingArticleUpdateGuids();
            }
            finally
            {
                _dba.CloseDBConnection();
            }
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            // Returns true for any version information, since the argument is never read.
            return true;
        }

        public void Dispose()
        {
            _dba?.Dispose();
        }
    }
}

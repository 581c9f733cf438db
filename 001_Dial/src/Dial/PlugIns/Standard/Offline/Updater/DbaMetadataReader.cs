/*
 * Supplies a database timestamp for update detection: it opens the DBA connection if it is closed,
 * reads the DBTimestamp status as a long, then closes the connection.
 */
using Dial.Catalogues.UpdateDetection;
using Structure;

namespace Dial.PlugIns.Standard.Offline.Updater
{
    public class DbaMetadataReader(DBA dba) : IDatabaseMetadataReader
    {
        public long GetTimestamp()
        {
            if (dba.State == System.Data.ConnectionState.Closed)
            {
                dba.OpenDBConnection();
            }
            var dbTimestamp = Convert.ToInt64(dba.GetDatabaseStatus("DBTimestamp", false));
            dba.CloseDBConnection();
            return dbTimestamp;
        }
    }
}

/*
 * Holds two values that FillFromDba reads from a DBA handle: the incremental database version, and
 * the database status entry named MinRequiredDMTVersion, which is stored as
 * LastOpenendWithDmsVersion.
 */
using StructureEnums;

using DialPlaLib;

namespace Structure
{
    public class DatabaseVersionInformation
    {
        public int PreviousDatabaseVersion
        {
            get;
            set;
        }

        public string LastOpenendWithDmsVersion
        {
            get;
            set;
        }

        public void FillFromDba(DBA dba)
        {
            PreviousDatabaseVersion = DatabaseStructureUpdater.GetIncrementalDatabaseVersion(dba, false);
            LastOpenendWithDmsVersion = dba.GetDatabaseStatus("MinRequiredDMTVersion", false);
        }
    }
}

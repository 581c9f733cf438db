/*
 * Reports timestamp 0 for the database that has no catalogue file.
 */
using Dial.Catalogues.UpdateDetection;

namespace Dial.PlugIns.Standard.Offline.Updater
{
    public class NullMetadataReader : IDatabaseMetadataReader
    {
        public long GetTimestamp()
        {
            return 0;
        }
    }
}

/*
 * Holds a nullable DBA handle, a reduced-images flag and an internal database name.
 */
using Structure;

namespace Dial.PlugIns.Standard.Offline.Model
{
    public class DbaRepository
    {
        public DBA? Dba { get; set; }

        public bool UseReducedImages { get; set; }

        public string DatabaseInternalName { get; set; } = string.Empty;
    }
}

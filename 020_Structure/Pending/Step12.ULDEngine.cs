// Pending until step 12 (luminaire data for the design program): src/ULDEngine.cs stays out of
// the build until then. DBA reads its WriteUserDefinedProperties switch before it calls
// UserPropertyProvider.SetUserProperties; the user-defined properties are written for the
// luminaire data that step 12 builds, so until then the switch is off and SetUserProperties says
// so. Step 12 deletes this file.
using System;
using Structure;

namespace Structure
{
    public static partial class ULDEngine
    {
        public static bool WriteUserDefinedProperties;
        public static bool WriteAccessoryProperties;
    }
}

namespace StructureRepositories
{
    public partial class UserPropertyProvider
    {
        public void SetUserProperties(Article article)
        {
            SetUserProperties(article, false);
        }

        public void SetUserProperties(Article article, bool transaction)
        {
            throw new NotSupportedException("User-defined properties are written for the luminaire data of step 12.");
        }
    }
}

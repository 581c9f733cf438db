using System;

namespace Dial.Catalogues.UpdateDetection
{
    public interface IUpdateDetector
    {
        /// <summary>
        /// Raised once per check: true when an update is available, false when not, null when the
        /// check failed or was aborted.
        /// </summary>
        event Action<bool?> IsUpdateAvailable;

        void CheckForDatabaseUpdate();

        void AbortUpdateCheck();
    }
}

/*
 * Wraps several detectors behind one IUpdateDetector. Each detector's check runs in order with a
 * temporary handler that captures its answer, and the combined result is raised once at the end.
 */
using System;
using System.Collections.Generic;

namespace Dial.Catalogues.UpdateDetection
{
    /// <summary>
    /// Runs several detectors in turn and reports once: true if any found an update, null if none
    /// did and any check failed, else false.
    /// </summary>
    public class CompositeUpdateDetector : IUpdateDetector
    {
        readonly IList<IUpdateDetector> _updateDetectors;

        public CompositeUpdateDetector(IList<IUpdateDetector> updateDetectors)
        {
            _updateDetectors = updateDetectors;
        }

        public event Action<bool?> IsUpdateAvailable;

        public void CheckForDatabaseUpdate()
        {
            bool? updateAvailable = false;
            foreach (IUpdateDetector detector in _updateDetectors)
            {
                bool? result = null;
                // Capture relies on the detector raising its event before CheckForDatabaseUpdate
                // returns; a detector that raises later, or never, counts as null.
                Action<bool?> handler = available => result = available;
                detector.IsUpdateAvailable += handler;
                try
                {
                    detector.CheckForDatabaseUpdate();
                }
                finally
                {
                    // The handler is removed in finally, so a throwing detector is left with no
                    // handler attached.
                    detector.IsUpdateAvailable -= handler;
                }

                if (result == true)
                {
                    updateAvailable = true;
                    break;
                }
                // A later false does not undo null: false, null, false gives null, while null then
                // true gives true.
                if (result == null) updateAvailable = null;
            }

            IsUpdateAvailable?.Invoke(updateAvailable);
        }

        public void AbortUpdateCheck()
        {
            foreach (IUpdateDetector detector in _updateDetectors) detector.AbortUpdateCheck();
        }
    }
}

// Pending until step 10 (the PhotometrySuite stand-in): src/FixTools/AbsPhotometryITableFixer.cs
// stays out of the build until then, and this class takes its place in DatabaseStructureUpdater's
// list. It needs the same version, and reports through the updater's error list that it cannot
// run yet. Step 10 deletes this file.
using System;
using System.Collections.Generic;

namespace Structure.FixTools
{
    internal sealed class AbsPhotometryITableFixer : DbSetSyncFixer
    {
        private readonly List<ErrorItem> _errors;

        public AbsPhotometryITableFixer(List<ErrorItem> errors)
        {
            _errors = errors;
        }

        public override void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            var exception = new NotSupportedException("Reading and writing LDT/IES files needs the PhotometrySuite stand-in (step 10).");
            _errors.Add(new ErrorItem(exception, "AbsPhotometryITableFixer failed: " + exception.Message));
        }

        public override bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            return Helper.IsSecondVersionBigger(versionInformation.LastOpenendWithDmsVersion, "3.10.3.0");
        }
    }
}

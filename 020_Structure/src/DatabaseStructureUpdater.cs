/*
 * Brings an existing product database up to the structure, enum set and data rules this build
 * expects. UpdateDatabase writes an embedded template database to a temporary file. On one open
 * connection it then compares the structure against that template, imports enums and stamps the
 * minimum version. It fills the version information and closes the connection before the data
 * fixers run, and those fixers receive the path and connection template rather than the open
 * connection. The version information object gathered along the way is what each fixer consults to
 * decide whether it applies. Failures are collected in a shared error list rather than thrown, and
 * the boolean results only report whether the steps succeeded.
 */
using StructureEnums;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.OleDb;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using DBStructureComparer;
using Structure.FixTools;

namespace Structure
{
    public class DatabaseStructureUpdater
    {
        /// <summary>
        /// Collects failures reported by this class and by the fixers that receive the list in
        /// their constructors; nothing here clears it, so errors accumulate across calls on the
        /// same instance.
        /// </summary>
        private readonly List<ErrorItem> _errors = new List<ErrorItem>();

        /// <summary>
        /// Re-raised from the absolute equipment fixer; handlers are attached only while that fixer
        /// runs.
        /// </summary>
        public event Action<string> ProgressChanged;
        public event Action EquipmentUpdateFinished;

        private const string MergeLEDsOptionKey = "MergeLEDs";
        /// <summary>
        /// Structure version this build targets. The embedded template must carry exactly this
        /// value, and a database already at or above it skips the structure comparison.
        /// </summary>
        private const int _constIncrementalDatabaseVersion = 29;

        public List<ErrorItem> GetErrors()
        {
            // Returns a copy so callers can enumerate it while further updates add errors.
            return _errors.ToList();
        }

        public bool UpdateDatabaseIfRequired(DBA dba, bool transaction)
        {
            // Delegates using the path and connection template taken from the given DBA.
            return UpdateDatabase(dba.PathToDatabaseFile, dba.ConnectionStringTemplate);
        }

        public bool UpdateDatabase(string pathToDatabaseToUpdate, string connectionStringTemplate = null)
        {
            var bOk = true;
            using (var productDatabaseAccess = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate))
            {
                // A fresh GUID name in the temp folder keeps concurrent updates from writing the
                // same template file.
                var pathToTemplateDatabase = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".tmp");
                try
                {
                    DeserializeTemplateDatabaseToFile(pathToTemplateDatabase);
                    productDatabaseAccess.OpenDBConnection();
                    // The &= chain keeps running later steps after one reports false, while the
                    // overall result stays false.
                    bOk &= UpdateDatabaseStructure(productDatabaseAccess, pathToTemplateDatabase);
                    bOk &= UpdateEnums(productDatabaseAccess);
                    bOk &= SetRequiredDmsVersion(productDatabaseAccess);
                    // Called after the structure step and SetRequiredDmsVersion have stored
                    // PreviousDatabaseVersion and LastOpenendWithDmsVersion on the same object,
                    // which the fixers then consult.
                    productDatabaseAccess.VersionInformation.FillFromDba(productDatabaseAccess);
                    productDatabaseAccess.CloseDBConnection();
                    // An exception from a fixer's UpdateRequired check escapes RunFixer and
                    // reaches the catch below, so the remaining fixers are skipped and the update
                    // returns false.
                    FixDataIssuesIfRequired(pathToDatabaseToUpdate, connectionStringTemplate, pathToTemplateDatabase, productDatabaseAccess.VersionInformation);
                    DeleteTemplateDatabase(pathToTemplateDatabase);
                }
                catch (Exception e)
                {
                    // Any exception in the sequence, including template extraction, marks the
                    // whole update as failed.
                    _errors.Add(new ErrorItem(e, "UpdateDatabase() failed to update productive database."));
                    productDatabaseAccess.CloseDBConnection();
                    return false;
                }
                finally
                {
                    // Removes the temporary template when an exception stopped the sequence before
                    // DeleteTemplateDatabase ran.
                    if (System.IO.File.Exists(pathToTemplateDatabase)) System.IO.File.Delete(pathToTemplateDatabase);
                }

                productDatabaseAccess.CloseDBConnection();
                return bOk;
            }
        }

        private bool UpdateDatabaseStructure(DBA productDatabaseAccess, string pathToTemplateDatabase)
        {
            // A missing or unparsable stored version reads as 0, so such a database always goes
            // through the comparison.
            var incrementalDatabaseVersion = GetIncrementalDatabaseVersion(productDatabaseAccess, false);
            // Recorded before the early return so fixers can tell which version the database had
            // before this run, for example 27 when the template is at 29.
            productDatabaseAccess.VersionInformation.PreviousDatabaseVersion = incrementalDatabaseVersion;
            if (incrementalDatabaseVersion >= _constIncrementalDatabaseVersion)
                return true;
            var bOk = false;
            using (var templateDatabaseAccess = new DBA(pathToTemplateDatabase, false, productDatabaseAccess.ConnectionStringTemplate))
            using (new DbaConnectionScope(templateDatabaseAccess))
            {
                try
                {
                    // This overload returns true or throws; the catch turns a throw, such as the
                    // template version mismatch, into a logged error and a false result.
                    bOk = UpdateDatabaseStructure(productDatabaseAccess, templateDatabaseAccess);
                }
                catch (Exception e)
                {
                    _errors.Add(new ErrorItem(e, "UpdateDatabaseStructure() caught an unhandled exception from UpdateDatabaseIfRequired()"));
                }

                if (!bOk)
                    _errors.Add(new ErrorItem(null, "UpdateDatabaseStructure() failed to update database structure."));
                return bOk;
            }
        }

        private bool UpdateDatabaseStructure(DBA productiveDba, DBA templateDba)
        {
            // Stops before comparing when the embedded template does not carry the compiled
            // version, so the product database is never stamped with a version its template did
            // not have.
            var version = GetIncrementalDatabaseVersion(templateDba, false);
            if (version != _constIncrementalDatabaseVersion)
                throw new ProductException("Included template database version differs from compiled constant.");
            // Repeats the caller's check so this overload also holds when called on its own.
            if (version <= productiveDba.VersionInformation.PreviousDatabaseVersion)
                return true;

            DBStructureCompare comp = new DBStructureCompare();
            // The template is passed first and the product database second; the result is a flag
            // set, tested below for Fixed.
            var cmpResult = comp.Compare(templateDba.OleDbConnection, productiveDba.OleDbConnection, true);
            // The product connection is reopened before the status and logging writes that follow.
            productiveDba.CloseDBConnection();
            productiveDba.OpenDBConnection();
            // The version is stamped only when the comparer reports Fixed; otherwise the stored
            // version stays below the constant and the comparison runs again on the next update,
            // while this method still returns true.
            if ((cmpResult & CompareResult.Fixed) == CompareResult.Fixed)
                productiveDba.SetDataBaseStatus("IncrementalDatabaseVersion", version.ToString(CultureInfo.InvariantCulture), false);

            // The comparer result is logged both by name and as its integer value, whatever it
            // was.
            productiveDba.AddLoggingInformation(LoggingEvent.UpdateDBStructure, Application.ProductVersion, "Sample Vendor Ltd", $"Comparer result: {cmpResult} ({(int)cmpResult})", false);

            return true;
        }

        private void DeserializeTemplateDatabaseToFile(string pathToTemplateDatabase)
        {
            // The template ships as an embedded byte array; WriteAllBytes overwrites any file
            // already at that path.
            System.IO.File.WriteAllBytes(pathToTemplateDatabase, FileResource.TemplateDatabase);
        }

        private void DeleteTemplateDatabase(string pathToTemplateDatabase)
        {
            try
            {
                // A failed delete is only logged; the finally block in UpdateDatabase tries once
                // more.
                System.IO.File.Delete(pathToTemplateDatabase);
            }
            catch (Exception e)
            {
                _errors.Add(new ErrorItem(e, "Failed to delete temporary template database."));
            }
        }

        private bool SetRequiredDmsVersion(DBA testDba)
        {
            var bOk = true;
            // The stored minimum is copied into the version information before any early return,
            // so fixers see it whichever application runs the update.
            var minRequiredDmsVersion = testDba.GetDatabaseStatus("MinRequiredDMTVersion", false);
            testDba.VersionInformation.LastOpenendWithDmsVersion = minRequiredDmsVersion;
            // Only the application named Database Editor raises the minimum required version and
            // the related status entries.
            if (!string.Equals(Application.ProductName, "Database Editor"))
                return bOk;
            // Leaves the stored values unchanged when the helper reports the stored minimum as the
            // bigger version; otherwise the running version becomes the new minimum, enum version
            // and structure version.
            if (Helper.IsSecondVersionBigger(Application.ProductVersion, minRequiredDmsVersion))
                return bOk;

            try
            {
                testDba.SetDataBaseStatus("MinRequiredDMTVersion", Application.ProductVersion, false);
                testDba.VersionInformation.LastOpenendWithDmsVersion = Application.ProductVersion;
                testDba.SetDataBaseStatus("EnumVersion", Application.ProductVersion, false);
                testDba.SetDataBaseStatus("DBStructure", Application.ProductVersion, false);
            }
            catch (Exception e)
            {
                _errors.Add(new ErrorItem(e, "Exception occured in SetRequiredDmsVersion()."));
                bOk = false;
            }

            return bOk;
        }

        private static string GetAssemblyFileVersion(Assembly assembly)
        {
            var fvi = FileVersionInfo.GetVersionInfo(assembly.Location);
            return fvi.FileVersion;
        }

        private static string GetAssemblyName(Assembly enumAssembly)
        {
            var assemblyFullName = enumAssembly.FullName.Split(',');
            // For a full name of the form "Name, Version=..., Culture=..." this returns "Name";
            // Split always yields at least one element.
            return assemblyFullName.Length >= 1 ? assemblyFullName[0].Trim() : string.Empty;
        }

        private bool UpdateEnums(DBA productDatabaseAccess)
        {
            bool bOk = true;
            try
            {
                // The assembly holding LanguageDependentInfoTypes supplies the enums; its file
                // version is compared with the status value stored under the assembly's own name.
                var enumAssembly = Assembly.GetAssembly(typeof(LanguageDependentInfoTypes));
                var assemblyFullName = GetAssemblyName(enumAssembly);
                var assemblyFileVersion = GetAssemblyFileVersion(enumAssembly);
                var dbEnumsVersion = productDatabaseAccess.GetDatabaseStatus(assemblyFullName, false);
                var dbEnumDefinitionFilename = productDatabaseAccess.GetDatabaseStatus("EnumDefinitionFileName", false);
                // True when the stored file name differs from the current assembly name, including
                // when none has been stored yet.
                var sameEnumAssemblyFileName = !string.Equals(assemblyFullName, dbEnumDefinitionFilename, StringComparison.InvariantCultureIgnoreCase);
                var isDatabaseVersionMissing = string.IsNullOrWhiteSpace(dbEnumsVersion);
                var isDatabaseVersionSmallerThanAssemblyVersion = true;
                if (!isDatabaseVersionMissing)
                    isDatabaseVersionSmallerThanAssemblyVersion = Helper.IsSecondVersionBigger(dbEnumsVersion, assemblyFileVersion);
                // A missing stored version always triggers an import; otherwise the helper decides
                // whether the assembly's file version is bigger than the stored one.
                if (sameEnumAssemblyFileName || isDatabaseVersionMissing || isDatabaseVersionSmallerThanAssemblyVersion)
                {
                    bOk = productDatabaseAccess.ImportEnums();
                    if (bOk)
                    {
                        // Both markers are written only after a successful import, so a failed
                        // import is retried on the next update.
                        productDatabaseAccess.SetDataBaseStatus("EnumDefinitionFileName", assemblyFullName, false);
                        productDatabaseAccess.SetDataBaseStatus(assemblyFullName, assemblyFileVersion, false);
                    }
                }
            }
            catch (Exception e)
            {
                _errors.Add(new ErrorItem(e, "Exception occured in UpdateEnums()."));
                bOk = false;
            }

            return bOk;
        }

        public static int GetIncrementalDatabaseVersion(DBA dba, bool useTransaction)
        {
            var db_version = dba.GetDatabaseStatus("IncrementalDatabaseVersion", useTransaction);
            int version;
            // Missing or non-numeric values give 0, the lowest version, which forces the structure
            // update.
            if (!int.TryParse(db_version, out version))
                version = 0;
            return version;
        }

        private void FixDataIssuesIfRequired(string pathToDatabaseToUpdate, string connectionStringTemplate, string pathToTemplateDatabase, DatabaseVersionInformation databaseVersionInformation)
        {
            // Errors from FixIssue are logged and the next fixer runs, but an exception from
            // UpdateRequired leaves this method; the finally disposes any IDisposable fixer in
            // both cases.
            void RunFixer(IIssueFixer fixer)
            {
                try
                {
                    if (!fixer.UpdateRequired(databaseVersionInformation))
                        return;

                    try
                    {
                        fixer.FixIssue(pathToDatabaseToUpdate, connectionStringTemplate, databaseVersionInformation);
                    }
                    catch (Exception e)
                    {
                        _errors.Add(new ErrorItem(e, "Error in " + fixer.GetType().FullName));
                    }
                }
                finally
                {
                    (fixer as IDisposable)?.Dispose();
                }
            }

            // Forwards this fixer's progress and completion events to this class's own events,
            // detaching the handlers after it has run.
            void RunAbsoluteEquipmentFixer()
            {
                using (var absoluteEquipmentFixer = new AbsoluteEquipmentFixer())
                {
                    absoluteEquipmentFixer.ProgressChanged += InvokeProgressChanged;
                    absoluteEquipmentFixer.EquipmentUpdateFinished += InvokeEquipmentUpdateFinished;

                    RunFixer(absoluteEquipmentFixer);

                    absoluteEquipmentFixer.ProgressChanged -= InvokeProgressChanged;
                    absoluteEquipmentFixer.EquipmentUpdateFinished -= InvokeEquipmentUpdateFinished;
                }
            }

            // Fixers run strictly in listing order, each only after the previous one has finished
            // and been disposed; those given _errors report into the same list GetErrors copies.
            RunFixer(new LampColorTemperatureSetter(_errors));
            RunFixer(new DialDefinedinfoFixer(_errors));
            RunFixer(new LampColorTemperatureSetter(_errors));
            RunFixer(new MultipleUsedFakelampFixer(_errors));
            RunFixer(new EnergyLabelEnlargeFieldFixer(_errors));
            RunFixer(new Dimmable1_10LSFixer(_errors));
            RunFixer(new LUMsearchInfoToStructureFixer());
            RunFixer(new MissingArticleUpdateGuidFixer());
            RunFixer(new LumSearchElectricTranslationFixer());
            RunFixer(new DcControllabilityFixer());
            RunFixer(new WrongDcLdisFixer());
            RunFixer(new MissingDcAndMountingTypeTranslationFixer(pathToTemplateDatabase));
            RunFixer(new UpdateLumsearchTables(pathToTemplateDatabase, _errors));
            RunFixer(new CorrectLampPowerForAbsolutePhotometries(_errors));
            RunFixer(new CorrectNoLampsForAbsoluteLuminaires(_errors));
            RunFixer(new DcLampTypesFixer(pathToTemplateDatabase));
            RunFixer(new DcLampTypeDuplicatesFixer());
            RunFixer(new CleanLampTableFixer());
            RunFixer(new DcAdjustabilityFixer());
            RunFixer(new DeleteLsMountingTypeAttributes());
            RunFixer(new CleanUpLumSearchAttributes());
            RunFixer(new EquipmentFixer());
            RunFixer(new CreateRegionalisationEntries(pathToTemplateDatabase));
            RunFixer(new CreateAttributeEntries(pathToTemplateDatabase));
            RunFixer(new LastModifiedSetFixer());
            RunFixer(new MissingSpectrumFixer(pathToTemplateDatabase));
            RunFixer(new LumSearchColorRenderingIndexFixer());
            RunFixer(new AddDynAttrSortNoAndFlagColumnFixer());
            RunFixer(new AddSearchTableColumns());
            RunFixer(new MaintenanceTypeFixer());
            RunFixer(new RegionalizationParentNodeFixer());
            RunFixer(new LumSearchPdfTypeFixer());
            RunFixer(new OverrideModelGeometryEnumFixer());
            RunFixer(new CountryToRegionAssignmentFixer(_errors));
            RunFixer(new AfricanRegionTemplateFixer(_errors));
            RunFixer(new ChineseTranslationFixer(_errors));
            RunFixer(new LumSearchAttributeAddDiameterFixer(_errors));
            RunFixer(new AbsPhotometryITableFixer(_errors));
            RunFixer(new SwedishTranslationsFixer(_errors));
            RunFixer(new FrenchTranslationsFixer(_errors));
            RunFixer(new ProductTypeFixer());
            RunFixer(new LdiMountingTypeFixer());
            RunFixer(new FluorescentSpectraNameFixer());
            RunFixer(new LampDataTablePreparationFixer());
            RunFixer(new LampDataTableFixer());
            RunFixer(new AddArticleImportTypeColumnFixer(pathToDatabaseToUpdate, connectionStringTemplate));
            RunFixer(new LEDLifeTimeFixer());
            RunFixer(new LedCctFixer());
            RunFixer(new GeometryFixer());
            RunFixer(new LdiContentIndexFixer(pathToDatabaseToUpdate, connectionStringTemplate));
            RunFixer(new NodeTypeIdIndexFixer(pathToDatabaseToUpdate, connectionStringTemplate));
            RunFixer(new FileContentChecksumIndexFixer(pathToDatabaseToUpdate, connectionStringTemplate));
            RunFixer(new TableNameContentIndexFixer(pathToDatabaseToUpdate, connectionStringTemplate));
            RunFixer(new LumDistTypeFixer(pathToDatabaseToUpdate, connectionStringTemplate));
            RunFixer(new LsAttributeValuesArticleIdIdIndexFixer(pathToDatabaseToUpdate, connectionStringTemplate));
            RunFixer(new LsAttributeAttributeIdIndexFixer(pathToDatabaseToUpdate, connectionStringTemplate));
            RunFixer(new AccessoryCombinationsIdIndexFixer(pathToDatabaseToUpdate, connectionStringTemplate));
            RunFixer(new ArticleAccessoryModificationsArticleNodeIdIndexFixer(pathToDatabaseToUpdate, connectionStringTemplate));
            // Runs through the wrapper so its events reach subscribers of this class; the orphan
            // fixer after it is the last step.
            RunAbsoluteEquipmentFixer();
            RunFixer(new OrphansFixer());
        }

        public bool IsAbsoluteEquipmentFixNecessaryAndEnabled(DBA dba)
        {
            // A missing option counts as enabled; a stored value that is not a bool makes the cast
            // throw.
            var mergeLEDsIsEnabled = (bool)(ToolSettingsAccess.GetOption(MergeLEDsOptionKey) ?? true);
            if (mergeLEDsIsEnabled == false)
                return false;

            // TOP 1 is enough to read the column set; a table without the IsReusableLed column
            // counts as needing the fix.
            using (var dt = dba.ExecuteDBQuery("SELECT TOP 1 * FROM LampData", null, false))
            {
                if (dt.Columns.Contains("IsReusableLed"))
                {
                    // With the column present, the fix is needed only while some
                    // absolute-photometry lamp rows still have no IsReusableLed value.
                    using (var dt2 = dba.ExecuteDBQuery("SELECT * FROM LampData WHERE IsAbsolutePhotometry = 1 AND IsReusableLed is null", null, false))
                    {
                        if (dt2.Rows.Count > 0)
                            return true;
                        else
                            return false;
                    }
                }
                else
                {
                    return true;
                }
            }
        }

        private void InvokeProgressChanged(string value)
        {
            // Does nothing when no handler is attached.
            ProgressChanged?.Invoke(value);
        }

        private void InvokeEquipmentUpdateFinished()
        {
            EquipmentUpdateFinished?.Invoke();
        }
    }
}

/*
 * Copies name translations from a template database into the database being updated, for
 * design-criteria entries of eight subtypes and for mounting types, and creates two DcDesign
 * entries when the updated database lacks them. FixIssue keeps both databases open, runs
 * SyncDesignCriteria once per subtype, then checks the DcDesign list for DxID 6 and 7 and calls
 * AddNewDcShape for each one that is absent, and finally pairs mounting types by Tag. Every match
 * ends in TakeoverTranslations, which overwrites the production text with the template's before
 * the record is saved back. The fix runs only when the previous database version is below 24.
 */
using System.Data;
using System.Data.OleDb;
using System.Linq;
using Dial.Data.OleDatabases;
using StructureEnums;

namespace Structure.FixTools
{
    internal sealed class MissingDcAndMountingTypeTranslationFixer : IIssueFixer
    {
        /// <summary>
        /// Path of the template database that supplies the translations; the code only reads from
        /// it.
        /// </summary>
        private readonly string _pathToTemplateDatabase;

        public MissingDcAndMountingTypeTranslationFixer(string pathToTemplateDatabase)
        {
            _pathToTemplateDatabase = pathToTemplateDatabase;
        }

        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate,
            DatabaseVersionInformation versionInformation)
        {
            // An empty or nonexistent path ends the fix at once, with nothing changed.
            if (string.IsNullOrEmpty(pathToDatabaseToUpdate) || !System.IO.File.Exists(pathToDatabaseToUpdate))
            {
                return;
            }

            using (var production = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate))
            {
                production.OpenDBConnection();

                // Both connections stay open for the whole run, because every sync step reads from
                // the template and writes to production within the same loop.
                using (var template = new DBA(_pathToTemplateDatabase, false, connectionStringTemplate))
                {
                    template.OpenDBConnection();
                    SyncDesignCriteria(production, template, NodeSubTypes.DcComfort);
                    SyncDesignCriteria(production, template, NodeSubTypes.DcEfficiency);
                    SyncDesignCriteria(production, template, NodeSubTypes.DcCeilingHeight);
                    SyncDesignCriteria(production, template, NodeSubTypes.DcBeamAngles);
                    SyncDesignCriteria(production, template, NodeSubTypes.DcDesign);
                    SyncDesignCriteria(production, template, NodeSubTypes.DcLightCurve);
                    SyncDesignCriteria(production, template, NodeSubTypes.DcLightControl);
                    SyncDesignCriteria(production, template, NodeSubTypes.DcLightDistribution);

                    // The DcDesign list is read once, so both checks below use the same snapshot;
                    // each absent DxID gets a new entry built from a fixed template info ID (547
                    // for 6, 548 for 7).
                    var productionDcs = production.GetSearchCriteriaList(0, (int)NodeSubTypes.DcDesign, false);

                    if (productionDcs.All(x => x.DxID != 6))
                    {
                        AddNewDcShape(production, template, 547, 6);
                    }

                    if (productionDcs.All(x => x.DxID != 7))
                    {
                        AddNewDcShape(production, template, 548, 7);
                    }

                    // Mounting types are paired by Tag, not by key; a production type with no
                    // template counterpart keeps its text unchanged.
                    var mountingTypes = production.GetMountingTypeList(0, false);
                    var templateMountingTypes = template.GetMountingTypeList(0, false);
                    foreach (var mountingType in mountingTypes)
                    {
                        var tmpMountingType = templateMountingTypes.FirstOrDefault(x => x.Tag.Equals(mountingType.Tag));
                        if (tmpMountingType == null)
                        {
                            continue;
                        }

                        // Each side's info is looked up with its own database's key, because only
                        // the Tag links the two records.
                        var productionLdi = GetFullLdi(production, mountingType.Key);
                        var templateLdi = GetFullLdi(template, tmpMountingType.Key);
                        TakeoverTranslations(productionLdi, templateLdi);
                        production.UpdateLanguageDependentInfo(productionLdi, false);
                    }

                    template.CloseDBConnection();
                    production.CloseDBConnection();
                }
            }
        }

        /// <summary>
        /// Resolves the ID of the mounting type's language-dependent info and falls back to 0 when
        /// that lookup returns null, then loads the record with that ID from the same database.
        /// </summary>
        private LanguageDependentInformation GetFullLdi(DBA dba, int mountingTypeId)
        {
            var ldiId = dba.GetMountingTypeLanguageDependentInfo(mountingTypeId)?.ID ?? 0;
            return dba.GetLanguageDependentInformation(ldiId, 0, false);
        }

        /// <summary>
        /// For each production entry of the given subtype, finds the template entry with the same
        /// DxID, or the same name when the DxID is not positive, copies the template's name
        /// translations into it and saves them. Entries without a template match are skipped.
        /// </summary>
        private void SyncDesignCriteria(DBA productiveDba, DBA templateDba, NodeSubTypes dcType)
        {
            var productiveDcs = productiveDba.GetSearchCriteriaList(0, (int)dcType, false);
            var templateDcs = templateDba.GetSearchCriteriaList(0, (int)dcType, false);

            foreach (var productiveDc in productiveDcs)
            {
                DesignCategory templateDc;
                // Example: a production entry with DxID 3 matches the template entry with DxID 3;
                // an entry with DxID 0 is matched by name instead, and the first template entry
                // with an equal name wins.
                if (productiveDc.DxID > 0)
                {
                    templateDc = templateDcs.FirstOrDefault(x => x.DxID == productiveDc.DxID);
                }
                else
                {
                    templateDc = templateDcs.FirstOrDefault(x => x.GetName() == productiveDc.GetName());
                }

                if (templateDc == null)
                {
                    continue;
                }

                var productiveNameLdi = productiveDc.GetNameLDI();
                var templateNameLdi = templateDc.GetNameLDI();
                TakeoverTranslations(productiveNameLdi, templateNameLdi);
                productiveDba.UpdateLanguageDependentInfo(productiveNameLdi, true);

                // Only entries that were matched by name get a link to the information record with
                // the template entry's DxID info ID, and only if that link does not already exist.
                if (productiveDc.DxID <= 0)
                {
                    var tip = templateDc.Infos.FirstOrDefault(x => x.InformationTypeID == (int)InfoTypes.DxID);
                    if (tip != null)
                    {
                        productiveDba.CreateLinkIfNotExists(productiveDc.ID, TableNames.NodeXNode, tip.ID,
                            TableNames.Information);
                    }
                }
            }
        }

        /// <summary>
        /// Template content replaces production content, and each template language overwrites or
        /// adds its entry, while languages only present in production keep their text. Example:
        /// production {1:"a", 2:"b"} and template {2:"c", 3:"d"} give {1:"a", 2:"c", 3:"d"}.
        /// </summary>
        private static void TakeoverTranslations(LanguageDependentInformation production,
            LanguageDependentInformation template)
        {
            production.Content = template.Content;
            foreach (var translation in template.Translations)
            {
                var key = translation.Key;
                var value = translation.Value;
                production.Translations[key] = value;
            }

            production.SaveTranslations = true;
        }

        /// <summary>
        /// Creates a DcDesign node labelled "DCShape" in production, builds a language-dependent
        /// info under a freshly taken production ID from the template rows whose ID is
        /// idWithinTemplateDatabase, saves it, and links it to the node. It then links the node
        /// under node 2 and to the information record with ID infoId.
        /// </summary>
        private void AddNewDcShape(DBA productiveDba, DBA templateDba, int idWithinTemplateDatabase, int infoId)
        {
            var ldiId = productiveDba.GetNextFreeID(nameof(TableNames.LanguageDependentInfo), false);
            var newNodeId =
                productiveDba.CreateNewNode((int)NodeTypes.DesignCategory, (int)NodeSubTypes.DcDesign, "DCShape", false);
            var ldi = new LanguageDependentInformation
            {
                ID = ldiId,
                InformationTypeID = (int)InfoTypes.Name,
                Translations = new Dictionary<int, string>(),
                SaveTranslations = true
            };

            const string sql = "SELECT LanguageID, Content FROM LanguageDependentInfo WHERE ID = [DcId:]";
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new("DcId", OleDbType.Integer, idWithinTemplateDatabase)
            };
            const bool v = false;
            using var translationsTableInTemplateDb = templateDba.ExecuteDBQuery(sql, parameters, v);

            foreach (DataRow row in translationsTableInTemplateDb.Rows)
            {
                var languageId = Convert.ToInt32(row["LanguageID"]);
                var content = Convert.ToString(row["Content"]);
                // The row with LanguageID 0 supplies the base content; every other row becomes a
                // translation keyed by its language ID, and a repeated non-zero language ID would
                // make Add throw.
                if (languageId == 0)
                {
                    ldi.Content = content;
                }
                else
                {
                    ldi.Translations.Add(languageId, content);
                }
            }

            productiveDba.SaveLanguageDependentInformation(ldi);
            productiveDba.CreateLink(newNodeId, TableNames.NodeXNode, ldi.ID, TableNames.LanguageDependentInfo);
            productiveDba.CreateLink(2, TableNames.NodeXNode, newNodeId, TableNames.NodeXNode);
            productiveDba.CreateLink(newNodeId, TableNames.NodeXNode, infoId, TableNames.Information);
        }

        /// <summary>
        /// Example: a previous version of 23 returns true, while 24 returns false.
        /// </summary>
        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            return versionInformation.PreviousDatabaseVersion < 24;
        }
    }
}

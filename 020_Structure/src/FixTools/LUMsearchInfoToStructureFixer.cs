/*
 * Copies IK rating, appliance class and IP rating from LS_AttributeValues onto luminaire articles
 * that lack them. FixIssue opens the database and loads the attribute table and the design
 * category list once through InitRequiredData. It then walks every row of the luminaire table, and
 * the GetLS* helpers scan the cached attribute rows for each article ID. The article is loaded
 * only when at least one value exists, and each Fix* method changes only a field that is still
 * empty. The article is saved when any of them reports a change, and the finally block releases
 * the table and the connection.
 */
using System.Data;
using StructureEnums;

namespace Structure.FixTools
{
    /// <summary>
    /// Some new information in LUMSearch are not filled and set in Structure.
    /// This tool writes the information into the structure.
    /// </summary>
    internal sealed class LUMsearchInfoToStructureFixer : IIssueFixer
    {
        /// <summary>
        /// Created and opened in FixIssue and used by every lookup; it stays null until FixIssue
        /// gets past the path check, which is why Dispose uses a null check.
        /// </summary>
        private DBA _dba;
        private List<DesignCategory> _designCategoryList;
        /// <summary>
        /// Read once per run, and every GetLS* call scans all of its rows, so the work grows with
        /// the number of articles times the number of attribute rows.
        /// </summary>
        private DataTable _lsAttributesTable;
        private string _pathToDatabase;

        /// <summary>
        /// The attribute raises the SYSLIB0011 warning at call sites, and its message states that
        /// EnableUnsafeBinaryFormatterSerialization must be activated when this method runs.
        /// </summary>
        [Obsolete("Uses the obsolete BinaryFormatter. Please ensure EnableUnsafeBinaryFormatterSerialization is activated when this method is called", DiagnosticId = "SYSLIB0011", UrlFormat = "https://aka.ms/dotnet-warnings/SYSLIB0011")]
        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            // An empty or missing path ends the call before any connection is created.
            if (string.IsNullOrEmpty(pathToDatabaseToUpdate) || !System.IO.File.Exists(pathToDatabaseToUpdate))
                return;

            _pathToDatabase = pathToDatabaseToUpdate;
            _dba = new DBA(_pathToDatabase, false, connectionStringTemplate);
            _dba.OpenDBConnection();

            try
            {
                // With no attribute rows, or a failed read, there is nothing to copy; the return
                // still passes through finally, which closes the connection.
                if (!InitRequiredData())
                    return;

                using var pGLObjects = _dba.GetLuminaireTable();

                foreach (DataRow row in pGLObjects.Rows)
                {
                    // The first column of each luminaire row is taken as the article ID; a value
                    // that is not a boxed int throws here, and the exception leaves FixIssue after
                    // finally has run.
                    int articleId = (int)row[0];

                    string ikValue = GetLSIKValue(articleId);
                    string applianceClassValue = GetLSApplianceClassValue(articleId);
                    string ipValue = GetLSIPValue(articleId);

                    // The lookups yield null for a missing IP value and empty strings for the
                    // other two, and the whitespace checks treat both as absent, so articles
                    // without any attribute value are never loaded.
                    if (!string.IsNullOrWhiteSpace(ikValue) ||
                        !string.IsNullOrWhiteSpace(applianceClassValue) ||
                        !string.IsNullOrWhiteSpace(ipValue))
                    {
                        Article article = _dba.GetLuminaireUsingFileCache(articleId);

                        // All three Fix calls run before the check, so each applies its own change
                        // regardless of what the others return.
                        var ik = FixIKRating(article);
                        var applianceClass = FixApplianceClass(article);
                        var ip = FixIPRating(article);

                        if (ik || applianceClass || ip)
                        {
                          _dba.SaveSimpleLuminaire(article, false);
                        }
                    }
                }
            }
            finally
            {
                _lsAttributesTable?.Dispose();
                if (_dba.State == ConnectionState.Open)
                    _dba.CloseDBConnection();
            }
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            bool result = true;
            //prior to 3.8.2.1 Redesign there was no option to set this values
            if (!Helper.IsSecondVersionBigger(versionInformation.LastOpenendWithDmsVersion, "3.8.2.1"))
                result = false;
            return result;
        }

        /// <summary>
        /// Loads the data that every GetLS* lookup and GetSearchCriterion depend on. Returns false
        /// when the query throws or yields no rows, which makes FixIssue skip all articles; the
        /// design category list is not checked here.
        /// </summary>
        private bool InitRequiredData()
        {
            try
            {
                string commandString = "SELECT * FROM LS_AttributeValues;";

                _lsAttributesTable = _dba.ExecuteDBQuery(commandString, null, true);
                _designCategoryList = _dba.GetDesignCategoryList(2);


                if (_lsAttributesTable?.Rows is not { Count: > 0 })
                    return false;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// An article that already has any DCIP design category is left alone. Otherwise the joined
        /// IP value is looked up, and null (one of the two parts missing) means no change.
        /// </summary>
        private bool FixIPRating(Article article)
        {
            if (ArticleHasIPValues(article))
                return false;

            string lsIpValues = GetLSIPValue(article.ID);
            return lsIpValues != null && SetIPValuesForArticle(article, lsIpValues);
        }

        /// <summary>
        /// Adds the matching DCIP category when one is found. Returns true unless the lookup
        /// throws, whether or not a category was actually added.
        /// </summary>
        private bool SetIPValuesForArticle(Article article, string lsIpValues)
        {
            try
            {
                if (GetSearchCriterion("DCIP", lsIpValues, out DesignCategory dc))
                    article.DesignCategories.Add(dc);
            }
            catch
            {
                return false;
            }
            return true;
        }

        private bool ArticleHasIPValues(Article article)
        {
            if (article.DesignCategories == null || article.DesignCategories.Count <= 0)
                return false;

            foreach (var articleDesignCategory in article.DesignCategories)
            {
                if (articleDesignCategory.NodeSubType.Equals((int)StructureEnums.NodeSubTypes.DCIP))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Parses the name into a NodeSubTypes member, ignoring case. It returns the first category
        /// of that subtype that has a language entry with InformationTypeID 10, DialDefined 1 and
        /// content equal to the value, ignoring case; for example, value "65" matches content "65".
        /// The returned object is the instance held in _designCategoryList, and LinkOnly is set on
        /// that shared instance.
        /// </summary>
        private bool GetSearchCriterion(string criterionName, string criterionValue, out DesignCategory category)
        {
            StructureEnums.NodeSubTypes criterion = (StructureEnums.NodeSubTypes)Enum.Parse(typeof(StructureEnums.NodeSubTypes), criterionName, true);
            category = null;
            foreach (DesignCategory dcAux in _designCategoryList)
            {
                if (dcAux.NodeSubType == (int)criterion)
                {
                    foreach (LanguageDependentInformation langInfoAux in dcAux.LangDepInfos)
                    {
                        if (string.Equals(langInfoAux.Content, criterionValue, StringComparison.InvariantCultureIgnoreCase) && langInfoAux.InformationTypeID == 10 && langInfoAux.DialDefined == 1)
                        {
                            category = dcAux;
                            category.LinkOnly = true;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Finds this article's IP1 and IP2 rows and joins their SingleValue numbers as text: IP1 =
        /// 6 and IP2 = 5 give "65". If a part appears more than once, the last row wins. If either
        /// part is missing, or a conversion throws before both are found, the result is null.
        /// </summary>
        private string GetLSIPValue(int articleId)
        {
            int ip1 = -1;
            int ip2 = -1;
            try
            {
                foreach (DataRow dataRow in _lsAttributesTable.Rows)
                {
                    if (Convert.ToInt32(dataRow["ArticleNodeID"]) == articleId)
                    {
                        if (Convert.ToInt32(dataRow["AttributeID"]) == (int)LS_Attributes.IP1)
                            ip1 = Convert.ToInt32(dataRow["SingleValue"]);
                        if (Convert.ToInt32(dataRow["AttributeID"]) == (int)LS_Attributes.IP2)
                            ip2 = Convert.ToInt32(dataRow["SingleValue"]);
                    }

                }
            }
            catch { }
            if (ip1 != -1 && ip2 != -1)
                return ip1.ToString() + ip2.ToString();
            return null;
        }

        /// <summary>
        /// Returns the code for this article's first IK row in table order; for example,
        /// AttributeID LS_Attributes.IK07 yields "IK07". With no IK row, or a conversion failure
        /// before one is reached, the result is an empty string.
        /// </summary>
        private string GetLSIKValue(int articleId)
        {
            string lsIK = string.Empty;
            try
            {
                foreach (DataRow dataRow in _lsAttributesTable.Rows)
                {
                    if (Convert.ToInt32(dataRow["ArticleNodeID"]) == articleId && Convert.ToInt32(dataRow["ArticleNodeID"]) == articleId)
                    {
                        switch (Convert.ToInt32(dataRow["AttributeID"]))
                        {
                            case (int)LS_Attributes.IK00:
                                return "IK00";
                            case (int)LS_Attributes.IK01:
                                return "IK01";
                            case (int)LS_Attributes.IK02:
                                return "IK02";
                            case (int)LS_Attributes.IK03:
                                return "IK03";
                            case (int)LS_Attributes.IK04:
                                return "IK04";
                            case (int)LS_Attributes.IK05:
                                return "IK05";
                            case (int)LS_Attributes.IK06:
                                return "IK06";
                            case (int)LS_Attributes.IK07:
                                return "IK07";
                            case (int)LS_Attributes.IK08:
                                return "IK08";
                            case (int)LS_Attributes.IK09:
                                return "IK09";
                            case (int)LS_Attributes.IK10:
                                return "IK10";
                        }
                    }
                }
            }
            catch { }
            return lsIK;
        }

        /// <summary>
        /// Writes the looked-up class code only into an article whose ApplianceClass is null or
        /// empty; an existing value is never replaced.
        /// </summary>
        private bool FixApplianceClass(Article article)
        {
            if (!string.IsNullOrEmpty(article.ApplianceClass))
                return false;

            string lsApplianceClass = GetLSApplianceClassValue(article.ID);
            if (!string.IsNullOrEmpty(lsApplianceClass))
            {
                article.ApplianceClass = lsApplianceClass;
                return true;
            }
            return false;
        }

        private string GetLSApplianceClassValue(int articleId)
        {
            try
            {
                foreach (DataRow dataRow in _lsAttributesTable.Rows)
                {
                    if (Convert.ToInt32(dataRow["ArticleNodeID"]) == articleId)
                    {
                        switch (Convert.ToInt32(dataRow["AttributeID"]))
                        {
                            case (int)LS_Attributes.ApplianceClass0:
                                return "3";
                            case (int)LS_Attributes.ApplianceClassI:
                                return "2";
                            case (int)LS_Attributes.ApplianceClassII:
                                return "0";
                            case (int)LS_Attributes.ApplianceClassIII:
                                return "1";
                        }
                    }
                }
            }
            catch { }
            return string.Empty;
        }

        /// <summary>
        /// Fills IkRating only when it is null or empty, and reports whether it did.
        /// </summary>
        private bool FixIKRating(Article article)
        {
            if (!string.IsNullOrEmpty(article.IkRating))
                return false;

            string lsIK = GetLSIKValue(article.ID);
            if (!string.IsNullOrEmpty(lsIK))
            {
                article.IkRating = lsIK;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Either field may still be null when FixIssue was never called or returned early.
        /// </summary>
        public void Dispose()
        {
            _dba?.Dispose();
            _lsAttributesTable?.Dispose();
        }
    }
}

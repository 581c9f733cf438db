/*
 * Tree node of the design-category type whose name lives in the inherited language-dependent
 * information list and whose DxID sits in a dial-defined info value. SetName, GetName and
 * GetNameLDI each locate the first entry of the Name information type with DialDefined 1. GetName
 * reads other languages only from that entry's Translations dictionary, and DisplayLanguage
 * chooses the language ToString shows.
 */
using System;
using StructureEnums;

namespace Structure
{
    [Serializable]
    public class DesignCategory : BasicObject
    {
        /// <summary>
        /// OptionalField lets data serialized without this field still deserialize, leaving the
        /// value at 0.
        /// </summary>
        [System.Runtime.Serialization.OptionalField]
        private int m_DisplayLanguage;

        public DesignCategory()
        {
            NodeType = (int)StructureEnums.Node.TreeNode.DesignCategory;
        }

        public DesignCategory(int nodeSubType)
        {
            NodeType = (int)StructureEnums.Node.TreeNode.DesignCategory;
            NodeSubType = nodeSubType;
        }

        public int DxID
        {
            get
            {
                // Passes -1 as the fallback for a category without a stored DxID.
                return Convert.ToInt32(GetDialDefinedInfoValue(InfoTypes.DxID, -1));
            }
            set
            {
                SetDialDefinedInfoValue(InfoTypes.DxID, value);
            }
        }

        public int DisplayLanguage
        {
            get
            {
                return m_DisplayLanguage;
            }
            set
            {
                m_DisplayLanguage = value;
            }
        }

        /// <summary>
        /// Only the first dial-defined name entry is examined. If its language matches, its Content
        /// is replaced; otherwise a new entry for langID is appended with that entry's ID. With no
        /// name entry at all, the new entry gets ID -1.
        /// </summary>
        public void SetName(int langID, string name)
        {
            LanguageDependentInformation theLDI = new LanguageDependentInformation();

            int oldID = -1;
            bool setLanguage = false;

            foreach (LanguageDependentInformation ldi in m_LangDepInfos)
            {
                if (ldi.InformationTypeID == (int)InfoTypes.Name && ldi.DialDefined == 1)
                {
                    setLanguage = true;
                    oldID = ldi.ID;

                    if (langID == ldi.LangID)
                    {
                        ldi.Content = name;
                    }
                    else
                    {
                        theLDI.Content = name;
                        theLDI.ID = oldID;
                        theLDI.DialDefined = 1;
                        theLDI.InformationTypeID = (int)InfoTypes.Name;
                        theLDI.LangID = langID;
                        m_LangDepInfos.Add(theLDI);
                    }
                    break;
                }
            }
            if (!setLanguage)
            {
                theLDI.Content = name;
                theLDI.ID = oldID;
                theLDI.DialDefined = 1;
                theLDI.InformationTypeID = (int)InfoTypes.Name;
                theLDI.LangID = langID;
                m_LangDepInfos.Add(theLDI);
            }
        }

        /// <summary>
        /// Returns the first name entry's Content when its LangID equals langID, else the
        /// Translations value for langID, else an empty string.
        /// </summary>
        public string GetName(int langID = 0)
        {
            LanguageDependentInformation theLDI = new LanguageDependentInformation();
            string name = string.Empty;
            foreach (LanguageDependentInformation ldi in m_LangDepInfos)
            {
                if (ldi.InformationTypeID == (int)InfoTypes.Name && ldi.DialDefined == 1)
                {
                    theLDI = ldi;
                    break;
                }
            }

            if (theLDI.LangID == langID)
            {
                name = theLDI.Content;
            }
            else
            {
                string strTranslation;
                if (theLDI.Translations.TryGetValue(langID, out strTranslation))
                    name = strTranslation;
            }

            return name;
        }

        /// <summary>
        /// Falls back to language 0 when the display-language name is empty; e.g. DisplayLanguage 3
        /// with no language-3 content or translation gives GetName(0).
        /// </summary>
        public override string ToString()
        {
            if (GetName(DisplayLanguage) == string.Empty)
            {
                return GetName(0);
            }

            return GetName(DisplayLanguage);
        }

        /// <summary>
        /// Returns the stored entry itself, so edits to it change this category; with no name entry
        /// a new, unattached entry is returned and edits to it are not kept.
        /// </summary>
        public LanguageDependentInformation GetNameLDI()
        {
            LanguageDependentInformation theLDI = new LanguageDependentInformation();
            foreach (LanguageDependentInformation ldi in m_LangDepInfos)
            {
                if (ldi.InformationTypeID == (int)InfoTypes.Name && ldi.DialDefined == 1)
                {
                    theLDI = ldi;
                    break;
                }
            }

            return theLDI;
        }
    }
}

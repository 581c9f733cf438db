using System;
using System.Collections.Generic;
using StructureEnums;

namespace Structure
{
    /// <summary>
    /// A node of the catalogue structure: its id (-1 until stored), node type and sub type, and
    /// the information and language dependent information linked to it. Dial-defined values are
    /// kept as entries of these lists (DialDefined 1), one entry per type.
    /// </summary>
    [Serializable]
    public class BasicObject
    {
        protected int m_ID = -1;
        protected List<Information> m_Infos = new List<Information>();
        protected List<LanguageDependentInformation> m_LangDepInfos = new List<LanguageDependentInformation>();

        public int ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }

        public int NodeType { get; set; }

        public int NodeSubType { get; set; }

        /// <summary>
        /// Set on objects that a save of their parent only links and does not write.
        /// </summary>
        public bool LinkOnly { get; set; }

        public virtual int SortNo { get; set; }

        public List<Information> Infos
        {
            get { return m_Infos; }
            set { m_Infos = value; }
        }

        public List<LanguageDependentInformation> LangDepInfos
        {
            get { return m_LangDepInfos; }
            set { m_LangDepInfos = value; }
        }

        /// <summary>
        /// The nodes held below this one; none here.
        /// </summary>
        public virtual IEnumerable<object> GetSubNodes()
        {
            return new object[0];
        }

        /// <summary>
        /// The first dial-defined information of this type, or null.
        /// </summary>
        private Information FindDialDefinedInfo(InfoTypes infoType)
        {
            foreach (Information info in m_Infos)
            {
                if (info.InformationTypeID == (int)infoType && info.DialDefined == (int)DialDefinedValues.DialDefined)
                {
                    return info;
                }
            }
            return null;
        }

        protected string GetDialDefinedInfoValue(InfoTypes infoType, string defaultValue)
        {
            Information info = FindDialDefinedInfo(infoType);
            return info != null ? info.Content : defaultValue;
        }

        protected double GetDialDefinedInfoValue(InfoTypes infoType, double defaultValue)
        {
            Information info = FindDialDefinedInfo(infoType);
            return info != null ? info.NumericContent : defaultValue;
        }

        /// <summary>
        /// Changes the first dial-defined information of this type, or adds one. A changed entry
        /// gets ID -1, so that a save stores the new value instead of relinking the old row.
        /// </summary>
        protected void SetDialDefinedInfoValue(InfoTypes infoType, string content)
        {
            Information info = FindDialDefinedInfo(infoType);
            if (info == null)
            {
                info = new Information { DialDefined = (int)DialDefinedValues.DialDefined, InformationTypeID = (int)infoType };
                m_Infos.Add(info);
            }
            info.Content = content;
            info.NumericContent = 0;
        }

        protected void SetDialDefinedInfoValue(InfoTypes infoType, double numericContent)
        {
            Information info = FindDialDefinedInfo(infoType);
            if (info == null)
            {
                info = new Information { DialDefined = (int)DialDefinedValues.DialDefined, InformationTypeID = (int)infoType };
                m_Infos.Add(info);
            }
            info.Content = string.Empty;
            info.NumericContent = numericContent;
        }

        /// <summary>
        /// The first dial-defined language dependent information of this type, or null.
        /// </summary>
        protected LanguageDependentInformation GetDialDefinedLDI(LanguageDependentInfoTypes ldiType)
        {
            foreach (LanguageDependentInformation ldi in m_LangDepInfos)
            {
                if (ldi.InformationTypeID == (int)ldiType && ldi.DialDefined == (int)DialDefinedValues.DialDefined)
                {
                    return ldi;
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces every dial-defined entry of the LDI's type by the LDI.
        /// </summary>
        protected void SetDialDefinedLDI(LanguageDependentInformation ldi)
        {
            m_LangDepInfos.RemoveAll(x => x.InformationTypeID == ldi.InformationTypeID && x.DialDefined == (int)DialDefinedValues.DialDefined);
            m_LangDepInfos.Add(ldi);
        }

        /// <summary>
        /// The text of the dial-defined LDI of this type in the language: its content when the
        /// language is its own, else its translation; empty when there is neither.
        /// </summary>
        protected string GetDialDefinedLDIString(LanguageDependentInfoTypes ldiType, int langID)
        {
            LanguageDependentInformation ldi = GetDialDefinedLDI(ldiType);
            return ldi != null ? ldi.GetContent(langID) : string.Empty;
        }

        /// <summary>
        /// Sets the text in the language: as content when the LDI is in that language (or is new),
        /// else as its translation.
        /// </summary>
        protected void SetDialDefinedLDIString(LanguageDependentInfoTypes ldiType, int langID, string text)
        {
            LanguageDependentInformation ldi = GetDialDefinedLDI(ldiType);
            if (ldi == null)
            {
                ldi = new LanguageDependentInformation { DialDefined = (int)DialDefinedValues.DialDefined, InformationTypeID = (int)ldiType, LangID = langID };
                m_LangDepInfos.Add(ldi);
            }

            if (ldi.LangID == langID)
            {
                ldi.Content = text;
            }
            else
            {
                ldi.Translations[langID] = text;
                ldi.SaveTranslations = true;
            }
        }
    }
}

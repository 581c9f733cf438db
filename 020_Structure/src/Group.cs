/*
 * Group is a serializable, sortable node whose attributes all live as NumberedObject entries in
 * one content list, each wrapping an Information, a LanguageDependentInformation or a File. Each
 * attribute property finds its entry by scanning that list for the first match on information type
 * and the DialDefined flag, or, for pictures, on NodeSubType 18 plus the entry's SortNo. Setters
 * update a match in place or append a new entry, so list order decides which entry counts when
 * duplicates exist. Names come from the GROUPNAME entry in DisplayLanguage, falling back to
 * language 0, and CompareTo uses SortMode to order groups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Soap;

using StructureEnums;
using System.Xml.Serialization;

namespace Structure
{
    [Serializable]
    public class Group : BasicObject, IComparable<Group>
    {
        /// <summary>
        /// Holds every attribute of the group; nothing here sorts it, so the entry found first in
        /// list order is the one the getters read.
        /// </summary>
        private List<NumberedObject> m_ContentList = new List<NumberedObject>();

        /// <summary>
        /// Marked optional so that serialized data without this field still loads, leaving it at
        /// the enum's zero value.
        /// </summary>
        [OptionalField]
        private SortMode m_SortMode;

        /// <summary>
        /// Sort mode
        /// </summary>
        public SortMode SortMode
        {
            get { return m_SortMode; }
            set { m_SortMode = value; }
        }

        /// <summary>
        /// Reference to the group's list of contents
        /// </summary>
        public List<NumberedObject> ContentList
        {
            get { return m_ContentList; }
            set { m_ContentList = value; }
        }

        /// <summary>
        /// Name of the group by the current display language 
        /// </summary>
        public string NameString
        {
            // Same value as ToString: the name in DisplayLanguage, or else the name in language 0.
            get { return this.ToString(); }
        }

        /// <summary>
        /// Group's sort number from the INFOTYPE_SortNo property
        /// </summary>
        public override int SortNo
        {
            // Reads the first dial-defined Information of type INFOTYPE_SortNo and converts its
            // NumericContent with Convert.ToInt32, which rounds halves to even, so 2.5 gives 2 and
            // 3.5 gives 4. Without such an entry the group sorts as 0, and the NumberedObject's
            // own SortNo plays no part.
            get
            {
                Information sortNo = null;
                foreach (NumberedObject numObj in m_ContentList)
                {
                    Information curInfo = numObj.Content as Information;
                    if (curInfo != null && curInfo.InformationTypeID == (int)InfoTypes.INFOTYPE_SortNo && curInfo.DialDefined == (int)DialDefinedValues.DialDefined)
                    {
                        sortNo = curInfo;
                        break;
                    }
                }
                if (sortNo != null)
                    return Convert.ToInt32(sortNo.NumericContent);
                else
                    return 0;
            }
        }


        #region -> Content Properties (Description, PictureX)
        /// <summary>
        /// Atttribute "Group Description"
        /// </summary>
        public LanguageDependentInformation Description
        {
            // Returns the first dial-defined language-dependent entry of type
            // INFOTYPE_GROUPDESCRIPTION, or null when there is none.
            get
            {
                LanguageDependentInformation descLDI = null;
                foreach (NumberedObject curNO in m_ContentList)
                {
                    LanguageDependentInformation curLDI = curNO.Content as LanguageDependentInformation;
                    if (curLDI != null && curLDI.InformationTypeID == (int)InfoTypes.INFOTYPE_GROUPDESCRIPTION && curLDI.DialDefined == (int)DialDefinedValues.DialDefined)
                    {
                        descLDI = curLDI;
                        break;
                    }
                }

                return descLDI;
            }
            // Puts value into the NumberedObject of the first matching description, keeping that
            // entry's SortNo, or appends a new entry with SortNo 0. The type and flag of value are
            // not checked, so value must itself be a dial-defined INFOTYPE_GROUPDESCRIPTION entry
            // for the getter to find it again.
            set
            {
                bool set = false;
                foreach (NumberedObject curNO in m_ContentList)
                {
                    LanguageDependentInformation curLDI = curNO.Content as LanguageDependentInformation;
                    if (curLDI != null && curLDI.InformationTypeID == (int)InfoTypes.INFOTYPE_GROUPDESCRIPTION && curLDI.DialDefined == (int)DialDefinedValues.DialDefined)
                    {
                        curNO.Content = value;
                        set = true;
                        break;
                    }
                }

                if (!set)
                {
                    NumberedObject newDescNO = new NumberedObject();
                    newDescNO.SortNo = 0;
                    newDescNO.Content = value;
                    m_ContentList.Add(newDescNO);
                }
            }
        }

        /// <summary>
        /// Attribute "Group Pic1"
        /// </summary>
        public File Picture1
        {
            // Group pictures are File entries with NodeSubType 18, told apart only by the SortNo
            // of their NumberedObject: 0 for Picture1 and 1 for Picture2. The getter returns the
            // first such entry in list order, or null.
            get
            {
                File pic1 = null;
                foreach (NumberedObject curNO in m_ContentList)
                {
                    File curFile = curNO.Content as File;
                    if (curFile != null && curFile.NodeSubType == 18 && curNO.SortNo == 0)
                    {
                        pic1 = curFile;
                        break;
                    }
                }

                return pic1;
            }
            // A non-null file of any other subtype is rejected before the list is touched; null
            // removes the entry for this slot.
            set
            {
                if (value != null && value.NodeSubType != 18)
                    throw new ArgumentException("File must have NodeSubType PictureGroup");
                bool set = false;
                // Scans from the end, so if two entries share slot 0 the setter replaces or
                // removes the last one while the getter reads the first; each removal is followed
                // by break, so no shifted index is visited.
                for (int k = m_ContentList.Count - 1; k >= 0; k--)
                {
                    NumberedObject curNO = m_ContentList[k];
                    File curFile = curNO.Content as File;
                    if (curFile != null && curFile.NodeSubType == 18 && curNO.SortNo == 0)
                    {
                        if (value != null)
                        {
                            curNO.Content = value;
                            set = true;
                            break;
                        }
                        else
                        {
                            m_ContentList.Remove(curNO);
                            break;
                        }
                    }
                }

                // A new slot-0 entry is appended only when nothing was replaced and value is not
                // null; clearing an empty slot does nothing.
                if (!set && value != null)
                {
                    NumberedObject newPicNO = new NumberedObject();
                    newPicNO.SortNo = 0;
                    newPicNO.Content = value;
                    m_ContentList.Add(newPicNO);
                }
            }
        }

        /// <summary>
        /// Attribute "Group Pic2"
        /// </summary>
        public File Picture2
        {
            // The same lookup as Picture1, but for the entry with SortNo 1.
            get
            {
                File pic2 = null;
                foreach (NumberedObject curNO in m_ContentList)
                {
                    File curFile = curNO.Content as File;
                    if (curFile != null && curFile.NodeSubType == 18 && curNO.SortNo == 1)
                    {
                        pic2 = curFile;
                        break;
                    }
                }
                return pic2;
            }
            // Mirrors the Picture1 setter for slot 1, including the subtype check, the backward
            // scan and removal on null.
            set
            {
                if (value != null && value.NodeSubType != 18)
                    throw new ArgumentException("File must have NodeSubType PictureGroup");

                bool set = false;
                for (int k = m_ContentList.Count - 1; k >= 0; k--)
                {
                    NumberedObject curNO = m_ContentList[k];
                    File curFile = curNO.Content as File;
                    if (curFile != null && curFile.NodeSubType == 18 && curNO.SortNo == 1)
                    {
                        if (value != null)
                        {
                            curNO.Content = value;
                            set = true;
                            break;
                        }
                        else
                        {
                            m_ContentList.Remove(curNO);
                            break;
                        }
                    }
                }

                // The new entry gets SortNo 1 so that Picture2, not Picture1, finds it.
                if (!set && value != null)
                {
                    NumberedObject newPicNO = new NumberedObject();
                    newPicNO.SortNo = 1;
                    newPicNO.Content = value;
                    m_ContentList.Add(newPicNO);
                }
            }
        }

        /// <summary>
        /// Attribute "UpdateGUID"
        /// </summary>
        public string UpdateGUID
        {
            // Reading with sort number -1 matches the entry whatever its SortNo and falls back to
            // an empty string; writing always stores the entry with SortNo 0.
            get { return this.GetDialDefinedInfoValueNO(InfoTypes.INFOTYPE_UPDATE_GUID, string.Empty, -1); }
            set { this.SetDialDefinedInfoValueNO(InfoTypes.INFOTYPE_UPDATE_GUID, value, 0); }
        }


        /// <summary>
        /// Optional for deserialization, so older serialized groups load with language 0, the same
        /// language ToString falls back to.
        /// </summary>
        [OptionalField]
        private int m_DisplayLanguage;

        /// <summary>
        /// LanguageID of the displayed language, if Group is not Language Independant and there are LanguageDependentInformations.
        /// This parameter will be set on requesting properties in both Dials.
        /// </summary>
        public int DisplayLanguage
        {
            get { return m_DisplayLanguage; }
            set { m_DisplayLanguage = value; }
        }

        #endregion

        #region -> IComparable<Group> Members

        /// <summary>
        /// see <see cref="IComparable{T}"/>
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(Group other)
        {
            // Only this group's SortMode is used; the mode of other is ignored, other must not be
            // null, and any mode other than Number or Alphabetical throws ArgumentException.
            switch (this.SortMode)
            {
                // Orders by SortNo first and breaks ties by display name: sort numbers 3 and 5
                // give -1, while two groups both at 0 are ordered by a culture-sensitive
                // comparison of their ToString results.
                case SortMode.Number:
                    int objSortNo = this.SortNo;
                    int otherSortNo = other.SortNo;
                    if (objSortNo > otherSortNo)
                        return 1;
                    else if (objSortNo < otherSortNo)
                        return -1;
                    else
                        return string.Compare(this.ToString(), other.ToString(), StringComparison.CurrentCulture);
                case SortMode.Alphabetical:
                    return string.Compare(this.ToString(), other.ToString(), StringComparison.CurrentCulture);
                default:
                    throw new ArgumentException("SortMode");
            }
        }
        #endregion

        /// <summary>
        /// Gets the name(display text) of the group in the specified language
        /// </summary>
        /// <param name="langID">Language ID of the desired language</param>
        /// <returns>A string containing the name in the specified language</returns>
        public string GetName(int langID)
        {
            // Uses the first dial-defined GROUPNAME entry; without one, every language yields an
            // empty string.
            LanguageDependentInformation nameLDI = null;
            foreach (NumberedObject curNO in m_ContentList)
            {
                LanguageDependentInformation curLDI = curNO.Content as LanguageDependentInformation;
                if (curLDI != null && curLDI.InformationTypeID == (int)InfoTypes.INFOTYPE_GROUPNAME && curLDI.DialDefined == (int)DialDefinedValues.DialDefined)
                {
                    nameLDI = curLDI;
                    break;
                }
            }

            if (nameLDI == null)
                return string.Empty;

            string name = string.Empty;
            // The entry's own Content is used when its LangID matches; otherwise the Translations
            // dictionary is tried. For example, an entry with LangID 0 answers a request for
            // language 0 from Content, answers a request for 2 from Translations[2] if that key
            // exists, and otherwise returns an empty string.
            if (nameLDI.LangID == langID)
            {
                name = nameLDI.Content;
            }
            else
            {
                // only if no content string was found for desired LanguageID, return translation if there is one
                if (nameLDI.Translations.TryGetValue(langID, out string translation))
                {
                    name = translation;
                }
            }

            return name;
        }

        /// <summary>
        /// Gets the name(display text) of the group as <see cref="LanguageDependentInformation"/>
        /// </summary>
        /// <returns>A <see cref="LanguageDependentInformation"/> object representing the group's name, 
        /// or a dummy <see cref="LanguageDependentInformation"/> if no such attribute was found</returns>
        public LanguageDependentInformation GetNameLDI()
        {
            // Starts with a fresh LanguageDependentInformation so callers never get null when no
            // name exists; that placeholder gets no Tag.
            LanguageDependentInformation name = new LanguageDependentInformation();

            foreach (NumberedObject curNO in m_ContentList)
            {
                LanguageDependentInformation curLDI = curNO.Content as LanguageDependentInformation;
                if (curLDI != null && curLDI.InformationTypeID == (int)InfoTypes.INFOTYPE_GROUPNAME && curLDI.DialDefined == (int)DialDefinedValues.DialDefined)
                {
                    name = curLDI;
                    // The Tag is set on the stored entry itself, which is the same object
                    // returned, so this group's ID and NodeSubType stay attached to the entry in
                    // the content list after the call.
                    name.Tag = new int[] { ID, NodeSubType };
                    break;
                }
            }

            return name;
        }

        /// <summary>
        /// Returns the display text of the Group: On group creation it takes the constructor specified string. 
        /// If none is specified the string is initialized like GroupTyp(BelId).
        /// Once "INFOTYPE_GROUPNAME" is set, this value will be returned.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // try to return the name in primary language, if that fails then always return name in native language (LangID = 0)
            string name = this.GetName(DisplayLanguage);
            // Falls back to language 0 when the DisplayLanguage name is empty; when
            // DisplayLanguage is already 0 the second call repeats the first, and a group with no
            // name entry returns an empty string.
            if (!string.IsNullOrEmpty(name))
                return name;

            return this.GetName(0);
        }

        //setting objects with SortNo per numbered object
        protected void SetDialDefinedInfoValueNO(InfoTypes infoType, string content, int sortNumber)
        {
            // Keeps one plain, dial-defined Information per type: language-dependent entries are
            // skipped, the first match is overwritten, and a new entry is appended only when none
            // exists. Text content always resets NumericContent to 0.
            bool set = false;
            foreach (NumberedObject curNO in m_ContentList)
            {
                Information curInfo = curNO.Content as Information;
                if (curInfo != null && !(curInfo is LanguageDependentInformation) && curInfo.InformationTypeID == (int)infoType && curInfo.DialDefined == (int)DialDefinedValues.DialDefined)
                {
                    curInfo.Content = content;
                    curInfo.NumericContent = 0;
                    // The entry's SortNo is overwritten, so writing with a different sort number
                    // relabels the existing entry rather than adding a second one.
                    curNO.SortNo = sortNumber;
                    set = true;
                    break;
                }
            }

            if (!set)
            {
                Information newInfo = new Information();
                newInfo.DialDefined = (int)DialDefinedValues.DialDefined;
                newInfo.InformationTypeID = (int)infoType;
                newInfo.NumericContent = 0;
                newInfo.Content = content;

                NumberedObject newInfoNumObj = new NumberedObject();
                newInfoNumObj.SortNo = sortNumber;
                newInfoNumObj.Content = newInfo;
                m_ContentList.Add(newInfoNumObj);
            }
        }

        /// <summary>
        /// The numeric twin of the setter above: it stores numericContent and clears Content to an
        /// empty string, with the same rules for matching, relabelling and appending.
        /// </summary>
        protected void SetDialDefinedInfoValueNO(InfoTypes infoType, double numericContent, int sortNumber)
        {
            bool set = false;
            foreach (NumberedObject curNO in m_ContentList)
            {
                Information curInfo = curNO.Content as Information;
                if (curInfo != null && !(curInfo is LanguageDependentInformation) && curInfo.InformationTypeID == (int)infoType && curInfo.DialDefined == (int)DialDefinedValues.DialDefined)
                {
                    curInfo.Content = string.Empty;
                    curInfo.NumericContent = numericContent;
                    curNO.SortNo = sortNumber;
                    set = true;
                    break;
                }
            }

            if (!set)
            {
                Information newInfo = new Information();
                newInfo.DialDefined = (int)DialDefinedValues.DialDefined;
                newInfo.InformationTypeID = (int)infoType;
                newInfo.NumericContent = numericContent;
                newInfo.Content = string.Empty;

                NumberedObject newInfoNumObj = new NumberedObject();
                newInfoNumObj.SortNo = sortNumber;
                newInfoNumObj.Content = newInfo;
                m_ContentList.Add(newInfoNumObj);
            }
        }
        /// <summary>
        /// Returns the Content of the first plain dial-defined entry of this type whose SortNo
        /// equals sortNumber, or of the first such entry at all when sortNumber is -1. A type match
        /// with a different SortNo does not stop the scan, and defaultValue is returned when
        /// nothing matches.
        /// </summary>
        protected string GetDialDefinedInfoValueNO(InfoTypes infoType, string defaultValue, int sortNumber)
        {
            foreach (NumberedObject curNO in m_ContentList)
            {
                Information curInfo = curNO.Content as Information;
                if (curInfo != null && !(curInfo is LanguageDependentInformation) && curInfo.InformationTypeID == (int)infoType && curInfo.DialDefined == (int)DialDefinedValues.DialDefined)
                {
                    if (curNO.SortNo == sortNumber || sortNumber == -1)
                    {
                        return curInfo.Content;
                    }
                }
            }
            return defaultValue;
        }
        /// <summary>
        /// The same lookup as the string overload, but it returns NumericContent, so an entry last
        /// written as text reads as 0 here.
        /// </summary>
        protected double GetDialDefinedInfoValueNO(InfoTypes infoType, double defaultValue, int sortNumber)
        {
            foreach (NumberedObject curNO in m_ContentList)
            {
                Information curInfo = curNO.Content as Information;
                if (curInfo != null && !(curInfo is LanguageDependentInformation) && curInfo.InformationTypeID == (int)infoType && curInfo.DialDefined == (int)DialDefinedValues.DialDefined)
                {
                    if (curNO.SortNo == sortNumber || sortNumber == -1)
                    {
                        return curInfo.NumericContent;
                    }
                }
            }
            return defaultValue;
        }
    }
}

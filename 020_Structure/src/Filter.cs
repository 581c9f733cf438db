/*
 * Filter node: an Equipment node type with the Filter subtype, built on Geometry. Its preview
 * picture is found among the inherited Files by the Picture file subtype. Its name, number and
 * description are dial-defined language-dependent entries, read and written per language through
 * base-class helpers. UpdateGUID is a dial-defined info value that only this assembly can set.
 */
using StructureEnums;
using System;

namespace Structure
{
    [Serializable]
    public class Filter : Geometry
    {

        /// <summary>
        /// Calls Geometry's constructor first, then overrides the node type and subtype.
        /// </summary>
        public Filter() : base()
        {
            NodeType = (int)StructureEnums.Node.TreeNode.Equipment;
            NodeSubType = (int)StructureEnums.Node.TreeEquipmentType.Filter;
        }

        /// <summary>
        /// gets or sets the preview picture of the filter.
        /// filter preview pictures have a fileNodeSubType of 5
        /// </summary>
        public File Picture
        {
            get
            {
                foreach (File file in Files)
                {
                    if (file != null)
                    {
                        if (file.NodeSubType == (int)StructureEnums.Node.TreeFileType.Picture)
                        {
                            return file;
                        }
                    }
                }
                return null;
            }
            // An existing picture slot is overwritten as given, even by null or by a file of
            // another subtype, which the getter then no longer finds. Only when no picture exists
            // is a non-null value stamped with the Picture subtype and appended; null is then
            // ignored.
            set
            {
                bool setFile = false;
                for (int i = 0; i < Files.Count; i++)
                {
                    File file = Files[i];
                    if (file != null)
                    {
                        if (file.NodeSubType == (int)StructureEnums.Node.TreeFileType.Picture)
                        {
                            Files[i] = value;
                            setFile = true;
                            break;
                        }
                    }
                }

                if (!setFile && value != null)
                {
                    value.NodeSubType = (int)StructureEnums.Node.TreeFileType.Picture;
                    Files.Add(value);
                }
            }
        }

    /// <summary>
        /// retrieves or sets the update information in the update manager
        /// </summary>
        public string UpdateGUID
        {
            // Falls back to an empty string when no GUID is stored.
            get { return GetDialDefinedInfoValue(InfoTypes.UpdateGUID, string.Empty); }
            internal set { SetDialDefinedInfoValue(InfoTypes.UpdateGUID, value); }
        }

        public LanguageDependentInformation Name
        {
            get
            {
                return GetDialDefinedLDI(LanguageDependentInfoTypes.Name);
            }
            set
            {
                // Only a non-null, dial-defined entry of the Name type reaches SetDialDefinedLDI;
                // anything else throws ArgumentException before the object is touched.
                if (value != null && value.DialDefined == 1 && value.InformationTypeID == (int)LanguageDependentInfoTypes.Name)
                {
                    SetDialDefinedLDI(value);
                }
                else
                {
                    throw new ArgumentException("The LDI is null, has the wrong information type or is not dialdefined!");
                }
            }
        }

        public LanguageDependentInformation Number
        {
            get
            {
                return GetDialDefinedLDI(LanguageDependentInfoTypes.Number);
            }
            set
            {
                // Same check as Name, for the Number information type.
                if (value != null && value.DialDefined == 1 && value.InformationTypeID == (int)LanguageDependentInfoTypes.Number)
                {
                    SetDialDefinedLDI(value);
                }
                else
                {
                    throw new ArgumentException("The LDI is null, has the wrong information type or is not dialdefined!");
                }
            }
        }

        /// <summary>
        /// The per-language getters and setters pass their information type to the shared base
        /// helpers, so name, number and description follow the same storage rules.
        /// </summary>
        public string GetNumber(int langID)
        {
            return GetDialDefinedLDIString(LanguageDependentInfoTypes.Number, langID);
        }

        public string GetDescription(int langID)
        {
            return GetDialDefinedLDIString(LanguageDependentInfoTypes.Description, langID);
        }

        public string GetName(int langID)
        {
            return GetDialDefinedLDIString(LanguageDependentInfoTypes.Name, langID);
        }

        public void SetName(int langID, string name)
        {
            SetDialDefinedLDIString(LanguageDependentInfoTypes.Name, langID, name);
        }

        public void SetDescription(int langID, string description)
        {
            SetDialDefinedLDIString(LanguageDependentInfoTypes.Description, langID, description);
        }

        public void SetNumber(int langID, string number)
        {
            SetDialDefinedLDIString(LanguageDependentInfoTypes.Number, langID, number);
        }

    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using StructureEnums;

namespace Structure
{
    /// <summary>
    /// A lamp: a geometry with its lamp data, lumen maintenance factors, lamp type (a design
    /// category node, -1 for none) and groups.
    /// </summary>
    [Serializable]
    public class LampGeometry : Geometry
    {
        public LampGeometry()
        {
            NodeSubType = (int)NodeSubTypes.Lamp;
        }

        public LampDataObj LampData { get; set; } = new LampDataObj();

        public List<LampMF> LampMFs { get; set; } = new List<LampMF>();

        public int LampTypeID { get; set; } = -1;

        public List<Group> Groups { get; set; } = new List<Group>();

        /// <summary>
        /// The lamp's own light distribution: the first file whose NodeSubType is Photometry, or
        /// null.
        /// </summary>
        public File PhotometryFile
        {
            get { return Files.FirstOrDefault(file => file != null && file.NodeSubType == (int)StructureEnums.Node.TreeFileType.Photometry); }
        }

        public string UpdateGUID
        {
            get { return GetDialDefinedInfoValue(InfoTypes.UpdateGUID, string.Empty); }
            set { SetDialDefinedInfoValue(InfoTypes.UpdateGUID, value); }
        }

        public string GetName(int langID = 0)
        {
            return GetDialDefinedLDIString(LanguageDependentInfoTypes.Name, langID);
        }

        public void SetName(int langID, string name)
        {
            SetDialDefinedLDIString(LanguageDependentInfoTypes.Name, langID, name);
        }

        public string GetNumber(int langID = 0)
        {
            return GetDialDefinedLDIString(LanguageDependentInfoTypes.Number, langID);
        }

        public void SetNumber(int langID, string number)
        {
            SetDialDefinedLDIString(LanguageDependentInfoTypes.Number, langID, number);
        }

        /// <summary>
        /// The light colour text (LanguageDependentInfoType "LampColor") in the language.
        /// </summary>
        public string GetLampColor(int langID = 0)
        {
            return GetDialDefinedLDIString(LanguageDependentInfoTypes.LampColor, langID);
        }
    }
}

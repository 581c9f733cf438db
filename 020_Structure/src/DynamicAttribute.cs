/*
 * Declares two plain records, a masking and a category, and the DynamicAttribute node. TypeName
 * and TypeNumber are kept in step: a name of the form text plus digits sets the number, and
 * setting the number rewrites the name. The display name is stored in a language-dependent entry
 * of the DynamicAttribute information type, created on first access.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Structure
{
    public class DynamicAttributeMasking
    {
        public int AttributeId { get; set; }

        public string RuleName { get; set; }

        public string MaskedName { get; set; }

        public bool IsHidden { get; set; } 
    }

    public class DynamicAttributeCategory
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public StructureEnums.DynamicAttributeSection Section { get; set; }
    
        public int SortNo { get; set; }

        public bool Flag { get; set; }
    }

    public class DynamicAttribute : BasicObject
    {
        private string _typeName;
        private int _typeNumber;

        public DynamicAttribute()
        {
            NodeType = (int)StructureEnums.Node.TreeNode.DynamicAttribute;
            NodeSubType = 0;

            Maskings = new List<DynamicAttributeMasking>();

            // Name is assigned first, which already creates the name entry; TypeName then receives
            // the empty string, which does not parse.
            TypeName = Name = string.Empty;
            ProductPart = SearchCategory = string.Empty;
        }

        public StructureEnums.DynamicAttributeType AttributeType { get; set; }

        public StructureEnums.DynamicAttributeSection Section { get; set; }

        public IList<DynamicAttributeMasking> Maskings { get; set; }

        public int CategoryId { get; set; }

        public int SortIndex { get; set; }

        public string TypeName
        {
            get { return _typeName; }
            // For "text12" the digits after the four-letter prefix give _typeNumber 12; "text"
            // alone or "textA" makes Convert.ToInt32 throw FormatException, and other names leave
            // the number unchanged. A null value throws on StartsWith.
            set
            {
                if (value.StartsWith("text"))
                {
                    var startIndex = "text".Length;
                    _typeNumber = Convert.ToInt32(value.Substring(startIndex, value.Length - startIndex));
                }

                _typeName = value;
            }
        }

        public int TypeNumber
        {
            get { return _typeNumber; }
            // Setting 7 yields TypeName "text7", which the TypeName setter parses back to 7.
            set
            {
                _typeNumber = value;
                TypeName = string.Format("text{0}", value);
            }
        }

        public string Name
        {
            // Reading the name has a side effect: it adds an empty name entry when none exists,
            // then returns its language-0 content.
            get
            {
                CreateNameLdiIfNotExists();
                return NameLDI.GetContent(0);
            }
            set
            {
                CreateNameLdiIfNotExists();
                NameLDI.Content = value;
            }
        }

        public LanguageDependentInformation NameLDI
        {
            get
            {
                return LangDepInfos.FirstOrDefault(x =>
                    x.InformationTypeID == (int) StructureEnums.InfoTypes.DynamicAttribute);
            }
            // Accepts only entries of the DynamicAttribute type and removes every existing one
            // first, so at most one such entry remains.
            set
            {
                var targetInformationTypeId = (int) StructureEnums.InfoTypes.DynamicAttribute;

                if (value.InformationTypeID != targetInformationTypeId)
                {
                    throw new ArgumentException("LDI type must be DynamicAttribute");
                }

                LangDepInfos.RemoveAll(x => x.InformationTypeID == targetInformationTypeId);
                LangDepInfos.Add(value);
            }
        }

        private void CreateNameLdiIfNotExists()
        {
            var ldi = NameLDI;

            if (ldi == null)
            {
                ldi = new LanguageDependentInformation()
                {
                    InformationTypeID = (int) StructureEnums.InfoTypes.DynamicAttribute,
                    DialDefined = 1,
                    LangID = 0
                };

                LangDepInfos.Add(ldi);
            }
        }

        public string ProductPart { get; set; }

        public string SearchCategory { get; set; }
    }
}

using System;

namespace Structure
{
    /// <summary>
    /// A country, known by its ISO code (e.g. "CH").
    /// </summary>
    [Serializable]
    public class Country : BasicObject
    {
        public Country()
        {
            NodeType = (int)StructureEnums.NodeTypes.Country;
        }

        public string CountryCode { get; set; }
    }
}

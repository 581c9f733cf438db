using System;

namespace Structure
{
    /// <summary>
    /// One row of the Information table: a typed text or number linked to nodes. The c* constants
    /// name its table and columns.
    /// </summary>
    [Serializable]
    public class Information
    {
        public const string cTableName = "Information";
        public const string cContentColumn = "Content";
        public const string cNumericContentColumn = "NumericContent";
        public const string cInformationTypeIDColumn = "InformationTypeID";
        public const string cDialDefinedColumn = "DialDefined";

        public Information()
        {
        }

        public Information(string content)
        {
            Content = content;
        }

        public int ID { get; set; } = -1;

        public int InformationTypeID { get; set; }

        /// <summary>
        /// 1 for values the program defines, 0 for values the user defines.
        /// </summary>
        public int DialDefined { get; set; }

        public string Content { get; set; } = string.Empty;

        public double NumericContent { get; set; }
    }
}

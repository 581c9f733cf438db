namespace Structure
{
    /// <summary>
    /// The InformationLink table: links from a node to its information rows.
    /// </summary>
    public static class InformationLink
    {
        public const string cTableName = "InformationLink";
        public const string cParentIDColumn = "ParentID";
        public const string cChildIDColumn = "ChildID";
    }
}

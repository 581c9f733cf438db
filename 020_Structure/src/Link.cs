namespace Structure
{
    /// <summary>
    /// The Link table: links from a node to a row of another table, named by ChildTableNameID.
    /// </summary>
    public static class Link
    {
        public const string cTableName = "Link";
        public const string cParentIDColumn = "ParentID";
        public const string cChildIDColumn = "ChildID";
        public const string cChildTableNameIDColumn = "ChildTableNameID";
    }
}

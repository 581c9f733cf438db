namespace Structure
{
    /// <summary>
    /// The NodeLink table: links between two nodes.
    /// </summary>
    public static class NodeLink
    {
        public const string cTableName = "NodeLink";
        public const string cParentIDColumn = "ParentID";
        public const string cChildIDColumn = "ChildID";
        public const string cSortNoColumn = "SortNo";
    }
}

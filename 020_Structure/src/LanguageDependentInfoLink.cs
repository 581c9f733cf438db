namespace Structure
{
    /// <summary>
    /// The LanguageDependentInfoLink table: links from a node to its language dependent information rows.
    /// </summary>
    public static class LanguageDependentInfoLink
    {
        public const string cTableName = "LanguageDependentInfoLink";
        public const string cParentIDColumn = "ParentID";
        public const string cChildIDColumn = "ChildID";
        public const string cSortNoColumn = "SortNo";
    }
}

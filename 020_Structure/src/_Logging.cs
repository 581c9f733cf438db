namespace Structure
{
    /// <summary>
    /// The _Logging table: one row per logged event of a tool that changed the database.
    /// </summary>
    public static class _Logging
    {
        public const string cTableName = "_Logging";
        public const string cTimeStampColumn = "TimeStamp";
        public const string cActionColumn = "Action";
        public const string cToolVersionColumn = "ToolVersion";
        public const string cManufacturerColumn = "Manufacturer";
        public const string cDescriptionColumn = "Description";
    }
}

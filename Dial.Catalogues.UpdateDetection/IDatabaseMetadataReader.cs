namespace Dial.Catalogues.UpdateDetection
{
    /// <summary>
    /// Reads what update detection needs to know about a local catalogue database.
    /// </summary>
    public interface IDatabaseMetadataReader
    {
        /// <summary>
        /// The database's DBTimestamp status value.
        /// </summary>
        long GetTimestamp();
    }
}

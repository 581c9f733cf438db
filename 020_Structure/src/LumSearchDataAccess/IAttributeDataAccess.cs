namespace Structure.LumSearchDataAccess
{
    using Structure.LumSearchDataAccess.DataStructure;

    /// <summary>
    /// Instances are created per attribute by IAbstractAttributeDataAccessFactory.CreateDataAccess.
    /// </summary>
    public interface IAttributeDataAccess
    {
        /// <summary>
        /// Saves the <paramref name="attribute"/> within the database.
        /// </summary>
        /// <param name="attribute"></param>
        /// <param name="articleId"></param>
        /// <returns><c>True</c> if the save parameter was successful.</returns>
        bool SaveAttributeData(ArticleAttribute attribute, int articleId);
    }
}

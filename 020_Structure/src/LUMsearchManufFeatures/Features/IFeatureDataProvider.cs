namespace Structure.LUMsearchManufFeatures.Features
{
    /// <summary>
    /// Common base of the feature data providers that IFeatureDataProviderFactory hands out.
    /// </summary>
    public interface IFeatureDataProvider
    {
    }
}

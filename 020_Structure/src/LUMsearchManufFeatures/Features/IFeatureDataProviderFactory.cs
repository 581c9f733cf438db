/*
 * Factory contract that hands out one provider per feature kind. Every provider extends
 * IFeatureDataProvider and, given an Article, returns a list of File, Application or AdditionalPDF
 * objects, or a string-to-string dictionary of texts.
 */
using System.Collections.Generic;

using Structure.LUMsearchManufFeatures.Container;

namespace Structure.LUMsearchManufFeatures.Features
{
    public interface IFeatureDataProviderFactory
    {
        IPdfProvider GetAdditionalPdfProvider();
        IApplicationImageProvider GetApplicationImageProvider();
        IPhotometricFilesProvider GetPhotometricFilesProvider();
        ISketchImageProvider GetSketchImageProvider();
        IDeepLinkProvider GetDeepLingProvider();
        IAdditionalProductImageProvider GetAdditionalProductImagesProvider();
    }

    /// <summary>
    /// This and the next two interfaces declare the same GetFiles signature, so a class
    /// implementing several of them shares a single GetFiles unless it implements them explicitly.
    /// </summary>
    public interface IAdditionalProductImageProvider : IFeatureDataProvider
    {
        List<File> GetFiles(Article articleReference);
    }

    public interface ISketchImageProvider : IFeatureDataProvider
    {
        List<File> GetFiles(Article articleReference);
    }

    public interface IPhotometricFilesProvider : IFeatureDataProvider
    {
        List<File> GetFiles(Article articleReference);
    }

    public interface IApplicationImageProvider : IFeatureDataProvider
    {
        List<Application> GetApplications(Article articleReference);
    }

    public interface IPdfProvider : IFeatureDataProvider
    {
        List<AdditionalPDF> GetPdfs(Article articleReference);
    }

    public interface IDeepLinkProvider : IFeatureDataProvider
    {
        Dictionary<string,string> GetTexts(Article articleReference);
    }
}

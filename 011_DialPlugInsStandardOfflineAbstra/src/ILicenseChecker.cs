namespace Dial.PlugIns.Standard.Offline.Abstractions;

public interface ILicenseChecker
{
    /// <summary>
    /// Method checks, if the Manufacturer has a valid license for the SilverPlug-In, or the complete web.
    /// </summary>
    /// <returns>true, if the silver plug-in could be used or the complete web, false if not.</returns>
    bool ManufacturerHasValidLicense();
    /// <summary>
    /// Checked separately from the licence, so a caller has to consider both results.
    /// </summary>
    bool CatalogueCanBeUsedInCurrentCountry();
}

/*
 * Yes/no checks for manufacturer licence validity and current-country catalogue use.
 */
namespace Dial.PlugIns.Standard.Offline.Abstractions;

public interface ILicenseChecker
{
    bool ManufacturerHasValidLicense();

    bool CatalogueCanBeUsedInCurrentCountry();
}

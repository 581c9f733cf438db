/*
 * Removes the country coded "CH" from the template region whose localized content reads "Africa",
 * and saves that region only if something was removed. Errors are appended to the caller's list,
 * and the connection is closed in finally either way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Structure.Data;

namespace Structure.FixTools
{
    public sealed class AfricanRegionTemplateFixer : IIssueFixer
    {
        private readonly List<ErrorItem> _errors;

        public AfricanRegionTemplateFixer(List<ErrorItem> errors)
        {
            _errors = errors;
        }

        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            using (var dbaTemp = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate))
            {
                try
                {
                    dbaTemp.OpenDBConnection();
                    var templateRegions = dbaTemp.GetTemplateRegions();
                    // Takes the first region that has any LangDepInfo whose content is exactly
                    // "Africa"; the comparison is case-sensitive.
                    var africaRegion = templateRegions.FirstOrDefault(region => region.LangDepInfos.Any(ldi => ldi.Content == "Africa"));
                    var removedCountries = africaRegion?.Countries.RemoveWhere(country => country.CountryCode == "CH");
                    // removedCountries is an int?. With no Africa region it is null, and null > 0
                    // is false, so nothing is saved; with one CH entry removed it is 1 and the
                    // region is saved.
                    if (removedCountries > 0)
                        dbaTemp.SaveRegion(africaRegion, true);
                }
                catch (Exception ex)
                {
                    _errors.Add(new ErrorItem(ex, "Exception occured in AfricanRegionTemplateFixer"));
                }
                finally
                {
                    dbaTemp.CloseDBConnection();
                }
            }
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            return !Helper.IsSecondVersionBigger("3.10.2.0", versionInformation.LastOpenendWithDmsVersion);
        }
    }
}

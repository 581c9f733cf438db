/*
 * Fills the product database with countries and regions from a template database when the product
 * has none. FixIssue counts Region and Country nodes on the product connection. With no regions,
 * it copies missing countries, then copies template regions relinked to the product's own
 * countries, then calls CopyRegionsFromTemplate. With no countries, it calls
 * CopyRegionsFromTemplate on its own. The template is opened with the product's connection-string
 * template and is closed before the country check runs.
 */
using System.Linq;
using StructureEnums;

namespace Structure.FixTools
{
  internal class CreateRegionalisationEntries : IIssueFixer
  {
    private readonly string _pathToTemplateDatabase;

    public CreateRegionalisationEntries( string pathToTemplateDatabase ) {
      _pathToTemplateDatabase = pathToTemplateDatabase;
    }

    public void FixIssue( string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation ) {
      using( var productDatabaseAccess = new DBA( pathToDatabaseToUpdate, false, connectionStringTemplate ) ) {
        productDatabaseAccess.OpenDBConnection();
        bool regionsNotAvailable = productDatabaseAccess.GetNoNodesByType( NodeTypes.Region ) <= 0;
        if( regionsNotAvailable ) {
          CreateRegions( productDatabaseAccess, _pathToTemplateDatabase );
        }
        bool countriesAreMissing = productDatabaseAccess.GetNoNodesByType( NodeTypes.Country ) <= 0;
        if( countriesAreMissing ) {
          productDatabaseAccess.CopyRegionsFromTemplate();
        }
        productDatabaseAccess.CloseDBConnection();
      }
    }

    public bool UpdateRequired( DatabaseVersionInformation versionInformation ) {
      return Helper.IsSecondVersionBigger( versionInformation.LastOpenendWithDmsVersion, "3.8.7.0" );
    }

    private void CreateRegions( DBA productDatabaseAccess, string pathToTemplateDatabase ) {
      using( var templateDatabaseAccess = new DBA( pathToTemplateDatabase, false,
                                                   productDatabaseAccess.ConnectionStringTemplate ) ) {
        using( var templateDatabaseAccessScope = new DbaConnectionScope( templateDatabaseAccess ) ) {
          CreateCountries( productDatabaseAccess, templateDatabaseAccessScope.Dba );
          CreateRegions( productDatabaseAccess, templateDatabaseAccessScope.Dba );
          productDatabaseAccess.CopyRegionsFromTemplate();
        }
      }
    }

    private void CreateCountries( DBA productDatabaseAccess, DBA templateDatabaseAccess ) {
      var allTemplateCountries = templateDatabaseAccess.GetAllCountries();
      // Country codes already in the product; template countries with these codes are skipped, so
      // repeating the fix adds no duplicates.
      var existingCountryCodes = productDatabaseAccess.GetAllCountries().Select( c => c.CountryCode ).ToList();

      foreach( var country in allTemplateCountries ) {
        if( existingCountryCodes.Contains( country.CountryCode ) ) {
          continue;
        }
        // The template object itself is reused: its ID is replaced with -1 before it is saved into
        // the product database.
        country.ID = -1;
        productDatabaseAccess.SaveCountry( country );
      }
    }

    private void CreateRegions( DBA productDatabaseAccess, DBA templateDatabaseAccess ) {
      // Keyed by CountryCode so each template member can be swapped for the product's own country
      // object with that code; ToDictionary throws if the product holds a code twice.
      var workingCopyCountries = productDatabaseAccess.GetAllCountries().ToDictionary( country => country.CountryCode );
      var allTemplateRegions = templateDatabaseAccess.GetTemplateRegions();

      foreach( var templateRegion in allTemplateRegions ) {
        // The members are copied before Clear, because the template region itself is changed,
        // not a copy.
        var templateRegionsCountries = templateRegion.Countries.ToList();
        templateRegion.ID = -1;
        // Set explicitly so the saved region is always typed as a region node.
        templateRegion.NodeType = (int)NodeTypes.Region;
        templateRegion.Countries.Clear();
        foreach( var country in templateRegionsCountries ) {
          templateRegion.Countries.Add( workingCopyCountries.FirstOrDefault( x => x.Key.Equals( country.CountryCode ) ).Value );
        }
        productDatabaseAccess.SaveRegion( templateRegion );
      }
    }
  }
}

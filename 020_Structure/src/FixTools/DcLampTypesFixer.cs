/*
 * Copies lamp types from the template database into the product database when the product holds
 * fewer of them. Each template lamp type whose text, ignoring case, is absent from the product
 * gets four things: a new LanguageDependentInfo row copied from the template, a new Controlgear
 * node of subtype Enumeration created with DCLampType, a link from that node to the text, and a
 * link from node 2 to the node.
 */
using System.Linq;
using StructureEnums;

namespace Structure.FixTools
{
  internal sealed class DcLampTypesFixer : IIssueFixer {

    private readonly string _pathToTemplateDatabase;

    public DcLampTypesFixer( string pathToTemplateDatabase ) {
      _pathToTemplateDatabase = pathToTemplateDatabase;
    }

    public void FixIssue( string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation ) {
      using( var productDatabaseAccess = new DBA( pathToDatabaseToUpdate, false, connectionStringTemplate ) )
      using( var productScope = new DbaConnectionScope( productDatabaseAccess ) ) {
        using( var templateDatabaseAccess = new DBA( _pathToTemplateDatabase, false, connectionStringTemplate ) )
        using( var templateScope = new DbaConnectionScope( templateDatabaseAccess ) ) {
          var lampTypesInDccfg = templateScope.Dba.GetLampTypeList( 0 );
          var lampTypesInCatalog = productScope.Dba.GetLampTypeList( 0 );
          // Compares counts only, so a product with as many entries as the template is left alone
          // even if their texts differ. Returning here still disposes both scopes.
          if( lampTypesInCatalog.Count >= lampTypesInDccfg.Count ) {
            return;
          }
          foreach( var languageDependentInformation in lampTypesInDccfg ) {
            bool lampTypeIsntInCatalog = lampTypesInCatalog.Any( x => x.Content.ToLower().Equals( languageDependentInformation.Content.ToLower() ) ) == false;
            if( lampTypeIsntInCatalog ) {
              int newID = productScope.Dba.GetNextFreeID( "LanguageDependentInfo" );
              int templateId = languageDependentInformation.ID;
              var zeroLang = templateScope.Dba.GetLanguageDependentInformation( templateId, 0 );
              // The template text loaded for language 0 is given the product's next free ID, and
              // SaveTranslations is set before it is saved to the product.
              zeroLang.ID = newID;
              zeroLang.SaveTranslations = true;
              productScope.Dba.SaveLanguageDependentInformation( zeroLang );
              int nextFreeId = productScope.Dba.CreateNewNode( (int)NodeTypes.Controlgear, (int)NodeSubTypes.Enumeration, "DCLampType" );
              productScope.Dba.CreateLink( nextFreeId, TableNames.DealsProducts, newID, TableNames.DealsLanguageInfo );
              productScope.Dba.CreateLink(2, TableNames.DealsProducts, nextFreeId, TableNames.DealsProducts);
            }
          }
        }
      }
    }

    public bool UpdateRequired( DatabaseVersionInformation versionInformation ) {
      return Helper.IsSecondVersionBigger( versionInformation.LastOpenendWithDmsVersion, "3.8.3.1" );
    } 
  }
}

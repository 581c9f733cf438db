/*
 * Stores countries as Node rows of the Country type with no table of their own: the country code
 * is the node's Label, and information and language-dependent texts hang on the node through the
 * StructureRepository resolved from Locator. Reads select nodes by type and id. Writes either
 * create the node or relabel it, then replace its information lists. Delete removes the links
 * before the node.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using Dial.Data.OleDatabases;
using StructureEnums;

namespace Structure.Repositories
{
    /// <summary>
    /// Countries: Country nodes below the catalogue node, the country code kept as the node's
    /// label, with their information and texts.
    /// </summary>
    internal class CountryRepository : DataRepository
    {
        /// <summary>
        /// The node countries and regions are linked below; DBA.DeleteRegionAssignments keeps a
        /// region's link to it.
        /// </summary>
        internal const int CatalogueNodeId = (int)NodeTypes.Catalogue;

        public CountryRepository(DBI dbi) : base(dbi)
        {
        }

        public IEnumerable<Country> GetAll(bool transaction)
        {
            // Filtering on the Country node type keeps every other node out of the list.
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int)NodeTypes.Country)
            };
            // Ordering by ID gives the same sequence on every call.
            using (DataTable table = ExecuteDBQuery("SELECT ID, NodeSubTypeID, Label FROM Node WHERE NodeTypeID=[NodeTypeID:] ORDER BY ID", parameters, transaction))
            {
                return table.Rows.Cast<DataRow>().Select(row => ReadCountry(row, transaction)).ToList();
            }
        }

        /// <summary>
        /// Null when the node is no country.
        /// </summary>
        public Country GetById(int nodeId, bool transaction)
        {
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("ID", OleDbType.Integer, nodeId),
                new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int)NodeTypes.Country)
            };
            // The id must also belong to a Country node, so the id of a node of another type
            // returns null.
            using (DataTable table = ExecuteDBQuery("SELECT ID, NodeSubTypeID, Label FROM Node WHERE ID=[ID:] AND NodeTypeID=[NodeTypeID:]", parameters, transaction))
            {
                return table.Rows.Count > 0 ? ReadCountry(table.Rows[0], transaction) : null;
            }
        }

        private Country ReadCountry(DataRow row, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            int id = Convert.ToInt32(row["ID"]);
            return new Country
            {
                ID = id,
                NodeSubType = Convert.ToInt32(row["NodeSubTypeID"]),
                CountryCode = row["Label"] as string ?? string.Empty,
                Infos = structureRepository.GetInformationList(id, transaction),
                LangDepInfos = structureRepository.GetLanguageDependentInformationList(id, 0, transaction)
            };
        }

        /// <summary>
        /// ID -1 creates the country below the catalogue node and sets its ID; any other ID rewrites
        /// its code, information and texts.
        /// </summary>
        public void Upsert(Country country, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            // An ID of -1 marks a country not yet stored.
            if (country.ID == -1)
            {
                // The code is written as the label when the node is created, so an insert needs no
                // separate label update.
                country.ID = structureRepository.CreateNewNode((int)NodeTypes.Country, country.NodeSubType, country.CountryCode ?? string.Empty, transaction);
                // Without this link the country would not sit below the catalogue node that
                // regions are linked to as well.
                structureRepository.CreateLinkIfNotExists(CatalogueNodeId, TableNames.Node, country.ID, TableNames.Node, 0, transaction);
            }
            else
            {
                // A null code is stored as an empty string in both branches, so a later read
                // returns "" and not null.
                var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                {
                    new OleDatabaseCommandParameter("Label", OleDbType.VarWChar, country.CountryCode ?? string.Empty),
                    new OleDatabaseCommandParameter("ID", OleDbType.Integer, country.ID)
                };
                ExecuteDBNonQuery("UPDATE Node SET Label=[Label:] WHERE ID=[ID:]", parameters, transaction);
                // Clearing the links before the saves below makes the country's stored lists equal
                // to the ones it now carries.
                structureRepository.DeleteAllInfoLinks(country.ID, transaction);
                structureRepository.DeleteAllLangDepInfoLinks(country.ID, transaction);
            }
            // Runs for new and existing countries alike, after the node exists, so the lists
            // always have a node id to attach to.
            structureRepository.SaveInformationList(country, transaction);
            structureRepository.SaveLangDepInfoList(country, transaction);
        }

        /// <summary>
        /// Removes the country with its links (DBA refuses it while a region holds it).
        /// </summary>
        public void Delete(Country country, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            // Unlike an attribute, a country has no row outside Node; its links go first and the
            // node last.
            structureRepository.DeleteAllInfoLinks(country.ID, transaction);
            structureRepository.DeleteAllLangDepInfoLinks(country.ID, transaction);
            structureRepository.DeleteNodeLinks(country.ID, transaction);
            structureRepository.DeleteNode(country.ID, transaction);
        }
    }
}

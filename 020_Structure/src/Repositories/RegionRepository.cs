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
    /// Regions: Region nodes (sub type Default) below the catalogue node with their name texts and
    /// their countries linked below them; articles link the regions they are assigned to. The
    /// template regions a catalogue copies its regions from are Template nodes of sub type Default
    /// (TemplateRepository numbers its templates from 27), stored the same way.
    /// </summary>
    internal class RegionRepository : DataRepository
    {
        public RegionRepository(DBI dbi) : base(dbi)
        {
        }

        public IEnumerable<Region> GetAll(bool transaction)
        {
            return GetRegions(NodeTypes.Region, true, transaction);
        }

        public IEnumerable<Region> GetAllWithoutCountries(bool transaction)
        {
            return GetRegions(NodeTypes.Region, false, transaction);
        }

        public IEnumerable<Region> GetTemplates(bool transaction)
        {
            return GetRegions(NodeTypes.Template, true, transaction);
        }

        private List<Region> GetRegions(NodeTypes nodeType, bool withCountries, bool transaction)
        {
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int)nodeType),
                new OleDatabaseCommandParameter("NodeSubTypeID", OleDbType.Integer, (int)NodeSubTypes.Default)
            };
            using (DataTable table = ExecuteDBQuery("SELECT ID FROM Node WHERE NodeTypeID=[NodeTypeID:] AND NodeSubTypeID=[NodeSubTypeID:] ORDER BY ID", parameters, transaction))
            {
                return table.Rows.Cast<DataRow>().Select(row => ReadRegion(Convert.ToInt32(row["ID"]), (int)nodeType, withCountries, transaction)).ToList();
            }
        }

        /// <summary>
        /// A region or template region with its countries; null when the node is neither.
        /// </summary>
        public Region GetById(int nodeId, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            int nodeType = structureRepository.GetNodeTypeId(nodeId, transaction);
            if ((nodeType != (int)NodeTypes.Region && nodeType != (int)NodeTypes.Template)
                || structureRepository.GetNodeSubTypeId(nodeId, transaction) != (int)NodeSubTypes.Default)
            {
                return null;
            }
            return ReadRegion(nodeId, nodeType, true, transaction);
        }

        private Region ReadRegion(int nodeId, int nodeType, bool withCountries, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            CountryRepository countryRepository = Locator.Resolve<CountryRepository>();

            Region region = new Region
            {
                ID = nodeId,
                NodeType = nodeType,
                NodeSubType = (int)NodeSubTypes.Default,
                Infos = structureRepository.GetInformationList(nodeId, transaction),
                LangDepInfos = structureRepository.GetLanguageDependentInformationList(nodeId, 0, transaction)
            };
            if (withCountries)
            {
                foreach (Node country in structureRepository.GetSubNodes(nodeId, (int)NodeTypes.Country, transaction))
                {
                    region.Countries.Add(countryRepository.GetById(country.Id, transaction));
                }
            }
            return region;
        }

        /// <summary>
        /// ID -1 creates the region with its node type (Region, or Template for a template region)
        /// below the catalogue node and sets its ID; any other ID rewrites its information, texts
        /// and countries. Null entries among the countries are passed over.
        /// </summary>
        public void Upsert(Region region, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            if (region.ID == -1)
            {
                region.ID = structureRepository.CreateNewNode(region.NodeType, region.NodeSubType, string.Empty, transaction);
                structureRepository.CreateLinkIfNotExists(CountryRepository.CatalogueNodeId, TableNames.Node, region.ID, TableNames.Node, 0, transaction);
            }
            else
            {
                structureRepository.DeleteAllInfoLinks(region.ID, transaction);
                structureRepository.DeleteAllLangDepInfoLinks(region.ID, transaction);
                structureRepository.DeleteNodeLinkByChildNodeType(region.ID, (int)NodeTypes.Country, transaction);
            }
            structureRepository.SaveInformationList(region, transaction);
            structureRepository.SaveLangDepInfoList(region, transaction);
            foreach (Country country in region.Countries.Where(country => country != null))
            {
                structureRepository.CreateLinkIfNotExists(region.ID, TableNames.Node, country.ID, TableNames.Node, 0, transaction);
            }
        }

        /// <summary>
        /// Removes the region with its links (DBA refuses it while an article holds it); its
        /// countries stay.
        /// </summary>
        public void Delete(Region region, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            structureRepository.DeleteAllInfoLinks(region.ID, transaction);
            structureRepository.DeleteAllLangDepInfoLinks(region.ID, transaction);
            structureRepository.DeleteAllNodeLinks(region.ID, transaction);
            structureRepository.DeleteNodeLinks(region.ID, transaction);
            structureRepository.DeleteNode(region.ID, transaction);
        }
    }
}

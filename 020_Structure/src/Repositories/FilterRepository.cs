using System;
using System.Data;
using StructureEnums;

namespace Structure.Repositories
{
    /// <summary>
    /// Filters: geometry nodes of the Filter sub type, saved and read as geometries with their
    /// spectrum, kept below the geometry equipment list and only marked when deleted (LibraryNodes).
    /// </summary>
    internal class FilterRepository : DataRepository
    {
        public FilterRepository(DBI dbi) : base(dbi)
        {
        }

        /// <summary>
        /// ID -1 creates the filter node (with a new UpdateGUID when it has none) below the
        /// equipment list; any other ID rewrites that node. Returns the node id.
        /// </summary>
        public int SaveFilter(Filter filter, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            GeometryRepository geometryRepository = Locator.Resolve<GeometryRepository>();

            bool newFilter = filter.ID == -1;
            if (string.IsNullOrEmpty(filter.UpdateGUID))
            {
                filter.UpdateGUID = Guid.NewGuid().ToString();
            }

            int id = geometryRepository.SaveGeometry(filter, transaction);
            if (newFilter)
            {
                structureRepository.CreateLinkIfNotExists(LibraryNodes.GeometryEquipmentListNodeId, TableNames.Node, id, TableNames.Node, 0, transaction);
            }

            // The spectrum is linked as a lamp's is: one not in the database yet is saved first
            // when it has an ID, a label and content.
            structureRepository.DeleteLinkByChildType(id, (int)TableNames.Spectrum, transaction);
            if (filter.SpectrumRef is not null)
            {
                SpectrumRepository spectrumRepository = Locator.Resolve<SpectrumRepository>();
                if (spectrumRepository.GetSpectrum(filter.SpectrumRef.ID, transaction).ID == -1)
                {
                    if (filter.SpectrumRef.ID == -1 || string.IsNullOrEmpty(filter.SpectrumRef.Label) || string.IsNullOrEmpty(filter.SpectrumRef.Content)
                        || !spectrumRepository.SaveSpectrum(filter.SpectrumRef, transaction))
                    {
                        throw new ReferenceNotFoundException("Spectrum not found.");
                    }
                }
                structureRepository.CreateLinkIfNotExists(id, TableNames.Node, filter.SpectrumRef.ID, TableNames.Spectrum, 0, transaction);
            }
            return id;
        }

        /// <summary>
        /// Null when the node is no filter. Texts are read in language 0.
        /// </summary>
        public Filter GetFilter(int filterNodeID, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            GeometryRepository geometryRepository = Locator.Resolve<GeometryRepository>();
            FileRepository fileRepository = Locator.Resolve<FileRepository>();

            if (structureRepository.GetNodeTypeId(filterNodeID, transaction) != (int)NodeTypes.Geometry
                || structureRepository.GetNodeSubTypeId(filterNodeID, transaction) != (int)NodeSubTypes.Filter)
            {
                return null;
            }

            Filter filter = new Filter
            {
                ID = filterNodeID,
                SpectrumRef = Locator.Resolve<SpectrumRepository>().GetSpectrumByNodeId(filterNodeID, transaction),
                GeoData = geometryRepository.GetGeometryData(filterNodeID, transaction),
                Infos = structureRepository.GetInformationList(filterNodeID, transaction),
                LangDepInfos = structureRepository.GetLanguageDependentInformationList(filterNodeID, 0, transaction),
                Files = fileRepository.GetFileList(filterNodeID, transaction)
            };
            geometryRepository.GetGeometryModificationList(filter, transaction);
            return filter;
        }

        public void DeleteFilter(int filterId, bool transaction)
        {
            LibraryNodes.MarkDeleted(Locator.Resolve<StructureRepository>(), filterId, transaction);
        }

        public DataTable GetFilterList(int langID, bool transaction)
        {
            return LibraryNodes.GetList(this, NodeTypes.Geometry, (int)NodeSubTypes.Filter, langID, false, transaction);
        }

        public DataTable GetDeletedFilterList(int langID, bool transaction)
        {
            return LibraryNodes.GetList(this, NodeTypes.Geometry, (int)NodeSubTypes.Filter, langID, true, transaction);
        }
    }
}

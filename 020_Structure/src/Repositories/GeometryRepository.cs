/*
 * Reads and writes geometry structures in a node-and-link database: plain, equipment, photometric
 * and luminaire-case geometries, the combinations and optional groups that contain them, per-axis
 * modifications, size data, height records and maintenance-factor records. Most save methods
 * insert when an object's ID is -1; otherwise they update rows or clear a node's links and rebuild
 * them from the object's current state. Children are saved depth first and then linked under the
 * parent node through StructureRepository. The load methods walk the same tree the other way, with
 * combis, combi-optionals and optionals calling one another recursively. Some lookups use
 * whole-table dictionaries kept in RepositoryStorage.ObjectCache, and luminaire cases record
 * parent relations in RepositoryStorage.TempIdTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dial.Data.OleDatabases;

namespace Structure.Repositories
{
    /// <summary>
    /// Repository for database access concerning geometries etc.
    /// </summary>
    internal class GeometryRepository : DataRepository
    {
        #region ConstructorPart -------------------------------------------------------------------------

        /// <summary>
        /// constructor for GeometryRepository
        /// </summary>
        /// <param name="dbi"></param>
        public GeometryRepository(DBI dbi)
            : base(dbi)
        {
        }

        #endregion
        #region MethodPart ------------------------------------------------------------------------------

        #region SinglePublicPart --------------------------------------------------------------------

        /// <summary>
        /// Database acces for saving a Geometry.
        /// </summary>
        /// <param name="geo">Geometry to save.</param>
        /// <param name="transaction">Transaction identifier.</param>
        /// <returns>The node-id of the saved geometry.</returns>
        public int SaveGeometry(Geometry geo, bool transaction)
        {
            // SaveGeometry is the save for a single geometry node. SaveGeometryCombi and
            // SaveGeometryOptional call it for every child geometry that is not LinkOnly, and use
            // the node ID it returns as the child end of their own links. The collaborating
            // repositories are resolved through Locator on every call rather than held in fields.
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            FileRepository fileRepository = Locator.Resolve<FileRepository>();
            // PhotometryRepository is needed only when the geometry is a PhotometricGeometry. It
            // stores photometry data and maintenance-factor records and looks up existing ones.
            PhotometryRepository dbPhotoRepository = Locator.Resolve<PhotometryRepository>();
            // The storage object holds the shared TempIdTable that luminaire cases are written
            // into at the end of both branches.
            RepositoryStorage storage = Locator.Resolve<RepositoryStorage>();

            // The subtype is read once here and passed to CreateNewNode in the insert branch. The
            // luminaire-case test at the end reads geo.NodeSubType again directly.
            int nodeSubType = geo.NodeSubType;

            // A subtype of -1 aborts with an exception before any database call is made, in both
            // the insert and the update branch, so nothing is written for such an object.
            if (nodeSubType == -1)
            {
                throw (new Exception("NodeSubType unknown"));
            }

            // ID -1 marks an object that has not been stored yet. Any other value is taken as an
            // existing node ID and goes to the update branch, which keeps the node and rewrites
            // its links instead of creating a new one.
            if (geo.ID == -1)
            {
                //The Geometry does not exist in the DB, so save it.
                int geoNodeId = structureRepository.CreateNewNode(1, nodeSubType, string.Empty, transaction);

                //Save geometryData object if it exists.
                if (geo.GeoData != null)
                {
                    // Resetting the child ID forces SaveGeometryData into its INSERT branch, so
                    // the new node gets a Geometry row with a fresh ID rather than an UPDATE of
                    // the row the old ID points at. For example, a GeoData with ID 40 is stored
                    // again as a new row, and row 40 is left as it was.
                    geo.GeoData.ID = -1;
                    int geoDataID = SaveGeometryData(geo.GeoData, transaction);
                    // The link goes from the node (Node table) to the Geometry row.
                    // GetGeometryData later follows exactly this pair of parent and child table to
                    // load the data back.
                    structureRepository.CreateLinkIfNotExists(geoNodeId, StructureEnums.TableNames.Node, geoDataID, StructureEnums.TableNames.Geometry);
                }

                // The new node ID is written back to the object after the GeoData link is made and
                // before the information lists are saved. Those two calls receive the object
                // rather than the ID, so at that point they see the new ID instead of -1.
                geo.ID = geoNodeId;
                structureRepository.SaveInformationList(geo, transaction);
                structureRepository.SaveLangDepInfoList(geo, transaction);

                //Save the modifications of the geometry.
                int idModX = -1, idModY = -1, idModZ = -1;

                // Each axis modification is saved only if it is present. The axis number is passed
                // explicitly, so a modification held in ModY is written with axis Y whatever its
                // own Axis property says. GetGeometryModificationList routes it back to ModY by
                // that column on load.
                if (geo.ModX != null)
                {
                    idModX = SaveGeometryModification(geo.ModX, (int)StructureEnums.GeometryModificationAxis.X, transaction);
                }
                if (geo.ModY != null)
                {
                    idModY = SaveGeometryModification(geo.ModY, (int)StructureEnums.GeometryModificationAxis.Y, transaction);
                }
                if (geo.ModZ != null)
                {
                    idModZ = SaveGeometryModification(geo.ModZ, (int)StructureEnums.GeometryModificationAxis.Z, transaction);
                }

                // An absent axis leaves its -1 sentinel, which means no link. Present axes are
                // linked to the node in X, Y, Z order, all with GeometryModification as the child
                // table.
                if (idModX != -1)
                {
                    structureRepository.CreateLinkIfNotExists(geoNodeId, StructureEnums.TableNames.Node, idModX, StructureEnums.TableNames.GeometryModification);
                }

                if (idModY != -1)
                {
                    structureRepository.CreateLinkIfNotExists(geoNodeId, StructureEnums.TableNames.Node, idModY, StructureEnums.TableNames.GeometryModification);
                }

                if (idModZ != -1)
                {
                    structureRepository.CreateLinkIfNotExists(geoNodeId, StructureEnums.TableNames.Node, idModZ, StructureEnums.TableNames.GeometryModification);
                }

                // Null entries in Files are skipped. Each file's ID is reset to -1 before
                // SaveFile, following the same rule as the other children here: a fresh record for
                // the new node rather than a reuse of the old one.
                foreach (File file in geo.Files.Where(file => file != null))
                {
                    file.ID = -1;
                    int fileID = fileRepository.SaveFile(file, transaction);
                    // Files are linked with Node as the child table, the same pairing used for
                    // child geometries, combis and optionals in this file.
                    structureRepository.CreateLinkIfNotExists(geoNodeId, StructureEnums.TableNames.Node, fileID, StructureEnums.TableNames.Node);
                }

                // Only PhotometricGeometry objects carry photometry data, a height record and
                // maintenance factors. Any other geometry skips this whole block.
                if (geo is PhotometricGeometry)
                {
                    PhotometricGeometry geoData = (PhotometricGeometry)geo;

                    if (geoData.PhotoData != null)
                    {
                        // Photometry data is also given a fresh record by resetting its ID before
                        // SavePhotometryData, and that record is then linked under the
                        // PhotometryData table.
                        geoData.PhotoData.ID = -1;
                        int photoDataID = dbPhotoRepository.SavePhotometryData(geoData.PhotoData, transaction);
                        structureRepository.CreateLinkIfNotExists(geoNodeId, StructureEnums.TableNames.Node, photoDataID, StructureEnums.TableNames.PhotometryData);
                    }

                    // Geometry height LEO, Photometry LOR or MF data
                    if (geoData.CHeights != null)
                    {
                        // Height records are shared between nodes. If a row with exactly the same
                        // four heights already exists, its ID is reused, and a new row is inserted
                        // only when none matches. For example, heights 2.0/2.5/2.0/2.5 that match
                        // row 17 link the node to 17 and write no new row.
                        int id = CheckGeometryHeightLEOInDB(geoData.CHeights, transaction);

                        if (id == -1)
                        {
                            // The ID has to be -1 before SaveGeometryHeightLEO is called, because
                            // that method only inserts and throws for any other ID.
                            geoData.CHeights.ID = -1;
                            id = SaveGeometryHeightLEO(geoData.CHeights, transaction);
                        }

                        structureRepository.CreateLinkIfNotExists(geoNodeId, StructureEnums.TableNames.Node, id, StructureEnums.TableNames.GeometryHeightLightEmittingObject);
                    }

                    // Geometry height LEO, Photometry LOR or MF data
                    if (geoData.PhotometryMFs != null)
                    {
                        // Maintenance-factor records follow the same reuse-or-insert rule through
                        // PhotometryRepository, giving one link per list entry. Two equal entries
                        // resolve to the same ID, and both are passed to CreateLinkIfNotExists.
                        foreach (PhotometryMF mf in geoData.PhotometryMFs)
                        {
                            int id = dbPhotoRepository.CheckPhotometryMFInDB(mf, transaction);

                            if (id == -1)
                            {
                                // As with the height record, the ID is cleared only when no
                                // matching record was found. A reused record keeps the ID that the
                                // lookup returned.
                                mf.ID = -1;
                                id = dbPhotoRepository.SavePhotometryMF(mf, transaction);
                            }

                            structureRepository.CreateLinkIfNotExists(geoNodeId, StructureEnums.TableNames.Node, id, StructureEnums.TableNames.LightEmittingObjMF);
                        }
                    }
                }

                // A luminaire case whose parent is also a luminaire case is recorded in the shared
                // TempIdTable together with its parent object. GetLuminaireCase fills the same
                // table on load, using a parent ID read from an information entry.
                if ((geo.NodeSubType == (int)StructureEnums.NodeSubTypes.LuminaireCase) && (geo.Parent != null) && (geo.Parent.NodeSubType == (int)StructureEnums.NodeSubTypes.LuminaireCase))
                {
                    storage.TempIdTable.Add(geo, geo.Parent);
                }

                // The result is the newly created node ID, which geo.ID now also holds.
                return geoNodeId;
            }
            else
            {
                // Update branch: the existing node is kept, and its links are cleared by child
                // type and rebuilt from the object's current content.
                int geoNodeId = geo.ID;

                //Save geometryData object if it exists.
                if (geo.GeoData != null)
                {
                    // Here GeoData keeps its own ID, so SaveGeometryData updates that row, or
                    // inserts a new one if the ID is -1. The node's old Geometry link is removed
                    // before the new link is made, so a changed row ID does not leave the node
                    // linked to two Geometry rows.
                    int geoDataID = SaveGeometryData(geo.GeoData, transaction);
                    structureRepository.DeleteLinkByChildType(geoNodeId, (int)StructureEnums.TableNames.Geometry, transaction);
                    structureRepository.CreateLinkIfNotExists(geoNodeId, StructureEnums.TableNames.Node, geoDataID, StructureEnums.TableNames.Geometry);
                }
                // Information links, language-dependent information links and node links are all
                // removed before the lists are saved again. Entries that were taken out of the
                // object therefore do not stay linked in the database.
                structureRepository.DeleteAllInfoLinks(geoNodeId, transaction);
                structureRepository.DeleteAllLangDepInfoLinks(geoNodeId, transaction);
                structureRepository.DeleteAllNodeLinks(geoNodeId, transaction);
                // The lists are written only after the three deletions above, so the saved entries
                // are the only ones linked to the node afterwards.
                structureRepository.SaveInformationList(geo, transaction);
                structureRepository.SaveLangDepInfoList(geo, transaction);

                //Save the modifications of the geometry.
                structureRepository.DeleteLinkByChildType(geoNodeId, (int)StructureEnums.TableNames.GeometryModification, transaction);

                // The GeometryModification links were removed just above, so only the axes present
                // now are linked again. For example, a geometry that had X and Z and now has only
                // X ends with a single link. Modifications that keep their IDs are updated in
                // place by SaveGeometryModification.
                int idModX = -1, idModY = -1, idModZ = -1;
                if (geo.ModX != null)
                {
                    idModX = SaveGeometryModification(geo.ModX, (int)StructureEnums.GeometryModificationAxis.X, transaction);
                }
                if (geo.ModY != null)
                {
                    idModY = SaveGeometryModification(geo.ModY, (int)StructureEnums.GeometryModificationAxis.Y, transaction);
                }
                if (geo.ModZ != null)
                {
                    idModZ = SaveGeometryModification(geo.ModZ, (int)StructureEnums.GeometryModificationAxis.Z, transaction);
                }

                if (idModX != -1)
                {
                    structureRepository.CreateLinkIfNotExists(geoNodeId, StructureEnums.TableNames.Node, idModX, StructureEnums.TableNames.GeometryModification);
                }
                if (idModY != -1)
                {
                    structureRepository.CreateLinkIfNotExists(geoNodeId, StructureEnums.TableNames.Node, idModY, StructureEnums.TableNames.GeometryModification);
                }
                if (idModZ != -1)
                {
                    structureRepository.CreateLinkIfNotExists(geoNodeId, StructureEnums.TableNames.Node, idModZ, StructureEnums.TableNames.GeometryModification);
                }

                // For an existing node, files go through FileRepository.SaveFileList with the node
                // ID, instead of the per-file loop used when the node is new.
                fileRepository.SaveFileList(geo.ID, geo.Files, transaction);

                //Save geo-data.
                if (geo is PhotometricGeometry)
                {
                    // This is the same photometric block as in the insert branch, except that the
                    // IDs of PhotoData are kept and the height and maintenance-factor links are
                    // cleared first.
                    PhotometricGeometry geoData = (PhotometricGeometry)geo;

                    if (geoData.PhotoData != null)
                    {
                        // PhotoData keeps its ID, so SavePhotometryData receives the existing
                        // record rather than one forced to be new. Its result is then linked under
                        // the PhotometryData table.
                        int photoDataID = dbPhotoRepository.SavePhotometryData(geoData.PhotoData, transaction); ;
                        structureRepository.CreateLinkIfNotExists(geoNodeId, StructureEnums.TableNames.Node, photoDataID, StructureEnums.TableNames.PhotometryData);
                    }

                    // Geometry height LEO, Photometry LOR or MF data

                    structureRepository.DeleteLinkByChildType(geo.ID, (int)StructureEnums.TableNames.GeometryHeightLightEmittingObject, transaction);

                    // The height link was removed just above, so a CHeights of null leaves the
                    // node with no height link. Otherwise the same lookup runs as in the insert
                    // branch: an identical row is reused, and a new one is inserted only if none
                    // exists.
                    if (geoData.CHeights != null)
                    {
                        int id = CheckGeometryHeightLEOInDB(geoData.CHeights, transaction);

                        if (id == -1)
                        {
                            geoData.CHeights.ID = -1;
                            id = SaveGeometryHeightLEO(geoData.CHeights, transaction);
                        }

                        structureRepository.CreateLinkIfNotExists(geoNodeId, StructureEnums.TableNames.Node, id, StructureEnums.TableNames.GeometryHeightLightEmittingObject);
                    }

                    //LOR
                    structureRepository.DeleteLinkByChildType(geo.ID, (int)StructureEnums.TableNames.LightEmittingObjMF, transaction);

                    // Maintenance-factor links were likewise removed just above and are rebuilt
                    // from PhotometryMFs. A null list leaves the node without any.
                    if (geoData.PhotometryMFs != null)
                    {
                        foreach (PhotometryMF mf in geoData.PhotometryMFs)
                        {
                            int id = dbPhotoRepository.CheckPhotometryMFInDB(mf, transaction);

                            if (id == -1)
                            {
                                mf.ID = -1;
                                id = dbPhotoRepository.SavePhotometryMF(mf, transaction);
                            }

                            structureRepository.CreateLinkIfNotExists(geoNodeId, StructureEnums.TableNames.Node, id, StructureEnums.TableNames.LightEmittingObjMF);
                        }
                    }
                }

                // The TempIdTable entry for a luminaire case nested in a luminaire case is
                // recorded on updates too, the same way as for new nodes.
                if ((geo.NodeSubType == (int)StructureEnums.NodeSubTypes.LuminaireCase) && (geo.Parent != null) && (geo.Parent.NodeSubType == (int)StructureEnums.NodeSubTypes.LuminaireCase))
                {
                    storage.TempIdTable.Add(geo, geo.Parent);
                }

                // The result for an update is the unchanged node ID.
                return geoNodeId;
            }
        }

        /// <summary>
        /// Database access for saving a GeometryCombi.
        /// </summary>
        /// <param name="geoCombi">GeometryCombi to save.</param>
        /// <param name="transaction">Transaction identifier.</param>
        public int SaveGeometryCombi(GeometryCombi geoCombi, bool transaction)
        {
            // The combi node and its whole subtree are saved depth first. Nested combi-optionals,
            // combis, optionals and plain geometries each go through their own save method, which
            // returns the child's node ID, and that child is then linked under this node. Because
            // a GeometryCombiOptional holds combis again, the recursion can alternate between this
            // method and SaveGeometryCombiOptional to any depth. It stops at a level that has no
            // nested collections.
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            FileRepository fileRepository = Locator.Resolve<FileRepository>();

            // A new combi is created as a node with type 2 and subtype 0. Type 2 is also the value
            // GetGeometryCombiList passes to GetSubNodes when loading combis back.
            if (geoCombi.ID == -1)
            {
                //The Geometry does not exist in the DB, so save it.
                int combiGeoNodeId = structureRepository.CreateNewNode(2, 0, string.Empty, transaction);
                // The ID is set right after the node is created, so the information lists and
                // every child link below use the new node.
                geoCombi.ID = combiGeoNodeId;

                // This clears node links before any child is linked, so none of the links this
                // method adds below are affected by it.
                structureRepository.DeleteAllNodeLinks(geoCombi.ID, transaction);
                structureRepository.SaveInformationList(geoCombi, transaction);
                structureRepository.SaveLangDepInfoList(geoCombi, transaction);

                //Save the modifications.

                //Save the modifications of the geometry.
                int idModX = -1, idModY = -1, idModZ = -1;

                // Axis modifications are handled exactly as in SaveGeometry: each present axis is
                // saved with its explicit axis number and then linked if an ID came back.
                if (geoCombi.ModX != null)
                {
                    idModX = SaveGeometryModification(geoCombi.ModX, (int)StructureEnums.GeometryModificationAxis.X, transaction);
                }
                if (geoCombi.ModY != null)
                {
                    idModY = SaveGeometryModification(geoCombi.ModY, (int)StructureEnums.GeometryModificationAxis.Y, transaction);
                }
                if (geoCombi.ModZ != null)
                {
                    idModZ = SaveGeometryModification(geoCombi.ModZ, (int)StructureEnums.GeometryModificationAxis.Z, transaction);
                }

                if (idModX != -1)
                {
                    structureRepository.CreateLinkIfNotExists(combiGeoNodeId, StructureEnums.TableNames.Node, idModX, StructureEnums.TableNames.GeometryModification);
                }

                if (idModY != -1)
                {
                    structureRepository.CreateLinkIfNotExists(combiGeoNodeId, StructureEnums.TableNames.Node, idModY, StructureEnums.TableNames.GeometryModification);
                }

                if (idModZ != -1)
                {
                    structureRepository.CreateLinkIfNotExists(combiGeoNodeId, StructureEnums.TableNames.Node, idModZ, StructureEnums.TableNames.GeometryModification);
                }

                //Save geo-combis.
                foreach (GeometryCombiOptional geoCombiOpt in geoCombi.GeometryCombiOptionals)
                {
                    // The nested combi-optional is saved first; its returned node ID is then
                    // linked under this combi with Node as the child table.
                    int geoCombiOptionalID = SaveGeometryCombiOptional(geoCombiOpt, transaction);
                    structureRepository.CreateLinkIfNotExists(combiGeoNodeId, StructureEnums.TableNames.Node, geoCombiOptionalID, StructureEnums.TableNames.Node);
                }

                //Save geo-combis.
                foreach (GeometryCombi geoCombi1 in geoCombi.GeometryCombis)
                {
                    // This recursive call handles a nested combi, which in turn takes its own
                    // insert or update branch based on its own ID.
                    int subGeoCombiID = SaveGeometryCombi(geoCombi1, transaction);
                    structureRepository.CreateLinkIfNotExists(combiGeoNodeId, StructureEnums.TableNames.Node, subGeoCombiID, StructureEnums.TableNames.Node);
                }

                //Save geo-opts.
                foreach (GeometryOptional geoOpt in geoCombi.GeometryOptionals)
                {
                    // Optional groups are saved through SaveGeometryOptional, which saves or links
                    // their own geometries before returning their node ID.
                    int geoOptionalID = SaveGeometryOptional(geoOpt, transaction);
                    structureRepository.CreateLinkIfNotExists(combiGeoNodeId, StructureEnums.TableNames.Node, geoOptionalID, StructureEnums.TableNames.Node);
                }

                //Save geo-data.
                foreach (Geometry geo in geoCombi.Geometries)
                {
                    int geoDataID;

                    // LinkOnly geometries are not saved again; the node ID they already have is
                    // linked as it stands. GetGeometryList marks modules, lamps and filters as
                    // LinkOnly when it loads them.
                    if (!geo.LinkOnly)
                    {
                        geoDataID = SaveGeometry(geo, transaction);
                    }
                    else
                    {
                        geoDataID = geo.ID;
                    }

                    // An ID of -1, whether from SaveGeometry or from a LinkOnly geometry that was
                    // never stored, is not linked.
                    if (geoDataID != -1) structureRepository.CreateLinkIfNotExists(combiGeoNodeId, StructureEnums.TableNames.Node, geoDataID, StructureEnums.TableNames.Node);
                }

                foreach (File file in geoCombi.Files)
                {
                    // Each file has its ID reset and is saved as a new record under this combi,
                    // one link per file.
                    file.ID = -1;
                    int fileID = fileRepository.SaveFile(file, transaction);
                    structureRepository.CreateLinkIfNotExists(combiGeoNodeId, StructureEnums.TableNames.Node, fileID, StructureEnums.TableNames.Node);
                }

                return combiGeoNodeId;
            }
            else
            {
                // For an existing combi, the information lists are cleared and written again
                // first. Then node links and modification links are removed, so that the loops
                // below rebuild the set of children exactly from the current collections.
                int geoCombiNodeId = geoCombi.ID;

                structureRepository.DeleteAllInfoLinks(geoCombi.ID, transaction);
                structureRepository.DeleteAllLangDepInfoLinks(geoCombi.ID, transaction);
                structureRepository.SaveInformationList(geoCombi, transaction);
                structureRepository.SaveLangDepInfoList(geoCombi, transaction);

                // Once node links are removed, a child that was dropped from a collection is no
                // longer linked here. This method issues no delete for the child node itself.
                structureRepository.DeleteAllNodeLinks(geoCombi.ID, transaction);
                structureRepository.DeleteLinkByChildType(geoCombi.ID, (int)StructureEnums.TableNames.GeometryModification, transaction);

                //Save the modifications.

                //Save the modifications of the geometry.
                int idModX = -1, idModY = -1, idModZ = -1;

                // Modification rows keep their IDs where they have them and are updated in place;
                // their links were cleared just above, so only the axes present now are linked
                // again.
                if (geoCombi.ModX != null)
                {
                    idModX = SaveGeometryModification(geoCombi.ModX, (int)StructureEnums.GeometryModificationAxis.X, transaction);
                }
                if (geoCombi.ModY != null)
                {
                    idModY = SaveGeometryModification(geoCombi.ModY, (int)StructureEnums.GeometryModificationAxis.Y, transaction);
                }
                if (geoCombi.ModZ != null)
                {
                    idModZ = SaveGeometryModification(geoCombi.ModZ, (int)StructureEnums.GeometryModificationAxis.Z, transaction);
                }

                if (idModX != -1)
                {
                    structureRepository.CreateLinkIfNotExists(geoCombiNodeId, StructureEnums.TableNames.Node, idModX, StructureEnums.TableNames.GeometryModification);
                }

                if (idModY != -1)
                {
                    structureRepository.CreateLinkIfNotExists(geoCombiNodeId, StructureEnums.TableNames.Node, idModY, StructureEnums.TableNames.GeometryModification);
                }

                if (idModZ != -1)
                {
                    structureRepository.CreateLinkIfNotExists(geoCombiNodeId, StructureEnums.TableNames.Node, idModZ, StructureEnums.TableNames.GeometryModification);
                }

                //Save geo-combis.
                foreach (GeometryCombiOptional geoCombiOpt in geoCombi.GeometryCombiOptionals)
                {
                    // Nested objects keep their own IDs, so each recursive call takes its own
                    // insert or update branch regardless of this one. A new child under an
                    // existing combi is created and linked in the same pass.
                    int geoCombiOptionalID = SaveGeometryCombiOptional(geoCombiOpt, transaction);
                    structureRepository.CreateLinkIfNotExists(geoCombiNodeId, StructureEnums.TableNames.Node, geoCombiOptionalID, StructureEnums.TableNames.Node);
                }

                //Save geo-combis.
                foreach (GeometryCombi geoCombi1 in geoCombi.GeometryCombis)
                {
                    int subGeoCombiID = SaveGeometryCombi(geoCombi1, transaction);
                    structureRepository.CreateLinkIfNotExists(geoCombiNodeId, StructureEnums.TableNames.Node, subGeoCombiID, StructureEnums.TableNames.Node);
                }

                //Save geo-opts.
                foreach (GeometryOptional geoOpt in geoCombi.GeometryOptionals)
                {
                    int geoOptionalID = SaveGeometryOptional(geoOpt, transaction);
                    structureRepository.CreateLinkIfNotExists(geoCombiNodeId, StructureEnums.TableNames.Node, geoOptionalID, StructureEnums.TableNames.Node);
                }

                //Save geo-data.
                foreach (Geometry geo in geoCombi.Geometries)
                {
                    int geoDataID;

                    // The same LinkOnly rule as in the insert branch applies: stored geometries
                    // are linked by ID, and the others are saved first.
                    if (!geo.LinkOnly)
                    {
                        geoDataID = SaveGeometry(geo, transaction);
                    }
                    else
                    {
                        geoDataID = geo.ID;
                    }

                    if (geoDataID != -1) structureRepository.CreateLinkIfNotExists(geoCombiNodeId, StructureEnums.TableNames.Node, geoDataID, StructureEnums.TableNames.Node);

                }

                // Files of an existing combi are handed to SaveFileList with the combi's node ID,
                // as in SaveGeometry's update branch.
                fileRepository.SaveFileList(geoCombi.ID, geoCombi.Files, transaction);

                // The result is the unchanged node ID, which the caller links under its own
                // parent.
                return geoCombi.ID;
            }
        }

        /// <summary>
        /// Database access for saving a GeometryCombiOptional.
        /// </summary>
        /// <param name="geoCombiOpt">GeometryCombiOptional to save.</param>
        /// <param name="transaction">Transaction identifier.</param>
        /// <returns></returns>
        public int SaveGeometryCombiOptional(GeometryCombiOptional geoCombiOpt, bool transaction)
        {
            // A combi-optional node's only structural children are GeometryCombis. Each one goes
            // through SaveGeometryCombi, which may call back into this method for combi-optionals
            // nested deeper. Files are linked next to the combis.
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            FileRepository fileRepository = Locator.Resolve<FileRepository>();

            if (geoCombiOpt.ID == -1)
            {
                //The Geometry does not exist in the DB, so save it.
                int geoNodeId = structureRepository.CreateNewNode(15, 0, string.Empty, transaction);
                // The new node is created with type 15, the same value
                // GetGeometryCombiOptionalList passes to GetSubNodes. Its ID is stored on the
                // object before any children are linked.
                geoCombiOpt.ID = geoNodeId;

                // These node links are cleared on the fresh node before any child is linked, so
                // the links made below are not affected.
                structureRepository.DeleteAllNodeLinks(geoCombiOpt.ID, transaction);

                structureRepository.SaveInformationList(geoCombiOpt, transaction);
                structureRepository.SaveLangDepInfoList(geoCombiOpt, transaction);

                //Save geo-opts.
                foreach (GeometryCombi geoCombi in geoCombiOpt.GeometryCombis)
                {
                    // Each nested combi returns its node ID, whether it was inserted or updated,
                    // and that ID is linked under this node.
                    int geoCombiID = SaveGeometryCombi(geoCombi, transaction);
                    structureRepository.CreateLinkIfNotExists(geoNodeId, StructureEnums.TableNames.Node, geoCombiID, StructureEnums.TableNames.Node);
                }

                // Files always get fresh records in this method, in both branches, instead of
                // going through SaveFileList.
                foreach (File file in geoCombiOpt.Files)
                {
                    file.ID = -1;
                    int fileID = fileRepository.SaveFile(file, transaction);
                    structureRepository.CreateLinkIfNotExists(geoNodeId, StructureEnums.TableNames.Node, fileID, StructureEnums.TableNames.Node);
                }

                return geoNodeId;
            }
            else
            {
                // For an existing combi-optional, node links are cleared and every child combi and
                // file is linked again from the current collections.
                int geoCombiOptNodeId = geoCombiOpt.ID;

                structureRepository.DeleteAllNodeLinks(geoCombiOpt.ID, transaction);

                structureRepository.SaveInformationList(geoCombiOpt, transaction);
                structureRepository.SaveLangDepInfoList(geoCombiOpt, transaction);

                //Save geo-opts.
                foreach (GeometryCombi geoCombi in geoCombiOpt.GeometryCombis)
                {
                    int geoCombiID = SaveGeometryCombi(geoCombi, transaction);
                    structureRepository.CreateLinkIfNotExists(geoCombiOptNodeId, StructureEnums.TableNames.Node, geoCombiID, StructureEnums.TableNames.Node);
                }

                // Files of an existing combi-optional still get new records after the node links
                // were cleared, and they are linked again one by one.
                foreach (File file in geoCombiOpt.Files)
                {
                    file.ID = -1;
                    int fileID = fileRepository.SaveFile(file, transaction);
                    structureRepository.CreateLinkIfNotExists(geoCombiOptNodeId, StructureEnums.TableNames.Node, fileID, StructureEnums.TableNames.Node);
                }

                return geoCombiOpt.ID;
            }
        }

        /// <summary>
        /// Database access for saving a GeometryOptional.
        /// </summary>
        /// <param name="geoOpt">GeometryOptional to save.</param>
        /// <param name="transaction">Transaction identifier.</param>
        /// <returns></returns>
        public int SaveGeometryOptional(GeometryOptional geoOpt, bool transaction)
        {
            // An optional group holds plain geometries. A new group is created as a node of type
            // 3, the value GetGeometryOptionalList uses for loading, and each geometry is linked
            // under it.
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            FileRepository fileRepository = Locator.Resolve<FileRepository>();

            if (geoOpt.ID == -1)
            {
                //The Geometry does not exist in the DB, so save it.
                int optGeoNodeId = structureRepository.CreateNewNode(3, 0, string.Empty, transaction);
                geoOpt.ID = optGeoNodeId;

                // This runs before any child is linked, so the node links made in the loops below
                // are not removed.
                structureRepository.DeleteAllNodeLinks(geoOpt.ID, transaction);

                structureRepository.SaveInformationList(geoOpt, transaction);
                structureRepository.SaveLangDepInfoList(geoOpt, transaction);

                //Save geo-data.
                foreach (Geometry geo in geoOpt.Geometries)
                {
                    // The stored ID is the default. It is replaced only when the geometry is not
                    // LinkOnly and is therefore saved through SaveGeometry first. The resulting ID
                    // is then linked.
                    int geoDataID = geo.ID;
                    if (!geo.LinkOnly)
                    {
                        geoDataID = SaveGeometry(geo, transaction);
                    }

                    structureRepository.CreateLinkIfNotExists(optGeoNodeId, StructureEnums.TableNames.Node, geoDataID, StructureEnums.TableNames.Node);

                }

                // Each file has its ID reset to -1 and is saved as a new record linked under the
                // group.
                foreach (File file in geoOpt.Files)
                {
                    file.ID = -1;
                    int fileID = fileRepository.SaveFile(file, transaction);
                    structureRepository.CreateLinkIfNotExists(optGeoNodeId, StructureEnums.TableNames.Node, fileID, StructureEnums.TableNames.Node);
                }

                return optGeoNodeId;
            }
            else
            {
                int optGeoNodeId = geoOpt.ID;

                // For an existing group, node links are removed before the geometries and files
                // are linked again, so geometries taken out of the group are no longer linked to
                // it.
                structureRepository.DeleteAllNodeLinks(geoOpt.ID, transaction);

                structureRepository.SaveInformationList(geoOpt, transaction);
                structureRepository.SaveLangDepInfoList(geoOpt, transaction);

                //Save geo-data.
                foreach (Geometry geo in geoOpt.Geometries)
                {
                    // The same LinkOnly rule applies here as for new groups: stored geometries are
                    // linked by ID, and the others are saved first.
                    int geoDataID = geo.ID;
                    if (!geo.LinkOnly)
                    {
                        geoDataID = SaveGeometry(geo, transaction);
                    }
                    structureRepository.CreateLinkIfNotExists(optGeoNodeId, StructureEnums.TableNames.Node, geoDataID, StructureEnums.TableNames.Node);

                }

                // The files of an existing group are saved as new records too, rather than through
                // SaveFileList.
                foreach (File file in geoOpt.Files)
                {
                    file.ID = -1;
                    int fileID = fileRepository.SaveFile(file, transaction);
                    structureRepository.CreateLinkIfNotExists(optGeoNodeId, StructureEnums.TableNames.Node, fileID, StructureEnums.TableNames.Node);
                }

                return optGeoNodeId;
            }
        }

        /// <summary>
        /// Database access for saving the GeometryModification.
        /// </summary>
        /// <param name="geoMod">GeometryModification to save.</param>
        /// <param name="axis">Axis for wich the modification is valid.</param>
        /// <param name="transaction">Transaction identifier.</param>
        /// <returns></returns>
        public int SaveGeometryModification(GeometryModification geoMod, int axis, bool transaction)
        {
            // One GeometryModification row is inserted or updated, depending on the ID. New IDs
            // come from StructureRepository.GetNextFreeId for the table name rather than from the
            // database, so the ID is known before the INSERT runs.
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            if (geoMod.ID == -1)
            {
                // new Database Record (no TransactionalIdentity)
                int id = structureRepository.GetNextFreeId("GeometryModification", transaction);

                // From this point geoMod carries the new ID, including when the INSERT below
                // throws.
                geoMod.ID = id;

                // The parameter names match the bracketed placeholders in the statement. The axis
                // comes from the argument, not from geoMod.Axis.
                OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> OleDatabaseCommandParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                {
                    new OleDatabaseCommandParameter("ID", System.Data.OleDb.OleDbType.Integer, geoMod.ID),
                    new OleDatabaseCommandParameter("Axis", System.Data.OleDb.OleDbType.Integer, axis),
                    new OleDatabaseCommandParameter("MinAngle", System.Data.OleDb.OleDbType.Double, geoMod.MinAngle),
                    new OleDatabaseCommandParameter("MaxAngle", System.Data.OleDb.OleDbType.Double, geoMod.MaxAngle),
                    new OleDatabaseCommandParameter("Step", System.Data.OleDb.OleDbType.Double, geoMod.Step),
                    new OleDatabaseCommandParameter("DefaultAngle", System.Data.OleDb.OleDbType.Double, geoMod.DefaultAngle),
                    new OleDatabaseCommandParameter("BasicAngle", System.Data.OleDb.OleDbType.Double, geoMod.BasicAngle),
                    new OleDatabaseCommandParameter("Displacement", System.Data.OleDb.OleDbType.Double, geoMod.Displacement),
                    new OleDatabaseCommandParameter("MinDisplacement", System.Data.OleDb.OleDbType.Double, geoMod.MinDisplacement),
                    new OleDatabaseCommandParameter("MaxDisplacement", System.Data.OleDb.OleDbType.Double, geoMod.MaxDisplacement),
                };

                // Exactly one affected row is required; any other count, including 0, raises an
                // exception.
                if (ExecuteDBNonQuery(@"INSERT INTO GeometryModification (ID, Axis, MinAngle, MaxAngle, Step, DefaultAngle, BasicAngle, Displacement, MinDisplacement, MaxDisplacement) VALUES ([ID:], [Axis:], [MinAngle:], [MaxAngle:], [Step:], [DefaultAngle:], [BasicAngle:], [Displacement:], [MinDisplacement:], [MaxDisplacement:])", OleDatabaseCommandParameters, transaction) != 1)
                    throw new Exception("Cannot save Geometry Modification");

                // The new ID is returned to the caller, which links it under the geometry node.
                return id;
            }
            else
            {
                // Update Database Record
                OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> OleDatabaseCommandParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                {
                    new OleDatabaseCommandParameter("Axis", System.Data.OleDb.OleDbType.Integer, axis),
                    new OleDatabaseCommandParameter("MinAngle", System.Data.OleDb.OleDbType.Double, geoMod.MinAngle),
                    new OleDatabaseCommandParameter("MaxAngle", System.Data.OleDb.OleDbType.Double, geoMod.MaxAngle),
                    new OleDatabaseCommandParameter("Step", System.Data.OleDb.OleDbType.Double, geoMod.Step),
                    new OleDatabaseCommandParameter("DefaultAngle", System.Data.OleDb.OleDbType.Double, geoMod.DefaultAngle),
                    new OleDatabaseCommandParameter("BasicAngle", System.Data.OleDb.OleDbType.Double, geoMod.BasicAngle),
                    new OleDatabaseCommandParameter("Displacement", System.Data.OleDb.OleDbType.Double, geoMod.Displacement),
                    new OleDatabaseCommandParameter("MinDisplacement", System.Data.OleDb.OleDbType.Double, geoMod.MinDisplacement),
                    new OleDatabaseCommandParameter("MaxDisplacement", System.Data.OleDb.OleDbType.Double, geoMod.MaxDisplacement),
                    new OleDatabaseCommandParameter("ID", System.Data.OleDb.OleDbType.Integer, geoMod.ID)
                };

                // The update lists ID last, to match the placeholder in the WHERE clause. An ID
                // with no row affects 0 rows and throws, so this path never creates a missing
                // record.
                if (ExecuteDBNonQuery("UPDATE GeometryModification SET Axis=[Axis:], MinAngle=[MinAngle:], MaxAngle=[MaxAngle:], Step=[Step:], DefaultAngle=[DefaultAngle:], BasicAngle=[BasicAngle:], Displacement=[Displacement:], MinDisplacement=[MinDisplacement:], MaxDisplacement=[MaxDisplacement:] WHERE ID=[ID:]", OleDatabaseCommandParameters, transaction) != 1)
                    throw new Exception("Cannot update Geometry Modification");
                return geoMod.ID;
            }
        }

        /// <summary>
        /// Database access for saving a GeometryData.
        /// </summary>
        /// <param name="geoData">The GeometryData-Object to save.</param>
        /// /// <param name="transaction">Transaction identifier.</param>
        /// <returns>The DataBase-ID of the saved object.</returns>
        public int SaveGeometryData(GeometryData geoData, bool transaction)
        {
            // The Geometry table follows the same insert-or-update pattern: an ID of -1 gets the
            // next free Geometry ID and an INSERT, and any other ID gets an UPDATE that must hit
            // exactly one row.
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            if (geoData.ID == -1)
            {
                // Add a new DataBase Record ..
                geoData.ID = structureRepository.GetNextFreeId("Geometry", transaction);

                // Shape2D and Shape3D are written to the Shape2DID and Shape3DID columns, and the
                // two flags are sent as OLE DB Boolean values.
                OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> OleDatabaseCommandParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                {
                    new OleDatabaseCommandParameter("ID", System.Data.OleDb.OleDbType.Integer, geoData.ID),
                    new OleDatabaseCommandParameter("GeometryTypeID", System.Data.OleDb.OleDbType.Integer, geoData.GeometryTypeID),
                    new OleDatabaseCommandParameter("Shape2DID", System.Data.OleDb.OleDbType.Integer, geoData.Shape2D),
                    new OleDatabaseCommandParameter("Shape3DID", System.Data.OleDb.OleDbType.Integer, geoData.Shape3D),
                    new OleDatabaseCommandParameter("SizeX", System.Data.OleDb.OleDbType.Double, geoData.SizeX),
                    new OleDatabaseCommandParameter("SizeY", System.Data.OleDb.OleDbType.Double, geoData.SizeY),
                    new OleDatabaseCommandParameter("SizeZ", System.Data.OleDb.OleDbType.Double, geoData.SizeZ),
                    new OleDatabaseCommandParameter("Color", System.Data.OleDb.OleDbType.Integer, geoData.Color),
                    new OleDatabaseCommandParameter("IncludedInMeasurement", System.Data.OleDb.OleDbType.Boolean, geoData.IncludedInMeasurement),
                    new OleDatabaseCommandParameter("Rotatable", System.Data.OleDb.OleDbType.Boolean, geoData.Rotatable),
                };

                // If the insert does not affect exactly one row, an Exception without a message is
                // thrown, and geoData keeps the newly assigned ID.
                if (ExecuteDBNonQuery(@"INSERT INTO Geometry (ID, GeometryTypeID, Shape2DID, Shape3DID, SizeX, SizeY, SizeZ, Color, IncludedInMeasurement, Rotatable) VALUES ([ID:], [GeometryTypeID:], [Shape2DID:], [Shape3DID:], [SizeX:], [SizeY:], [SizeZ:], [Color:], [IncludedInMeasurement:], [Rotatable:])", OleDatabaseCommandParameters, transaction) != 1)
                    throw new Exception();

                // The assigned ID is returned so that SaveGeometry can link the node to this row.
                return geoData.ID;
            }
            else
            {
                // Update Database Record
                OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> OleDatabaseCommandParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                {
                    new OleDatabaseCommandParameter("GeometryTypeID", System.Data.OleDb.OleDbType.Integer, geoData.GeometryTypeID),
                    new OleDatabaseCommandParameter("Shape2DID", System.Data.OleDb.OleDbType.Integer, geoData.Shape2D),
                    new OleDatabaseCommandParameter("Shape3DID", System.Data.OleDb.OleDbType.Integer, geoData.Shape3D),
                    new OleDatabaseCommandParameter("SizeX", System.Data.OleDb.OleDbType.Double, geoData.SizeX),
                    new OleDatabaseCommandParameter("SizeY", System.Data.OleDb.OleDbType.Double, geoData.SizeY),
                    new OleDatabaseCommandParameter("SizeZ", System.Data.OleDb.OleDbType.Double, geoData.SizeZ),
                    new OleDatabaseCommandParameter("Color", System.Data.OleDb.OleDbType.Integer, geoData.Color),
                    new OleDatabaseCommandParameter("IncludedInMeasurement", System.Data.OleDb.OleDbType.Boolean, geoData.IncludedInMeasurement),
                    new OleDatabaseCommandParameter("Rotatable", System.Data.OleDb.OleDbType.Boolean, geoData.Rotatable),
                    new OleDatabaseCommandParameter("ID", System.Data.OleDb.OleDbType.Integer, geoData.ID)
                };

                // The update also requires exactly one affected row. A GeometryData whose ID no
                // longer exists in Geometry throws instead of being inserted again.
                if (ExecuteDBNonQuery("UPDATE Geometry SET GeometryTypeID=[GeometryTypeID:], Shape2DID=[Shape2DID:], Shape3DID=[Shape3DID:], SizeX=[SizeX:], SizeY=[SizeY:], SizeZ=[SizeZ:], Color=[Color:], IncludedInMeasurement=[IncludedInMeasurement:], Rotatable=[Rotatable:] WHERE ID=[ID:]", OleDatabaseCommandParameters, transaction) != 1)
                    throw new Exception("Update Article-Information failed");

                return geoData.ID;
            }
        }

        /// <summary>
        /// Check if a geometry-height-module_LEO is allready in the DB.
        /// </summary>
        /// <param name="geoHeightLEO">Geometry to check.</param>
        /// <param name="transaction">Transaction identifier.</param>
        /// <returns></returns>
        public int CheckGeometryHeightLEOInDB(GeometryHeightLEO geoHeightLEO, bool transaction)
        {
            // This looks for an existing row with the same four heights. The doubles are compared
            // with SQL equality, so 2.0 and 2.0000001 count as different rows. The ID of the first
            // match is returned, or -1 when none matches; SaveGeometry takes -1 as the signal to
            // insert.
            var queryParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("HeightC0", System.Data.OleDb.OleDbType.Double, geoHeightLEO.HeightC0),
                new OleDatabaseCommandParameter("HeightC90", System.Data.OleDb.OleDbType.Double, geoHeightLEO.HeightC90),
                new OleDatabaseCommandParameter("HeightC180", System.Data.OleDb.OleDbType.Double, geoHeightLEO.HeightC180),
                new OleDatabaseCommandParameter("HeightC270", System.Data.OleDb.OleDbType.Double, geoHeightLEO.HeightC270)
            };
            using (DataTable dataTable = ExecuteDBQuery(@"SELECT ID FROM GeometryHeightLightEmittingObject WHERE HeightC0=[HeightC0:] AND HeightC90=[HeightC90:] AND HeightC180=[HeightC180:] AND HeightC270=[HeightC270:]", queryParams, transaction))
            {
                // If several identical rows exist, the first row the query returns is used, since
                // no ORDER BY is given.
                return dataTable.Rows.Count > 0 ? Convert.ToInt32(dataTable.Rows[0]["ID"]) : -1;
            }
        }

        /// <summary>
        /// Database access for saving GeometryHeightLEO.
        /// </summary>
        /// <param name="geoHeightData">GeometryHeightLEO to save.</param>
        /// <param name="transaction">Transaction identifier.</param>
        /// <returns></returns>
        public int SaveGeometryHeightLEO(GeometryHeightLEO geoHeightData, bool transaction)
        {
            // This method only inserts: it takes a fresh ID from GetNextFreeId, then runs one
            // INSERT that must affect exactly one row. Any ID other than -1 throws, which is why
            // both SaveGeometry branches reset CHeights.ID before calling it.
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            if (geoHeightData.ID == -1)
            {
                // Add a new DataBase Record ..
                geoHeightData.ID = structureRepository.GetNextFreeId("GeometryHeightLightEmittingObject", transaction);

                OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> OleDatabaseCommandParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                {
                    new OleDatabaseCommandParameter("ID", System.Data.OleDb.OleDbType.Integer, geoHeightData.ID),
                    new OleDatabaseCommandParameter("HeightC0", System.Data.OleDb.OleDbType.Double, geoHeightData.HeightC0),
                    new OleDatabaseCommandParameter("HeightC90", System.Data.OleDb.OleDbType.Double, geoHeightData.HeightC90),
                    new OleDatabaseCommandParameter("HeightC180", System.Data.OleDb.OleDbType.Double, geoHeightData.HeightC180),
                    new OleDatabaseCommandParameter("HeightC270", System.Data.OleDb.OleDbType.Double, geoHeightData.HeightC270),
                };

                // An insert that does not affect exactly one row throws an Exception without a
                // message, and geoHeightData keeps the new ID.
                if (ExecuteDBNonQuery(@"INSERT INTO GeometryHeightLightEmittingObject (ID, HeightC0, HeightC90, HeightC180, HeightC270) VALUES ([ID:], [HeightC0:], [HeightC90:], [HeightC180:], [HeightC270:])", OleDatabaseCommandParameters, transaction) != 1)
                    throw new Exception();

                return geoHeightData.ID;
            }
            else
                throw new Exception("GeometryHeightLEO-Update not implemented");
        }

        /// <summary>
        /// Database access for fetching all Geometries of specified type (geoTypeID).
        /// </summary>
        /// <param name="ralnerenMountingTypeID">The mounting type to search for.</param>
        /// <param name="guiShapeID">The shape ID to search for (for the GUI tables this is -1).</param>
        /// <param name="transaction">Transaction identifier.</param>
        /// <returns>System.Data.DataTable - containing GeometryID and Name.</returns>
        public DataTable GetAvailableGeometries(int ralnerenMountingTypeID, int guiShapeID, bool transaction)
        {
            // The result is the LuminaireTypeInformation rows for one mounting type and one GUI
            // shape ID, both matched exactly. The DataTable is returned without being disposed, so
            // the caller owns it.
            var queryParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("MountingTypeID", System.Data.OleDb.OleDbType.Integer, ralnerenMountingTypeID),
                new OleDatabaseCommandParameter("GUIShapeID", System.Data.OleDb.OleDbType.Integer, guiShapeID),
            };

            return ExecuteDBQuery(@"SELECT LuminaireTypeInformation.ID, LuminaireTypeInformation.MountingType, LuminaireTypeInformation.GUIShapeID, LuminaireTypeInformation.LumDistType, LuminaireTypeInformation.Shape3D, LuminaireTypeInformation.Shape2D, LuminaireTypeInformation.DataItemPosY, LuminaireTypeInformation.LeoPosX, LuminaireTypeInformation.LeoPosY, LuminaireTypeInformation.LeoPosZ, LuminaireTypeInformation.DefaultDistanceID, LuminaireTypeInformation.MountingHeightID, LuminaireTypeInformation.DataItemTextXID, LuminaireTypeInformation.DataItemTextYID, LuminaireTypeInformation.DataItemTextZID, LuminaireTypeInformation.LeoTextXID, LuminaireTypeInformation.LeoTextYID, LuminaireTypeInformation.LeoTextZID, LuminaireTypeInformation.Picture, LuminaireTypeInformation.Comment
            FROM LuminaireTypeInformation
            WHERE LuminaireTypeInformation.MountingType=[MountingTypeID:] AND LuminaireTypeInformation.GUIShapeID=[GUIShapeID:]", queryParams, transaction);
        }

        /// <summary>
        /// Database access for fetching all Geometry Values (Geometry Values used for LuminaireTypeInformation).
        /// </summary>
        /// <param name="geoID">The GeometryID to search for in the DB.</param>
        /// <param name="transaction">Transaction identifier.</param>
        /// <returns>System.Data.DataTable - containing GeometryValues.</returns>.
        public DataTable GetGeometryValues(int geoID, bool transaction)
        {
            // The column list is the same as in GetAvailableGeometries, but the row is selected by
            // geoID matched against LuminaireTypeInformation.ID. The caller owns the returned
            // DataTable.
            var queryParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("GeoID", System.Data.OleDb.OleDbType.Integer, geoID)
            };

            return ExecuteDBQuery(@"SELECT LuminaireTypeInformation.ID, LuminaireTypeInformation.MountingType, LuminaireTypeInformation.GUIShapeID, LuminaireTypeInformation.LumDistType, LuminaireTypeInformation.Shape3D, LuminaireTypeInformation.Shape2D, LuminaireTypeInformation.DataItemPosY, LuminaireTypeInformation.LeoPosX, LuminaireTypeInformation.LeoPosY, LuminaireTypeInformation.LeoPosZ, LuminaireTypeInformation.DefaultDistanceID, LuminaireTypeInformation.MountingHeightID, LuminaireTypeInformation.DataItemTextXID, LuminaireTypeInformation.DataItemTextYID, LuminaireTypeInformation.DataItemTextZID, LuminaireTypeInformation.LeoTextXID, LuminaireTypeInformation.LeoTextYID, LuminaireTypeInformation.LeoTextZID, LuminaireTypeInformation.Picture, LuminaireTypeInformation.Comment
            FROM LuminaireTypeInformation
            WHERE LuminaireTypeInformation.ID = [GeoID:]", queryParams, transaction);
        }

        /// <summary>
        /// Database access for fetching all Geometry values (which Geometry Values are supportet for mounting type and shape).
        /// </summary>
        /// <param name="mountingTypeID">The mounting type to search for.</param>
        /// <param name="shape3DID">The Shape3D to search for.</param>
        /// <param name="transaction">Transaction identifier.</param>
        /// <returns>System.Data.DataTable - containing Geometry values.</returns>
        public DataTable GetLuminaireGeometry(int mountingTypeID, int shape3DID, bool transaction)
        {
            // This reads enable flags and related settings from GeometryValues for one pair of
            // mounting type and Shape3D. The caller owns the returned DataTable, which is empty
            // when the pair has no row.
            var queryParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("MountingTypeID", System.Data.OleDb.OleDbType.Integer, mountingTypeID),
                new OleDatabaseCommandParameter("Shape3DID", System.Data.OleDb.OleDbType.Integer, shape3DID),
            };

            return ExecuteDBQuery(@"SELECT Shape2D, DefaultDistanceEnabled, MountingHeightEnabled,
            DataItemWidthEnabled, DataItemLengthEnabled, DataItemHeightEnabled, LeoWidthEnabled,
            LeoLengthEnabled, PictureSet, Recessed FROM GeometryValues
            WHERE MountingType=[MountingTypeID:] AND Shape3D=[Shape3DID:]", queryParams, transaction);
        }

        /// <summary>
        /// Deletes entries from the table GeometryHeightLightEmittingObject.
        /// </summary>
        /// <param name="geoHeightLEOIDs">List<int> of Ids to delete.</param>
        /// <param name="transaction">Transaction identifier.</param>
        public void DeleteGeometryHeightLEO(List<int> geoHeightLEOIDs, bool transaction)
        {
            // An empty list returns without a query, since an IN () clause with no values is not
            // valid SQL. The {0} in the statement is passed to DeleteBatch along with the ID list.
            // A null list throws NullReferenceException on Count.
            if (geoHeightLEOIDs.Count > 0)
            {
                // delete all rows with referenzing IDs
                Locator.Resolve<StructureRepository>().DeleteBatch(@"DELETE FROM GeometryHeightLightEmittingObject WHERE ID In ({0})", geoHeightLEOIDs, transaction);
            }
        }
        
        /// <summary>
        /// Database access for fetching the GeometryModification of specified ID.
        /// </summary>
        /// <param name="geometryModID">The ID of the geometry modification.</param>
        /// <param name="transaction">Transaction identifier.</param>
        /// <returns></returns>
        public GeometryModification GetGeometryModification(int geometryModID, bool transaction)
        {
            // With both the catalogue cache and the modification cache on, the whole table is
            // loaded once into a dictionary and the ID is looked up there. The object returned is
            // the one held in that cached dictionary, so every caller shares it. Otherwise a
            // single-row query runs on each call.
            RepositoryStorage storage = Locator.Resolve<RepositoryStorage>();

            if (storage.UseCatalogueCache && storage.UseGeometryModificationCache)
            {
                GeometryModification mod;
                // A missing ID gives null on the cached path, just as an empty query result does
                // below.
                return GetGeometryModificationUsingCache(transaction).TryGetValue(geometryModID, out mod) ? mod : null;
            }

            GeometryModification geoMod = null;
            var queryParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("GeoModID", System.Data.OleDb.OleDbType.Integer, geometryModID)
            };

            using (DataTable dataTable = ExecuteDBQuery(
                @"SELECT GeometryModification.ID, GeometryModification.Axis, GeometryModification.MinAngle, GeometryModification.MaxAngle, GeometryModification.Step, GeometryModification.DefaultAngle, GeometryModification.BasicAngle, GeometryModification.Displacement, GeometryModification.MinDisplacement, GeometryModification.MaxDisplacement
            FROM GeometryModification
            WHERE GeometryModification.ID=[GeoModID:]", queryParams, transaction))
            {
                // Only the first row is used; if none exists, the result stays null.
                if (dataTable.Rows.Count > 0)
                    geoMod = CreateGeometryModification(dataTable.Rows[0]);
                return geoMod;
            }
        }

        /// <summary>
        /// On a cache hit, the cached dictionary from ID to modification is returned and the hit is
        /// counted in ObjectCacheStats. On a miss, every GeometryModification row is read and the
        /// dictionary is built. It is stored, and the miss counted, only when both cache flags are
        /// on.
        /// </summary>
        private Dictionary<int, GeometryModification> GetGeometryModificationUsingCache(bool transaction)
        {
            RepositoryStorage storage = Locator.Resolve<RepositoryStorage>();

            object dictObj;
            if (storage.ObjectCache.TryGetItem("GeometryModifications", out dictObj))
            {
                var geoModifications = (Dictionary<int, GeometryModification>)dictObj;
                storage.ObjectCacheStats[(int)DataRepository.ObjectCacheStat.Hit]++;
                return geoModifications;
            }
            else
            {
                // build item list and create dictionary
                using (DataTable dataTable = ExecuteDBQuery(
                    @"SELECT GeometryModification.ID, GeometryModification.Axis, GeometryModification.MinAngle, GeometryModification.MaxAngle, GeometryModification.Step, GeometryModification.DefaultAngle, GeometryModification.BasicAngle, GeometryModification.Displacement, GeometryModification.MinDisplacement, GeometryModification.MaxDisplacement FROM GeometryModification", null, transaction))
                {
                    // The capacity is preset to the row count. Dictionary.Add throws
                    // ArgumentException if two rows share an ID.
                    var geoModifications = new Dictionary<int, GeometryModification>(dataTable.Rows.Count);
                    foreach (GeometryModification geoMod in dataTable.Rows.Cast<DataRow>().Select(row => CreateGeometryModification(row)))
                    {
                        geoModifications.Add(geoMod.ID, geoMod);
                    }

                    // store in cache if not disabled
                    if (storage.UseCatalogueCache && storage.UseGeometryModificationCache)
                    {
                        // Once stored under this key, later calls return the same dictionary
                        // without a query, so rows written afterwards are not seen through this
                        // path.
                        storage.ObjectCache.Add("GeometryModifications", geoModifications);
                        storage.ObjectCacheStats[(int)DataRepository.ObjectCacheStat.Miss]++;
                    }

                    return geoModifications;
                }
            }
        }

        private static GeometryModification CreateGeometryModification(DataRow row)
        {
            var geoMod = new GeometryModification
            {
                ID = Convert.ToInt32(row["ID"]),
                Axis = Convert.ToInt32(row["Axis"]),
                MaxAngle = Convert.ToDouble(row["MaxAngle"]),
                MinAngle = Convert.ToDouble(row["MinAngle"]),
                Step = Convert.ToDouble(row["Step"]),
                DefaultAngle = Convert.ToDouble(row["DefaultAngle"]),
                BasicAngle = Convert.ToDouble(row["BasicAngle"]),
                Displacement = Convert.ToDouble(row["Displacement"]),
            };

            if (row["MinDisplacement"] != DBNull.Value)
                geoMod.MinDisplacement = Convert.ToDouble(row["MinDisplacement"]);

            if (row["MaxDisplacement"] != DBNull.Value)
                geoMod.MaxDisplacement = Convert.ToDouble(row["MaxDisplacement"]);

            return geoMod;
        }

        /// <summary>
        /// Database access for fetching all geometries linked to the specified nodeID.
        /// </summary>
        /// <param name="nodeID">The ID of the parent node.</param>
        /// <param name="langID">Need the ID to fetch the named Geometries.</param>
        /// <param name="transaction">Transaction identifier.</param>
        /// <returns>List<Geometry> - containing all fetched Geometries linked to the specified nodeID.</returns>
        public List<Geometry> GetGeometryList(int nodeID, int langID, bool transaction)
        {
            // The geometries under a node are collected in two passes. Hardware nodes become
            // Module objects, and then geometry-accessory nodes are dispatched on their subtype to
            // the matching loader. The list follows that order: all modules first, then
            // accessories in the order GetSubNodes returns them.
            RepositoryStorage storage = Locator.Resolve<RepositoryStorage>();
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            ModuleRepository moduleRepository = Locator.Resolve<ModuleRepository>();
            LampRepository lampRepository = Locator.Resolve<LampRepository>();
            FilterRepository filterRepository = Locator.Resolve<FilterRepository>();

            List<Geometry> allGeometries = new List<Geometry>();

            // Module
            foreach (Node child in structureRepository.GetSubNodes(nodeID, (int)StructureEnums.NodeTypes.Hardware, transaction))
            {
                // GetSubNodes is given the type, and each child's type is checked again here; only
                // children that match are loaded.
                if (child.Type == StructureEnums.NodeTypes.Hardware)
                {
                    Module module = moduleRepository.GetModule(child.Id, langID, transaction);
                    // Modules are marked LinkOnly, so SaveGeometryCombi and SaveGeometryOptional
                    // will link their existing node IDs instead of saving them again through
                    // SaveGeometry.
                    module.LinkOnly = true;
                    allGeometries.Add(module);
                }
            }

            // Geometries like Lamp, Filter, Equipment, PhotometricGeometry, GeometryCase.
            foreach (Node child in structureRepository.GetSubNodes(nodeID, (int)StructureEnums.NodeTypes.GeometryAccessory, transaction))
            {
                if (child.Type == StructureEnums.NodeTypes.GeometryAccessory)
                {
                    switch (child.SubType)
                    {
                        case StructureEnums.NodeSubTypes.Lamp:
                            // Lamps are loaded through LampRepository's file-cached loader and are
                            // also marked LinkOnly.
                            LampGeometry lamp = lampRepository.GetLampUsingFileCache(child.Id, langID, transaction);
                            lamp.LinkOnly = true;
                            allGeometries.Add(lamp);
                            break;
                        case StructureEnums.NodeSubTypes.Filter:
                            // With GetOnlyLdcInfos set, filters are skipped entirely, and so are
                            // the subtypes handled by the default case. Lamps, equipment,
                            // photometric tables and luminaire cases are loaded either way.
                            if (!storage.GetOnlyLdcInfos)
                            {
                                Filter filter = filterRepository.GetFilter(child.Id, transaction);
                                filter.LinkOnly = true;
                                allGeometries.Add(filter);
                            }
                            break;
                        case StructureEnums.NodeSubTypes.Equipment:
                            // Equipment, photometric geometries and luminaire cases are not marked
                            // LinkOnly here, unlike modules, lamps and filters.
                            Equipment eqipment = GetEquipmentGeometry(child.Id, langID, transaction);
                            allGeometries.Add(eqipment);
                            break;
                        case StructureEnums.NodeSubTypes.PhotometricDataTable:
                            PhotometricGeometry photoGeo = GetPhotometricGeometry(child.Id, langID, transaction);
                            allGeometries.Add(photoGeo);
                            break;
                        case StructureEnums.NodeSubTypes.LuminaireCase:
                            // Luminaire cases are loaded through GetLuminaireCase, which also
                            // registers them in TempIdTable.
                            Geometry geoCase = GetLuminaireCase(child.Id, langID, transaction);
                            allGeometries.Add(geoCase);
                            break;
                        default:
                            if (!storage.GetOnlyLdcInfos)
                            {
                                // Any other accessory subtype is loaded as a plain Geometry with
                                // its data, information, files and modifications.
                                Geometry geo = GetGeometry(child.Id, langID, transaction);
                                allGeometries.Add(geo);
                            }
                            break;
                    }
                }
            }
            return allGeometries;
        }

        /// <summary>
        /// Database access for fetching all GeometryCombis linked to the specified nodeID.
        /// </summary>
        /// <param name="nodeID">The ID of the parent node.</param>
        /// <param name="langID">Need the ID to fetch the named GeometryCombis.</param>
        /// <param name="transaction">Transaction identifier.</param>
        /// <returns>List<GeometryCombi> - containing all fetched GeometryCombis linked to the specified nodeID.</returns>
        public List<GeometryCombi> GetGeometryCombiList(int nodeID, int langID, bool transaction)
        {
            // Every sub-node returned for type 2 is loaded as a GeometryCombi. GetGeometryCombi
            // calls back into this method for the combi's own children, so the whole nested tree
            // is read depth first, in the order GetSubNodes returns the nodes.
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            List<GeometryCombi> allGeoCombis = new List<GeometryCombi>();

            foreach (Node child in structureRepository.GetSubNodes(nodeID, 2, transaction))
            {
                allGeoCombis.Add(GetGeometryCombi(child.Id, langID, transaction));
            }

            return allGeoCombis;
        }

        /// <summary>
        /// Database access for fetching all GeometryCombiOptionals linked to the specified nodeID.
        /// </summary>
        /// <param name="nodeID">The ID of the parent node.</param>
        /// <param name="langID">Need the ID to fetch the named GeometryCombiOptionals.</param>
        /// <param name="transaction">Transaction identifier.</param>
        /// <returns>List<GeometryCombi> - containing all fetched GeometryCombiOptionals linked to the specified nodeID.</returns>
        public List<GeometryCombiOptional> GetGeometryCombiOptionalList(int nodeID, int langID, bool transaction)
        {
            // Sub-nodes of type 15 are loaded as combi-optionals. Each one loads its nested combis
            // through GetGeometryCombiList, so the recursion continues from there.
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            List<GeometryCombiOptional> allGeoCombiOptionals = new List<GeometryCombiOptional>();

            foreach (Node child in structureRepository.GetSubNodes(nodeID, 15, transaction))
            {
                allGeoCombiOptionals.Add(GetGeometryCombiOptional(child.Id, langID, transaction));
            }

            return allGeoCombiOptionals;
        }

        /// <summary>
        /// Database access for fetching all GeometryOptionals linked to the specified nodeID.
        /// </summary>
        /// <param name="nodeID">The ID of the parent node.</param>
        /// <param name="langID">Need the ID to fetch the named GeometryOptionals.</param>
        /// <param name="transaction">Transaction identifier.</param>
        /// <returns></returns>
        public List<GeometryOptional> GetGeometryOptionalList(int nodeID, int langID, bool transaction)
        {
            // Sub-nodes of type 3 are loaded as optional groups, each filled with its geometries
            // through GetGeometryList.
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            List<GeometryOptional> allGeoOptionals = new List<GeometryOptional>();

            foreach (Node child in structureRepository.GetSubNodes(nodeID, 3, transaction))
            {
                allGeoOptionals.Add(GetGeometryOptional(child.Id, langID, transaction));
            }

            return allGeoOptionals;
        }

        /// <summary>
        /// Database access for fetching the name (if defined) of a GeometryPart (geoPartID, e.g. LuminaireCase).
        /// </summary>
        /// <param name="nodeID">The database ID of the node, e.g. Luminaire Case.</param>
        /// <param name="transaction">Transaction identifier.</param>
        /// <returns>The name of the GeometryPart - String.Empty if no name was defined.</returns>
        public string GetPartName(int nodeID, bool transaction)
        {
            // The result is the content of the first name-typed information entry linked to the
            // node whose defined flag equals 1, or String.Empty when there is none. Content is
            // cast to string, so a NULL content throws InvalidCastException.
            string partName = string.Empty;

            var queryParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("NodeID", System.Data.OleDb.OleDbType.Integer, nodeID),
                new OleDatabaseCommandParameter("InfoTypeID", System.Data.OleDb.OleDbType.Integer, (int)StructureEnums.InformationTypeID.name),
            };

            using (DataTable dataTable = ExecuteDBQuery(
                @"SELECT Information.[Content]
            FROM Node INNER JOIN (Information INNER JOIN InformationLink ON Information.ID = InformationLink.ChildID) ON Node.ID = InformationLink.ParentID
            WHERE (((Node.ID)=[NodeID:]) AND ((Information.DialDefined)=1) AND ((Information.InformationTypeID)=[InfoTypeID:]));", queryParams, transaction))
            {
                if (dataTable.Rows.Count > 0) partName = (string)dataTable.Rows[0]["Content"];
                return partName;
            }
        }

        /// <summary>
        /// Database access for fetching a GeometryCombiOptional.
        /// </summary>
        /// <param name="nodeID">The database ID of the parent Node.</param>
        /// <param name="langID">The current ID of the language.</param>
        /// <param name="transaction">Transaction identifier.</param>
        /// <returns></returns>
        public GeometryCombiOptional GetGeometryCombiOptional(int nodeID, int langID, bool transaction)
        {
            // The object is built from the node's information lists and its nested combis.
            // GetGeometryCombiList may come back here for combi-optionals nested deeper.
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            GeometryCombiOptional geoCombiOptional = new GeometryCombiOptional
            {
                ID = nodeID,
                Infos = structureRepository.GetInformationList(nodeID, transaction),
                LangDepInfos = structureRepository.GetLanguageDependentInformationList(nodeID, langID, transaction),
                GeometryCombis = GetGeometryCombiList(nodeID, langID, transaction),
            };

            return geoCombiOptional;
        }

        /// <summary>
        /// Database access for GeometryOptional.
        /// </summary>
        /// <param name="nodeID">The database ID of the parent Node.</param>
        /// <param name="langID">The current ID of the language.</param>
        /// <param name="transaction">Transaction identifier.</param>
        /// <returns></returns>
        public GeometryOptional GetGeometryOptional(int nodeID, int langID, bool transaction)
        {
            // Geometries are loaded through GetGeometryList, so any modules, lamps and filters
            // inside the group come back as LinkOnly.
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            GeometryOptional geoOptional = new GeometryOptional
            {
                ID = nodeID,
                Infos = structureRepository.GetInformationList(nodeID, transaction),
                LangDepInfos = structureRepository.GetLanguageDependentInformationList(nodeID, langID, transaction),
                Geometries = GetGeometryList(nodeID, langID, transaction),
            };

            return geoOptional;
        }

        /// <summary>
        /// Database access for fetching the GeometryCombi with the specified node ID.
        /// </summary>
        /// <param name="nodeID">The database ID of the node to fetch the geo-combi for.</param>
        /// <param name="langID">The current ID of the language.</param>
        /// <param name="transaction">Transaction identifier.</param>
        /// <returns></returns>
        public GeometryCombi GetGeometryCombi(int nodeID, int langID, bool transaction)
        {
            // The combi is loaded together with its nested combis, plain geometries,
            // combi-optionals and optionals. The initializer runs these loads in the order they
            // are written, each of them recursing as far as the tree goes.
            RepositoryStorage storage = Locator.Resolve<RepositoryStorage>();
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            GeometryCombi geoCombi = new GeometryCombi
            {
                ID = nodeID,
                Infos = structureRepository.GetInformationList(nodeID, transaction),
                GeometryCombis = GetGeometryCombiList(nodeID, langID, transaction),
                Geometries = GetGeometryList(nodeID, langID, transaction),
                GeometryCombiOptionals = GetGeometryCombiOptionalList(nodeID, langID, transaction),
                GeometryOptionals = GetGeometryOptionalList(nodeID, langID, transaction)
            };

            // Language-dependent information is read only when GetOnlyLdcInfos is not set;
            // otherwise LangDepInfos keeps the value the combi was constructed with.
            if (!storage.GetOnlyLdcInfos)
            {
                geoCombi.LangDepInfos = structureRepository.GetLanguageDependentInformationList(nodeID, langID, transaction);
            }

            return geoCombi;
        }

        /// <summary>
        /// An Equipment is filled from the node's type and subtype, its geometry data, information
        /// lists and files. Axis modifications are attached afterwards; GetGeometryModificationList
        /// reads the ID, which the initializer has already set.
        /// </summary>
        public Equipment GetEquipmentGeometry(int nodeID, int langID, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            FileRepository fileRepository = Locator.Resolve<FileRepository>();

            Equipment eqipment = new Equipment
            {
                NodeType = structureRepository.GetNodeTypeId(nodeID, transaction),
                NodeSubType = structureRepository.GetNodeSubTypeId(nodeID, transaction),
                ID = nodeID,
                GeoData = GetGeometryData(nodeID, transaction),
                Infos = structureRepository.GetInformationList(nodeID, transaction),
                LangDepInfos = structureRepository.GetLanguageDependentInformationList(nodeID, langID, transaction),
                Files = fileRepository.GetFileList(nodeID, transaction)
            };

            GetGeometryModificationList(eqipment, transaction);

            return eqipment;
        }

        public Geometry GetLuminaireCase(int nodeID, int langID, bool transaction)
        {
            // A luminaire case is loaded like GetGeometry and then registered in TempIdTable with
            // no parent. If a defined information entry carries the parent rule item ID, that
            // number replaces the null value, and the entry is removed from Infos, so it is not
            // saved back as ordinary information.
            RepositoryStorage storage = Locator.Resolve<RepositoryStorage>();
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            FileRepository fileRepository = Locator.Resolve<FileRepository>();

            Geometry geo = new Geometry
            {
                NodeType = structureRepository.GetNodeTypeId(nodeID, transaction),
                NodeSubType = structureRepository.GetNodeSubTypeId(nodeID, transaction),
                ID = nodeID,
                GeoData = GetGeometryData(nodeID, transaction),
                Infos = structureRepository.GetInformationList(nodeID, transaction),
                LangDepInfos = structureRepository.GetLanguageDependentInformationList(nodeID, langID, transaction),
                Files = fileRepository.GetFileList(nodeID, transaction)
            };

            GetGeometryModificationList(geo, transaction);

            // The case is added with a null parent first; the loop below only overwrites that
            // value through the indexer.
            storage.TempIdTable.Add(geo, null);

            if (geo.Infos.Count > 0)
            {
                // Scanning from the end picks the last matching entry, and the break right after
                // RemoveAt stops before the shifted indices matter. Example: Infos [name,
                // parentruleitemid 42, color] records 42 for this case and leaves [name, color].
                for (int i = geo.Infos.Count - 1; i >= 0; i--)
                {
                    if ((geo.Infos[i].DialDefined == 1) && (geo.Infos[i].InformationTypeID == (int)StructureEnums.InformationTypeID.parentruleitemid))
                    {
                        // NumericContent is cast to int before it is stored as the parent ID.
                        int parentId = (int)geo.Infos[i].NumericContent;
                        storage.TempIdTable[geo] = parentId;
                        geo.Infos.RemoveAt(i);
                        break;
                    }
                }
            }
            return geo;
        }
        public Geometry GetGeometry(int nodeID, int langID, bool transaction)
        {
            // Accessory subtypes without a dedicated loader come through here. The fields are the
            // same as in GetEquipmentGeometry, but the result is a plain Geometry; modifications
            // are attached once the ID is set.
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            FileRepository fileRepository = Locator.Resolve<FileRepository>();

            Geometry geo = new Geometry
            {
                ID = nodeID,
                NodeType = structureRepository.GetNodeTypeId(nodeID, transaction),
                NodeSubType = structureRepository.GetNodeSubTypeId(nodeID, transaction),
                GeoData = GetGeometryData(nodeID, transaction),
                Infos = structureRepository.GetInformationList(nodeID, transaction),
                LangDepInfos = structureRepository.GetLanguageDependentInformationList(nodeID, langID, transaction),
                Files = fileRepository.GetFileList(nodeID, transaction)
            };

            GetGeometryModificationList(geo, transaction);

            return geo;
        }

        public PhotometricGeometry GetPhotometricGeometry(int nodeID, int langID, bool transaction)
        {
            // Photometry data from LampRepository, the linked height record and the
            // maintenance-factor list are added to the common geometry fields. CHeights is null
            // when no height record is linked.
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            LampRepository lampRepository = Locator.Resolve<LampRepository>();
            FileRepository fileRepository = Locator.Resolve<FileRepository>();

            PhotometricGeometry photoGeometry = new PhotometricGeometry
            {
                ID = nodeID,
                NodeType = structureRepository.GetNodeTypeId(nodeID, transaction),
                NodeSubType = structureRepository.GetNodeSubTypeId(nodeID, transaction),
                GeoData = GetGeometryData(nodeID, transaction),
                Infos = structureRepository.GetInformationList(nodeID, transaction),
                LangDepInfos = structureRepository.GetLanguageDependentInformationList(nodeID, langID, transaction),
                PhotoData = lampRepository.GetPhotoData(nodeID, transaction),
                Files = fileRepository.GetFileList(nodeID, transaction),
                CHeights = GetGeometryHeightLEO(nodeID, transaction),
                PhotometryMFs = GetPhotometryMFList(nodeID, transaction)
            };
            GetGeometryModificationList(photoGeometry, transaction);
            return photoGeometry;
        }

        private GeometryHeightLEO GetGeometryHeightLEO(int nodeID, bool transaction)
        {
            // The node's links to GeometryHeightLightEmittingObject are followed, and the first
            // linked ID that resolves to a row is returned, or null. With the catalogue and height
            // caches on, the lookup uses the whole-table dictionary and returns a new instance
            // built from the cached one. Otherwise one query runs per linked ID until a row is
            // found.
            RepositoryStorage storage = Locator.Resolve<RepositoryStorage>();
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            List<int> geoModIDs = structureRepository.GetLinksByParentId(nodeID, (int)StructureEnums.TableNames.GeometryHeightLightEmittingObject, transaction);

            if (storage.UseCatalogueCache && storage.UseGeometryLeoHeightCache)
            {
                Dictionary<int, GeometryHeightLEO> geoHeightLeos = GetGeometryHeightLeosUsingCache(transaction);
                foreach (int geoModID in geoModIDs)
                {
                    GeometryHeightLEO geoHeightLeo;
                    if (geoHeightLeos.TryGetValue(geoModID, out geoHeightLeo))
                        return new GeometryHeightLEO(geoHeightLeo);
                }
            }
            else
            {
                foreach (int geoModID in geoModIDs)
                {
                    OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> queryParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                    {
                        new OleDatabaseCommandParameter("NodeID", System.Data.OleDb.OleDbType.Integer, geoModID)
                    };

                    using (DataTable dataTable = ExecuteDBQuery(@"SELECT GeometryHeightLightEmittingObject.ID, GeometryHeightLightEmittingObject.HeightC0, GeometryHeightLightEmittingObject.HeightC90, GeometryHeightLightEmittingObject.HeightC180, GeometryHeightLightEmittingObject.HeightC270 FROM GeometryHeightLightEmittingObject WHERE GeometryHeightLightEmittingObject.ID=[NodeID:]", queryParams, transaction))
                    {
                        if (dataTable.Rows.Count > 0)
                        {
                            return CreateGeometryHeightLeo(dataTable.Rows[0]);
                        }
                    }
                }
            }
            // A node with no links, or with no linked ID that has a row, gives null.
            return null;
        }

        /// <summary>
        /// This works the same way as the modification cache, under the key "GeometryHeightLEO". A
        /// hit returns the cached dictionary and counts the hit. A miss reads the whole table, and
        /// the result is stored and the miss counted only when both flags are on. Dictionary.Add
        /// throws if two rows share an ID.
        /// </summary>
        private Dictionary<int, GeometryHeightLEO> GetGeometryHeightLeosUsingCache(bool transaction)
        {
            RepositoryStorage storage = Locator.Resolve<RepositoryStorage>();

            object dictObj;
            if (storage.ObjectCache.TryGetItem("GeometryHeightLEO", out dictObj))
            {
                var geoDataByParentId = (Dictionary<int, GeometryHeightLEO>)dictObj;
                storage.ObjectCacheStats[(int)DataRepository.ObjectCacheStat.Hit]++;
                return geoDataByParentId;
            }
            else
            {
                // build item list and create dictionary
                using (DataTable dataTable = ExecuteDBQuery(@"SELECT GeometryHeightLightEmittingObject.ID, GeometryHeightLightEmittingObject.HeightC0, GeometryHeightLightEmittingObject.HeightC90, GeometryHeightLightEmittingObject.HeightC180, GeometryHeightLightEmittingObject.HeightC270 FROM GeometryHeightLightEmittingObject", null, transaction))
                {
                    var geoHeightLeos = new Dictionary<int, GeometryHeightLEO>(dataTable.Rows.Count);
                    foreach (GeometryHeightLEO geoModification in dataTable.Rows.Cast<DataRow>().Select(row => CreateGeometryHeightLeo(row)))
                    {
                        geoHeightLeos.Add(geoModification.ID, geoModification);
                    }

                    // store in cache if not disabled
                    if (storage.UseCatalogueCache && storage.UseGeometryLeoHeightCache)
                    {
                        storage.ObjectCache.Add("GeometryHeightLEO", geoHeightLeos);
                        storage.ObjectCacheStats[(int)DataRepository.ObjectCacheStat.Miss]++;
                    }

                    return geoHeightLeos;
                }
            }
        }

        /// <summary>
        /// All five columns are converted unconditionally, so a NULL in any of them throws
        /// InvalidCastException.
        /// </summary>
        private static GeometryHeightLEO CreateGeometryHeightLeo(DataRow row)
        {
            return new GeometryHeightLEO
            {
                ID = Convert.ToInt32(row["ID"]),
                HeightC0 = Convert.ToDouble(row["HeightC0"]),
                HeightC90 = Convert.ToDouble(row["HeightC90"]),
                HeightC180 = Convert.ToDouble(row["HeightC180"]),
                HeightC270 = Convert.ToDouble(row["HeightC270"])
            };
        }

        /// <summary>
        /// Each linked maintenance-factor record is loaded with its own query. IDs with no row are
        /// dropped, so the list can be shorter than the number of links; its capacity is preset to
        /// that number.
        /// </summary>
        private List<PhotometryMF> GetPhotometryMFList(int nodeID, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            List<int> mfIDs = structureRepository.GetLinksByParentId(nodeID, (int)StructureEnums.TableNames.LightEmittingObjMF, transaction);
            List<PhotometryMF> list = new List<PhotometryMF>(mfIDs.Count);
            for (int i = 0; i < mfIDs.Count; i++)
            {
                int geoModID = mfIDs[i];
                PhotometryMF mf = GetPhotometryMF(geoModID, transaction);
                if (mf != null) list.Add(mf);
            }

            return list;
        }

        private PhotometryMF GetPhotometryMF(int photoMFID, bool transaction)
        {
            var queryParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("ID", System.Data.OleDb.OleDbType.Integer, photoMFID)
            };

            using (DataTable dataTable = ExecuteDBQuery(
                @"SELECT MaintenanceInterval, MaintenanceFactorVeryClean, MaintenanceFactorClean, MaintenanceFactorNormal, MaintenanceFactorDirty FROM LightEmittingObjMF WHERE ID=[ID:]", queryParams, transaction))
            {
                if (dataTable.Rows.Count > 0)
                {
                    double intval = Convert.ToDouble(dataTable.Rows[0]["MaintenanceInterval"]);
                    double veryClean = Convert.ToDouble(dataTable.Rows[0]["MaintenanceFactorVeryClean"]);
                    double clean = Convert.ToDouble(dataTable.Rows[0]["MaintenanceFactorClean"]);
                    double normal = Convert.ToDouble(dataTable.Rows[0]["MaintenanceFactorNormal"]);
                    double dirty = Convert.ToDouble(dataTable.Rows[0]["MaintenanceFactorDirty"]);

                    PhotometryMF mf = new PhotometryMF
                    {
                        ID = photoMFID,
                        MaintenanceInterval = intval,
                        MFVeryClean = veryClean,
                        MFClean = clean,
                        MFNormal = normal,
                        MFDirty = dirty
                    };
                    return mf;
                }
                return null;
            }
        }

        //Get all GeoModis of a geometry
        public void GetGeometryModificationList(Geometry geo, bool transaction)
        {
            // ModX, ModY and ModZ of the given geometry are filled from its GeometryModification
            // links, so geo.ID must be set beforehand. Each link is fetched through
            // GetGeometryModification, from the cache or by query, and missing ones are skipped.
            // Axes other than X, Y or Z are ignored, and when two links carry the same axis the
            // later one wins. Example: links [7, 9, 12] with axes X, Y, X leave ModX = 12, ModY =
            // 9 and ModZ untouched.
            int id = geo.ID;

            // fetch the ids of all geometry modification of this geo
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            List<int> geoModIDs = structureRepository.GetLinksByParentId(id, (int)StructureEnums.TableNames.GeometryModification, transaction);

            for (int i = 0; i < geoModIDs.Count; i++)
            {
                int modId = geoModIDs[i];
                GeometryModification geoMod = GetGeometryModification(modId, transaction);

                if (geoMod != null)
                {
                    if (geoMod.Axis == (int)StructureEnums.GeometryModificationAxis.X)
                        geo.ModX = geoMod;

                    if (geoMod.Axis == (int)StructureEnums.GeometryModificationAxis.Y)
                        geo.ModY = geoMod;

                    if (geoMod.Axis == (int)StructureEnums.GeometryModificationAxis.Z)
                        geo.ModZ = geoMod;
                }
            }
        }

        /// <summary>
        /// Database access for fetching the GeommetryData.
        /// </summary>
        /// <param name="nodeID">The database ID of the Node for which to fetch the GeometryData.</param>
        /// <param name="transaction">Transaction identifier.</param>
        /// <returns></returns>
        public GeometryData GetGeometryData(int nodeID, bool transaction)
        {
            // The Geometry row linked under the node is found. With the catalogue and
            // geometry-data caches on, a dictionary keyed by parent ID is used, and a new
            // GeometryData built from the cached entry is returned. Otherwise the query joins
            // Node, Link and Geometry and maps the first row. The result is null when nothing is
            // linked.
            RepositoryStorage storage = Locator.Resolve<RepositoryStorage>();

            if (storage.UseCatalogueCache && storage.UseGeometryDataCache)
            {
                GeometryData geoData;
                return GetGeometryDataByParentIdUsingCache(transaction).TryGetValue(nodeID, out geoData) ? new GeometryData(geoData) : null;
            }

            GeometryData geometryData = null;
            const string query = @"SELECT Geometry.ID AS GeometryDataID, Geometry.Shape2DID, Geometry.Shape3DID, Geometry.SizeX, Geometry.SizeY, Geometry.SizeZ, Geometry.Color, Geometry.IncludedInMeasurement, Geometry.Rotatable
            FROM (Node INNER JOIN Link ON (Node.ID = Link.ParentID) AND (Node.ID = Link.ParentID) AND (Node.ID = Link.ParentID) AND (Node.ID = Link.ParentID) AND (Node.ID = Link.ParentID)) INNER JOIN Geometry ON Link.ChildID = Geometry.ID
            WHERE Node.ID=[NodeID:] AND Link.ChildTableNameID=[GeometryTableName:]";
            var queryParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("NodeID", System.Data.OleDb.OleDbType.Integer, nodeID),
                new OleDatabaseCommandParameter("GeometryTableName", System.Data.OleDb.OleDbType.Integer, (int)StructureEnums.TableNames.Geometry)
            };

            using (DataTable dataTable = ExecuteDBQuery(query, queryParams, transaction))
            {
                if (dataTable.Rows.Count > 0)
                {
                    geometryData = CreateGeometryData(dataTable.Rows[0]);
                }
                return geometryData;
            }
        }

        /// <summary>
        /// A dictionary from parent node ID to GeometryData is built in two steps. First, all
        /// Geometry rows are keyed by their own ID. Then every cached link whose child table is
        /// Geometry maps its parent to that row. Links that point at missing rows are skipped. A
        /// parent with several Geometry links ends with the last one in link order, and parents
        /// that share one row share one cached object.
        /// </summary>
        private Dictionary<int, GeometryData> GetGeometryDataByParentIdUsingCache(bool transaction)
        {
            RepositoryStorage storage = Locator.Resolve<RepositoryStorage>();

            object dictObj;
            if (storage.ObjectCache.TryGetItem("geometryDataByParentId", out dictObj))
            {
                var geoDataByParentId = (Dictionary<int, GeometryData>)dictObj;
                storage.ObjectCacheStats[(int)DataRepository.ObjectCacheStat.Hit]++;
                return geoDataByParentId;
            }
            else
            {
                StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

                // build item list and create dictionary
                using (DataTable dataTable = ExecuteDBQuery(
                    @"SELECT ID AS GeometryDataID, Shape2DID, Shape3DID, SizeX, SizeY, SizeZ, Color, IncludedInMeasurement, Rotatable FROM Geometry", null, transaction))
                {
                    var geoDataById = new Dictionary<int, GeometryData>(dataTable.Rows.Count);
                    foreach (GeometryData geoData in dataTable.Rows.Cast<DataRow>().Select(row => CreateGeometryData(row)))
                    {
                        // The indexer is used here, so a duplicate ID overwrites the earlier entry
                        // instead of throwing as Add does in the other two caches.
                        geoDataById[geoData.ID] = geoData;
                    }

                    // get link dictionary
                    var geoDataByParentId = new Dictionary<int, GeometryData>();
                    foreach (var link in structureRepository.GetLinksUsingCache(transaction).Where(link => link.ChildTableNameId == (int)StructureEnums.TableNames.Geometry))
                    {
                        GeometryData geoData;
                        if (geoDataById.TryGetValue(link.ChildId, out geoData))
                            geoDataByParentId[link.ParentId] = geoData;
                    }

                    // store in cache if not disabled
                    if (storage.UseCatalogueCache)
                    {
                        // The cache is stored when UseCatalogueCache is on, and the miss is
                        // counted only in that case.
                        storage.ObjectCache.Add("geometryDataByParentId", geoDataByParentId);
                        storage.ObjectCacheStats[(int)DataRepository.ObjectCacheStat.Miss]++;
                    }

                    return geoDataByParentId;
                }
            }
        }

        /// <summary>
        /// The columns that both GetGeometryData queries select are mapped here. The two flags are
        /// unboxed with a cast, so a NULL or non-boolean value throws InvalidCastException.
        /// GeometryTypeID is not among these columns and is not set.
        /// </summary>
        private GeometryData CreateGeometryData(DataRow row)
        {
            return new GeometryData
            {
                ID = Convert.ToInt32(row["GeometryDataID"]),
                Shape2D = Convert.ToInt32(row["Shape2DID"]),
                Shape3D = Convert.ToInt32(row["Shape3DID"]),
                SizeX = Convert.ToDouble(row["SizeX"]),
                SizeY = Convert.ToDouble(row["SizeY"]),
                SizeZ = Convert.ToDouble(row["SizeZ"]),
                Color = Convert.ToInt32(row["Color"]),
                IncludedInMeasurement = (bool)row["IncludedInMeasurement"],
                Rotatable = (bool)row["Rotatable"]
            };
        }

        /// <summary>
        /// Database access for fetching the name of the shape (3D).
        /// </summary>
        /// <param name="shapeID">The Database ID of the Shape3D.</param>
        /// <param name="langID">ID of the selected language.</param>
        /// <param name="transaction">Transaction identifier.</param>
        /// <returns></returns>
        public string GetShape3DName(int shapeID, int langID, bool transaction)
        {
            // The result is the Shape3D label for the given shape and language, or String.Empty
            // when no such row exists. A NULL label throws on the string cast.
            string name = string.Empty;

            var queryParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("ShapeID", System.Data.OleDb.OleDbType.Integer, shapeID),
                new OleDatabaseCommandParameter("LangID", System.Data.OleDb.OleDbType.Integer, langID)
            };

            using (DataTable dataTable = ExecuteDBQuery(@"SELECT Label FROM Shape3D WHERE ID=[ShapeID:] AND LanguageID=[LangID:] ", queryParams, transaction))
            {
                if (dataTable.Rows.Count > 0) name = (string)dataTable.Rows[0]["Label"];
                return name;
            }
        }

        /// <summary>
        /// Reads Shape3D labels for given language from DB and returns them in form of a Collection.
        /// </summary>
        /// <param name="langID">ID of language</param>
        /// <returns>List<Item> - containing all shape-IDs and correspondending labels</returns>
        public List<Item> GetShapeList(int langID, bool transaction)
        {
            // One Item is returned per Shape3D row in the language, ordered by ID, or an empty
            // list when the language has none. A NULL label throws on the string cast.
            int id; string label;

            var queryParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("LangID", System.Data.OleDb.OleDbType.Integer, langID)
            };
            using (DataTable dataTable = ExecuteDBQuery(@"SELECT ID, Label FROM Shape3D WHERE LanguageID=[LangID:] ORDER BY ID", queryParams, transaction))
            {
                List<Item> items = new List<Item>();
                for (int i = 0, cnt = dataTable.Rows.Count; i < cnt; i++)
                {
                    id = Convert.ToInt32(dataTable.Rows[i]["ID"]);
                    label = (string)dataTable.Rows[i]["Label"];
                    Item item = new Item(id, label);
                    items.Add(item);
                }

                return items;
            }
        }

        /// <summary>
        /// Returns a collection of all geo-IDs and linked photo-IDs, ignoring those relations which are marked as relative (exporter can fetch it itself).
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Tuple<int, int>> GetAbsoluteGeometryPhotometryIDs(bool transaction)
        {
            // One fixed join query runs, and its results are returned as pairs of photometric
            // geometry node ID and photometric file node ID, as the column aliases name them. Both
            // columns are unboxed straight to int, so they must arrive as 32-bit integers.
            var queryParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            using (DataTable dataTable = ExecuteDBQuery(@"SELECT Node_2.ID AS PhotometricGeometryID, Node_3.ID AS PhotometricFileNodeID FROM ((((((((LampData INNER JOIN Link ON LampData.ID = Link.ChildID) INNER JOIN NodeLink ON Link.ParentID = NodeLink.ChildID) INNER JOIN Node ON NodeLink.ParentID = Node.ID) INNER JOIN NodeLink AS NodeLink_1 ON Node.ID = NodeLink_1.ChildID) INNER JOIN Node AS Node_1 ON NodeLink_1.ParentID = Node_1.ID) INNER JOIN NodeLink AS NodeLink_2 ON Node_1.ID = NodeLink_2.ParentID) INNER JOIN Node AS Node_2 ON NodeLink_2.ChildID = Node_2.ID) INNER JOIN NodeLink AS NodeLink_3 ON Node_2.ID = NodeLink_3.ParentID) INNER JOIN Node AS Node_3 ON NodeLink_3.ChildID = Node_3.ID WHERE (((LampData.IsAbsolutePhotometry)=1) AND ((Link.ChildTableNameID)=12) AND ((Node.NodeTypeID)=2) AND ((Node_1.NodeTypeID)=2) AND ((Node_2.NodeTypeID)=1) AND ((Node_2.NodeSubTypeID)=3) AND ((Node_3.NodeTypeID)=5) AND ((Node_3.NodeSubTypeID)=3));", queryParams, transaction))
            {
                if (dataTable.Rows.Count > 0)
                {
                    // ToList materialises the pairs before the using block disposes the DataTable.
                    return dataTable.Rows.Cast<DataRow>().Select(row => new Tuple<int, int>((int)row[0], (int)row[1])).ToList();
                }
                // When the query returns no rows, the result is an empty sequence rather than
                // null.
                return Enumerable.Empty<Tuple<int, int>>();
            }
        }


        #endregion	
        #endregion	

    }
}

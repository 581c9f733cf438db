/*
 * Reads, inserts, updates and deletes rows of the Spectrum table (ID, Label, Content, Type)
 * through the query helpers inherited from DataRepository, turning each row into an Item or
 * Spectrum object. Most readers put a placeholder entry with ID -1 first, or return one when
 * nothing matches, whose content comes from FileResource. Node-based lookups find the spectrum
 * through the Link and TableName tables, either with a join in SQL or by asking
 * StructureRepository for the node's links. GetSpectrumByNodeId can serve results from a
 * whole-table dictionary kept in RepositoryStorage.ObjectCache under the key "spectras" when both
 * cache flags are on.
 */
using System.Collections.Generic;
using System.Data;
using Dial.DataServices.Interface;
using StructureEnums;
using Dial.Data.OleDatabases;
using System.Linq;

namespace Structure.Repositories
{
    /// <summary>
    /// Every query passes a boolean as the last argument to ExecuteDBQuery or ExecuteDBNonQuery;
    /// the methods that take a transaction flag forward it there, and the others pass false.
    /// </summary>
    internal class SpectrumRepository : DataRepository
    {
        /// <summary>
        /// The DBI connection object is handed straight to DataRepository, which owns it and runs
        /// the queries.
        /// </summary>
        public SpectrumRepository(DBI dbi) : base(dbi) { }

        /// <summary>
        /// Returns one Item per table row, behind a leading placeholder, so an empty table still
        /// yields a list of one. The Type column is selected but not read here.
        /// </summary>
        public List<Item> GetSpectrumItems()
        {
            var list = new List<Item>();
            // No transaction support here yet
            using (var dataTable = ExecuteDBQuery("SELECT ID, Label, Content, [Type] FROM Spectrum", null, false))
            {
                var rowCount = dataTable.Rows.Count;
                // The placeholder always uses ID -1 and the illuminant placeholder content,
                // whatever kind of spectrum the rows hold.
                list.Add(new Item(-1, "Not assigned", FileResource.NotAssignedIlluminantSpectrum));
                for (var i = 0; i < rowCount; i++)
                {
                    var id = System.Convert.ToInt32(dataTable.Rows[i]["ID"]);
                    // A direct cast is used, so a NULL Label or Content (DBNull) throws
                    // InvalidCastException instead of giving null.
                    var label = (string)dataTable.Rows[i]["Label"];
                    var content = (string)dataTable.Rows[i]["Content"];
                    list.Add(new Item(id, label, content));
                }
                return list;
            }
        }

        /// <summary>
        /// Same rows as GetSpectrumItems but as Spectrum objects carrying Type; rows come back in
        /// whatever order the database returns them.
        /// </summary>
        public List<Spectrum> GetSpectrumList()
        {
            var spectrumList = new List<Spectrum>();
            // No transaction support here yet
            using (var dataTable = ExecuteDBQuery("SELECT ID, Label, Content, [Type] FROM Spectrum", null, false))
            {
                var rowCount = dataTable.Rows.Count;
                spectrumList.Add(new Spectrum(-1, "NotAssigned", FileResource.NotAssignedIlluminantSpectrum));

                for (var i = 0; i < rowCount; i++)
                {
                    var id = System.Convert.ToInt32(dataTable.Rows[i]["ID"]);
                    var label = (string)dataTable.Rows[i]["Label"];
                    var content = (string)dataTable.Rows[i]["Content"];
                    // A NULL Type is mapped to 0 instead of throwing, unlike Label and Content.
                    var type = 0;
                    if (dataTable.Rows[i]["Type"] != System.DBNull.Value)
                    {
                        type = System.Convert.ToInt32(dataTable.Rows[i]["Type"]);
                    }
                    spectrumList.Add(new Spectrum(id, label, content, type));
                }
                return spectrumList;
            }
        }

        /// <summary>   Gets a specific spectrum list. </summary>
        /// <param name="type"> The type. </param>
        /// <returns>   The specific spectrum list. </returns>
        public List<Spectrum> GetSpectrumList(int type)
        {
            // Builds the single TypeID parameter; its name matches the [TypeID:] placeholder in
            // the SQL text below, which is how the value reaches the WHERE clause.
            var spectrumList = new List<Spectrum>();
            var oleDatabaseCommandParameterCollection = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            var odbpTypeID = new OleDatabaseCommandParameter("TypeID", System.Data.OleDb.OleDbType.Integer, type);
            oleDatabaseCommandParameterCollection.Add(odbpTypeID);


            // No transaction support here yet
            using (var dataTable = ExecuteDBQuery("SELECT ID, Label, Content, [Type] FROM Spectrum WHERE [Type] = [TypeID:]", oleDatabaseCommandParameterCollection, false))
            {
                var rowCount = dataTable.Rows.Count;
                // Rows are collected in a separate list so they can be sorted by label before
                // being appended after the placeholder, which therefore stays first.
                var specList = new List<Spectrum>();
                var type1 = 0;

                // Include "NotAssigned" entry
                if (type == 1)
                {
                    // Type 1 gets the illuminant placeholder and type 2 the filter placeholder;
                    // for any other type no placeholder is added, so an unmatched type returns an
                    // empty list.
                    spectrumList.Add(new Spectrum(-1, "NotAssigned", FileResource.NotAssignedIlluminantSpectrum));
                }
                else if (type == 2)
                {
                    spectrumList.Add(new Spectrum(-1, "NotAssigned", FileResource.NotAssignedFilterSpectrum));
                }
                for (var i = 0; i < rowCount; i++)
                {
                    var id = System.Convert.ToInt32(dataTable.Rows[i]["ID"]);
                    var label = (string)dataTable.Rows[i]["Label"];
                    var content = (string)dataTable.Rows[i]["Content"];

                    if (dataTable.Rows[0]["Type"] != System.DBNull.Value)
                    {
                        type1 = System.Convert.ToInt32(dataTable.Rows[i]["Type"]);
                    }
                    specList.Add(new Spectrum(id, label, content, type1));
                }
                // OrderBy sorts labels with the current culture's string comparison; for example,
                // rows labelled "D65", "A", "C" become "A", "C", "D65", giving the list
                // placeholder, A, C, D65.
                spectrumList.AddRange(specList.OrderBy(x => x.Label).ToList());
                return spectrumList;
            }
        }

        /// <summary>
        /// Works like GetSpectrumList(int) but forwards the caller's transaction flag and does not
        /// sort: rows keep the order the database returns them in, still behind the type-dependent
        /// placeholder.
        /// </summary>
        public List<Spectrum> GetSpectrumList(int type, bool transaction)
        {
            var spectrumList = new List<Spectrum>();
            var oleDatabaseCommandParameterCollection = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            var odbpTypeID = new OleDatabaseCommandParameter("TypeID", System.Data.OleDb.OleDbType.Integer, type);
            oleDatabaseCommandParameterCollection.Add(odbpTypeID);

            using (var dataTable = ExecuteDBQuery("SELECT ID, Label, Content, [Type] FROM Spectrum WHERE [Type] = [TypeID:]", oleDatabaseCommandParameterCollection, transaction))
            {
                var rowCount = dataTable.Rows.Count;

                // Include "NotAssigned" entry
                if (type == 1)
                {
                    spectrumList.Add(new Spectrum(-1, "NotAssigned", FileResource.NotAssignedIlluminantSpectrum));
                }
                else if (type == 2)
                {
                    spectrumList.Add(new Spectrum(-1, "NotAssigned", FileResource.NotAssignedFilterSpectrum));
                }

                for (var i = 0; i < rowCount; i++)
                {
                    var id = System.Convert.ToInt32(dataTable.Rows[i]["ID"]);
                    var label = (string)dataTable.Rows[i]["Label"];
                    var content = (string)dataTable.Rows[i]["Content"];
                    var resType = 0;
                    if (dataTable.Rows[0]["Type"] != System.DBNull.Value)
                    {
                        resType = System.Convert.ToInt32(dataTable.Rows[i]["Type"]);
                    }
                    spectrumList.Add(new Spectrum(id, label, content, resType));
                }
                return spectrumList;
            }
        }

        /// <summary>   Gets a spectrum. </summary>
        /// <param name="id">   The identifier. </param>
        /// <returns>   The spectrum. </returns>
        public Spectrum GetSpectrum(int id)
        {
            // Runs outside a transaction by forwarding false.
            return GetSpectrum(id, false);
        }

        public Spectrum GetSpectrum(int id, bool transaction)
        {
            // Starts from a placeholder with ID -1 and label "Not Assigned", which is returned
            // unchanged when no row has the requested ID.
            var spec = new Spectrum(-1, "Not Assigned", FileResource.NotAssignedIlluminantSpectrum);
            var oleDatabaseCommandParameterCollection = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            var odbpID = new OleDatabaseCommandParameter("ID", System.Data.OleDb.OleDbType.Integer, id);
            oleDatabaseCommandParameterCollection.Add(odbpID);

            using (var dataTable = ExecuteDBQuery("SELECT ID, Label, Content, [Type] FROM Spectrum WHERE ID=[ID:]", oleDatabaseCommandParameterCollection, transaction))
            {
                // ID is the table's key in the query, so at most the first row is used; any later
                // rows would be ignored.
                if (dataTable.Rows.Count > 0)
                {
                    var specId = System.Convert.ToInt32(dataTable.Rows[0]["ID"]);
                    var label = (string)dataTable.Rows[0]["Label"];
                    var content = (string)dataTable.Rows[0]["Content"];
                    var type = 0;
                    if (dataTable.Rows[0]["Type"] != System.DBNull.Value)
                    {
                        type = System.Convert.ToInt32(dataTable.Rows[0]["Type"]);
                    }
                    spec = new Spectrum(specId, label, content, type);
                }
                return spec;
            }
        }

        /// <summary>
        /// Follows Node -&gt; Link (ParentID) -&gt; Spectrum (ChildID), keeping only links whose
        /// child table is named "Spectrum" in TableName, to find the spectrum attached to a node.
        /// </summary>
        public int GetSpectrumId(int nodeId)
        {
            var oleDatabaseCommandParameterCollection = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            var odbpNodeID = new OleDatabaseCommandParameter("NodeID", System.Data.OleDb.OleDbType.Integer, nodeId);
            oleDatabaseCommandParameterCollection.Add(odbpNodeID);

            using (var dataTable = ExecuteDBQuery("SELECT Spectrum.ID\n            FROM Spectrum INNER JOIN (TableName INNER JOIN (Node INNER JOIN Link ON Node.ID = Link.ParentID) ON TableName.ID = Link.ChildTableNameID) ON Spectrum.ID = Link.ChildID\n            WHERE (((TableName.Content)=\"Spectrum\") AND ((Node.ID)=[NodeID:]))", oleDatabaseCommandParameterCollection, false))
            {
                // -1 means the node has no spectrum link; with several links, the first row
                // returned wins.
                var specId = -1;
                if (dataTable.Rows.Count > 0)
                {
                    specId = System.Convert.ToInt32(dataTable.Rows[0]["ID"]);
                }
                return specId;
            }
        }

        /// <summary>
        /// Same join as GetSpectrumId but returns the Content column directly, skipping a second
        /// lookup by ID.
        /// </summary>
        public string GetSpectrumContent(int nodeId)
        {
            var oleDatabaseCommandParameterCollection = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            var odbpNodeID = new OleDatabaseCommandParameter("NodeID", System.Data.OleDb.OleDbType.Integer, nodeId);
            oleDatabaseCommandParameterCollection.Add(odbpNodeID);

            using (var dataTable = ExecuteDBQuery("SELECT Spectrum.Content\n            FROM Spectrum INNER JOIN (TableName INNER JOIN (Node INNER JOIN Link ON Node.ID = Link.ParentID) ON TableName.ID = Link.ChildTableNameID) ON Spectrum.ID = Link.ChildID\n            WHERE (((TableName.Content)=\"Spectrum\") AND ((Node.ID)=[NodeID:]))", oleDatabaseCommandParameterCollection, false))
            {
                // A node without a spectrum link yields the illuminant placeholder content, never
                // null or empty from this branch.
                var content = FileResource.NotAssignedIlluminantSpectrum;
                if (dataTable.Rows.Count > 0)
                {
                    content = (string)dataTable.Rows[0]["Content"];
                }
                return content;
            }
        }

        /// <summary>   Gets a spectrum by node identifier. </summary>
        /// <param name="nodeId">   Identifier for the node. </param>
        /// <param name="transaction">  true to transaction. </param>
        /// <returns>   The spectrum by node identifier. </returns>

        public Spectrum GetSpectrumByNodeId(int nodeId, bool transaction)
        {
            // Asks StructureRepository for the IDs of the Spectrum-table children linked to this
            // node, inside the same transaction setting.
            var links = Locator.Resolve<StructureRepository>().GetLinksByParentId(nodeId, (int)TableNames.Spectrum, transaction);
            // No link means no spectrum, so the default placeholder is returned without touching
            // the Spectrum table.
            if (links.Count == 0)
                return CreateDefaultSpectrum();

            var storage = Locator.Resolve<RepositoryStorage>();
            // Both flags must be on to use the dictionary; otherwise each call runs its own
            // single-row query below.
            if (storage.UseCatalogueCache && storage.UseSpectrumCache)
            {
                Spectrum spectrum;
                // Only the first link is used; if its ID is missing from the cached dictionary the
                // default spectrum is returned, not an error. The returned object is the one held
                // in the cache.
                return GetSpectrasUsingCache(transaction).TryGetValue(links[0], out spectrum) ? spectrum : CreateDefaultSpectrum();
            }

            var oleDatabaseCommandParameterCollection = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            // The value bound to the NodeID placeholder is the first linked ID, which the query
            // compares to Spectrum.ID.
            var odbpNodeID = new OleDatabaseCommandParameter("NodeID", System.Data.OleDb.OleDbType.Integer, links[0]);
            oleDatabaseCommandParameterCollection.Add(odbpNodeID);

            using (var dataTable = ExecuteDBQuery("SELECT Spectrum.ID, Spectrum.[Label], Spectrum.Content, Spectrum.[Type] FROM Spectrum WHERE (Spectrum.ID=[NodeID:])", oleDatabaseCommandParameterCollection, transaction))
            {
                return dataTable.Rows.Count > 0 ? CreateSpectrum(dataTable.Rows[0]) : CreateDefaultSpectrum();
            }
        }

        /// <summary>
        /// Returns every spectrum keyed by ID, either from ObjectCache or by loading the whole
        /// table and, when catalogue caching is on, storing it for later calls.
        /// </summary>
        private Dictionary<int, Spectrum> GetSpectrasUsingCache(bool transaction)
        {
            var storage = Locator.Resolve<RepositoryStorage>();
            // A hit returns the stored object itself, so callers share one dictionary instance;
            // the cast assumes only this method writes the "spectras" key.
            if (storage.UseCatalogueCache && storage.ObjectCache.TryGetItem("spectras", out var spectrums))
            {
                var spectrasDict = (Dictionary<int, Spectrum>)spectrums;
                // ObjectCacheStats[0] counts cache hits for this key; ObjectCacheStats[1] below
                // counts loads that filled the cache.
                storage.ObjectCacheStats[0]++;
                return spectrasDict;
            }

            using (var dataTable = ExecuteDBQuery("SELECT Spectrum.ID, Spectrum.[Label], Spectrum.Content, Spectrum.[Type] FROM Spectrum", null, transaction))
            {
                // Capacity is pre-sized to the row count, since each row becomes exactly one
                // entry.
                var spectras = new Dictionary<int, Spectrum>(dataTable.Rows.Count);
                foreach (var spectrum in dataTable.Rows.Cast<DataRow>().Select(row => CreateSpectrum(row)))
                {
                    // Dictionary.Add throws ArgumentException if two rows share an ID, so the
                    // table's IDs must be unique for the load to succeed.
                    spectras.Add(spectrum.ID, spectrum);
                }

                // When catalogue caching is off, the freshly built dictionary is returned but not
                // kept, so the next call reloads the table.
                if (storage.UseCatalogueCache)
                {
                    storage.ObjectCache.Add("spectras", spectras);
                    storage.ObjectCacheStats[1]++;
                }

                return spectras;
            }
        }


        /// <summary>
        /// Shared fallback for the node-based lookups: ID -1, label "Not assigned", illuminant
        /// placeholder content.
        /// </summary>
        private static Spectrum CreateDefaultSpectrum() => new Spectrum(-1, "Not assigned", FileResource.NotAssignedIlluminantSpectrum);

        /// <summary>
        /// Maps one row to a Spectrum using the same conversions as the list readers: ID through
        /// Convert.ToInt32, Label and Content by direct cast, and a NULL Type as 0.
        /// </summary>
        private static Spectrum CreateSpectrum(DataRow row)
        {
            var id = System.Convert.ToInt32(row["ID"]);
            var label = (string)row["Label"];
            var content = (string)row["Content"];
            var type = 0;
            if (row["Type"] != System.DBNull.Value)
            {
                type = System.Convert.ToInt32(row["Type"]);
            }
            return new Spectrum(id, label, content, type);
        }


        /// <summary>
        /// Inserts a new row using the ID already on spec rather than one generated by the
        /// database, so the caller must choose an unused ID.
        /// </summary>
        public bool SaveSpectrum(Spectrum spec, bool transaction)
        {
            var oleDatabaseCommandParameterCollection = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            var odbpSpecID = new OleDatabaseCommandParameter("SpectrumID", System.Data.OleDb.OleDbType.Integer, spec.ID);
            var odbpLabel = new OleDatabaseCommandParameter("Label", System.Data.OleDb.OleDbType.VarWChar, spec.Label);
            var odbpContent = new OleDatabaseCommandParameter("Content", System.Data.OleDb.OleDbType.VarWChar, spec.Content);
            var odbpType = new OleDatabaseCommandParameter("Type", System.Data.OleDb.OleDbType.Integer, spec.Type);

            oleDatabaseCommandParameterCollection.Add(odbpSpecID);
            oleDatabaseCommandParameterCollection.Add(odbpLabel);
            oleDatabaseCommandParameterCollection.Add(odbpContent);
            oleDatabaseCommandParameterCollection.Add(odbpType);

            // Success means exactly one affected row; any other count returns false, while errors
            // raised by the query helper propagate to the caller.
            if (ExecuteDBNonQuery("INSERT INTO Spectrum (ID, [Label], Content, [Type]) VALUES ([SpectrumID:], [Label:], [Content:], [Type:])", oleDatabaseCommandParameterCollection, transaction) != 1)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// The affected-row count is discarded, so deleting an ID that does not exist completes
        /// silently.
        /// </summary>
        public void DeleteSpectrum(int spectrumId, bool transaction)
        {
            var oleDatabaseCommandParameterCollection = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            var odbpSpecID = new OleDatabaseCommandParameter("SpectrumID", System.Data.OleDb.OleDbType.Integer, spectrumId);
            oleDatabaseCommandParameterCollection.Add(odbpSpecID);
            ExecuteDBNonQuery("DELETE FROM Spectrum WHERE ID=[SpectrumID:]", oleDatabaseCommandParameterCollection, transaction);
        }

        /// <summary>   Updates the spectrum described by spec. </summary>
        /// <param name="spec"> The specifier. </param>
        /// <returns>   True if it succeeds, false if it fails. </returns>
        public bool UpdateSpectrum(Spectrum spec, bool transaction)
        {
            var oleDatabaseCommandParameterCollection = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            var odbpLabel = new OleDatabaseCommandParameter("Label", System.Data.OleDb.OleDbType.VarWChar, spec.Label);
            var odbpContent = new OleDatabaseCommandParameter("Content", System.Data.OleDb.OleDbType.VarWChar, spec.Content);
            // The ID parameter is added last, matching the order its placeholder appears in the
            // SQL, after Label and Content.
            var odbpSpecID = new OleDatabaseCommandParameter("ID", System.Data.OleDb.OleDbType.Integer, spec.ID);
            // Note: Type is not included due to its new use as category. Previously it was illuminant or filter type definition

            oleDatabaseCommandParameterCollection.Add(odbpLabel);
            oleDatabaseCommandParameterCollection.Add(odbpContent);
            oleDatabaseCommandParameterCollection.Add(odbpSpecID);

            // Returns false when no row has spec.ID (zero rows affected); Label and Content are
            // overwritten together.
            if (ExecuteDBNonQuery("UPDATE Spectrum SET Label=[Label:], [Content]=[Content:] WHERE ID=[ID:]", oleDatabaseCommandParameterCollection, transaction) != 1)
            {
                return false;
            }
            return true;
        }
    }
}

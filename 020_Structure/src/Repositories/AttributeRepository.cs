/*
 * Reads and writes dynamic attributes, each stored as a structure node plus a DA_Attributes row
 * that share one id. Reads run the attribute query and then fetch the node's information and
 * language-dependent texts through the StructureRepository resolved from Locator. Upsert either
 * creates the node and its catalogue link first, so the row can take the node's id, or clears the
 * existing attribute's information links; in both cases it then writes the row and saves the lists
 * again. Delete removes the row, then the links, and the node last. Every call passes the caller's
 * transaction flag on unchanged.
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
    /// Dynamic attributes: a DynamicAttribute node below the catalogue node with its name text, and
    /// its DA_Attributes row under the node's id (type, section, category, sort index, type name,
    /// product part, search category). Their maskings are not stored.
    /// </summary>
    internal class AttributeRepository : DataRepository, IAttributeRepository
    {
        /// <summary>
        /// Column list shared by GetAll and GetById, so ReadAttribute always gets the same columns;
        /// callers append their own ORDER BY or WHERE clause.
        /// </summary>
        private const string SelectAttributes = "SELECT ID, AttributeType, SectionId, CategoryId, SortIndex, TypeName, ProductPart, SearchCategory FROM DA_Attributes";

        public AttributeRepository(DBI dbi) : base(dbi)
        {
        }

        /// <summary>
        /// In the order of their sort index.
        /// </summary>
        public IEnumerable<DynamicAttribute> GetAll(bool transaction)
        {
            // ID after SortIndex fixes the order among equal sort indexes: two attributes at index
            // 5 with ids 12 and 9 come back as 9, then 12.
            using (DataTable table = ExecuteDBQuery(SelectAttributes + " ORDER BY SortIndex, ID", null, transaction))
            {
                // ToList reads every row before the using block disposes the table, including the
                // two information calls ReadAttribute makes for each attribute.
                return table.Rows.Cast<DataRow>().Select(row => ReadAttribute(row, transaction)).ToList();
            }
        }

        public DynamicAttribute GetById(int id, bool transaction)
        {
            using (DataTable table = ExecuteDBQuery(SelectAttributes + " WHERE ID=[ID:]", IdParameter(id), transaction))
            {
                // An id without a row gives null rather than an exception.
                return table.Rows.Count > 0 ? ReadAttribute(table.Rows[0], transaction) : null;
            }
        }

        private DynamicAttribute ReadAttribute(DataRow row, bool transaction)
        {
            // Resolved again for each row, so reading n attributes makes 2n extra information
            // calls on top of the one query.
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            int id = Convert.ToInt32(row["ID"]);
            return new DynamicAttribute
            {
                ID = id,
                AttributeType = (DynamicAttributeType)Convert.ToInt32(row["AttributeType"]),
                Section = (DynamicAttributeSection)Convert.ToInt32(row["SectionId"]),
                CategoryId = Convert.ToInt32(row["CategoryId"]),
                SortIndex = Convert.ToInt32(row["SortIndex"]),
                TypeName = row["TypeName"] as string ?? string.Empty,
                ProductPart = row["ProductPart"] as string ?? string.Empty,
                SearchCategory = row["SearchCategory"] as string ?? string.Empty,
                Infos = structureRepository.GetInformationList(id, transaction),
                LangDepInfos = structureRepository.GetLanguageDependentInformationList(id, 0, transaction)
            };
        }

        /// <summary>
        /// Throws when an existing attribute's row is not there.
        /// </summary>
        public void Upsert(DynamicAttribute attribute, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            string statement;
            // An ID of -1 marks an attribute that has not been saved yet.
            if (attribute.ID == -1)
            {
                // The node must exist before the INSERT because its id becomes the row's ID;
                // unlike a country node it gets an empty label.
                attribute.ID = structureRepository.CreateNewNode((int)StructureEnums.Node.TreeNode.DynamicAttribute, attribute.NodeSubType, string.Empty, transaction);
                // Hangs the new node below the catalogue node; Delete removes this link again
                // through DeleteNodeLinks.
                structureRepository.CreateLinkIfNotExists((int)NodeTypes.Catalogue, TableNames.Node, attribute.ID, TableNames.Node, 0, transaction);
                statement = "INSERT INTO DA_Attributes (AttributeType, SectionId, CategoryId, SortIndex, TypeName, ProductPart, SearchCategory, ID) VALUES ([AttributeType:], [SectionId:], [CategoryId:], [SortIndex:], [TypeName:], [ProductPart:], [SearchCategory:], [ID:])";
            }
            else
            {
                // The old information and text links are dropped here and written again after the
                // row, so the saved lists replace the stored ones rather than merging with them.
                structureRepository.DeleteAllInfoLinks(attribute.ID, transaction);
                structureRepository.DeleteAllLangDepInfoLinks(attribute.ID, transaction);
                statement = "UPDATE DA_Attributes SET AttributeType=[AttributeType:], SectionId=[SectionId:], CategoryId=[CategoryId:], SortIndex=[SortIndex:], TypeName=[TypeName:], ProductPart=[ProductPart:], SearchCategory=[SearchCategory:] WHERE ID=[ID:]";
            }

            // Both statements name the same placeholders, ID included, so one collection serves
            // the INSERT and the UPDATE.
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("AttributeType", OleDbType.Integer, (int)attribute.AttributeType),
                new OleDatabaseCommandParameter("SectionId", OleDbType.Integer, (int)attribute.Section),
                new OleDatabaseCommandParameter("CategoryId", OleDbType.Integer, attribute.CategoryId),
                new OleDatabaseCommandParameter("SortIndex", OleDbType.Integer, attribute.SortIndex),
                new OleDatabaseCommandParameter("TypeName", OleDbType.VarWChar, attribute.TypeName),
                new OleDatabaseCommandParameter("ProductPart", OleDbType.VarWChar, attribute.ProductPart),
                new OleDatabaseCommandParameter("SearchCategory", OleDbType.VarWChar, attribute.SearchCategory),
                new OleDatabaseCommandParameter("ID", OleDbType.Integer, attribute.ID)
            };
            // Exactly one affected row is required; an UPDATE for an id without a row affects 0
            // and throws, with the link deletions above already run.
            if (ExecuteDBNonQuery(statement, parameters, transaction) != 1)
            {
                throw new Exception("Save DynamicAttribute failed");
            }
            // The lists are saved only after the row is written, so a throw above leaves them
            // unsaved.
            structureRepository.SaveInformationList(attribute, transaction);
            structureRepository.SaveLangDepInfoList(attribute, transaction);
        }

        public void Delete(DynamicAttribute attribute, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            // The row goes first and the node last; the node id is the key for every step in
            // between.
            ExecuteDBNonQuery("DELETE FROM DA_Attributes WHERE ID=[ID:]", IdParameter(attribute.ID), transaction);
            structureRepository.DeleteAllInfoLinks(attribute.ID, transaction);
            structureRepository.DeleteAllLangDepInfoLinks(attribute.ID, transaction);
            structureRepository.DeleteNodeLinks(attribute.ID, transaction);
            structureRepository.DeleteNode(attribute.ID, transaction);
        }

        /// <summary>
        /// Builds the single ID parameter that GetById and Delete share.
        /// </summary>
        private static OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> IdParameter(int id)
        {
            return new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("ID", OleDbType.Integer, id)
            };
        }
    }
}

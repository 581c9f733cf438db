/*
 * Saves, loads, lists and deletes template nodes by delegating to StructureRepository, resolved
 * from Locator on each call. A template is a node of NodeTypes.Template whose information lists,
 * language-dependent info and child-node links are stored through StructureRepository.
 * SaveTemplate creates the node when the ID is -1 and otherwise replaces all its links.
 * GetTemplateList runs one query for matching ids and loads each one through GetTemplate.
 */
using Structure.Repositories;

using Dial.Data.OleDatabases;

using StructureEnums;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

namespace Structure.Repositories
{
    internal class TemplateRepository : DataRepository
    {
        public TemplateRepository(DBI dbi) : base(dbi)
        {
        }

        /// <summary>
        /// Returns the template's id, which is newly assigned and written back to the template when
        /// it was -1.
        /// </summary>
        public int SaveTemplate(Template template, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            if (template.ID == -1)
            {
                // A subtype of 0 is replaced with 27 before creation, and the template object
                // keeps the new value.
                if (template.NodeSubType == 0) template.NodeSubType = 27;
                // The new id is stored on the template before the save calls that receive the
                // template.
                template.ID = structureRepository.CreateNewNode((int)NodeTypes.Template, template.NodeSubType, "", transaction);
                structureRepository.SaveInformationList(template, transaction);
                structureRepository.SaveLangDepInfoList(template, transaction);

                foreach (Node node in template.SubNodes)
                {
                    structureRepository.CreateLinkIfNotExists(template.ID, TableNames.Node, node.Id, TableNames.Node);
                }

                // Only new templates are linked as a child of node 3; the update path does not
                // recreate this link.
                structureRepository.CreateLinkIfNotExists(3, TableNames.Node, template.ID, TableNames.Node);
            }
            else
            {

                // On update, all info, language-dependent-info and node links are dropped and
                // rebuilt from the template's current lists, so entries removed from those lists
                // disappear.
                structureRepository.DeleteAllInfoLinks(template.ID, transaction);
                structureRepository.DeleteAllLangDepInfoLinks(template.ID, transaction);
                structureRepository.DeleteAllNodeLinks(template.ID, transaction);

                structureRepository.SaveInformationList(template, transaction);
                structureRepository.SaveLangDepInfoList(template, transaction);


                foreach (Node node in template.SubNodes)
                {
                    structureRepository.CreateLinkIfNotExists(template.ID, TableNames.Node, node.Id, TableNames.Node);
                }

            }
            return template.ID;

        }

        /// <summary>
        /// Strips every kind of link first and deletes the node row last.
        /// </summary>
        public void DeleteTemplate(int nodeID, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            structureRepository.DeleteAllInfoLinks(nodeID, transaction);
            structureRepository.DeleteAllLangDepInfoLinks(nodeID, transaction);
            structureRepository.DeleteAllNodeLinks(nodeID, transaction);
            structureRepository.DeleteNodeLinks(nodeID, transaction);
            structureRepository.DeleteNode(nodeID, transaction);

        }

        public Template GetTemplate(int nodeID, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            Template template = new Template();

            // For a node whose type id is not 21, an unfilled Template is returned rather than
            // null.
            if (structureRepository.GetNodeTypeId(nodeID, transaction) == 21)
            {

                template.ID = nodeID;
                template.NodeSubType = structureRepository.GetNodeSubTypeId(nodeID, transaction);
                template.Infos = structureRepository.GetInformationList(nodeID, transaction);
                // Language-dependent info is read for language 0 only.
                template.LangDepInfos = structureRepository.GetLanguageDependentInformationList(nodeID, 0, transaction);
                template.SubNodes = structureRepository.GetSubNodes(nodeID, transaction);

            }

            return template;

        }

        /// <summary>
        /// Matches the subtype exactly. Each returned id is reloaded through GetTemplate, so the
        /// cost is one query plus GetTemplate's reads per row.
        /// </summary>
        public List<Template> GetTemplateList(int nodeSubType, bool transaction)
        {
            List<Template> templates = new List<Template>();

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> { //
            new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int)NodeTypes.Template), //
            new OleDatabaseCommandParameter("NodeSubTypeID", OleDbType.Integer, nodeSubType) };

            using (DataTable table = ExecuteDBQuery("SELECT Node.ID FROM Node" +
                " WHERE Node.NodeTypeID=[NodeTypeID:] AND Node.NodeSubTypeID=[NodeSubTypeID:]", parameters, transaction))
            {

                foreach (DataRow row in table.Rows)
                {

                    int templateNodeID = Convert.ToInt32(row["ID"]);

                    templates.Add(GetTemplate(templateNodeID, transaction));

                }

                return templates;
            }
        }
    }
}

using System.Data;
using System.Data.OleDb;
using Dial.Data.OleDatabases;
using StructureEnums;

namespace Structure.Repositories
{
    /// <summary>
    /// What the repositories of the library objects below the geometry equipment list (modules,
    /// filters, accessories) share with the lamps: a new one is linked below node 3, deleting one
    /// only marks it deleted the way DeleteLamp marks a lamp (a link to the one shared dial-defined
    /// Status information with the deleted content), and their lists leave marked ones out, or
    /// show only them.
    /// </summary>
    internal static class LibraryNodes
    {
        /// <summary>
        /// The node every new library object is linked below, as SaveLamp does with lamps.
        /// </summary>
        internal const int GeometryEquipmentListNodeId = 3;

        private const string MarkedDeletedNodeIds = "SELECT InformationLink.ParentID FROM InformationLink INNER JOIN Information ON InformationLink.ChildID = Information.ID" +
            " WHERE Information.DialDefined=1 AND Information.InformationTypeID=[StatusType:] AND Information.Content=[Deleted:]";

        internal static void MarkDeleted(StructureRepository structureRepository, int nodeId, bool transaction)
        {
            Information deletedInfo = new Information
            {
                Content = ((int)NodeMarkedStates.LampIsDel).ToString(),
                DialDefined = 1,
                InformationTypeID = (int)StructureEnums.Information.Status
            };
            deletedInfo.ID = structureRepository.CheckInformationInDB(deletedInfo, transaction);
            if (deletedInfo.ID == -1)
            {
                deletedInfo.ID = structureRepository.GetNextFreeId(Information.cTableName, transaction);
                structureRepository.SaveInformation(deletedInfo, transaction);
            }
            structureRepository.CreateLinkIfNotExists(nodeId, TableNames.Node, deletedInfo.ID, TableNames.Information, 0, transaction);
        }

        /// <summary>
        /// One row per node of the type (and sub type, unless it is -1): ID, NodeSubTypeID, its
        /// dial-defined Name and Number in the language (null when it has none) and Used, the
        /// number of its parents besides the equipment list. deleted selects the marked nodes
        /// instead of the others. The caller owns the table.
        /// </summary>
        internal static DataTable GetList(DataRepository repository, NodeTypes nodeType, int nodeSubType, int langID, bool deleted, bool transaction)
        {
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("ListNodeID", OleDbType.Integer, GeometryEquipmentListNodeId),
                new OleDatabaseCommandParameter("NameType", OleDbType.Integer, (int)LanguageDependentInfoTypes.Name),
                new OleDatabaseCommandParameter("NumberType", OleDbType.Integer, (int)LanguageDependentInfoTypes.Number),
                new OleDatabaseCommandParameter("LangID", OleDbType.Integer, langID),
                new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int)nodeType),
                new OleDatabaseCommandParameter("NodeSubTypeID", OleDbType.Integer, nodeSubType),
                new OleDatabaseCommandParameter("StatusType", OleDbType.Integer, (int)StructureEnums.Information.Status),
                new OleDatabaseCommandParameter("Deleted", OleDbType.VarWChar, ((int)NodeMarkedStates.LampIsDel).ToString())
            };

            const string text = "SELECT LanguageDependentInfoLink.ParentID, LanguageDependentInfo.Content FROM LanguageDependentInfoLink INNER JOIN LanguageDependentInfo ON LanguageDependentInfoLink.ChildID = LanguageDependentInfo.ID" +
                " WHERE LanguageDependentInfo.DialDefined=1 AND LanguageDependentInfo.LanguageID=[LangID:] AND LanguageDependentInfo.LanguageDependentInfoTypeID=";
            string statement = "SELECT Node.ID, Node.NodeSubTypeID, NodeName.Content AS Name, NodeNumber.Content AS [Number]," +
                " (SELECT Count(*) FROM NodeLink WHERE NodeLink.ChildID = Node.ID AND NodeLink.ParentID <> [ListNodeID:]) AS Used" +
                " FROM (Node LEFT JOIN (" + text + "[NameType:]) AS NodeName ON NodeName.ParentID = Node.ID)" +
                " LEFT JOIN (" + text + "[NumberType:]) AS NodeNumber ON NodeNumber.ParentID = Node.ID" +
                " WHERE Node.NodeTypeID=[NodeTypeID:]" + (nodeSubType == -1 ? string.Empty : " AND Node.NodeSubTypeID=[NodeSubTypeID:]") +
                " AND Node.ID" + (deleted ? " IN (" : " NOT IN (") + MarkedDeletedNodeIds + ") ORDER BY Node.ID";

            return repository.ExecuteDBQuery(statement, parameters, transaction);
        }
    }
}

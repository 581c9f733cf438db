/*
 * Sets to 1 the type-4 Information value attached to the equipment node of each
 * absolute-photometry LampData row, whenever that value is above 1. FixIssue loops over every
 * absolute LampData ID, CorrectNumberOfLamps finds the record through the same node path as the
 * lamp power fix, and SetNumberOfLamps updates it. Exceptions end the loop and are recorded in the
 * caller's error list, and the connection is closed in finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using Dial.Data.OleDatabases;

namespace Structure.FixTools;

internal sealed class CorrectNoLampsForAbsoluteLuminaires : IIssueFixer
{
    private readonly List<ErrorItem> _errors;

    public CorrectNoLampsForAbsoluteLuminaires(List<ErrorItem> errors)
    {
        _errors = errors;
    }

    public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
    {
        using (var dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate))
        {
            dba.OpenDBConnection();
            try
            {
                using (DataTable tableOfAffectedLeos = dba.ExecuteDBQuery("SELECT ID, Load, Flux, IsAbsolutePhotometry FROM LampData WHERE IsAbsolutePhotometry = 1;", null, false))
                {
                    foreach (DataRow absoluteLampData in tableOfAffectedLeos.Rows)
                    {
                        // Load and Flux are read but not checked here; every absolute row is
                        // passed on.
                        CorrectNumberOfLamps(dba, Convert.ToInt32(absoluteLampData["ID"]));
                    }
                }
            }
            catch (Exception e)
            {
                // Rows after the failing one are not processed; the connection is still closed
                // below.
                _errors.Add(new ErrorItem(e, "Error during correction of number lamps for absolute luminaires"));
            }
            finally
            {
                dba.CloseDBConnection();
            }
        }
    }

    public bool UpdateRequired(DatabaseVersionInformation versionInformation)
    {
        return Helper.IsSecondVersionBigger(versionInformation.LastOpenendWithDmsVersion, "3.8.6.0");
    }

    /// <summary>
    /// Only the first matching Information row is considered. For example, NumericContent 3 becomes
    /// 1, while 1, 0, negative values or no row at all leave the database untouched. A record
    /// reached from several lamp data rows is updated by the first of them and then read as 1 by
    /// the rest.
    /// </summary>
    private void CorrectNumberOfLamps(DBA dba, int lampDataId)
    {
        string getNumberOfLampsInADataSetWithSetAsString = "SELECT Information.ID, Information.NumericContent\r\n"
                                                           + "                                        FROM Information INNER JOIN (InformationLink INNER JOIN ((((((LampData INNER JOIN Link ON LampData.ID = Link.ChildID) INNER JOIN Node AS LampNode ON Link.ParentID = LampNode.ID) INNER JOIN NodeLink ON LampNode.ID = NodeLink.ChildID) INNER JOIN Node ON NodeLink.ParentID = Node.ID) INNER JOIN NodeLink AS NodeLink_1 ON Node.ID = NodeLink_1.ParentID) INNER JOIN Node AS EquipNode ON NodeLink_1.ChildID = EquipNode.ID) ON InformationLink.ParentID = EquipNode.ID) ON Information.ID = InformationLink.ChildID\r\n"
                                                           + "                                        WHERE (((LampData.ID)=[lampDataId:]) AND ((LampNode.NodeTypeID)=1) AND ((LampNode.NodeSubTypeID)=2) AND ((EquipNode.NodeTypeID)=1) AND ((EquipNode.NodeSubTypeID)=1) AND ((Information.InformationTypeID)=4));\r\n"
                                                           + "                                        ";

        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> queryParameter = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
        {
            new("[lampDataId:]", OleDbType.Integer, lampDataId),
        };

        using (DataTable equipmentAndLampIDTable = dba.ExecuteDBQuery(getNumberOfLampsInADataSetWithSetAsString, queryParameter, false))
        {
            if (equipmentAndLampIDTable.Rows.Count > 0 && Convert.ToInt32(equipmentAndLampIDTable.Rows[0]["NumericContent"]) > 1)
            {
                SetNumberOfLamps(dba, Convert.ToInt32(equipmentAndLampIDTable.Rows[0]["ID"]));
            }
        }
    }

    private void SetNumberOfLamps(DBA dba, int informationId)
    {
        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> queryParameter = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
        {
            new("[ID:]", OleDbType.Integer, informationId),
        };
        // Updates by Information ID, so the change applies to that one record and to every lamp
        // data row that reaches it through the node graph.
        dba.ExecuteDBNonQuery("UPDATE Information SET NumericContent = 1 WHERE ID = [ID:]", queryParameter, false);
    }
}

/*
 * Repairs the Load of absolute-photometry LampData rows whose Load still equals the deprecated
 * Flux column, using a value stored on a related equipment node. FixIssue walks those rows,
 * GetEquipmentLoad follows the node graph from the lamp data to an Information record of type 5,
 * and SetCorrectLampLoad writes that value back. Any exception ends the walk and is added to the
 * error list passed into the constructor, and the connection is closed in every case.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using Dial.Data.OleDatabases;

namespace Structure.FixTools;

internal sealed class CorrectLampPowerForAbsolutePhotometries : IIssueFixer
{
    /// <summary>
    /// Supplied by the caller; this class only appends to it and never reads or clears it.
    /// </summary>
    private readonly List<ErrorItem> _errors;

    public CorrectLampPowerForAbsolutePhotometries(List<ErrorItem> errors)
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
                // use depreeatede field "Flux" temporay to identify affected Leos
                // the Flux contains the correct lamp power
                using (DataTable tableOfAffectedLeos = dba.ExecuteDBQuery("SELECT ID, Load, Flux, IsAbsolutePhotometry FROM LampData WHERE IsAbsolutePhotometry = 1;", null, false))
                {
                    foreach (DataRow absoluteLampData in tableOfAffectedLeos.Rows)
                    {
                        // Only rows with a non-null Flux equal to Load are candidates; for
                        // example, Load 40 with Flux 40 qualifies, while Load 40 with Flux 35 does
                        // not.
                        if (!absoluteLampData.IsNull("Flux") && Convert.ToInt32(absoluteLampData["Load"]) == Convert.ToInt32(absoluteLampData["Flux"]))
                        {
                            int equipmentLoad = GetEquipmentLoad(dba, Convert.ToInt32(absoluteLampData["ID"]));
                            // For example, an equipment value of 36 replaces Load 40. A value
                            // equal to Load, a 0, or the -1 returned when no record exists leaves
                            // the row unchanged.
                            if (Convert.ToInt32(absoluteLampData["Load"]) != equipmentLoad && equipmentLoad > 0)
                            {
                                SetCorrectLampLoad(dba, Convert.ToInt32(absoluteLampData["ID"]), equipmentLoad);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // One failure ends the whole loop, so the rows after it stay uncorrected; the
                // finally block still closes the connection.
                _errors.Add(new ErrorItem(e, "Error during correction of lamp power for absolute Leos"));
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
    /// Joins LampData through Link to a lamp node (type 1, subtype 2), goes up NodeLink to that
    /// node's parent, then down NodeLink_1 to a sibling equipment node (type 1, subtype 1), and
    /// through InformationLink to its Information record of type 5. Only the first row's
    /// NumericContent is used, and -1 means no such path exists.
    /// </summary>
    private int GetEquipmentLoad(DBA dba, int lampDataId)
    {
        string getNumberOfLampsInADataSetWithSetAsString = "SELECT LampData.ID, EquipNode.ID, LampNode.ID, Information.NumericContent\r\n"
                                                           + "                                        FROM Information INNER JOIN (InformationLink INNER JOIN ((((((LampData INNER JOIN Link ON LampData.ID = Link.ChildID) INNER JOIN Node AS LampNode ON Link.ParentID = LampNode.ID) INNER JOIN NodeLink ON LampNode.ID = NodeLink.ChildID) INNER JOIN Node ON NodeLink.ParentID = Node.ID) INNER JOIN NodeLink AS NodeLink_1 ON Node.ID = NodeLink_1.ParentID) INNER JOIN Node AS EquipNode ON NodeLink_1.ChildID = EquipNode.ID) ON InformationLink.ParentID = EquipNode.ID) ON Information.ID = InformationLink.ChildID\r\n"
                                                           + "                                        WHERE (((LampData.ID)=[lampDataId:]) AND ((LampNode.NodeTypeID)=1) AND ((LampNode.NodeSubTypeID)=2) AND ((EquipNode.NodeTypeID)=1) AND ((EquipNode.NodeSubTypeID)=1) AND ((Information.InformationTypeID)=5));\r\n"
                                                           + "                                        ";

        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> queryParameter = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
        {
            new("[lampDataId:]", OleDbType.Integer, lampDataId),
        };

        using (DataTable equipmentAndLampIDTable = dba.ExecuteDBQuery(getNumberOfLampsInADataSetWithSetAsString, queryParameter, false))
        {
            if (equipmentAndLampIDTable.Rows.Count > 0)
            {
                return Convert.ToInt32(equipmentAndLampIDTable.Rows[0]["NumericContent"]);
            }
        }

        return -1;
    }

    private void SetCorrectLampLoad(DBA dba, int lampDataId, int equipmentLoad)
    {
        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> queryParameter = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
        {
            new("[load:]", OleDbType.Integer, equipmentLoad),
            new("[lampDataID:]", OleDbType.Integer, lampDataId),
        };
        // Updates only the Load column of the single LampData row with this ID; Flux keeps its
        // value.
        dba.ExecuteDBNonQuery("UPDATE LampData SET Load = [load:] WHERE ID = [lampDataID:]", queryParameter, false);
    }
}

/*
 * Reads and writes lamps in an OLE DB database. A lamp is a Geometry/Lamp node linked to one
 * LampData row, to LampMF rows, a spectrum, a lamp type node, groups, files and information rows.
 * SaveLamp creates or updates the node and rebuilds those links in one transaction, calling
 * SaveLampData, UpdateLampData, CheckLampMFInDB and SaveLampMF, and it rolls back on any
 * exception. GetLamp assembles a LampGeometry and stores it in the shared RepositoryStorage object
 * cache under a key built from the node, the language and the ForUldUsageOnly and WithoutGroups
 * flags. DeleteLamp marks a lamp deleted through a status information link, and the list queries
 * drop lamps that carry that status. The usage helpers walk through GetTopNodes to find articles
 * and modules that still hold a lamp.
 */
using Dial.Data.OleDatabases;
using StructureEnums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using Console = System.Console;

namespace Structure.Repositories;

/// <summary>
/// handles db requests of Geometry.LampData, 
/// </summary>
internal class LampRepository : DataRepository
{
    /// <summary>
    /// Node ID that the new-node branch of SaveLamp links as the parent of each lamp it creates.
    /// </summary>
    private const int GeometryEquipmentListNodeId = 3;
    /// <summary>
    /// Sub-type of the Equipment nodes treated as lamp types. SaveLamp asserts LampTypeID against
    /// it, the update path drops child links to nodes of this sub-type, and GetLampTypeList lists
    /// nodes of it.
    /// </summary>
    private const int LampTypeNodeSubTypeId = 22;
    /// <summary>
    /// Type of the language-dependent info that GetLampTypeList returns as the display text of each
    /// lamp type.
    /// </summary>
    private const int LampTypeNameInfoTypeId = 10;

    /// <summary>
    /// Hands the database interface to the DataRepository base. The repository keeps no instance
    /// state of its own; every collaborator is resolved through Locator inside each method.
    /// </summary>
    public LampRepository(DBI dbi) : base(dbi)
    {
    }

    /// <summary>
    /// Returns the content of the lamp node's Comment information, or an empty string when there is
    /// none. With the catalogue and information caches both on, it scans the cached information
    /// list. Otherwise it queries the database directly, passing false for the transaction flag,
    /// and takes the first matching row.
    /// </summary>
    public string GetComment(int nodeID)
    {
        StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
        // RepositoryStorage holds the cache switches that every read method in this class checks
        // before it goes to the database.
        RepositoryStorage repositoryStorage = Locator.Resolve<RepositoryStorage>();
        // Both cache flags are required for the cached path. With either one off, the method falls
        // through to the SQL below, which matches the Comment type by its label and DialDefined
        // rather than by the enum value.
        if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseInformationCache)
        {
            // The false argument is passed as GetInformationList's second parameter, the same
            // position where the other calls in this class pass their transaction flag.
            foreach (Information info in structureRepository.GetInformationList(nodeID, false)
                         .Where(info => info.InformationTypeID == (int)StructureEnums.Information.Comment && !string.IsNullOrEmpty(info.Content)))
            {
                // The loop returns on its first hit, so only the first non-empty Comment counts.
                // The Where clause skips empty Comment entries rather than returning them.
                return info.Content;
            }
            // Reached when the cached list has no non-empty Comment, which gives the same result
            // as the SQL path finding no row.
            return string.Empty;
        }

        // The [NodeID:] placeholder in the query has the same name as this parameter. Every query
        // in the class follows this name-to-placeholder pattern.
        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parms = new();
        parms.Add(new OleDatabaseCommandParameter("NodeID", System.Data.OleDb.OleDbType.Integer, nodeID));

        using DataTable queryResult = this.ExecuteDBQuery(@"SELECT Information.Content AS LampComment
            FROM (InformationLink INNER JOIN Node ON InformationLink.ParentID = Node.ID) INNER JOIN (InformationType INNER JOIN Information ON (InformationType.DialDefined = Information.DialDefined) AND (InformationType.ID = Information.InformationTypeID)) ON InformationLink.ChildID = Information.ID
            WHERE (((InformationType.[Label])=""Comment"") AND ((InformationType.DialDefined)=1) AND ((Node.ID)=[NodeID:]))", parms, false);

        // Stays empty when the node has no Comment information.
        string comment = string.Empty;

        if (queryResult.Rows.Count > 0)
        {
            // Only the first row is read. Its content must not be DBNull, because the direct
            // string cast throws InvalidCastException on a null value.
            comment = (string)queryResult.Rows[0]["LampComment"];
        }
        return comment;
    }

    /// <summary>
    /// Checks if the given LampMF is already saved in the database
    /// </summary>
    /// <param name="lampMF"></param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    public int CheckLampMFInDB(LampMF lampMF, bool transaction)
    {
        // Looks for an existing LampMF row whose three values all match exactly. It returns the
        // first matching ID, or -1. SaveLamp treats -1 as the signal to allocate an ID and insert,
        // so identical maintenance factors end up shared by many lamps.
        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parms = new();

        // The values are compared as doubles for equality, so values that differ only by rounding
        // count as different rows and produce a new insert.
        parms.Add(new OleDatabaseCommandParameter("BurningTime", System.Data.OleDb.OleDbType.Double, lampMF.BurningTime));
        parms.Add(new OleDatabaseCommandParameter("LMF", System.Data.OleDb.OleDbType.Double, lampMF.LumenMaintenanceFactor));
        parms.Add(new OleDatabaseCommandParameter("SurvivalFactor", System.Data.OleDb.OleDbType.Double, lampMF.SurvivalFactor));


        using DataTable queryResult = this.ExecuteDBQuery("SELECT ID FROM LampMF WHERE BurningTime=[BurningTime:] AND LumenMaintenanceFactor=[LMF:] AND SurvivalFactor = [SurvivalFactor:]", parms, transaction);
        // When several rows hold the same three values, the first row the provider returns decides
        // the ID.
        if (queryResult.Rows.Count > 0)
        {
            return Convert.ToInt32(queryResult.Rows[0]["ID"]);
        }
        else
        {
            // -1 is the not-found value that SaveLamp tests before it calls SaveLampMF.
            return -1;
        }
    }



    /// <summary>
    /// Saves a single LampMF
    /// </summary>
    /// <param name="lampMF"></param>
    /// <returns></returns>
    public bool SaveLampMF(LampMF lampMF)
    {
        // Inserts one LampMF row under the ID already set on lampMF, so the caller must assign
        // that ID first; SaveLamp takes it from GetNextFreeId. The call passes true for the
        // transaction flag, so it joins the transaction that SaveLamp opened.
        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parms = new();

        // No uniqueness check is made here; the ID comes in as given.
        parms.Add(new OleDatabaseCommandParameter("ID", System.Data.OleDb.OleDbType.Integer, lampMF.ID));
        parms.Add(new OleDatabaseCommandParameter("BurningTime", System.Data.OleDb.OleDbType.Double, lampMF.BurningTime));
        parms.Add(new OleDatabaseCommandParameter("LumenMF", System.Data.OleDb.OleDbType.Double, lampMF.LumenMaintenanceFactor));
        parms.Add(new OleDatabaseCommandParameter("SurvivalFactor", System.Data.OleDb.OleDbType.Double, lampMF.SurvivalFactor));

        // Success means exactly one affected row. Any other count, including zero, returns false
        // without throwing, and SaveLamp then skips creating the link.
        if (this.ExecuteDBNonQuery("INSERT INTO LampMF (ID, BurningTime, LumenMaintenanceFactor, SurvivalFactor) VALUES ([ID:], [BurningTime:], [LumenMF:], [SurvivalFactor:])", parms, true) == 1)
        {
            return true;
        }
        else
        {
            return false;
        }
    }


    /// <summary>
    /// Saves a single entry to the LampData table
    /// </summary>
    /// <param name="lampData"></param>
    /// <returns></returns>
    public bool SaveLampData(LampDataObj lampData)
    {
        // String fields go from null to empty before binding, so the inserted row holds empty
        // strings for them. the_socket carries ControlGearType and the_socketType carries
        // SocketType; their parameters below bind them to the ControlGearType and Socket columns.
        string the_socket = lampData.ControlGearType ?? string.Empty;
        string the_socketType = lampData.SocketType ?? string.Empty;
        string manufacturer = lampData.Manufacturer ?? string.Empty;
        string ILCOS = lampData.ILCOS ?? string.Empty;
        string zvei = lampData.Zvei ?? string.Empty;
        // The integer and double fields are bound unchanged. Their defaults of 0 come from the
        // object, not from this method.
        int integratedBallast = lampData.IntegratedBallast;
        int requiredBallast = lampData.RequiredBallast;
        int shape = lampData.Shape;
        string energyLabel = lampData.EnergyLabel ?? string.Empty;
        string colorTemp = lampData.ColorTemperature ?? string.Empty;
        int currentType = lampData.CurrentType;
        string utilityFrequency = lampData.UtilityFrequency ?? string.Empty;
        int maintenanceType = lampData.MaintenanceType;

        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parms = new();

        // The ID must already be allocated: SaveLamp and UpdateLampData both take it from
        // GetNextFreeId just before calling here.
        parms.Add(new OleDatabaseCommandParameter("ID", System.Data.OleDb.OleDbType.Integer, lampData.ID));
        // The object's Power is stored in the Load column. CreateLampDataObj maps Load back to
        // Power, so the value round-trips.
        parms.Add(new OleDatabaseCommandParameter("Load", System.Data.OleDb.OleDbType.Double, lampData.Power));
        parms.Add(new OleDatabaseCommandParameter("Flux", System.Data.OleDb.OleDbType.Double, lampData.Flux));
        parms.Add(new OleDatabaseCommandParameter("ColorIndex", System.Data.OleDb.OleDbType.Integer, lampData.ColorIndex));
        parms.Add(new OleDatabaseCommandParameter("CorrectionFactor", System.Data.OleDb.OleDbType.Double, lampData.CorrectionFactor));
        // Lamps with absolute photometry are stored with a LifeTime of 50.0 whatever
        // lampData.LifeTime holds. For example, a lamp with LifeTime 16000 and
        // IsAbsolutePhotometry true is written as 50.0.
        parms.Add(new OleDatabaseCommandParameter("LifeTime", System.Data.OleDb.OleDbType.Double, lampData.IsAbsolutePhotometry ? 50.0 : lampData.LifeTime));
        parms.Add(new OleDatabaseCommandParameter("CIELampTypeID", System.Data.OleDb.OleDbType.Integer, lampData.CIELampType));
        parms.Add(new OleDatabaseCommandParameter("EmergencyBallastLumenFactor", System.Data.OleDb.OleDbType.Double, lampData.EmergencyBallastLumenFactor));
        parms.Add(new OleDatabaseCommandParameter("Manufacturer", System.Data.OleDb.OleDbType.VarWChar, manufacturer));
        parms.Add(new OleDatabaseCommandParameter("ILCOS", System.Data.OleDb.OleDbType.VarWChar, ILCOS));
        parms.Add(new OleDatabaseCommandParameter("Voltage", System.Data.OleDb.OleDbType.Double, lampData.Voltage));
        parms.Add(new OleDatabaseCommandParameter("Socket", System.Data.OleDb.OleDbType.VarWChar, the_socketType));
        parms.Add(new OleDatabaseCommandParameter("ControlGearType", System.Data.OleDb.OleDbType.VarWChar, the_socket));
        // LastModified comes from the current UTC time, passed as a string in the current
        // culture's format rather than as a DateTime.
        parms.Add(new OleDatabaseCommandParameter("LastModified", System.Data.OleDb.OleDbType.DBTimeStamp, DateTime.UtcNow.ToString(CultureInfo.CurrentCulture)));
        // The flag is stored as the integer 1 or 0, while IsHidden below is bound as a Boolean.
        parms.Add(new OleDatabaseCommandParameter("IsAbsolutePhotometry", System.Data.OleDb.OleDbType.Integer, lampData.IsAbsolutePhotometry ? 1 : 0));
        parms.Add(new OleDatabaseCommandParameter("Efficacy", System.Data.OleDb.OleDbType.Double, lampData.Efficacy));
        parms.Add(new OleDatabaseCommandParameter("IntegratedBallast", System.Data.OleDb.OleDbType.Integer, integratedBallast));
        parms.Add(new OleDatabaseCommandParameter("ZVEI", System.Data.OleDb.OleDbType.VarWChar, zvei));
        parms.Add(new OleDatabaseCommandParameter("UtilityFrequency", System.Data.OleDb.OleDbType.VarWChar, utilityFrequency));
        parms.Add(new OleDatabaseCommandParameter("RequiredBallast", System.Data.OleDb.OleDbType.Integer, requiredBallast));
        parms.Add(new OleDatabaseCommandParameter("BeamAngle", System.Data.OleDb.OleDbType.Double, lampData.BeamAngle));
        parms.Add(new OleDatabaseCommandParameter("ColorTemp", System.Data.OleDb.OleDbType.VarWChar, colorTemp));
        parms.Add(new OleDatabaseCommandParameter("IsHidden", System.Data.OleDb.OleDbType.Boolean, lampData.IsHidden));
        parms.Add(new OleDatabaseCommandParameter("Shape", System.Data.OleDb.OleDbType.Integer, shape));
        parms.Add(new OleDatabaseCommandParameter("Length", System.Data.OleDb.OleDbType.Double, lampData.Length));
        parms.Add(new OleDatabaseCommandParameter("Width", System.Data.OleDb.OleDbType.Double, lampData.Width));
        parms.Add(new OleDatabaseCommandParameter("Height", System.Data.OleDb.OleDbType.Double, lampData.Height));
        parms.Add(new OleDatabaseCommandParameter("EnergyLabel", System.Data.OleDb.OleDbType.VarWChar, energyLabel));
        parms.Add(new OleDatabaseCommandParameter("CurrentType", System.Data.OleDb.OleDbType.Integer, currentType));
        parms.Add(new OleDatabaseCommandParameter("MaintenanceType", System.Data.OleDb.OleDbType.Integer, maintenanceType));
        parms.Add(new OleDatabaseCommandParameter("IsReusableLed", System.Data.OleDb.OleDbType.Integer, lampData.IsAbsolutePhotometry ? 1 : 0));

        // The parameters are added in the same order as the column list and the VALUES
        // placeholders. The method returns true only when exactly one row was inserted.
        return this.ExecuteDBNonQuery("INSERT INTO LampData (ID, Load, Flux, ColorIndex, CorrectionFactor, LifeTime, CIELampTypeID, EmergencyBallastLumenFactor, Manufacturer, ILCOS, Voltage, Socket, ControlGearType, LastModified, IsAbsolutePhotometry, Efficacy, IntegratedBallast, ZVEI, UtilityFrequency, RequiredBallast, BeamAngle, ColorTemp, IsHidden, Shape, Length, Width, Height, EnergyLabel, CurrentType, MaintenanceType, IsReusableLed) VALUES ([ID:], [Load:], [Flux:], [ColorIndex:], [CorrectionFactor:], [LifeTime:], [CIELampTypeID:], [EmergencyBallastLumenFactor:], [Manufacturer:], [ILCOS:], [Voltage:], [Socket:], [ControlGearType:], [LastModified:], [IsAbsolutePhotometry:], [Efficacy:], [IntegratedBallast:], [ZVEI:], [UtilityFrequency:], [RequiredBallast:], [BeamAngle:], [ColorTemp:], [IsHidden:], [Shape:], [Length:], [Width:], [Height:], [EnergyLabel:], [CurrentType:], [MaintenanceType:], [IsReusableLed:])", parms, true) == 1;
    }

    /// <summary>
    /// Updates the a LampDataNode
    /// </summary>
    /// <param name="lampData"></param>
    /// <returns></returns>
    public bool UpdateLampData(LampDataObj lampData)
    {
        // Writes lampData back to the database. It returns false for null input or when the write
        // does not affect exactly one row. The number of parent links to the LampData row decides
        // the path, and the split path changes lampData.ID.
        StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

        // A null lampData returns false before any query runs. SaveLamp reports that as a LampData
        // failure.
        if (lampData is null)
        {
            return false;
        }

        // A count of 0 or 1 takes the in-place UPDATE path below.
        int linkCount = GetLampDataLinkCount(lampData.ID, true);


        // Debug.WriteLine writes only when the DEBUG symbol is defined, so release builds log
        // nothing here.
        System.Diagnostics.Debug.WriteLine($"LampDataNode {lampData.ID} Link Count: {linkCount}");
        
        // SaveLamp compares lampData.ID before and after this call to detect the split. It then
        // moves the lamp's link from the old row to the new one.
        if (linkCount > 1)
        {
            // Must not update entry because it is used by multiple lamps, because the "real lamp" is already deleted, so it is no longer named.
            lampData.ID = structureRepository.GetNextFreeId("LampData", true);
            // The new row receives all current values, and the shared row keeps the old values for
            // the other lamps that link to it.
            if (!this.SaveLampData(lampData))
            {
                // After a failed insert the ID becomes -1. SaveLamp checks for -1 so that it does
                // not call SaveLampData again with an unusable ID.
                lampData.ID = -1;
                return false;
            }
            // On success the caller's object now carries the new ID, but no link to it exists yet;
            // SaveLamp creates that link.
            return true;
        }
        else
        {
            // In this branch only ZVEI and EnergyLabel turn null into an empty string.
            // Manufacturer, ILCOS, Socket, ControlGearType, UtilityFrequency and ColorTemp are
            // bound as they are, unlike in SaveLampData.
            string zvei = string.Empty;
            var integratedBallast = lampData.IntegratedBallast;
            int requiredBallast = lampData.RequiredBallast;
            int shape = lampData.Shape;
            if (lampData.Zvei is not null)
            {
                zvei = lampData.Zvei;
            }
            string energyLabel = lampData.EnergyLabel ?? string.Empty;
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parms = new();

            parms.Add(new OleDatabaseCommandParameter("Load", System.Data.OleDb.OleDbType.Double, lampData.Power));
            parms.Add(new OleDatabaseCommandParameter("Flux", System.Data.OleDb.OleDbType.Double, lampData.Flux));
            parms.Add(new OleDatabaseCommandParameter("ColorIndex", System.Data.OleDb.OleDbType.Integer, lampData.ColorIndex));
            parms.Add(new OleDatabaseCommandParameter("CorrectionFactor", System.Data.OleDb.OleDbType.Double, lampData.CorrectionFactor));
            // This is the same 50.0 LifeTime substitution as in SaveLampData, so an update cannot
            // store any other LifeTime for an absolute-photometry lamp.
            parms.Add(new OleDatabaseCommandParameter("LifeTime", System.Data.OleDb.OleDbType.Double, lampData.IsAbsolutePhotometry ? 50.0 : lampData.LifeTime));
            parms.Add(new OleDatabaseCommandParameter("CIELampTypeID", System.Data.OleDb.OleDbType.Integer, lampData.CIELampType));
            parms.Add(new OleDatabaseCommandParameter("EmergencyBallastLumenFactor", System.Data.OleDb.OleDbType.Double, lampData.EmergencyBallastLumenFactor));
            parms.Add(new OleDatabaseCommandParameter("Manufacturer", System.Data.OleDb.OleDbType.VarWChar, lampData.Manufacturer));
            parms.Add(new OleDatabaseCommandParameter("ILCOS", System.Data.OleDb.OleDbType.VarWChar, lampData.ILCOS));
            parms.Add(new OleDatabaseCommandParameter("Voltage", System.Data.OleDb.OleDbType.Double, lampData.Voltage));
            parms.Add(new OleDatabaseCommandParameter("Socket", System.Data.OleDb.OleDbType.VarWChar, lampData.SocketType));
            parms.Add(new OleDatabaseCommandParameter("ControlGearType", System.Data.OleDb.OleDbType.VarWChar, lampData.ControlGearType));
            // LastModified is bound here as a Date with a DateTime value, not as a formatted
            // string.
            parms.Add(new OleDatabaseCommandParameter("LastModified", System.Data.OleDb.OleDbType.Date, DateTime.UtcNow));
            parms.Add(new OleDatabaseCommandParameter("IsAbsolutePhotometry", System.Data.OleDb.OleDbType.Integer, lampData.IsAbsolutePhotometry ? 1 : 0));
            parms.Add(new OleDatabaseCommandParameter("Efficacy", System.Data.OleDb.OleDbType.Double, lampData.Efficacy));
            parms.Add(new OleDatabaseCommandParameter("IntegratedBallast", System.Data.OleDb.OleDbType.Integer, integratedBallast));
            parms.Add(new OleDatabaseCommandParameter("ZVEI", System.Data.OleDb.OleDbType.VarWChar, zvei));
            parms.Add(new OleDatabaseCommandParameter("UtilityFrequency", System.Data.OleDb.OleDbType.VarWChar, lampData.UtilityFrequency));
            parms.Add(new OleDatabaseCommandParameter("RequiredBallast", System.Data.OleDb.OleDbType.Integer, requiredBallast));
            parms.Add(new OleDatabaseCommandParameter("BeamAngle", System.Data.OleDb.OleDbType.Double, lampData.BeamAngle));
            parms.Add(new OleDatabaseCommandParameter("ColorTemp", System.Data.OleDb.OleDbType.VarWChar, lampData.ColorTemperature));
            parms.Add(new OleDatabaseCommandParameter("IsHidden", System.Data.OleDb.OleDbType.Boolean, lampData.IsHidden));
            parms.Add(new OleDatabaseCommandParameter("Shape", System.Data.OleDb.OleDbType.Integer, shape));
            parms.Add(new OleDatabaseCommandParameter("Length", System.Data.OleDb.OleDbType.Double, lampData.Length));
            parms.Add(new OleDatabaseCommandParameter("Width", System.Data.OleDb.OleDbType.Double, lampData.Width));
            parms.Add(new OleDatabaseCommandParameter("Height", System.Data.OleDb.OleDbType.Double, lampData.Height));
            parms.Add(new OleDatabaseCommandParameter("EnergyLabel", System.Data.OleDb.OleDbType.VarWChar, energyLabel));
            parms.Add(new OleDatabaseCommandParameter("CurrentType", System.Data.OleDb.OleDbType.Integer, lampData.CurrentType));
            parms.Add(new OleDatabaseCommandParameter("MaintenanceType", System.Data.OleDb.OleDbType.Integer, lampData.MaintenanceType));
            // ID is added last, which matches the position of its placeholder in the WHERE clause
            // after all the SET placeholders.
            parms.Add(new OleDatabaseCommandParameter("ID", System.Data.OleDb.OleDbType.Integer, lampData.ID));

            // Returns true only when exactly one row is updated. An ID that is missing from
            // LampData gives false, and SaveLamp treats that as a failure and rolls back.
            return this.ExecuteDBNonQuery("UPDATE LampData SET Load=[Load:], Flux=[Flux:], ColorIndex=[ColorIndex:], CorrectionFactor=[CorrectionFactor:], LifeTime=[LifeTime:], CIELampTypeID=[CIELampTypeID:], EmergencyBallastLumenFactor=[EmergencyBallastLumenFactor:], Manufacturer=[Manufacturer:], ILCOS=[ILCOS:], Voltage=[Voltage:], Socket=[Socket:], ControlGearType=[ControlGearType:], LastModified=[LastModified:], IsAbsolutePhotometry=[IsAbsolutePhotometry:], Efficacy=[Efficacy:], IntegratedBallast=[IntegratedBallast:], ZVEI=[ZVEI:], UtilityFrequency=[UtilityFrequency:],RequiredBallast=[RequiredBallast:], BeamAngle=[BeamAngle:], ColorTemp=[ColorTemp:], IsHidden=[IsHidden:], Shape=[Shape:], Length=[Length:], Width=[Width:], Height=[Height:], EnergyLabel=[EnergyLabel:], CurrentType=[CurrentType:], MaintenanceType=[MaintenanceType:]  WHERE ID=[ID:]", parms, true) == 1;
        }
    }

    /// <summary>
    /// Returns one row per lamp node that has a LampData link whose IsAbsolutePhotometry is null or
    /// not 1, with the lamp's name and, if present, its number. The name join is an inner join, so
    /// lamps without a matching name entry drop out. The number join is a left join, so LampNumber
    /// is DBNull when no number exists. No status filter and no ORDER BY are applied.
    /// </summary>
    public DataTable GetLampTableWithoutStatusOrderBy(bool transaction)
    {
        // The stopwatch times only the query, for the console message below; it does not affect
        // the result.
        Stopwatch stopwatch = Stopwatch.StartNew();

        const string sSql = @"
                SELECT lampNode.ID AS LampNodeID,
                    name.Content as LampName, num.Content as LampNumber

                FROM (((
                    SELECT Node.ID
                    FROM ((Node

                    INNER JOIN Link on link.ParentID = node.ID)
                    INNER JOIN TableName as tbl on link.ChildTableNameID = tbl.ID)
                    INNER JOIN LampData as ld on ld.ID = link.ChildID
                    WHERE node.NodeTypeID = 1
                      AND node.NodeSubTypeID = 2
                      AND tbl.ID = 12
                      AND (ld.IsAbsolutePhotometry is null or ld.IsAbsolutePhotometry <> 1)
                ) as lampNode

                INNER JOIN (
                    SELECT link.ParentID AS ID, ldi.Content
                    FROM ((
                        SELECT *
                        FROM LanguageDependentInfo as info
                        WHERE info.DialDefined = 1
                        AND info.LanguageDependentInfoTypeID = 0
                        AND info.LanguageID = 0
                    ) as ldi
                    INNER JOIN LanguageDependentInfoLink as link ON
                        link.ChildID = ldi.ID)) as name ON
                    name.ID = lampNode.ID)

                LEFT JOIN (
                    SELECT link.ParentID AS ID, ldi.Content
                    FROM ((
                        SELECT *
                        FROM LanguageDependentInfo as info
                        WHERE info.DialDefined = 1
                        AND info.LanguageDependentInfoTypeID = 1
                        AND info.LanguageID = 0
                    ) as ldi
                    INNER JOIN LanguageDependentInfoLink as link ON
                        link.ChildID = ldi.ID)) as num on
                    num.ID = lampNode.ID);";

        // No parameters are needed, because every filter value is a literal in the SQL text. The
        // caller owns the returned table, since it is not disposed here.
        var queryResult = this.ExecuteDBQuery(sSql, null, transaction);

        stopwatch.Stop();

        // Writes the elapsed milliseconds to the console on every call.
        Console.WriteLine($"LampRepository::GetLampTableWithoutStatusOrderBy{stopwatch.ElapsedMilliseconds.ToString()}ms");

        return queryResult;
    }

    /// <summary>
    /// Removes all links to a node and deletes lampData if node is not linked anymore
    /// </summary>
    /// <param name="lampID"></param>
    /// <param name="transaction"></param>
    /// <summary>
    /// Counts how many parents link to this LampData row.
    /// </summary>
    private int GetLampDataLinkCount(int lampDataID, bool transaction)
    {
        // Counts the Link rows whose child is this LampData ID. UpdateLampData treats a count
        // above 1 as a shared row it must not change. DestroyLamp deletes the row only when the
        // count is at most 1.
        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parms = new();

        parms.Add(new OleDatabaseCommandParameter("ChildTableNameID", System.Data.OleDb.OleDbType.Integer, (int)TableNames.LampData));
        parms.Add(new OleDatabaseCommandParameter("ChildID", System.Data.OleDb.OleDbType.Integer, lampDataID));

        // Stays 0 if the query returns no row.
        int linkCount = 0;
        using (DataTable queryResult = this.ExecuteDBQuery("SELECT Count(ParentID) AS ParentCount FROM Link WHERE ChildTableNameID=[ChildTableNameID:] AND ChildID=[ChildID:]", parms, transaction))
        {
            // An aggregate Count query returns one row even when nothing matches, so a LampData
            // row with no links gives 0.
            if (queryResult.Rows.Count > 0)
            {
                // Convert.ToInt32 accepts whatever numeric type the provider returns for Count.
                linkCount = Convert.ToInt32(queryResult.Rows[0][0]);
            }
        }
        return linkCount;
    }

    /// <summary>
    /// Unlike DeleteLamp, which only adds a deleted status, this removes the lamp's links through
    /// DeleteNodeLinks and can delete its LampData row as well. The lamp and LampData IDs are
    /// written into the SQL text as integers.
    /// </summary>
    public void DestroyLamp(int lampID, bool transaction)
    {
        StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
        // The LampData ID is found only through this node's Link row, so it must be read before
        // the node's links are deleted below. Only the first LampData row is deleted, and only
        // when no other lamp links to it.
        using (DataTable queryResult = this.ExecuteDBQuery($"SELECT ChildID FROM Link WHERE ParentID = {lampID} AND ChildTableNameID = {(int)TableNames.LampData};", null, transaction))
        {
            // A lamp without a LampData link skips the delete but still has its links removed
            // below.
            if (queryResult.Rows.Count > 0)
            {
                // Only the first LampData link is considered, even if the lamp has several.
                int lampDataID = Convert.ToInt32(queryResult.Rows[0]["ChildID"]);
                // The count still includes this lamp's own link at this point, so a count of 1 or
                // less means this lamp is the only user. Example: if two lamps share LampData 7,
                // the count is 2, so row 7 stays and only this lamp's links go.
                if (GetLampDataLinkCount(lampDataID, transaction) <= 1)
                {
                    // The affected-row count is discarded, so a LampData row that is already gone
                    // does not stop the link removal.
                    _ = this.ExecuteDBNonQuery($"DELETE FROM LampData WHERE ID = {lampDataID}", null, transaction);
                }
            }
            // Runs whether or not a LampData link was found, inside the using block, after the
            // LampData ID has been read.
            structureRepository.DeleteNodeLinks(lampID, transaction);
        }
    }

    /// <summary>
    /// Saves the given lamp node to database
    /// </summary>
    /// <param name="lamp"></param>
    /// <param name="newNode"></param>
    /// <returns>the lampID, or -1 if unsuccessfull</returns>
    public int SaveLamp(LampGeometry lamp, bool newNode)
    {
        // Every collaborator is resolved up front. Both branches open a transaction here, and each
        // nested call receives true for its transaction flag so that it joins that transaction.
        StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
        FileRepository fileRepository = Locator.Resolve<FileRepository>();
        SpectrumRepository spectrumRepository = Locator.Resolve<SpectrumRepository>();
        GroupRepository groupRepository = Locator.Resolve<GroupRepository>();
        RepositoryStorage repositoryStorage = Locator.Resolve<RepositoryStorage>();

        // oldID lets the new-node branch put the caller's lamp.ID back after a rollback. lamp.ID
        // is overwritten with the new node ID before the later steps that can fail.
        int oldID = -1;
        // Stays -1 unless a branch reaches its commit.
        int returnValue = -1;

        // A null lamp returns -1 without touching the database. An update with a negative ID
        // throws instead.
        if (lamp is null)
        {
            return -1;
        }

        // UpdateGUID is filled once if it is missing. It is set before the transaction and is not
        // reset on failure, so a failed save still leaves the generated value on the lamp.
        if (string.IsNullOrEmpty(lamp.UpdateGUID))
        {
            lamp.UpdateGUID = Guid.NewGuid().ToString();
        }

        if (newNode)
        {
            this.BeginTransaction();
            try
            {
                // A save as a new node gives the first DialDefined Guid information a new value.
                // Any later Guid entries keep their content, because the loop breaks after the
                // first one.
                foreach (var info in lamp.Infos)
                {
                    if (info.DialDefined == 1 && info.InformationTypeID == (int)StructureEnums.Information.Guid)
                    {
                        info.Content = Guid.NewGuid().ToString();
                        break;
                    }
                }
                oldID = lamp.ID;
                // The node is created with an empty label inside the open transaction. A result of
                // -1 means creation failed and is turned into an exception, so the catch block
                // rolls back.
                int newLampID = structureRepository.CreateNewNode((int)NodeTypes.Geometry, (int)NodeSubTypes.Lamp, string.Empty, true);
                if (newLampID == -1)
                {
                    // A bare Exception reaches OnOperationFailed with MessageCode 0 and an
                    // empty-ish default message, not the code 2 used for reference errors.
                    throw new Exception();
                }
                // From here on, every link is made to the new ID. This is why oldID was saved
                // first.
                lamp.ID = newLampID;

                // Link Geometry Equipment List as Parent 
                structureRepository.CreateLinkIfNotExists(GeometryEquipmentListNodeId, (TableNames)NodeListTypes.Node, lamp.ID, (TableNames)NodeListTypes.Node);

                // A LampTypeID of -1 means no lamp type. Any other ID must name an existing
                // Equipment node of the lamp-type sub-type, or the save is rolled back with code
                // 2.
                if (lamp.LampTypeID != -1)
                {
                    if (structureRepository.AssertNodeInDB(lamp.LampTypeID, (int)NodeTypes.Equipment, LampTypeNodeSubTypeId, false, true) != DBA.NodeResult.Success)
                    {
                        throw new ReferenceNotFoundException("LampTypeNode check failed!");
                    }
                    structureRepository.CreateLinkIfNotExists(lamp.ID, (TableNames)NodeListTypes.Node, lamp.LampTypeID, (TableNames)NodeListTypes.Node);
                }

                // A spectrum missing from the database is saved on the spot only if it has an ID
                // other than -1, a label, the SPD type and content. Otherwise the save fails with
                // "Spectrum not found.".
                if (lamp.SpectrumRef is not null)
                {
                    // GetSpectrum signals a missing spectrum by returning an object whose ID is
                    // -1.
                    if (spectrumRepository.GetSpectrum(lamp.SpectrumRef.ID,true).ID== -1)
                    {
                        if (lamp.SpectrumRef.ID != -1 && !string.IsNullOrEmpty(lamp.SpectrumRef.Label) && lamp.SpectrumRef.Type == (int)SpectrumTypes.SPD && !string.IsNullOrEmpty(lamp.SpectrumRef.Content))
                        {
                            bool result = spectrumRepository.SaveSpectrum(lamp.SpectrumRef, true);
                            if (!result)
                            {
                                throw new ReferenceNotFoundException("Spectrum could not be saved.");
                            }
                            Debug.WriteLine(" !!!Spectrum saved during lamp creation!!!");
                            // MessageCode 1 marks an informational event that is raised through
                            // OnOperationDebug. It does not fail the save.
                            DBAEventArgs e = new DBAEventArgs
                            {
                                MessageCode = 1,
                                Message = "Spectrum saved during lamp creation!",
                                MethodeName = "SaveLamp",
                                ThrownException = null
                            };
                            this.OnOperationDebug(e);
                        }
                        else
                        {
                            throw new ReferenceNotFoundException("Spectrum not found.");
                        }
                    }
                    // The link is made both for a spectrum that already existed and for one saved
                    // just above.
                    structureRepository.CreateLinkIfNotExists(lamp.ID, (TableNames)NodeListTypes.Node, lamp.SpectrumRef.ID, (TableNames)NodeListTypes.Spectrum);
                }

                // Groups are only linked here, never written. A group that is not flagged LinkOnly
                // aborts and rolls back the whole save.
                foreach (Group grp in lamp.Groups)
                {
                    if (grp.LinkOnly)
                    {
                        // newLampID equals lamp.ID at this point, so the group links the same node
                        // as every other link in this branch.
                        structureRepository.CreateLinkIfNotExists(newLampID, (TableNames)NodeListTypes.Node, grp.ID, (TableNames)NodeListTypes.Node);
                    }
                    else
                    {
                        throw new Exception("Groups should not be saved while lamp is saved. Groups should be linked");
                    }

                }
                // LampMF-Table
                if (lamp.LampMFs is not null && lamp.LampMFs.Count > 0)
                {
                    // A null or empty LampMFs list skips the maintenance factors entirely, leaving
                    // the new lamp without LampMF links.
                    foreach (LampMF lampMF in lamp.LampMFs)
                    {
                        // Identical LampMF values are shared. If a row with the same three numbers
                        // exists, it is linked instead of inserting a duplicate, and lampMF.ID is
                        // overwritten with that row's ID.
                        lampMF.ID = this.CheckLampMFInDB(lampMF, true);
                        if (lampMF.ID == -1)
                        {
                            lampMF.ID = structureRepository.GetNextFreeId("LampMF", true);
                            // If the insert reports failure, no link is made and the loop moves on
                            // without throwing.
                            if (this.SaveLampMF(lampMF))
                            {
                                structureRepository.CreateLinkIfNotExists(lamp.ID, (TableNames)NodeListTypes.Node, lampMF.ID, (TableNames)NodeListTypes.LampMF);
                            }
                        }
                        else
                        {
                            structureRepository.CreateLinkIfNotExists(lamp.ID, (TableNames)NodeListTypes.Node, lampMF.ID, (TableNames)NodeListTypes.LampMF);
                        }
                    }
                }

                // Each non-null file gets ID -1 before the list is saved, so IDs carried over from
                // another lamp are not passed to SaveFileList. Null entries are left in the list
                // as they are.
                lamp.Files.ForEach((File file) => { if (file is not null) { file.ID = -1; } });
                fileRepository.SaveFileList(lamp.ID, lamp.Files, true);

                //Information
                foreach (Information info in lamp.Infos)
                {
                    // Information rows are shared by content. CheckInformationInDB returns the ID
                    // of an existing row or -1, and only -1 leads to a new row. In the shared case
                    // info.ID keeps its old value and the link uses tempID.
                    int tempID = structureRepository.CheckInformationInDB(info, true);
                    if (tempID == -1)
                    {
                        // The ID is allocated inside the transaction, so a rollback also discards
                        // the row saved under it.
                        int newInfoID = structureRepository.GetNextFreeId("Information", true);
                        info.ID = newInfoID;
                        _ = structureRepository.SaveInformation(info);
                        structureRepository.CreateLinkIfNotExists(lamp.ID, (TableNames)NodeListTypes.Node, info.ID, (TableNames)NodeListTypes.Information);
                    }
                    else
                    {
                        structureRepository.CreateLinkIfNotExists(lamp.ID, (TableNames)NodeListTypes.Node, tempID, (TableNames)NodeListTypes.Information);
                    }
                }

                //LanguageDependInformation
                foreach (LanguageDependentInformation langInfo in lamp.LangDepInfos)
                {
                    // Same share-or-insert rule as for Information. The link also carries
                    // langInfo.TypeName.
                    int tempID = structureRepository.CheckLanguageDependentInformationInDB(langInfo, true);
                    if (tempID == -1)
                    {
                        int newInfoID = structureRepository.GetNextFreeId("LanguageDependentInfo", true);
                        langInfo.ID = newInfoID;
                        structureRepository.SaveLanguageDependentInformation(langInfo);
                        structureRepository.CreateLinkIfNotExists(lamp.ID, (TableNames)NodeListTypes.Node, langInfo.ID, (TableNames)NodeListTypes.LanguageDependentInformation, langInfo.TypeName);
                    }
                    else
                    {
                        structureRepository.CreateLinkIfNotExists(lamp.ID, (TableNames)NodeListTypes.Node, tempID, (TableNames)NodeListTypes.LanguageDependentInformation, langInfo.TypeName);
                    }
                }

                // LampData always gets a fresh ID in this branch, so a new node never shares a
                // LampData row with the lamp it was built from.
                lamp.LampData.ID = structureRepository.GetNextFreeId("LampData", true);
                _ = this.SaveLampData(lamp.LampData);
                // The LampData link is the last link created, just before the commit.
                structureRepository.CreateLinkIfNotExists(lamp.ID, (TableNames)NodeListTypes.Node, lamp.LampData.ID, TableNames.LampData);
                // The commit happens only after every link exists. returnValue becomes the new
                // node ID only on this path.
                this.EndTransaction();
                returnValue = lamp.ID;
            }
            catch (Exception e)
            {
                // Any exception from the steps above ends up here. The failure is reported, the
                // transaction is rolled back and lamp.ID is restored. IDs already written into the
                // LampMF, information, file and LampData objects are not restored.
                DBAEventArgs args = new DBAEventArgs
                {
                    MessageCode = 0
                };
                if (e is ReferenceNotFoundException)
                {
                    // ReferenceNotFoundException is reported with code 2; any other exception
                    // keeps code 0.
                    args.MessageCode = 2;
                }
                args.Message = e.Message;
                args.ThrownException = e;
                args.MethodeName = "SaveLamp";
                // The failure is raised through RepositoryStorage before the rollback, and the
                // method then returns -1 instead of rethrowing.
                repositoryStorage.OnOperationFailed(args);
                this.RollBackTransaction();
                // The caller's object gets back the ID it had before the save, so a retry starts
                // from the same state.
                lamp.ID = oldID;
                returnValue = -1;
            }

        }
        //Update not new node
        else
        {
            // On the update path a negative ID throws before any transaction opens. This exception
            // reaches the caller directly instead of being reported through OnOperationFailed.
            if (lamp.ID < 0)
            {
                throw new Exception("Update failed: Invalid node id " + lamp.ID.ToString());
            }
            this.BeginTransaction();
            try
            {
                // The result of AssertNodeInDB picks the repair. A node marked deleted is
                // undeleted, a missing node is recreated under the same ID, and any other result
                // other than success aborts with code 2.
                DBA.NodeResult nodeCheckResult = structureRepository.AssertNodeInDB(lamp.ID, (int)NodeTypes.Geometry, (int)NodeSubTypes.Lamp, true, true);
                if (nodeCheckResult == DBA.NodeResult.NodeMarkedDeleted)
                {
                    // Uses the overload that joins the current transaction, so a later failure
                    // also rolls back the undelete.
                    if (!this.UndeleteLamp(lamp.ID, true))
                    {
                        throw new Exception("LampNode is marked deleted, undelete failed!");
                    }
                }
                else if (nodeCheckResult == DBA.NodeResult.NodeNotFound)
                {
                    // The recreated node gets only its ID and type columns. The steps below
                    // rebuild all of its links.
                    string sql = "INSERT INTO Node (ID, NodeTypeID, NodeSubTypeID) VALUES ([LampID:], [NodeTypeID:], [NodeSubTypeID:])";
                    OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parms = new();
                    parms.Add(new OleDatabaseCommandParameter("LampID", System.Data.OleDb.OleDbType.Integer, lamp.ID));
                    parms.Add(new OleDatabaseCommandParameter("NodeTypeID", System.Data.OleDb.OleDbType.Integer, (int)NodeTypes.Geometry));
                    parms.Add(new OleDatabaseCommandParameter("NodeSubTypeID", System.Data.OleDb.OleDbType.Integer, (int)NodeSubTypes.Lamp));
                    // Anything other than one inserted row throws a bare Exception, which is
                    // reported with code 0.
                    if (this.ExecuteDBNonQuery(sql, parms, true) != 1)
                    {
                        throw new Exception();
                    }
                    var args = new DBAEventArgs
                    {
                        MessageCode = 1,
                        Message = "LampNode recreated",
                        MethodeName = "SaveLamp",
                        ThrownException = null
                    };
                    // Recreating the node is reported as debug information (code 1), and the save
                    // continues.
                    this.OnOperationDebug(args);
                }
                else if (nodeCheckResult != DBA.NodeResult.Success)
                {
                    throw new ReferenceNotFoundException("Lamp node check failed!");
                }

                //Spectrum 
                structureRepository.DeleteLinkByChildType(lamp.ID, (int)NodeListTypes.Spectrum, true);
                // The update path replaces links instead of comparing them. All spectrum links are
                // removed first, and the current SpectrumRef, if any, is linked again. A null
                // SpectrumRef therefore leaves the lamp with no spectrum.
                if (lamp.SpectrumRef is not null)
                {
                    // check if Spectrum is in the db. 
                    if (spectrumRepository.GetSpectrum(lamp.SpectrumRef.ID, true).ID == -1)
                    {
                        // try to save the spectrum
                        if (lamp.SpectrumRef.ID != -1 && !string.IsNullOrEmpty(lamp.SpectrumRef.Label) && lamp.SpectrumRef.Type == (int)SpectrumTypes.SPD && !string.IsNullOrEmpty(lamp.SpectrumRef.Content))
                        {
                            // Same on-the-fly save rules as in the new-node branch, including the
                            // same debug message text.
                            bool result = spectrumRepository.SaveSpectrum(lamp.SpectrumRef, true);
                            if (!result)
                            {
                                throw new ReferenceNotFoundException("Spectrum could not be saved.");
                            }
                            Debug.WriteLine(" !!!Spectrum saved during lamp creation!!!");
                            DBAEventArgs e = new DBAEventArgs
                            {
                                MessageCode = 1,
                                Message = "Spectrum saved during lamp creation!",
                                MethodeName = "SaveLamp",
                                ThrownException = null
                            };
                            this.OnOperationDebug(e);
                        }
                        else
                        {
                            throw new ReferenceNotFoundException("Spectrum not found.");
                        }
                    }

                    // The link is recreated here because every spectrum link was removed at the
                    // start of this step.
                    structureRepository.CreateLinkIfNotExists(lamp.ID, (TableNames)NodeListTypes.Node, lamp.SpectrumRef.ID, (TableNames)NodeListTypes.Spectrum);
                }

                // LampMF-Table-link
                structureRepository.DeleteLinkByChildType(lamp.ID, (int)TableNames.LampMF, true);
                // All LampMF links are cleared first and then rebuilt from lamp.LampMFs, using the
                // same share-or-insert rule as for a new node. A null or empty list leaves the
                // lamp with no LampMF links.
                if (lamp.LampMFs is not null && lamp.LampMFs.Count > 0)
                {
                    foreach (LampMF lampMF in lamp.LampMFs)
                    {
                        lampMF.ID = this.CheckLampMFInDB(lampMF, true);
                        if (lampMF.ID == -1)
                        {
                            lampMF.ID = structureRepository.GetNextFreeId("LampMF", true);
                            if (this.SaveLampMF(lampMF))
                            {
                                structureRepository.CreateLinkIfNotExists(lamp.ID, (TableNames)NodeListTypes.Node, lampMF.ID, (TableNames)NodeListTypes.LampMF);
                            }
                        }
                        else
                        {
                            structureRepository.CreateLinkIfNotExists(lamp.ID, (TableNames)NodeListTypes.Node, lampMF.ID, (TableNames)NodeListTypes.LampMF);
                        }
                    }
                }

                //Lamp Type
                structureRepository.DeleteNodeLinkByChildNodeType(lamp.ID, (int)NodeTypes.Equipment, LampTypeNodeSubTypeId, true);
                // The lamp-type link was removed just before this check, so a LampTypeID of -1
                // leaves the lamp without a lamp type.
                if (lamp.LampTypeID != -1)
                {
                    // A missing lamp-type node aborts the save, and the rollback also brings back
                    // the link removed above.
                    if (structureRepository.AssertNodeInDB(lamp.LampTypeID, (int)NodeTypes.Equipment, LampTypeNodeSubTypeId, false, true) != DBA.NodeResult.Success)
                    {
                        throw new ReferenceNotFoundException("LampTypeNode check failed!");
                    }

                    structureRepository.CreateLinkIfNotExists(lamp.ID, (TableNames)NodeListTypes.Node, lamp.LampTypeID, (TableNames)NodeListTypes.Node);
                }

                //Files
                fileRepository.SaveFileList(lamp.ID, lamp.Files, true);

                //Information
                structureRepository.DeleteAllInfoLinks(lamp.ID, true);
                // Every information link is dropped and rebuilt, so information removed from
                // lamp.Infos loses its link when saved. Unlike the new-node path, file IDs are not
                // reset before SaveFileList above.
                foreach (Information info in lamp.Infos)
                {
                    int tempID = structureRepository.CheckInformationInDB(info, true);
                    if (tempID == -1)
                    {
                        int newInfoID = structureRepository.GetNextFreeId("Information", true);
                        info.ID = newInfoID;
                        _ = structureRepository.SaveInformation(info);
                        structureRepository.CreateLinkIfNotExists(lamp.ID, (TableNames)NodeListTypes.Node, info.ID, (TableNames)NodeListTypes.Information);
                    }
                    else
                    {
                        structureRepository.CreateLinkIfNotExists(lamp.ID, (TableNames)NodeListTypes.Node, tempID, (TableNames)NodeListTypes.Information);
                    }
                }

                //LanguageDependInformation
                structureRepository.DeleteAllLangDepInfoLinks(lamp.ID, true);
                // Language-dependent links are dropped and rebuilt the same way, with each new
                // link carrying TypeName.
                foreach (LanguageDependentInformation langInfo in lamp.LangDepInfos)
                {
                    int tempID = structureRepository.CheckLanguageDependentInformationInDB(langInfo, true);
                    if (tempID == -1)
                    {
                        int newInfoID = structureRepository.GetNextFreeId("LanguageDependentInfo", true);
                        langInfo.ID = newInfoID;
                        structureRepository.SaveLanguageDependentInformation(langInfo);
                        structureRepository.CreateLinkIfNotExists(lamp.ID, (TableNames)NodeListTypes.Node, langInfo.ID, (TableNames)NodeListTypes.LanguageDependentInformation, langInfo.TypeName);
                    }
                    else
                    {
                        structureRepository.CreateLinkIfNotExists(lamp.ID, (TableNames)NodeListTypes.Node, tempID, (TableNames)NodeListTypes.LanguageDependentInformation, langInfo.TypeName);
                    }
                }

                //Group
                groupRepository.DeleteAllGroupLinks(lamp.ID, true);
                // Group links are dropped through GroupRepository and rebuilt from the LinkOnly
                // groups. A group without LinkOnly throws and rolls back all the relinking done
                // above.
                foreach (Group grp in lamp.Groups)
                {
                    if (grp.LinkOnly)
                    {
                        structureRepository.CreateLinkIfNotExists(lamp.ID, (TableNames)NodeListTypes.Node, grp.ID, (TableNames)NodeListTypes.Node);
                    }
                    else
                    {
                        throw new Exception("Groups should not be saved while lamp is saved. Groups should be linked");
                    }
                }

                // LampData.
                var oldLampDataID = lamp.LampData.ID;
                // UpdateLampData can move the lamp to a new LampData row when the old one is
                // shared, which is why oldLampDataID is kept. Example: LampData 7 is linked by two
                // lamps. The update inserts row 42, lamp.LampData.ID becomes 42, the link to 7 is
                // removed below, and the other lamp keeps row 7.
                if (!this.UpdateLampData(lamp.LampData))
                {
                    if (lamp.LampData is not null && lamp.LampData.ID != -1)
                    {
                        _ = this.SaveLampData(lamp.LampData);
                    }
                    // Any failed LampData write ends the save with code 2 and a full rollback.
                    throw new ReferenceNotFoundException("LampData not found!");
                }
                // Only this lamp's link to the old row is removed. The row itself stays, because
                // other lamps still link to it.
                if (lamp.LampData.ID != oldLampDataID)
                {
                    structureRepository.DeleteLink(lamp.ID, (TableNames)NodeListTypes.Node, oldLampDataID, TableNames.LampData, true);
                }
                // Links the current LampData ID. If the ID did not change, the existing link is
                // kept.
                structureRepository.CreateLinkIfNotExists(lamp.ID, (TableNames)NodeListTypes.Node, lamp.LampData.ID, TableNames.LampData);
                this.EndTransaction();
                // The returned ID equals the input ID on this path, because the update never
                // assigns lamp.ID.
                returnValue = lamp.ID;
            }
            catch (Exception e)
            {
                DBAEventArgs args = new DBAEventArgs
                {
                    MessageCode = 0
                };
                if (e is ReferenceNotFoundException)
                {
                    args.MessageCode = 2;
                }
                args.Message = e.Message;
                args.ThrownException = e;
                args.MethodeName = "SaveLamp";
                repositoryStorage.OnOperationFailed(args);
                // Unlike the new-node branch, lamp.ID is not restored here, because this path
                // never changes it.
                this.RollBackTransaction();
                returnValue = -1;
            }
        }
        return returnValue;
    }

    /// <summary>
    /// Returns the ID of the first File/PhotometryFile node that is a direct NodeLink child of the
    /// lamp node, or -1 if there is none. Deeper descendants are not searched.
    /// </summary>
    public int GetLampPhotometryFileNodeID(int lampNodeID, bool transaction)
    {
        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parms = new();

        parms.Add(new OleDatabaseCommandParameter("LampNodeID", System.Data.OleDb.OleDbType.Integer, lampNodeID));
        parms.Add(new OleDatabaseCommandParameter("NodeTypeID", System.Data.OleDb.OleDbType.Integer, (int)NodeTypes.File));
        parms.Add(new OleDatabaseCommandParameter("NodeSubTypeID", System.Data.OleDb.OleDbType.Integer, (int)NodeSubTypes.PhotometryFile));

        using (DataTable queryResult = this.ExecuteDBQuery(@"SELECT FileNode.ID AS FileNodeID
            FROM (Node INNER JOIN NodeLink ON Node.ID = NodeLink.ParentID) INNER JOIN Node AS FileNode ON NodeLink.ChildID = FileNode.ID
            WHERE (((Node.ID)=[LampNodeID:]) AND ((FileNode.NodeTypeID)=[NodeTypeID:]) AND ((FileNode.NodeSubTypeID)=[NodeSubTypeID:]))", parms, transaction))
        {
            if (queryResult.Rows.Count > 0)
            {
                return Convert.ToInt32(queryResult.Rows[0]["FileNodeID"]);
            }
            else
            {
                return -1;
            }
        }
    }


    /// <summary>
    /// Marks a lamp deleted. Links to lamp are also removed
    /// </summary>
    /// <param name="nodeID"></param>
    /// <param name="removeLinks"></param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    public bool DeleteLamp(int nodeID, bool removeLinks, bool transaction = true)
    {
        // Marks a lamp deleted by linking it to the shared Status information whose content is the
        // LampIsDel value. The node, its LampData and its other child links stay in place. The
        // status row is created once and then reused through CheckInformationInDB by every lamp
        // deleted this way.
        StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
        // With transaction false, the caller owns the transaction. The inner calls are passed true
        // in either case.
        if (transaction)
        {
            this.BeginTransaction();
        }
        try
        {
            Information deletedInfo = new Information();

            // UndeleteLamp and the list filters must build this same content string, or they will
            // not find the status row.
            deletedInfo.Content = ((int)NodeMarkedStates.LampIsDel).ToString();
            deletedInfo.DialDefined = 1;
            deletedInfo.InformationTypeID = (int)StructureEnums.Information.Status;
            int tempID = structureRepository.CheckInformationInDB(deletedInfo, true);
            deletedInfo.ID = tempID;

            // -1 means no status row exists yet, so one is created under a fresh Information ID.
            if (tempID == -1)
            {
                deletedInfo.ID = structureRepository.GetNextFreeId("Information", true);
                _ = structureRepository.SaveInformation(deletedInfo);
            }
            // CreateLinkIfNotExists makes a repeated delete harmless, because the status link is
            // not added twice.
            structureRepository.CreateLinkIfNotExists(nodeID, (TableNames)NodeListTypes.Node, deletedInfo.ID, (TableNames)NodeListTypes.Information);
            // Remove product links
            if (removeLinks)
            {
                // Removes every NodeLink that has the lamp as its child, which detaches it from
                // all parents at once. UndeleteLamp does not restore these links.
                OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parms = new();
                OleDatabaseCommandParameter linkID = new OleDatabaseCommandParameter("ChildID", System.Data.OleDb.OleDbType.Integer, nodeID);
                parms.Add(linkID);
                _ = this.ExecuteDBNonQuery("DELETE FROM NodeLink WHERE ChildID=[ChildID:]", parms, true);
            }
            if (transaction)
            {
                this.EndTransaction();
            }
            return true;
        }
        catch (Exception e)
        {
            // Errors go to the console and are reported as false. No OnOperationFailed event is
            // raised, unlike SaveLamp.
            Console.WriteLine(e.TargetSite + ": " + e.Message);
            if (transaction)
            {
                // Rolls back only a transaction this call opened itself.
                this.RollBackTransaction();
            }
            return false;
        }
    }

    /// <summary>
    /// "Unmarks" lamp as deleted
    /// </summary>
    /// <param name="nodeID"></param>
    /// <returns></returns>
    public bool UndeleteLamp(int nodeID)
    {
        // Removes the lamp's link to the LampIsDel status information inside a transaction of its
        // own. The shared status row stays for the other deleted lamps. Links removed by
        // DeleteLamp with removeLinks are not restored.
        StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
        this.BeginTransaction();
        try
        {
            // This Information must match the one DeleteLamp builds field for field, or
            // CheckInformationInDB will not find the status row.
            Information deletedInfo = new Information();

            deletedInfo.Content = ((int)NodeMarkedStates.LampIsDel).ToString();
            deletedInfo.DialDefined = 1;
            deletedInfo.InformationTypeID = (int)StructureEnums.Information.Status;
            // If no status row exists, tempID is -1 and that value is passed on to DeleteLink.
            int tempID = structureRepository.CheckInformationInDB(deletedInfo, true);

            structureRepository.DeleteLink(nodeID, tempID, TableNames.Information, true);

            this.EndTransaction();
            return true;
        }
        catch (Exception e)
        {
            // On failure the exception goes to the console, the transaction is rolled back and the
            // method returns false.
            Console.WriteLine(e.TargetSite + ": " + e.Message);
            this.RollBackTransaction();
            return false;
        }

    }

    /// <summary>
    /// "Unmarks" lamp as deleted
    /// </summary>
    /// <param name="nodeID"></param>
    /// <returns></returns>
    public bool UndeleteLamp(int nodeID, bool transaction)
    {
        // Same as the overload above, but it joins the caller's transaction and turns any
        // exception into false without logging it. SaveLamp relies on that false result to abort.
        StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
        try
        {
            Information deletedInfo = new Information();

            deletedInfo.Content = ((int)NodeMarkedStates.LampIsDel).ToString();
            deletedInfo.DialDefined = 1;
            deletedInfo.InformationTypeID = (int)StructureEnums.Information.Status;
            int tempID = structureRepository.CheckInformationInDB(deletedInfo, transaction);

            structureRepository.DeleteLink(nodeID, tempID, TableNames.Information, transaction);
            return true;
        }
        catch
        {
            return false;
        }

    }

    public void DeleteLampMF(List<int> lampMFIDs, bool transaction)
    {
        // An empty list issues no query. A null list throws on Count, so the caller must pass a
        // list.
        if (lampMFIDs.Count > 0)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            // The {0} slot in the statement is for the ID list handed to DeleteBatch. Links to
            // these rows are not touched here.
            structureRepository.DeleteBatch("DELETE FROM LampMF WHERE ID In ({0})", lampMFIDs, transaction);
        }
    }

    /// <summary>
    /// Collects lamps from the sub-nodes of each node that GetTopNodes returns for the equipment.
    /// Geometry/Lamp sub-nodes are taken directly, and Assembly sub-nodes are searched one level
    /// further. Deeper nesting is not searched, and no duplicate check is made, so a lamp reached
    /// by two paths is added twice.
    /// </summary>
    public IList<LampGeometry> GetEquipmentLamps(int equipmentId, bool useTransaction)
    {
        StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
        List<LampGeometry> result = new List<LampGeometry>();
        IList<Node> topNodes = structureRepository.GetTopNodes(equipmentId, useTransaction);

        foreach (Node topNode in topNodes)
        {
            IList<Node> subNodes = structureRepository.GetSubNodes(topNode.Id, useTransaction);
            foreach (var subNode in subNodes)
            {
                if (subNode.Type == NodeTypes.Geometry && subNode.SubType == NodeSubTypes.Lamp)
                {
                    // Each lamp is loaded with language 0 through the file-content cache, so the
                    // language-dependent lists hold language 0 entries only.
                    LampGeometry lamp = this.GetLampUsingFileCache(subNode.Id, 0, useTransaction);
                    result.Add(lamp);
                }
                else if (subNode.Type == NodeTypes.Assembly)
                {
                    // lamp contained in assembly                    
                    IList<Node> assemblyNodes = structureRepository.GetSubNodes(subNode.Id, useTransaction);
                    foreach (var assemblyNode in assemblyNodes)
                    {
                        // Only direct children of an assembly are checked; nested assemblies are
                        // not followed.
                        if (assemblyNode.Type == NodeTypes.Geometry && assemblyNode.SubType == NodeSubTypes.Lamp)
                        {
                            LampGeometry tempLamp = this.GetLampUsingFileCache(assemblyNode.Id, 0, useTransaction);
                            result.Add(tempLamp);
                        }
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Loads the lamp's photometry file: a File/PhotometryFile node under the lamp through
    /// NodeLink, its FileName row through Link, and the FileContent row it points to. Returns null
    /// when nothing matches; with several matches only the first row is used.
    /// </summary>
    public File GetLampPhotometry(int lampNodeID, int langID, bool transaction)
    {
        StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parms = new();

        parms.Add(new OleDatabaseCommandParameter("NodeTypeID", System.Data.OleDb.OleDbType.Integer, (int)NodeTypes.File));
        parms.Add(new OleDatabaseCommandParameter("NodeSubTypeID", System.Data.OleDb.OleDbType.Integer, (int)NodeSubTypes.PhotometryFile));
        parms.Add(new OleDatabaseCommandParameter("LampNodeID", System.Data.OleDb.OleDbType.Integer, lampNodeID));
        parms.Add(new OleDatabaseCommandParameter("TableNameID", System.Data.OleDb.OleDbType.Integer, (int)TableNames.File));

        using (DataTable queryResult = this.ExecuteDBQuery(@"SELECT FileNode.ID AS FileNodeID, FileName.ID AS FileNameID, FileName.Label, FileContent.ID AS FileContentID, FileContent.BinaryContent, FileContent.CheckSum
            FROM (Node INNER JOIN NodeLink ON Node.ID = NodeLink.ParentID) INNER JOIN (((Node AS FileNode INNER JOIN Link ON FileNode.ID = Link.ParentID) INNER JOIN FileName ON Link.ChildID = FileName.ID) INNER JOIN FileContent ON FileName.FileContentID = FileContent.ID) ON NodeLink.ChildID = FileNode.ID
            WHERE (((FileNode.NodeTypeID)=[NodeTypeID:]) AND ((FileNode.NodeSubTypeID)=[NodeSubTypeID:]) AND ((Node.ID)=[LampNodeID:]) AND ((Link.ChildTableNameID)=[TableNameID:]))", parms, transaction))
        {
            // Remains null when the lamp has no photometry file.
            File retVal = null;
            if (queryResult.Rows.Count > 0)
            {
                int fileNodeID = Convert.ToInt32(queryResult.Rows[0]["FileNodeID"]);
                int fileNameID = Convert.ToInt32(queryResult.Rows[0]["FileNameID"]);
                int FileContentID = Convert.ToInt32(queryResult.Rows[0]["FileContentID"]);
                // BinaryContent, CheckSum and Label are cast directly, so a DBNull in any of them
                // throws InvalidCastException.
                byte[] binContent = (byte[])queryResult.Rows[0]["BinaryContent"];
                string checkSum = (string)queryResult.Rows[0]["CheckSum"];
                string label = (string)queryResult.Rows[0]["Label"];

                retVal = new File(binContent);
                retVal.Checksum = checkSum;
                retVal.FileNameID = fileNameID;
                retVal.FileContentID = FileContentID;
                retVal.ID = fileNodeID;
                retVal.FileName = label;
                retVal.NodeType = (int)NodeTypes.File;
                retVal.NodeSubType = (int)NodeSubTypes.PhotometryFile;


                // The information lists are loaded by the file node's ID after the row is read,
                // with language-dependent entries for langID only.
                retVal.Infos = structureRepository.GetInformationList(fileNodeID, transaction);
                retVal.LangDepInfos = structureRepository.GetLanguageDependentInformationList(fileNodeID, langID, transaction);
            }

            return retVal;
        }
    }

    /// <summary>
    /// Get LampData object by lamp node id
    /// </summary>
    /// <param name="nodeID"></param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    public LampDataObj GetLampData(int nodeID, bool transaction)
    {
        // LampData is looked up from three sources in turn: the per-node object cache, then the
        // dictionary of all LampData when UseLampDataObjCache is also on, then a query for a
        // single node. A null result is also added to the cache under the key.
        string key = "lampdata_" + nodeID.ToString();
        RepositoryStorage repositoryStorage = Locator.Resolve<RepositoryStorage>();

        if (repositoryStorage.UseCatalogueCache && repositoryStorage.ObjectCache.TryGetItem(key, out object item))
        {
            LampDataObj lampDataObj = (LampDataObj)item;
            // ObjectCacheStats[0] counts cache hits and [1] counts cache additions, and this class
            // uses the two slots the same way throughout.
            repositoryStorage.ObjectCacheStats[0]++;
            return lampDataObj;
        }

        if (repositoryStorage.UseCatalogueCache && repositoryStorage.UseLampDataObjCache)
        {
            // The dictionary entry is wrapped in new LampDataObj(...) rather than returned as it
            // is. A node with no entry gives null.
            LampDataObj returnValueCached = this.GetLampDataByParentIdUsingCache(transaction).TryGetValue(nodeID, out LampDataObj lampDataObjCached) ? new LampDataObj(lampDataObjCached) : null;
            if (repositoryStorage.UseCatalogueCache)
            {
                repositoryStorage.ObjectCache.Add(key, returnValueCached);
                repositoryStorage.ObjectCacheStats[1]++;
            }
            return returnValueCached;
        }

        LampDataObj returnValue = null;
        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parms = new();
        parms.Add(new OleDatabaseCommandParameter("NodeID", System.Data.OleDb.OleDbType.Integer, nodeID));
        parms.Add(new OleDatabaseCommandParameter("TableName", System.Data.OleDb.OleDbType.Integer, (int)TableNames.LampData));
        using DataTable queryResult = this.ExecuteDBQuery(@"SELECT LampData.ID, LampData.Load, LampData.Flux, LampData.ColorIndex, LampData.CorrectionFactor, LampData.LifeTime, LampData.CIELampTypeID, LampData.EmergencyBallastLumenFactor, LampData.Manufacturer, LampData.ILCOS, LampData.Voltage, LampData.Socket, LampData.ControlGearType, LampData.IsAbsolutePhotometry,
            LampData.Efficacy, LampData.IntegratedBallast, LampData.ZVEI, LampData.UtilityFrequency, LampData.RequiredBallast, LampData.BeamAngle,
            LampData.ColorTemp, LampData.IsHidden, LampData.Shape, LampData.Length,
            LampData.Width, LampData.Height, LampData.EnergyLabel, LampData.CurrentType, LampData.MaintenanceType
            FROM (LampData INNER JOIN Link ON LampData.ID = Link.ChildID) INNER JOIN Node ON Link.ParentID = Node.ID
            WHERE Node.ID=[NodeID:] AND Link.ChildTableNameID=[TableName:]", parms, transaction);

        // The first linked row is used. A node linked to several LampData rows gets whichever row
        // the provider lists first.
        if (queryResult.Rows.Count > 0)
        {
            returnValue = this.CreateLampDataObj(queryResult.Rows[0]);
        }
        // Both a found object and a null result are stored when the catalogue cache is on.
        if (repositoryStorage.UseCatalogueCache)
        {
            repositoryStorage.ObjectCache.Add(key, returnValue);
            repositoryStorage.ObjectCacheStats[1]++;
        }
        return returnValue;
    }

    private LampDataObj CreateLampDataObj(DataRow row)
    {
        // The columns from ID through Socket, Flux excepted, are converted without a DBNull check,
        // so they must not be null in the row. Flux and the columns from Efficacy onwards fall back
        // to defaults.
        int lampDataNodeId = Convert.ToInt32(row["ID"]);
        double lampDataPower = Convert.ToDouble(row["Load"]);
        double lampDataFlux = 0.0;
        if (row["Flux"] != DBNull.Value)
        {
            lampDataFlux = Convert.ToDouble(row["Flux"]);
        }
        int lampDataColorIndex = Convert.ToInt32(row["ColorIndex"]);
        double lampDataCorrectionFactor = Convert.ToDouble(row["CorrectionFactor"]);
        // LifeTime is read as an int. Convert.ToInt32 rounds a stored double to the nearest
        // integer, ties to even, so 16000.6 becomes 16001 and 16000.5 becomes 16000.
        int lampDataLifeTime = Convert.ToInt32(row["LifeTime"]);
        int lampDataCIELampType = Convert.ToInt32(row["CIELampTypeID"]);
        string lampDataManufacturer = (string)row["Manufacturer"];
        string lampDataIlcos = (string)row["ILCOS"];
        double lampDataVoltage = Convert.ToDouble(row["Voltage"]);
        string lampDataSocket = (string)row["Socket"];
        // Any non-null value other than 1 counts as false; for example, 0 or 2 both read as false.
        bool lampDataIsAbsolutePhotometryLamp = row["IsAbsolutePhotometry"].GetType() != typeof(DBNull) && Convert.ToInt32(row["IsAbsolutePhotometry"]) == 1;

        double lampDataEfficacy = 0.0;
        if (row["Efficacy"] != DBNull.Value)
        {
            lampDataEfficacy = Convert.ToDouble(row["Efficacy"]);
        }

        int lampDataIntegratedBallast = 0;
        if (row["IntegratedBallast"] != DBNull.Value)
        {
            lampDataIntegratedBallast = Convert.ToInt32(row["IntegratedBallast"]);
        }

        string lampDataZvei = string.Empty;
        if (row["ZVEI"] != DBNull.Value)
        {
            lampDataZvei = (string)row["ZVEI"];
        }

        // A missing UtilityFrequency becomes the text "0.0", while the other missing string
        // columns become empty.
        string lampDataUtilityFrequency = "0.0";
        if (row["UtilityFrequency"] != DBNull.Value)
        {
            lampDataUtilityFrequency = (string)row["UtilityFrequency"];
        }

        int lampDataRequiredBallast = 0;
        if (row["RequiredBallast"] != DBNull.Value)
        {
            lampDataRequiredBallast = Convert.ToInt32(row["RequiredBallast"]);
        }

        double lampDataBeamAngle = 0.0;
        if (row["BeamAngle"] != DBNull.Value)
        {
            lampDataBeamAngle = Convert.ToDouble(row["BeamAngle"]);
        }

        string lampDataColorTemperature = string.Empty;
        if (row["ColorTemp"] != DBNull.Value)
        {
            lampDataColorTemperature = (string)row["ColorTemp"];
        }

        bool lampDataIsHidden = false;
        if (row["IsHidden"] != DBNull.Value)
        {
            // Convert.ToBoolean maps every nonzero number to true, so both -1 and 1 read as true.
            lampDataIsHidden = Convert.ToBoolean(row["IsHidden"]);
        }

        int lampDataShape = 0;
        if (row["Shape"] != DBNull.Value)
        {
            lampDataShape = Convert.ToInt32(row["Shape"]);
        }

        double lampDataLength = 0.0;
        if (row["Length"] != DBNull.Value)
        {
            lampDataLength = Convert.ToDouble(row["Length"]);
        }

        double lampDataWidth = 0.0;
        if (row["Width"] != DBNull.Value)
        {
            lampDataWidth = Convert.ToDouble(row["Width"]);
        }

        double lampDataHeight = 0.0;
        if (row["Height"] != DBNull.Value)
        {
            lampDataHeight = Convert.ToDouble(row["Height"]);
        }

        string LampDataEnergyLabel = string.Empty;
        if (row["EnergyLabel"] != DBNull.Value)
        {
            LampDataEnergyLabel = (string)row["EnergyLabel"];
        }

        int lampDataCurrentType = 0;
        if (row["CurrentType"] != DBNull.Value)
        {
            lampDataCurrentType = Convert.ToInt32(row["CurrentType"]);
        }

        int lampDataMaintenanceType = 0;
        if (row["MaintenanceType"] != DBNull.Value)
        {
            lampDataMaintenanceType = Convert.ToInt32(row["MaintenanceType"]);
        }

        string lampDataControlGearType = string.Empty;
        if (row["ControlGearType"] != DBNull.Value)
        {
            lampDataControlGearType = (string)row["ControlGearType"];
        }

        double lampDataEmergencyBallastLumenFactor = 0.0;
        if (row["EmergencyBallastLumenFactor"] != DBNull.Value)
        {
            lampDataEmergencyBallastLumenFactor = Convert.ToDouble(row["EmergencyBallastLumenFactor"]);
        }

        // Power is filled from the Load column, mirroring how SaveLampData and UpdateLampData
        // write Power into Load.
        return new LampDataObj()
        {
            ID = lampDataNodeId,
            Power = lampDataPower,
            Flux = lampDataFlux,
            ColorIndex = lampDataColorIndex,
            CorrectionFactor = lampDataCorrectionFactor,
            LifeTime = lampDataLifeTime,
            CIELampType = lampDataCIELampType,
            Manufacturer = lampDataManufacturer,
            ILCOS = lampDataIlcos,
            Voltage = lampDataVoltage,
            SocketType = lampDataSocket,
            IsAbsolutePhotometry = lampDataIsAbsolutePhotometryLamp,
            Efficacy = lampDataEfficacy,
            IntegratedBallast = lampDataIntegratedBallast,
            Zvei = lampDataZvei,
            UtilityFrequency = lampDataUtilityFrequency,
            RequiredBallast = lampDataRequiredBallast,
            BeamAngle = lampDataBeamAngle,
            ColorTemperature = lampDataColorTemperature,
            IsHidden = lampDataIsHidden,
            Shape = lampDataShape,
            Length = lampDataLength,
            Width = lampDataWidth,
            Height = lampDataHeight,
            EnergyLabel = LampDataEnergyLabel,
            CurrentType = lampDataCurrentType,
            MaintenanceType = lampDataMaintenanceType,
            ControlGearType = lampDataControlGearType,
            EmergencyBallastLumenFactor = lampDataEmergencyBallastLumenFactor
        };
    }

    /// <summary>
    /// Builds a map from parent node ID to LampData. It loads the whole LampData table once and
    /// joins it in memory with the cached Link list, filtered to LampData children. Links to
    /// missing rows are skipped. A stored map is returned whatever the cache flag says, but a new
    /// map is stored only with UseCatalogueCache on.
    /// </summary>
    private Dictionary<int, LampDataObj> GetLampDataByParentIdUsingCache(bool transaction)
    {
        const string Key = "lampDataObjByParentId";

        RepositoryStorage repositoryStorage = Locator.Resolve<RepositoryStorage>();

        // The lookup does not check UseCatalogueCache, so a map stored earlier is reused even
        // after the flag is turned off.
        if (repositoryStorage.ObjectCache.TryGetItem(Key, out object item))
        {
            Dictionary<int, LampDataObj> lampDataObjByParentId = (Dictionary<int, LampDataObj>)item;
            repositoryStorage.ObjectCacheStats[0]++;
            return lampDataObjByParentId;
        }

        StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

        using DataTable queryResult = this.ExecuteDBQuery("SELECT ID, Load, Flux, ColorIndex, CorrectionFactor, LifeTime, CIELampTypeID, EmergencyBallastLumenFactor, Manufacturer, ILCOS, Voltage, Socket, ControlGearType, IsAbsolutePhotometry, Efficacy, IntegratedBallast, ZVEI, UtilityFrequency, RequiredBallast, BeamAngle, ColorTemp, IsHidden, Shape, Length, Width, Height, EnergyLabel, CurrentType, MaintenanceType FROM LampData", null, transaction);

        // The dictionary is sized to the row count to avoid regrowing while the whole table is
        // loaded.
        Dictionary<int, LampDataObj> lampDataById = new(queryResult.Rows.Count);
        foreach (var row in queryResult.Rows.Cast<DataRow>().Select(row => this.CreateLampDataObj(row)))
        {
            // The indexer overwrites instead of throwing, so a duplicate ID in the table keeps the
            // last row.
            lampDataById[row.ID] = row;
        }

        Dictionary<int, LampDataObj> returnValue = new();

        foreach (StructureRepository.LinkDto link in structureRepository.GetLinksUsingCache(transaction).Where(link => link.ChildTableNameId == (int)TableNames.LampData))
        {
            // When a parent links to several LampData rows, the last link visited wins in the
            // result.
            if (lampDataById.TryGetValue(link.ChildId, out LampDataObj lampData))
            {
                returnValue[link.ParentId] = lampData;
            }
        }

        if (repositoryStorage.UseCatalogueCache)
        {
            repositoryStorage.ObjectCache.Add(Key, returnValue);
            repositoryStorage.ObjectCacheStats[1]++;
        }

        return returnValue;
    }

    /// <summary>
    /// Gets the complete lamp with all the infos
    /// </summary>
    /// <param name="nodeID"></param>
    /// <param name="langID"></param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    public LampGeometry GetLamp(int nodeID, int langID, bool transaction)
    {
        // The key holds the node ID, langID, ForUldUsageOnly and WithoutGroups, so a lamp loaded
        // without its groups or files is never returned to a call that loads them.
        RepositoryStorage repositoryStorage = Locator.Resolve<RepositoryStorage>();
        // Example: node 15, language 0, ForUldUsageOnly false and WithoutGroups true give the key
        // lampgeom_15_0_False_True, because a bool concatenated into a string becomes True or
        // False.
        string key = "lampgeom_" + nodeID.ToString() + "_" + langID.ToString() + "_" + repositoryStorage.ForUldUsageOnly + "_" + repositoryStorage.WithoutGroups;

        if (repositoryStorage.UseCatalogueCache && repositoryStorage.ObjectCache.TryGetItem(key, out object item))
        {
            LampGeometry lampFromCache = (LampGeometry)item;

            repositoryStorage.ObjectCacheStats[0]++;
            return lampFromCache;
        }

        StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
        FileRepository fileRepository = Locator.Resolve<FileRepository>();
        SpectrumRepository spectrumRepository = Locator.Resolve<SpectrumRepository>();
        GroupRepository groupRepository = Locator.Resolve<GroupRepository>();
        GeometryRepository geometryRepository = Locator.Resolve<GeometryRepository>();
        DesignCategoryRepository designCategoryRepository = Locator.Resolve<DesignCategoryRepository>();

        // Property initializers run in the order written, so all of these reads finish before
        // GetGeometryModificationList receives the lamp.
        LampGeometry result = new LampGeometry()
        {
            ID = nodeID,
            NodeType = structureRepository.GetNodeTypeId(nodeID, transaction),
            NodeSubType = structureRepository.GetNodeSubTypeId(nodeID, transaction),
            SpectrumRef = spectrumRepository.GetSpectrumByNodeId(nodeID, transaction),
            Infos = structureRepository.GetInformationList(nodeID, transaction),
            LangDepInfos = structureRepository.GetLanguageDependentInformationList(nodeID, langID, transaction),
            LampTypeID = designCategoryRepository.GetLampTypeID(nodeID, transaction),
            LampData = this.GetLampData(nodeID, transaction),
            LampMFs = this.GetLampMFList(nodeID, transaction)
        };

        // GetGeometryModificationList takes the lamp object itself and returns nothing, and it
        // runs before Groups and Files are set.
        geometryRepository.GetGeometryModificationList(result, transaction);

        // ForUldUsageOnly takes priority over WithoutGroups: with it set, neither groups nor files
        // are loaded, only empty lists. WithoutGroups on its own loads files but no groups.
        if (repositoryStorage.ForUldUsageOnly)
        {
            result.Groups = new();
            result.Files = new();
        }
        else if (repositoryStorage.WithoutGroups)
        {
            result.Groups = new();
            result.Files = fileRepository.GetFileList(result.ID, transaction);
        }
        else
        {
            result.Groups = groupRepository.GetNodeGroupList(nodeID, langID, transaction);
            result.Files = fileRepository.GetFileList(result.ID, transaction);
        }

        // The object is stored under the key built from the flags, so a later call with other flag
        // values builds its own entry.
        if (repositoryStorage.UseCatalogueCache)
        {
            repositoryStorage.ObjectCache.Add(key, result);
            repositoryStorage.ObjectCacheStats[1]++;
        }

        return result;
    }

    public LampGeometry GetLampWithoutGroups(int nodeID, int langID, bool transaction)
    {
        // Sets WithoutGroups and turns on the file-content cache for one load, and the finally
        // block restores both even when loading throws. WithoutGroups is reset to false rather
        // than to its earlier value, so a call made while it was already true leaves it off
        // afterwards. Both flags live in the shared RepositoryStorage.
        RepositoryStorage repositoryStorage = Locator.Resolve<RepositoryStorage>();
        bool originalUseFileContentCache = repositoryStorage.UseFileContentCache; 
        try
        {
            repositoryStorage.UseFileContentCache = true;
            repositoryStorage.WithoutGroups = true;
            // GetLampUsingFileCache saves and restores the file-cache flag on its own as well; the
            // outer restore here then puts back the value from before this method.
            return this.GetLampUsingFileCache(nodeID, langID, transaction);
        }
        finally 
        {
            repositoryStorage.UseFileContentCache = originalUseFileContentCache;
            repositoryStorage.WithoutGroups = false;
        }
    }

    /// <summary>
    /// Returns same as GetLamp() but enables use of RepositoryStorage.UseFileContentCache if it is not enabled allready
    /// </summary>
    public LampGeometry GetLampUsingFileCache(int nodeID, int langID, bool transaction)
    {
        // Turns on UseFileContentCache for one GetLamp call and puts back the earlier value
        // afterwards. The value is restored only when GetLamp returns normally.
        var repositoryStorage = Locator.Resolve<RepositoryStorage>();

        bool originalUseFileContentCache = repositoryStorage.UseFileContentCache;
        
        repositoryStorage.UseFileContentCache = true;
        LampGeometry v = GetLamp(nodeID, langID, transaction);
        repositoryStorage.UseFileContentCache = originalUseFileContentCache;

        return v;
    }

    /// <summary>
    /// gives list of all lampMF (LumenMaintenanceFactor) conatained within lampnode with given id
    /// </summary>
    public List<LampMF> GetLampMFList(int parentID, bool transaction)
    {
        // Loads each linked LampMF with a separate query, in the order GetLinksByParentId returns
        // the IDs. A linked ID with no LampMF row adds null to the list, since GetLampMF returns
        // null in that case.
        StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
        List<int> lampMFIDs = structureRepository.GetLinksByParentId(parentID, (int)TableNames.LampMF, transaction);
        List<LampMF> LampMFList = new List<LampMF>(lampMFIDs.Count);
        for (int i = 0; i < lampMFIDs.Count; i++)
        {
            int lampMFID = lampMFIDs[i];
            LampMF lampMF = this.GetLampMF(lampMFID, transaction);
            LampMFList.Add(lampMF);
        }
        return LampMFList;
    }

    /// <summary>
    /// Returns the first linked PhotometryData that exists, or null. The link IDs are read before
    /// the cache check, so the cached path replaces only the per-ID queries.
    /// </summary>
    public PhotometryData GetPhotoData(int nodeID, bool transaction)
    {
        RepositoryStorage repositoryStorage = Locator.Resolve<RepositoryStorage>();

        StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
        List<int> photoDataIds = structureRepository.GetLinksByParentId(nodeID, (int)TableNames.PhotometryData, transaction);

        if (repositoryStorage.UseCatalogueCache && repositoryStorage.UsePhotoDataCache)
        {
            // Builds or fetches the dictionary of the whole table. A link to an ID that is missing
            // from it is skipped in favour of the next link.
            Dictionary<int, PhotometryData> photoDataById = this.GetPhotoDataUsingCache(transaction);
            foreach (int photoDataIdCandidate in photoDataIds)
            {
                if (photoDataById.TryGetValue(photoDataIdCandidate, out PhotometryData value))
                {
                    return value;
                }
            }
            return null;
        }

        // Without the cache, one query runs per link until a row is found.
        foreach (int photoDataId in photoDataIds)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parms = new();
            parms.Add(new OleDatabaseCommandParameter("NodeID", System.Data.OleDb.OleDbType.Integer, photoDataId));

            using (DataTable queryResult = this.ExecuteDBQuery(@"SELECT PhotometryData.ID, PhotometryData.PosX, PhotometryData.PosY, PhotometryData.PosZ, PhotometryData.RotX, PhotometryData.RotY, PhotometryData.RotZ, PhotometryData.LumDistTypeID, PhotometryData.DimValue, PhotometryData.Emergency, PhotometryData.CIELightEmittingObjTypeID, PhotometryData.ParasiticPower, PhotometryData.FluxCorrectionFactor, PhotometryData.LampCanOverridePhotometry, PhotometryData.LampUpdateFlag, PhotometryData.LDTInsertionSide
            FROM PhotometryData
            WHERE PhotometryData.ID=[NodeID:]", parms, transaction))
            {
                if (queryResult.Rows.Count > 0)
                {
                    return CreatePhotoData(queryResult.Rows[0]);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Every column is converted without a DBNull check, so all of them must be non-null. Emergency
    /// and LampCanOverridePhotometry are cast straight to bool, so the provider must return them as
    /// Boolean values.
    /// </summary>
    private static PhotometryData CreatePhotoData(DataRow row)
    {
        return new PhotometryData()
        {
            ID = Convert.ToInt32(row["ID"]),
            PosX = Convert.ToDouble(row["PosX"]),
            PosY = Convert.ToDouble(row["PosY"]),
            PosZ = Convert.ToDouble(row["PosZ"]),
            RotX = Convert.ToDouble(row["RotX"]),
            RotY = Convert.ToDouble(row["RotY"]),
            RotZ = Convert.ToDouble(row["RotZ"]),
            LumDistType = Convert.ToInt32(row["LumDistTypeID"]),
            DimValue = Convert.ToDouble(row["DimValue"]),
            Emergency = (bool)row["Emergency"],
            CIELightEmittingObjTypeID = Convert.ToInt32(row["CIELightEmittingObjTypeID"]),
            ParasiticPower = Convert.ToDouble(row["ParasiticPower"]),
            FluxCorrectionFactor = Convert.ToDouble(row["FluxCorrectionFactor"]),
            LampCanOverridePhotometry = (bool)row["LampCanOverridePhotometry"],
            LampUpdateFlag = Convert.ToInt32(row["LampUpdateFlag"]),
            LDTInsertionSide = Convert.ToInt32(row["LDTInsertionSide"])
        };
    }

    /// <summary>
    /// Loads the whole PhotometryData table into a dictionary keyed by ID. Dictionary.Add throws
    /// ArgumentException on a duplicate ID, unlike the indexer used for LampData.
    /// </summary>
    private Dictionary<int, PhotometryData> GetPhotoDataUsingCache(bool transaction)
    {
        const string Key = "PhotometryDatas";

        RepositoryStorage repositoryStorage = Locator.Resolve<RepositoryStorage>();

        // Like the LampData map, a stored dictionary is returned without checking the cache flags.
        if (repositoryStorage.ObjectCache.TryGetItem(Key, out object item))
        {
            Dictionary<int, PhotometryData> photoDataById = (Dictionary<int, PhotometryData>)item;
            repositoryStorage.ObjectCacheStats[0]++;
            return photoDataById;
        }

        using DataTable queryResult = this.ExecuteDBQuery("SELECT PhotometryData.ID, PhotometryData.PosX, PhotometryData.PosY, PhotometryData.PosZ, PhotometryData.RotX, PhotometryData.RotY, PhotometryData.RotZ, PhotometryData.LumDistTypeID, PhotometryData.DimValue, PhotometryData.Emergency, PhotometryData.CIELightEmittingObjTypeID, PhotometryData.ParasiticPower, PhotometryData.FluxCorrectionFactor, PhotometryData.LampCanOverridePhotometry, PhotometryData.LampUpdateFlag, PhotometryData.LDTInsertionSide FROM PhotometryData", null, transaction);

        Dictionary<int, PhotometryData> result = new(queryResult.Rows.Count);

        foreach (PhotometryData row in queryResult.Rows.Cast<DataRow>().Select(row => CreatePhotoData(row)))
        {
            result.Add(row.ID, row);
        }

        // The dictionary is stored only with both cache flags on, which is the only condition
        // under which GetPhotoData calls this method.
        if (repositoryStorage.UseCatalogueCache && repositoryStorage.UsePhotoDataCache == true)
        {
            repositoryStorage.ObjectCache.Add(Key, result);
            repositoryStorage.ObjectCacheStats[1]++;
        }

        return result;
    }

    /// <summary>
    /// Returns null when no row has this ID. The three values must be non-null, and the ID is taken
    /// from the argument rather than from the row.
    /// </summary>
    public LampMF GetLampMF(int lampMFID, bool transaction)
    {
        LampMF retVal = null;
        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parms = new();
        parms.Add(new OleDatabaseCommandParameter("ID", System.Data.OleDb.OleDbType.Integer, lampMFID));
        using (DataTable queryResult = this.ExecuteDBQuery("SELECT ID, BurningTime, LumenMaintenanceFactor, SurvivalFactor\n            FROM LampMF WHERE ID = [ID:]", parms, transaction))
        {
            if (queryResult.Rows.Count > 0)
            {
                retVal = new LampMF();
                retVal.ID = lampMFID;
                retVal.BurningTime = Convert.ToDouble(queryResult.Rows[0]["BurningTime"]);
                retVal.LumenMaintenanceFactor = Convert.ToDouble(queryResult.Rows[0]["LumenMaintenanceFactor"]);
                retVal.SurvivalFactor = Convert.ToDouble(queryResult.Rows[0]["SurvivalFactor"]);
            }
            return retVal;
        }
    }

    /// <summary>
    /// Lists the lamp-type nodes with their names in langID. The first entry is a placeholder with
    /// ID -1, Tag -1 and the content NotAssigned, so the list is never empty. Its Tag matches the
    /// -1 that SaveLamp treats as no lamp type. In the other entries, ID is the language info ID
    /// and Tag is the lamp-type node ID.
    /// </summary>
    public List<LanguageDependentInformation> GetLampTypeList(int langID, bool transaction)
    {
        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parms = new();
        parms.Add(new OleDatabaseCommandParameter("NodeTypeID", System.Data.OleDb.OleDbType.Integer, (int)NodeTypes.Equipment));
        parms.Add(new OleDatabaseCommandParameter("NodeSubTypeID", System.Data.OleDb.OleDbType.Integer, LampTypeNodeSubTypeId));
        parms.Add(new OleDatabaseCommandParameter("LangID", System.Data.OleDb.OleDbType.Integer, langID));
        parms.Add(new OleDatabaseCommandParameter("LDITypeID", System.Data.OleDb.OleDbType.Integer, LampTypeNameInfoTypeId));

        using DataTable queryResult = this.ExecuteDBQuery(@"SELECT Node.ID, LanguageDependentInfo.ID AS LangDepInfoID, LanguageDependentInfo.Content
            FROM LanguageDependentInfo INNER JOIN (LanguageDependentInfoLink INNER JOIN Node ON LanguageDependentInfoLink.ParentID = Node.ID) ON LanguageDependentInfo.ID = LanguageDependentInfoLink.ChildID
            WHERE Node.NodeTypeID=[NodeTypeID:] AND Node.NodeSubTypeID=[NodeSubTypeID:] AND LanguageDependentInfo.LanguageID=[LangID:] AND LanguageDependentInfo.DialDefined=1 AND LanguageDependentInfo.LanguageDependentInfoTypeID=[LDITypeID:]", parms, transaction);

        List<LanguageDependentInformation> retVal = new();
        LanguageDependentInformation initial = new LanguageDependentInformation();
        initial.Content = "NotAssigned";
        initial.ID = -1;
        initial.Tag = -1;
        retVal.Add(initial);
        int rowCount = queryResult.Rows.Count;
        if (rowCount > 0)
        {
            for (int i = 0; i < rowCount; i++)
            {
                int langDepInfoID = Convert.ToInt32(queryResult.Rows[i]["LangDepInfoID"]);
                // Content is trimmed, and a DBNull value would throw on the cast.
                string content = ((string)queryResult.Rows[i]["Content"]).Trim();
                int nodeID = Convert.ToInt32(queryResult.Rows[i]["ID"]);
                LanguageDependentInformation temp = new LanguageDependentInformation();
                temp.ID = langDepInfoID;
                temp.Content = content;
                // Tag carries the node ID that callers can assign to a lamp's LampTypeID.
                temp.Tag = nodeID;

                retVal.Add(temp);
            }
        }
        return retVal;
    }

    /// <summary>
    /// Returns the first LampColor language-dependent content for the node in langID, or an empty
    /// string. The info type is matched by its label and DialDefined, not by an ID.
    /// </summary>
    public string GetLampColor(int id, int langID, bool transaction)
    {
        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parms = new();
        parms.Add(new OleDatabaseCommandParameter("NodeID", System.Data.OleDb.OleDbType.Integer, id));
        parms.Add(new OleDatabaseCommandParameter("LangID", System.Data.OleDb.OleDbType.Integer, langID));

        using DataTable queryResult = this.ExecuteDBQuery(@"SELECT LanguageDependentInfo.Content AS LampColor
            FROM (LanguageDependentInfoLink INNER JOIN Node ON LanguageDependentInfoLink.ParentID = Node.ID) INNER JOIN (LanguageDependentInfoType INNER JOIN LanguageDependentInfo ON (LanguageDependentInfoType.DialDefined = LanguageDependentInfo.DialDefined) AND (LanguageDependentInfoType.ID = LanguageDependentInfo.LanguageDependentInfoTypeID)) ON LanguageDependentInfoLink.ChildID = LanguageDependentInfo.ID
            WHERE (((LanguageDependentInfoType.Label)=""LampColor"") AND ((LanguageDependentInfoType.DialDefined)=1) AND ((Node.ID)=[NodeID:]) AND ((LanguageDependentInfo.LanguageID)=[LangID:]))", parms, transaction);

        int rowCount = queryResult.Rows.Count;
        string result = string.Empty;
        if (rowCount > 0)
        {
            result = (string)queryResult.Rows[0]["LampColor"];
        }
        return result;
    }

    /// <summary>
    /// Maps each lamp node to its number text for langId. The WHERE clause filters on columns of
    /// the left-joined tables, so nodes without a matching entry drop out just as with an inner
    /// join.
    /// </summary>
    public Dictionary<int, string> GetLampNumbers(int langId, bool transaction)
    {
        const string sql =
            @"SELECT Node.ID, LanguageDependentInfo_1.Content, LanguageDependentInfo_1.LanguageID
            FROM (Node LEFT JOIN LanguageDependentInfoLink AS LanguageDependentInfoLink_1 ON Node.ID = LanguageDependentInfoLink_1.ParentID) LEFT JOIN LanguageDependentInfo AS LanguageDependentInfo_1 ON LanguageDependentInfoLink_1.ChildID = LanguageDependentInfo_1.ID
            WHERE (((Node.NodeTypeID)=1) AND ((Node.NodeSubTypeID)=2) AND ((LanguageDependentInfo_1.LanguageDependentInfoTypeID)=1) AND ((LanguageDependentInfo_1.LanguageID)=[LangId:]));";

        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parms = new();
        parms.Add(new OleDatabaseCommandParameter("LangId", System.Data.OleDb.OleDbType.Integer, langId));

        using var queryResult = this.ExecuteDBQuery(sql, parms, transaction);

        Dictionary<int, string> retVal = new();

        foreach (DataRow row in queryResult.Rows)
        {
            int lampNodeId = Convert.ToInt32(row["ID"]);
            // Convert.ToString turns a DBNull content into an empty string.
            string lampNumber = Convert.ToString(row["Content"]);

            // Dictionary.Add throws ArgumentException if a node has two matching number entries in
            // the same language.
            retVal.Add(lampNodeId, lampNumber);
        }

        return retVal;
    }

    /// <summary>
    /// Runs the lamp list query, which returns one row per lamp node, name and LampData, with Used
    /// counting the lamp's NodeLink parents. With includeFakeLamps false, a HAVING condition is
    /// appended that drops rows where IsAbsolutePhotometry is 1. The private overload then adjusts
    /// Used and removes deleted lamps.
    /// </summary>
    public DataTable GetLampList(int langID, bool transaction, bool includeFakeLamps = false)
    {
        string sql = string.Format(@"SELECT Left(LanguageDependentInfo.Content,65000) AS Name, LampData.Load AS Power, LampData.IsAbsolutePhotometry, Count(NodeLink.ParentID) AS Used, LampData.Flux AS Flux, LampData.ColorIndex AS ColorIndex, LampData.LifeTime AS LifeTime, LampData.CIELampTypeID, LampData.EmergencyBallastLumenFactor, LampData.Manufacturer, LampData.ILCOS AS ILCOS, LanguageDependentInfo.DialDefined, LanguageDependentInfoType.[Label], Node.ID, LampData.ID AS LampDataID, LanguageDependentInfo.ID AS NameID, LampData.CorrectionFactor, LampData.Voltage, LampData.Socket, LampData.ControlGearType, LampData.Efficacy, LampData.IntegratedBallast, LampData.ZVEI, LampData.UtilityFrequency, LampData.RequiredBallast, LampData.BeamAngle, LampData.ColorTemp, LampData.IsHidden, LampData.Shape, LampData.Length, LampData.Width, LampData.Height, LampData.EnergyLabel, LampData.CurrentType, LampData.MaintenanceType
            FROM LanguageDependentInfoType INNER JOIN ((LanguageDependentInfoLink INNER JOIN ((NodeSubType INNER JOIN (((Link INNER JOIN (NodeType INNER JOIN Node ON NodeType.ID = Node.NodeTypeID) ON Link.ParentID = Node.ID) INNER JOIN LampData ON Link.ChildID = LampData.ID) INNER JOIN TableName ON Link.ChildTableNameID = TableName.ID) ON NodeSubType.ID = Node.NodeSubTypeID) INNER JOIN NodeLink ON Node.ID = NodeLink.ChildID) ON LanguageDependentInfoLink.ParentID = Node.ID) INNER JOIN LanguageDependentInfo ON LanguageDependentInfoLink.ChildID = LanguageDependentInfo.ID) ON (LanguageDependentInfoType.ID = LanguageDependentInfo.LanguageDependentInfoTypeID) AND (LanguageDependentInfoType.DialDefined = LanguageDependentInfo.DialDefined)
            GROUP BY Left(LanguageDependentInfo.Content,65000), LanguageDependentInfo.ID, LampData.Load, LampData.IsAbsolutePhotometry, LampData.Flux, LampData.ColorIndex, LampData.CorrectionFactor, LampData.LifeTime, LampData.CIELampTypeID, LampData.EmergencyBallastLumenFactor, LampData.Manufacturer, LampData.ILCOS, LanguageDependentInfo.DialDefined, LanguageDependentInfoType.[Label], TableName.Content, NodeType.[Label], NodeSubType.[Label], LanguageDependentInfo.LanguageID, Node.ID, LampData.ID, LampData.CorrectionFactor, LampData.Voltage, LampData.Socket, LampData.ControlGearType, LampData.Efficacy, LampData.IntegratedBallast, LampData.ZVEI, LampData.UtilityFrequency, LampData.RequiredBallast, LampData.BeamAngle, LampData.ColorTemp, LampData.IsHidden, LampData.Shape, LampData.Length, LampData.Width, LampData.Height, LampData.EnergyLabel, LampData.CurrentType, LampData.MaintenanceType
            HAVING (((LanguageDependentInfo.DialDefined)=1) AND ((LanguageDependentInfoType.[Label])=""Name"") AND ((TableName.Content)=""LampData"") AND ((NodeType.[Label])=""Geometry"") AND ((NodeSubType.[Label])=""Lamp"") AND ((LanguageDependentInfo.LanguageID)=[LangID:])){0}", includeFakeLamps ? string.Empty : @" AND ((LampData.IsAbsolutePhotometry IS NULL) OR (LampData.IsAbsolutePhotometry <> 1))");

        // Used is the fourth column in this query's SELECT list, which the private overload relies
        // on when it writes index 3.
        return this.GetLampList(langID, transaction, sql);
    }

    /// <summary>
    /// Lists only lamps whose LampData has IsAbsolutePhotometry = 1, with their name and optional
    /// number in langID. Used comes from a separate count subquery, and DISTINCT merges the
    /// duplicate rows produced by the outer NodeLink join.
    /// </summary>
    public DataTable GetFakeLampList(int langID, bool transaction)
    {
        string sql = @"SELECT DISTINCT LampName.Name, Power, IsAbsolutePhotometry, Used, Flux, ColorIndex, LifeTime, CIELampTypeID, EmergencyBallastLumenFactor, Manufacturer, ILCOS, Node.ID, LampData.ID AS LampDataID, CorrectionFactor, Voltage, Socket, ControlGearType, Efficacy, IntegratedBallast, ZVEI, UtilityFrequency, RequiredBallast, BeamAngle, ColorTemp, IsHidden, Shape, Length, Width, Height, EnergyLabel, CurrentType, MaintenanceType, IsReusableLed, LampNumber.Number
                        FROM (((((Node
                        INNER JOIN NodeLink ON Node.ID = NodeLink.ChildID)

                        INNER JOIN (
	                        SELECT Count(NodeLink.ParentID) AS Used, Node.ID AS LampNodeId
	                        FROM Node INNER JOIN NodeLink ON Node.ID = NodeLink.ChildID
	                        GROUP BY Node.ID, Node.NodeSubTypeID, Node.NodeTypeID
	                        HAVING (((Node.NodeSubTypeID)=2) AND ((Node.NodeTypeID)=1))
                        ) AS LampCount ON LampCount.LampNodeId = Node.ID)

                        INNER JOIN (
	                        SELECT Node.ID AS LampNodeId, Load AS Power, IsAbsolutePhotometry, Flux, ColorIndex, LifeTime, CIELampTypeID, EmergencyBallastLumenFactor, Manufacturer, ILCOS, Node.ID, LampData.ID AS LampDataID, CorrectionFactor, Voltage, Socket, ControlGearType, Efficacy, IntegratedBallast, ZVEI, UtilityFrequency, RequiredBallast, BeamAngle, ColorTemp, IsHidden, Shape, Length, Width, Height, EnergyLabel, CurrentType, MaintenanceType, IsReusableLed
	                        FROM (Node
	                        INNER JOIN Link ON Link.ParentID = Node.ID)
	                        INNER JOIN LampData ON Link.ChildID = LampData.ID
	                        WHERE IsAbsolutePhotometry=1 AND Link.ChildTableNameID=12 AND Node.NodeSubTypeID=2 AND Node.NodeTypeID=1
                        ) AS LampData ON LampData.LampNodeId = Node.ID)

                        INNER JOIN (
	                        SELECT Left(Content,65000) AS Name, Node.ID AS LampNodeId, LanguageDependentInfo.ID AS NameID
	                        FROM ((Node
	                        INNER JOIN LanguageDependentInfoLink ON LanguageDependentInfoLink.ParentID = Node.ID)
	                        INNER JOIN LanguageDependentInfo ON LanguageDependentInfoLink.ChildID = LanguageDependentInfo.ID)
	                        WHERE LanguageID=[LangID:] AND Node.NodeSubTypeID=2 AND Node.NodeTypeID=1 AND LanguageDependentInfoTypeID=0
                        ) AS LampName ON LampName.LampNodeId =  Node.ID)

                        LEFT JOIN (
	                        SELECT Left(Content,65000) AS [Number], Node.ID AS LampNodeId, LanguageDependentInfo.ID AS NumberID
	                        FROM ((Node
	                        INNER JOIN LanguageDependentInfoLink ON LanguageDependentInfoLink.ParentID = Node.ID)
	                        INNER JOIN LanguageDependentInfo ON LanguageDependentInfoLink.ChildID = LanguageDependentInfo.ID)
	                        WHERE LanguageID=[LangID:] AND Node.NodeSubTypeID=2 AND Node.NodeTypeID=1 AND LanguageDependentInfoTypeID=1
                        ) AS LampNumber ON LampNumber.LampNodeId =  Node.ID)

                        WHERE (((Node.NodeSubTypeID)=2) AND ((Node.NodeTypeID)=1))";
        // Used stays the fourth column here too, so the shared post-processing below applies
        // unchanged.
        return this.GetLampList(langID, transaction, sql);
    }

    /// <summary>
    /// Post-processes a lamp list in three steps. Lamps whose single parent link comes from parent
    /// ID 0 get Used set to 0, lamps linked to the LampIsDel status are removed, and names are
    /// trimmed. The query must return ID and Used columns, with Used at index 3.
    /// </summary>
    private DataTable GetLampList(int langID, bool transaction, string sqlString)
    {
        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parms = new();
        parms.Add(new OleDatabaseCommandParameter("LangID", System.Data.OleDb.OleDbType.Integer, langID));

        // The table is not disposed here, since it is the return value.
        DataTable queryResult = this.ExecuteDBQuery(sqlString, parms, transaction);
        int rowCount = queryResult.Rows.Count;
        List<int> usedList = new();
        for (int i = 0; i < rowCount; i++)
        {
            int nodeID = Convert.ToInt32(queryResult.Rows[i]["ID"]);
            int used = Convert.ToInt32(queryResult.Rows[i]["Used"]);
            // Only lamps with exactly one parent need the second check; a lamp with two or more
            // parents keeps its count.
            if (used == 1)
            {
                usedList.Add(nodeID);
            }
        }

        // Determine used
        if (usedList.Count > 0)
        {
            // Each batch puts at most numShots IDs into one IN list. The IDs are literals in the
            // SQL, not parameters.
            int numShots = 10000;  // The SQLServer2005 seems to have problems with more than 10000 SQL parameters
            // Example: 25000 IDs give batches 0, 1 and 2, covering 10000, 10000 and 5000 IDs.
            // Exactly 10000 IDs give 9999 / 10000 = 0, so only one batch runs.
            for (int shot = 0; shot <= (usedList.Count - 1) / numShots; shot++) // -1 to prevent unnecessary shot if usedList.Count-1 % numShots == 0
            {
                string usedIDstring = string.Empty;
                foreach (int usedID in usedList.Skip(shot * numShots).Take(numShots))
                {
                    usedIDstring += usedID.ToString() + ",";
                }
                // Removes the comma left after the last ID, so "4,9," becomes "4,9".
                usedIDstring = usedIDstring.TrimEnd(',');
                string sql = @"SELECT NodeLink.ChildID AS ID
                        FROM Node INNER JOIN NodeLink ON Node.ID = NodeLink.ChildID
                        WHERE ((NodeLink.ParentID=0) AND (NodeLink.ChildID In (" + usedIDstring + ")))";
                using DataTable tableResult = this.ExecuteDBQuery(sql, null, transaction);
                int tableRowCount = tableResult.Rows.Count;
                for (int i = 0; i < tableRowCount; i++)
                {
                    int geomId = Convert.ToInt32(tableResult.Rows[i]["ID"]);
                    // Each returned ID is matched against every list row, so the work grows with
                    // the product of both row counts.
                    foreach (DataRow row in queryResult.Rows)
                    {
                        if (Convert.ToInt32(row["ID"]) == geomId)
                        {
                            object[] items = row.ItemArray;
                            // Index 3 is Used. Writing the whole ItemArray back updates the row,
                            // so a lamp whose only parent is node 0 is shown with Used 0.
                            items[3] = 0;
                            row.ItemArray = items;
                        }
                    }
                }
            }
        }

        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parms2 = new();
        var idParam = new OleDatabaseCommandParameter("InfoType", System.Data.OleDb.OleDbType.Integer, (int)StructureEnums.Information.Status);
        // The status value is compared as text, matching DeleteLamp, which stores it as Content
        // through ToString.
        var ownerParam = new OleDatabaseCommandParameter("StatusDeleted", System.Data.OleDb.OleDbType.VarWChar, Convert.ToString((int)StructureEnums.NodeMarkedStates.LampIsDel));
        parms2.Add(idParam);
        parms2.Add(ownerParam);

        using (DataTable queryResult2 = this.ExecuteDBQuery(@"SELECT InformationLink.ParentID AS ID
            FROM (InformationType INNER JOIN Information ON (InformationType.DialDefined = Information.DialDefined) AND (InformationType.ID = Information.InformationTypeID)) INNER JOIN InformationLink ON Information.ID = InformationLink.ChildID
            WHERE (((Information.DialDefined)=1) AND ((Information.InformationTypeID)=[InfoType:]) AND ((Information.Content)=[StatusDeleted:]))", parms2, transaction))
        {
            // Rows are collected first and removed after the loop, because removing rows from the
            // collection while a foreach enumerates it throws InvalidOperationException.
            List<DataRow> deleteAfter = new List<DataRow>();

            foreach (DataRow row in queryResult.Rows)
            {
                foreach (DataRow row2 in queryResult2.Rows)
                {
                    if (Convert.ToInt32(row["ID"]) == Convert.ToInt32(row2["ID"]))
                    {
                        deleteAfter.Add(row);
                        break;
                    }
                }
            }

            foreach (DataRow row in deleteAfter)
            {
                queryResult.Rows.Remove(row);
            }

            foreach (DataRow row in queryResult.Rows)
            {
                // Names are trimmed only after the filtering, on the rows that remain.
                row["Name"] = row["Name"].ToString().Trim();
            }

            return queryResult;
        }
    }

    /// <summary>
    /// Runs the same query as the unfiltered list, restricted to lampNodeIDs through a literal IN
    /// list, then drops lamps marked deleted. Names are not trimmed here, and the Used values are
    /// returned as the query gives them.
    /// </summary>
    public DataTable GetLampList(int langID, List<int> lampNodeIDs, bool transaction, bool includeFakeLamps)
    {
        // An empty list gets -1 added so the IN list remains valid SQL. This changes the caller's
        // list.
        if (lampNodeIDs.Count == 0)
        {
            lampNodeIDs.Add(-1);
        }
        // Example: for IDs 4 and 9 the builder gives "( 4, 9, ", trimming gives "( 4, 9", and the
        // final string is "( 4, 9 )".
        StringBuilder lampNodeString = new("( ");
        foreach (int nodeID in lampNodeIDs)
        {
            _ = lampNodeString.Append(nodeID.ToString() + ", ");
        }
        string IDstring = lampNodeString.ToString();
        IDstring = IDstring.TrimEnd(new char[] { ',', ' ' });
        IDstring += " )";

        string sql = string.Format(@"SELECT Left(LanguageDependentInfo.Content,65000) AS Name, LampData.Load AS Power, LampData.IsAbsolutePhotometry, Count(NodeLink.ParentID) AS Used, LampData.Flux AS Flux, LampData.ColorIndex AS ColorIndex, LampData.LifeTime AS LifeTime, LampData.CIELampTypeID, LampData.EmergencyBallastLumenFactor, LampData.Manufacturer, LampData.ILCOS AS ILCOS, LanguageDependentInfo.DialDefined, LanguageDependentInfoType.[Label], Node.ID, LampData.ID AS LampDataID, LanguageDependentInfo.ID AS NameID, LampData.CorrectionFactor, LampData.Voltage, LampData.Socket, LampData.ControlGearType, LampData.Efficacy, LampData.IntegratedBallast, LampData.ZVEI, LampData.UtilityFrequency, LampData.RequiredBallast, LampData.BeamAngle, LampData.ColorTemp, LampData.IsHidden, LampData.Shape, LampData.Length, LampData.Width, LampData.Height, LampData.EnergyLabel, LampData.CurrentType, LampData.MaintenanceType
            FROM LanguageDependentInfoType INNER JOIN ((LanguageDependentInfoLink INNER JOIN ((NodeSubType INNER JOIN (((Link INNER JOIN (NodeType INNER JOIN Node ON NodeType.ID = Node.NodeTypeID) ON Link.ParentID = Node.ID) INNER JOIN LampData ON Link.ChildID = LampData.ID) INNER JOIN TableName ON Link.ChildTableNameID = TableName.ID) ON NodeSubType.ID = Node.NodeSubTypeID) INNER JOIN NodeLink ON Node.ID = NodeLink.ChildID) ON LanguageDependentInfoLink.ParentID = Node.ID) INNER JOIN LanguageDependentInfo ON LanguageDependentInfoLink.ChildID = LanguageDependentInfo.ID) ON (LanguageDependentInfoType.ID = LanguageDependentInfo.LanguageDependentInfoTypeID) AND (LanguageDependentInfoType.DialDefined = LanguageDependentInfo.DialDefined)
            GROUP BY Left(LanguageDependentInfo.Content,65000), LanguageDependentInfo.ID, LampData.Load, LampData.IsAbsolutePhotometry, LampData.Flux, LampData.ColorIndex, LampData.CorrectionFactor, LampData.LifeTime, LampData.CIELampTypeID, LampData.EmergencyBallastLumenFactor, LampData.Manufacturer, LampData.ILCOS, LanguageDependentInfo.DialDefined, LanguageDependentInfoType.[Label], TableName.Content, NodeType.[Label], NodeSubType.[Label], LanguageDependentInfo.LanguageID, Node.ID, LampData.ID, LampData.CorrectionFactor, LampData.Voltage, LampData.Socket, LampData.ControlGearType, LampData.Efficacy, LampData.IntegratedBallast, LampData.ZVEI, LampData.UtilityFrequency, LampData.RequiredBallast, LampData.BeamAngle, LampData.ColorTemp, LampData.IsHidden, LampData.Shape, LampData.Length, LampData.Width, LampData.Height, LampData.EnergyLabel, LampData.CurrentType, LampData.MaintenanceType
            HAVING (((LanguageDependentInfo.DialDefined)=1) AND ((LanguageDependentInfoType.[Label])=""Name"") AND ((TableName.Content)=""LampData"") AND ((NodeType.[Label])=""Geometry"") AND ((NodeSubType.[Label])=""Lamp"") AND ((LanguageDependentInfo.LanguageID)=[LangID:]) AND (Node.ID IN " + IDstring + ")){0}", includeFakeLamps ? string.Empty : @" AND ((LampData.IsAbsolutePhotometry IS NULL) OR (LampData.IsAbsolutePhotometry <> 1))");

        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parms = new();
        parms.Add(new OleDatabaseCommandParameter("LangID", System.Data.OleDb.OleDbType.Integer, langID));
        // The caller owns the returned table; it is not disposed here.
        DataTable queryResult = this.ExecuteDBQuery(sql, parms, transaction);
        int rowCount = queryResult.Rows.Count;
        List<int> usedList = new();
        for (int i = 0; i < rowCount; i++)
        {
            int nodeID = Convert.ToInt32(queryResult.Rows[i]["ID"]);
            int used = Convert.ToInt32(queryResult.Rows[i]["Used"]);
            if (used == 1)
            {
                usedList.Add(nodeID);
            }
        }

        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parms2 = new();
        var idParam = new OleDatabaseCommandParameter("InfoType", System.Data.OleDb.OleDbType.Integer, (int)StructureEnums.Information.Status);
        var ownerParam = new OleDatabaseCommandParameter("StatusDeleted", System.Data.OleDb.OleDbType.Integer, Convert.ToString((int)StructureEnums.NodeMarkedStates.LampIsDel));
        parms2.Add(idParam);
        parms2.Add(ownerParam);

        using (DataTable queryResult2 = this.ExecuteDBQuery(@"SELECT InformationLink.ParentID AS ID
            FROM (InformationType INNER JOIN Information ON (InformationType.DialDefined = Information.DialDefined) AND (InformationType.ID = Information.InformationTypeID)) INNER JOIN InformationLink ON Information.ID = InformationLink.ChildID
            WHERE (((Information.DialDefined)=1) AND ((Information.InformationTypeID)=[InfoType:]) AND ((Information.Content)=[StatusDeleted:]))", parms2, transaction))
        {
            // Same collect-then-remove pattern as the private overload, and for the same
            // enumeration reason.
            List<DataRow> deleteAfter = new List<DataRow>();

            foreach (DataRow row in queryResult.Rows)
            {
                foreach (DataRow row2 in queryResult2.Rows)
                {
                    if (Convert.ToInt32(row["ID"]) == Convert.ToInt32(row2["ID"]))
                    {
                        deleteAfter.Add(row);
                        break;
                    }
                }
            }

            foreach (DataRow row in deleteAfter)
            {
                queryResult.Rows.Remove(row);
            }

            return queryResult;
        }
    }

    /// <summary>
    /// Does the opposite filtering: it runs the lamp list query without any IsAbsolutePhotometry
    /// condition and keeps only lamps linked to the LampIsDel status. The query has no
    /// IsAbsolutePhotometry column, so Used is its third column, and Used is not adjusted.
    /// </summary>
    public DataTable GetDeletedLampList(int langID, bool transaction)
    {
        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parms = new();
        parms.Add(new OleDatabaseCommandParameter("LangID", System.Data.OleDb.OleDbType.Integer, langID));

        DataTable queryResult = this.ExecuteDBQuery(@"SELECT Left(LanguageDependentInfo.Content,65000) AS Name, LampData.Load AS Power, Count(NodeLink.ParentID) AS Used, LampData.Flux AS Flux, LampData.ColorIndex AS ColorIndex, LampData.LifeTime AS LifeTime, LampData.CIELampTypeID, LampData.EmergencyBallastLumenFactor, LampData.Manufacturer, LampData.ILCOS AS ILCOS, LanguageDependentInfo.DialDefined, LanguageDependentInfoType.[Label], Node.ID, LampData.ID AS LampDataID, LanguageDependentInfo.ID AS NameID, LampData.CorrectionFactor, LampData.Voltage, LampData.Socket, LampData.ControlGearType, LampData.Efficacy, LampData.IntegratedBallast, LampData.ZVEI, LampData.UtilityFrequency, LampData.RequiredBallast, LampData.BeamAngle, LampData.ColorTemp, LampData.IsHidden, LampData.Shape, LampData.Length, LampData.Width, LampData.Height, LampData.EnergyLabel, LampData.CurrentType, LampData.MaintenanceType
            FROM LanguageDependentInfoType INNER JOIN ((LanguageDependentInfoLink INNER JOIN ((NodeSubType INNER JOIN (((Link INNER JOIN (NodeType INNER JOIN Node ON NodeType.ID = Node.NodeTypeID) ON Link.ParentID = Node.ID) INNER JOIN LampData ON Link.ChildID = LampData.ID) INNER JOIN TableName ON Link.ChildTableNameID = TableName.ID) ON NodeSubType.ID = Node.NodeSubTypeID) INNER JOIN NodeLink ON Node.ID = NodeLink.ChildID) ON LanguageDependentInfoLink.ParentID = Node.ID) INNER JOIN LanguageDependentInfo ON LanguageDependentInfoLink.ChildID = LanguageDependentInfo.ID) ON (LanguageDependentInfoType.ID = LanguageDependentInfo.LanguageDependentInfoTypeID) AND (LanguageDependentInfoType.DialDefined = LanguageDependentInfo.DialDefined)
            GROUP BY Left(LanguageDependentInfo.Content,65000), LanguageDependentInfo.ID, LampData.Load, LampData.Flux, LampData.ColorIndex, LampData.CorrectionFactor, LampData.LifeTime, LampData.CIELampTypeID, LampData.EmergencyBallastLumenFactor, LampData.Manufacturer, LampData.ILCOS, LanguageDependentInfo.DialDefined, LanguageDependentInfoType.[Label], TableName.Content, NodeType.[Label], NodeSubType.[Label], LanguageDependentInfo.LanguageID, Node.ID, LampData.ID, LampData.CorrectionFactor, LampData.Voltage, LampData.Socket, LampData.ControlGearType, LampData.Efficacy, LampData.IntegratedBallast, LampData.ZVEI, LampData.UtilityFrequency, LampData.RequiredBallast, LampData.BeamAngle, LampData.ColorTemp, LampData.IsHidden, LampData.Shape, LampData.Length, LampData.Width, LampData.Height, LampData.EnergyLabel, LampData.CurrentType, LampData.MaintenanceType
            HAVING (((LanguageDependentInfo.DialDefined)=1) AND ((LanguageDependentInfoType.[Label])=""Name"") AND ((TableName.Content)=""LampData"") AND ((NodeType.[Label])=""Geometry"") AND ((NodeSubType.[Label])=""Lamp"") AND ((LanguageDependentInfo.LanguageID)=[LangID:]))", parms, transaction);


        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parms2 = new();
        var idParam = new OleDatabaseCommandParameter("InfoType", System.Data.OleDb.OleDbType.Integer, (int)StructureEnums.Information.Status);
        var ownerParam = new OleDatabaseCommandParameter("StatusDeleted", System.Data.OleDb.OleDbType.VarWChar, Convert.ToString((int)StructureEnums.NodeMarkedStates.LampIsDel));
        parms2.Add(idParam);
        parms2.Add(ownerParam);

        using (DataTable queryResult2 = this.ExecuteDBQuery(@"SELECT InformationLink.ParentID AS ID
            FROM (InformationType INNER JOIN Information ON (InformationType.DialDefined = Information.DialDefined) AND (InformationType.ID = Information.InformationTypeID)) INNER JOIN InformationLink ON Information.ID = InformationLink.ChildID
            WHERE (((Information.DialDefined)=1) AND ((Information.InformationTypeID)=[InfoType:]) AND ((Information.Content)=[StatusDeleted:]))", parms2, transaction))
        {
            List<DataRow> deleteAfter = new List<DataRow>();

            foreach (DataRow row in queryResult.Rows)
            {
                // found records whether the row's ID is among the parents of the deleted status;
                // rows that are not found are removed.
                bool found = false;
                foreach (DataRow row2 in queryResult2.Rows)
                {
                    if (Convert.ToInt32(row["ID"]) == Convert.ToInt32(row2["ID"]))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    deleteAfter.Add(row);
                }
            }

            foreach (DataRow row in deleteAfter)
            {
                queryResult.Rows.Remove(row);
            }

            return queryResult;
        }
    }

    /// <summary>
    /// Searchs recursive all lamps from one node
    /// </summary>    
    /// <returns></returns>
    public List<int> SearchLampNodes(int NodeID, bool transaction)
    {
        // Searches depth-first down from NodeID. Sub-nodes that are not Geometry are searched
        // recursively, Geometry/Lamp sub-nodes are collected, and other Geometry sub-nodes end
        // that branch. List.Contains drops duplicates, and the result keeps the order in which
        // lamps are first found.
        StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
        List<int> returnValue = new List<int>();
        IList<Node> subNodes = structureRepository.GetSubNodes(NodeID, transaction);
        foreach (Node subNode in subNodes)
        {
            if (subNode.Type != NodeTypes.Geometry)
            {
                List<int> recursionResult = this.SearchLampNodes(subNode.Id, transaction);
                foreach (int resultID in recursionResult)
                {
                    // The Contains check is linear, so merging recursive results costs time in
                    // proportion to the number of lamps already found.
                    if (!returnValue.Contains(resultID))
                    {
                        returnValue.Add(resultID);
                    }
                }
            }
            else
            {
                if (subNode.Type == NodeTypes.Geometry && subNode.SubType == NodeSubTypes.Lamp)
                {
                    if (!returnValue.Contains(subNode.Id)) { returnValue.Add(subNode.Id); }
                }
            }
        }
        return returnValue;
    }

    /// <summary>
    /// if the given lamp is used in a product/module that is not marked as deleted true is returned, else false
    /// </summary>    
    /// <returns></returns>
    public bool IsLampUsed(int lampNodeID, bool transaction)
    {
        // Follows the nodes GetTopNodes returns. A node that is neither Article nor Module is
        // followed further by recursion. An Article whose status lacks the ArticleStateDeleted
        // bit, or a Module not marked deleted, makes the lamp used. Returns on the first hit, and
        // false if there is none.
        StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
        ArticleRepository articleRepository = Locator.Resolve<ArticleRepository>();
        IList<Node> topNodes = structureRepository.GetTopNodes(lampNodeID, transaction);
        foreach (Node node in topNodes)
        {
            if (node.Type != NodeTypes.Article && node.Type != NodeTypes.Module)
            {
                bool recursionResult = this.IsLampUsed(node.Id, transaction);
                if (recursionResult) { return true; }
            }

            else if (node.Type == NodeTypes.Article || node.Type == NodeTypes.Module)
            {
                if (node.Type == NodeTypes.Article)
                {
                    int articleState = articleRepository.GetArticleStatus(node.Id, transaction);
                    // Only the ArticleStateDeleted bit is tested, so a status that contains that
                    // bit counts as deleted whatever other bits are set.
                    if ((articleState & (int)NodeMarkedStates.ArticleStateDeleted) != (int)NodeMarkedStates.ArticleStateDeleted)
                    {
                        return true;
                    }
                }
                if (node.Type == NodeTypes.Module)
                {
                    if (!structureRepository.IsNodeMarkedDeleted(node.Id, transaction))
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// if the given lamp is used in products that are not marked as deleted, these products are returned
    /// </summary>
    /// <returns></returns>
    public List<int> LampUsedInProducts(IList<Node> TopNodes, int lampNodeID, bool transaction)
    {
        // Collects non-deleted Articles among topNodes, and among the nodes above every
        // non-Article through the single-argument overload. lampNodeID is not read here. Results
        // from recursion are added with AddRange and no Contains check, so an article reached by
        // two paths can appear twice.
        ArticleRepository articleRepository = Locator.Resolve<ArticleRepository>();
        List<int> returnValue = new List<int>();
        foreach (Node node in TopNodes)
        {
            if (node.Type != NodeTypes.Article)
            {
                // Modules are not a stopping point here; they are searched further like any other
                // node that is not an Article.
                returnValue.AddRange(this.LampUsedInProducts(node.Id, transaction));
            }

            else if (node.Type == NodeTypes.Article)
            {
                int articleState = articleRepository.GetArticleStatus(node.Id, transaction);
                if ((articleState & (int)NodeMarkedStates.ArticleStateDeleted) != (int)NodeMarkedStates.ArticleStateDeleted && !returnValue.Contains(node.Id))
                {
                    returnValue.Add(node.Id);
                }
            }
        }
        return returnValue;
    }

    /// <summary>
    /// Entry point: fetches the nodes GetTopNodes returns for the lamp and passes them to the list
    /// overload, which calls back here for each node that is not an Article.
    /// </summary>
    public List<int> LampUsedInProducts(int lampNodeID, bool transaction)
    {
        StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
        IList<Node> TopNodes = structureRepository.GetTopNodes(lampNodeID, transaction);
        return this.LampUsedInProducts(TopNodes, lampNodeID, transaction);
    }

    /// <summary>
    /// if the given lamp is used in modules that are not marked as deleted, these modules are returned
    /// </summary>
    /// <returns></returns>
    public List<int> LampUsedInModules(IList<Node> topNodes, int lampNodeID, bool transaction)
    {
        // The same walk for Modules. Nodes that are not Modules are searched further through the
        // single-argument overload, and non-deleted Modules are collected. Unlike the product
        // search, every ID here is added only once.
        StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
        List<int> returnValue = new List<int>();
        foreach (Node node in topNodes)
        {
            if (node.Type != NodeTypes.Module)
            {
                List<int> result = this.LampUsedInModules(node.Id, transaction);
                foreach (int id in result)
                {
                    if (!returnValue.Contains(id))
                    {
                        returnValue.Add(id);
                    }
                }
            }
            // Is subnode a module?
            else if (node.Type == NodeTypes.Module)
            {
                // A deleted module ends its branch without being added, and nothing above it is
                // searched.
                if (!structureRepository.IsNodeMarkedDeleted(node.Id, transaction) && !returnValue.Contains(node.Id))
                {
                    returnValue.Add(node.Id);
                }
            }
        }
        return returnValue;
    }

    public List<int> LampUsedInModules(int lampNodeID, bool transaction)
    {
        StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
        // Entry point that mirrors LampUsedInProducts, starting from the nodes GetTopNodes returns
        // for the lamp.
        IList<Node> topNodes = structureRepository.GetTopNodes(lampNodeID, transaction);
        return this.LampUsedInModules(topNodes, lampNodeID, transaction);
    }

    public bool IsDeletedLamp(int nodeId)
    {
        // Tests whether the node, with the node type and sub-type in the query, has any
        // information link of the query's information type. The information content is not
        // compared, unlike the LampIsDel filters in the list methods. The query passes false for
        // the transaction flag.
        OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parms = new();
        parms.Add(new OleDatabaseCommandParameter("LampNodeId:", System.Data.OleDb.OleDbType.Integer, nodeId));

        using DataTable result = this.ExecuteDBQuery(@"SELECT IIf(Count(Node.ID)=0,'false','true') AS IsDeletedLamp
            FROM (Node INNER JOIN InformationLink AS link ON Node.ID = link.ParentID) INNER JOIN Information AS info ON link.ChildID = info.ID
            WHERE (((Node.ID)=[LampNodeId:]) AND ((Node.NodeTypeID)=1) AND ((Node.NodeSubTypeID)=2) AND ((info.InformationTypeID)=8));", parms, false);
        // An aggregate query returns one row, so this guard matters only if none comes back.
        if (result.Rows.Count > 0)
        {
            // IIf yields the text 'true' or 'false', and only 'true' reads as deleted.
            return result.Rows[0][0].ToString() == "true";
        }
        return false;
    }
}

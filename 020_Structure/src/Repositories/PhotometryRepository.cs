/*
 * Writes a light-emitting object's photometry to two tables. SavePhotometryData inserts or updates
 * one PhotometryData row and returns its id. Maintenance factors are shared by value:
 * CheckPhotometryMFInDB finds a row holding exactly the same five values, and SavePhotometryMF
 * inserts a new row without checking, so callers share a row by using the id from the check and
 * saving only when it returns -1. Ids for new rows come from StructureRepository.GetNextFreeId,
 * and each statement runs under the caller's transaction flag.
 */
using System;
using System.Data;
using System.Data.OleDb;
using Dial.Data.OleDatabases;

namespace Structure.Repositories
{
    /// <summary>
    /// The photometry rows of a light-emitting object: its PhotometryData row (position, rotation,
    /// light distribution, factors) and its maintenance factor rows (LightEmittingObjMF), which
    /// are shared by value between objects.
    /// </summary>
    internal class PhotometryRepository : DataRepository
    {
        public PhotometryRepository(DBI dbi) : base(dbi)
        {
        }

        /// <summary>
        /// ID -1 inserts a new row under the next free id; any other ID updates that row. Returns
        /// the row's id.
        /// </summary>
        public int SavePhotometryData(PhotometryData photoData, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            string statement;
            if (photoData.ID == -1)
            {
                // The ID column is written explicitly, so the id is fetched before the INSERT;
                // from here on photoData carries it and the method returns it.
                photoData.ID = structureRepository.GetNextFreeId("PhotometryData", transaction);
                statement = "INSERT INTO PhotometryData (PosX, PosY, PosZ, RotX, RotY, RotZ, LumDistTypeID, DimValue, Emergency, CIELightEmittingObjTypeID, ParasiticPower, FluxCorrectionFactor, LampCanOverridePhotometry, LampUpdateFlag, LDTInsertionSide, ID) VALUES ([PosX:], [PosY:], [PosZ:], [RotX:], [RotY:], [RotZ:], [LumDistTypeID:], [DimValue:], [Emergency:], [CIELightEmittingObjTypeID:], [ParasiticPower:], [FluxCorrectionFactor:], [LampCanOverridePhotometry:], [LampUpdateFlag:], [LDTInsertionSide:], [ID:])";
            }
            else
            {
                // Updates every column except ID, so each stored value is replaced by the object's
                // current one.
                statement = "UPDATE PhotometryData SET PosX=[PosX:], PosY=[PosY:], PosZ=[PosZ:], RotX=[RotX:], RotY=[RotY:], RotZ=[RotZ:], LumDistTypeID=[LumDistTypeID:], DimValue=[DimValue:], Emergency=[Emergency:], CIELightEmittingObjTypeID=[CIELightEmittingObjTypeID:], ParasiticPower=[ParasiticPower:], FluxCorrectionFactor=[FluxCorrectionFactor:], LampCanOverridePhotometry=[LampCanOverridePhotometry:], LampUpdateFlag=[LampUpdateFlag:], LDTInsertionSide=[LDTInsertionSide:] WHERE ID=[ID:]";
            }

            // One collection serves both statements; each placeholder in the INSERT and the UPDATE
            // has a matching entry here, with ID last.
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("PosX", OleDbType.Double, photoData.PosX),
                new OleDatabaseCommandParameter("PosY", OleDbType.Double, photoData.PosY),
                new OleDatabaseCommandParameter("PosZ", OleDbType.Double, photoData.PosZ),
                new OleDatabaseCommandParameter("RotX", OleDbType.Double, photoData.RotX),
                new OleDatabaseCommandParameter("RotY", OleDbType.Double, photoData.RotY),
                new OleDatabaseCommandParameter("RotZ", OleDbType.Double, photoData.RotZ),
                new OleDatabaseCommandParameter("LumDistTypeID", OleDbType.Integer, photoData.LumDistType),
                new OleDatabaseCommandParameter("DimValue", OleDbType.Double, photoData.DimValue),
                new OleDatabaseCommandParameter("Emergency", OleDbType.Boolean, photoData.Emergency),
                new OleDatabaseCommandParameter("CIELightEmittingObjTypeID", OleDbType.Integer, photoData.CIELightEmittingObjTypeID),
                new OleDatabaseCommandParameter("ParasiticPower", OleDbType.Double, photoData.ParasiticPower),
                new OleDatabaseCommandParameter("FluxCorrectionFactor", OleDbType.Double, photoData.FluxCorrectionFactor),
                new OleDatabaseCommandParameter("LampCanOverridePhotometry", OleDbType.Boolean, photoData.LampCanOverridePhotometry),
                new OleDatabaseCommandParameter("LampUpdateFlag", OleDbType.Integer, photoData.LampUpdateFlag),
                new OleDatabaseCommandParameter("LDTInsertionSide", OleDbType.Integer, photoData.LDTInsertionSide),
                new OleDatabaseCommandParameter("ID", OleDbType.Integer, photoData.ID)
            };

            // Exactly one affected row is required; an update for an id that has no row affects 0
            // and throws.
            if (ExecuteDBNonQuery(statement, parameters, transaction) != 1)
            {
                throw new Exception("Save PhotometryData failed");
            }

            // The id of the new or updated row, equal to photoData.ID.
            return photoData.ID;
        }

        /// <summary>
        /// The id of a maintenance factor row that holds exactly these values, or -1.
        /// </summary>
        public int CheckPhotometryMFInDB(PhotometryMF photoMf, bool transaction)
        {
            // Five values identify a maintenance factor set; the ID does not take part in the
            // match.
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("MaintenanceInterval", OleDbType.Double, photoMf.MaintenanceInterval),
                new OleDatabaseCommandParameter("VeryClean", OleDbType.Double, photoMf.MFVeryClean),
                new OleDatabaseCommandParameter("Clean", OleDbType.Double, photoMf.MFClean),
                new OleDatabaseCommandParameter("Normal", OleDbType.Double, photoMf.MFNormal),
                new OleDatabaseCommandParameter("Dirty", OleDbType.Double, photoMf.MFDirty)
            };

            // The doubles are compared for exact equality, so 0.8 and 0.8000001 are different sets
            // and the second would later get a row of its own.
            using (DataTable table = ExecuteDBQuery("SELECT ID FROM LightEmittingObjMF WHERE MaintenanceInterval=[MaintenanceInterval:] AND MaintenanceFactorVeryClean=[VeryClean:] AND MaintenanceFactorClean=[Clean:] AND MaintenanceFactorNormal=[Normal:] AND MaintenanceFactorDirty=[Dirty:]", parameters, transaction))
            {
                // When several rows hold the same values, the first returned is used; no match
                // gives -1.
                return table.Rows.Count > 0 ? Convert.ToInt32(table.Rows[0]["ID"]) : -1;
            }
        }

        /// <summary>
        /// Inserts the maintenance factors as a new row under the next free id and returns it.
        /// </summary>
        public int SavePhotometryMF(PhotometryMF photoMf, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            // A fresh id is taken on every call, so calling this for values that are already
            // stored adds a second row with them.
            photoMf.ID = structureRepository.GetNextFreeId("LightEmittingObjMF", transaction);
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
            {
                new OleDatabaseCommandParameter("ID", OleDbType.Integer, photoMf.ID),
                new OleDatabaseCommandParameter("MaintenanceInterval", OleDbType.Double, photoMf.MaintenanceInterval),
                new OleDatabaseCommandParameter("VeryClean", OleDbType.Double, photoMf.MFVeryClean),
                new OleDatabaseCommandParameter("Clean", OleDbType.Double, photoMf.MFClean),
                new OleDatabaseCommandParameter("Normal", OleDbType.Double, photoMf.MFNormal),
                new OleDatabaseCommandParameter("Dirty", OleDbType.Double, photoMf.MFDirty)
            };

            // Exactly one row must be inserted, or the call throws.
            if (ExecuteDBNonQuery("INSERT INTO LightEmittingObjMF (ID, MaintenanceInterval, MaintenanceFactorVeryClean, MaintenanceFactorClean, MaintenanceFactorNormal, MaintenanceFactorDirty) VALUES ([ID:], [MaintenanceInterval:], [VeryClean:], [Clean:], [Normal:], [Dirty:])", parameters, transaction) != 1)
            {
                throw new Exception("Save PhotometryMF failed");
            }

            return photoMf.ID;
        }
    }
}

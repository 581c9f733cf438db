/*
 * Makes the stored sizes of four shape kinds in the Geometry table consistent by copying one
 * dimension into another, chosen by Shape3DID. The four UPDATE statements share one transaction,
 * which is committed only after the last one. Any failure rolls all of them back and is rethrown
 * to the caller.
 */
namespace Structure.FixTools
{
    internal sealed class GeometryFixer : IIssueFixer
    {
        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            using (var dba = new DBA(pathToDatabaseToUpdate, false, connectionStringTemplate))
            {
                try
                {
                    dba.OpenDBConnection();
                    // Covers the four updates below. In the last one, each SWITCH yields SizeX if
                    // it is positive, else SizeY if that is positive, else SizeZ, and all three
                    // columns receive that value. For example, X=0, Y=5, Z=7 leaves 5, 5, 5, and
                    // X=0, Y=0, Z=7 leaves 7, 7, 7.
                    dba.BeginTransaction();

                    // copy heights for triangles and cross shapes
                    // triangle: Triangle_.Geometries.Shape3DID = 32
                    dba.ExecuteDBNonQuery("UPDATE Geometry SET Geometry.SizeZ = Geometry.SizeY WHERE (((Geometry.Shape3DID)=32));", null, true);

                    // cross1: Cross1Geometry.Geometries.Shape3DID = 4
                    dba.ExecuteDBNonQuery("UPDATE Geometry SET Geometry.SizeZ = Geometry.SizeX WHERE (((Geometry.Shape3DID)=4));", null, true);

                    // cross2: Cross2Geometry.Geometries.Shape3DID = 2
                    dba.ExecuteDBNonQuery("UPDATE Geometry SET Geometry.SizeX = Geometry.SizeY WHERE (((Geometry.Shape3DID)=2));", null, true);

                    // copy other dimensions for the optimized ellipsoid
                    // optimized ellipsoid: Ellipsoide_opt_.Geometries.Shape3DID = 8
                    dba.ExecuteDBNonQuery(@"UPDATE Geometry SET
                                        Geometry.SizeX = SWITCH(Geometry.SizeX > 0, Geometry.SizeX, Geometry.SizeY > 0, Geometry.SizeY, true, Geometry.SizeZ),
                                        Geometry.SizeY = SWITCH(Geometry.SizeX > 0, Geometry.SizeX, Geometry.SizeY > 0, Geometry.SizeY, true, Geometry.SizeZ),
                                        Geometry.SizeZ = SWITCH(Geometry.SizeX > 0, Geometry.SizeX, Geometry.SizeY > 0, Geometry.SizeY, true, Geometry.SizeZ)
                                        WHERE (((Geometry.Shape3DID)=8));", null, true);
                    // Commits only after all four statements have succeeded.
                    dba.EndTransaction();
                }
                catch
                {
                    dba.RollBackTransaction();
                    throw;
                }
                finally
                {
                    dba.CloseDBConnection();
                }

            }
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            if (!Helper.IsSecondVersionBigger(versionInformation.LastOpenendWithDmsVersion, "3.11.2.0"))
                return false;

            return true;
        }
    }
}

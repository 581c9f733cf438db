// What the catalogue verbs (structure, datasheet, send, photometry-export) share: a new catalogue
// database and an article's light-emitting object with its equipment and lamp.
using Structure;

namespace Examples
{
    internal static partial class Program
    {
        // A new catalogue database from the template (over any file of that name), open through DBA.
        private static DBA CreateCatalogue(string path)
        {
            DBA.CreateDatabaseFromTemplate(path);
            var dba = new DBA(path);
            dba.OpenDBConnection();
            return dba;
        }

        // A light-emitting object with, in a combination below it, its equipment and lamp.
        private static GeometryCombi LeoCombi(PhotometricGeometry leo, params Geometry[] equipmentAndLamp)
        {
            var lampCombi = new GeometryCombi();
            lampCombi.Geometries.AddRange(equipmentAndLamp);
            var leoCombi = new GeometryCombi();
            leoCombi.Geometries.Add(leo);
            leoCombi.GeometryCombis.Add(lampCombi);
            return leoCombi;
        }
    }
}

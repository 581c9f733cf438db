using System;
using System.IO;
using Structure;

namespace Program.Tests.Net48
{
    /// <summary>
    /// A folder of the test's own under the temp folder, made for each test and deleted after it.
    /// </summary>
    public abstract class TestFolder : IDisposable
    {
        protected string Folder { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        public virtual void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// A catalogue database made from the template (Catalogue.dxb in the test's folder), open
    /// through DBA for the whole test.
    /// </summary>
    public abstract class TestCatalogue : TestFolder
    {
        protected TestCatalogue()
        {
            string path = Path.Combine(Folder, "Catalogue.dxb");
            DBA.CreateDatabaseFromTemplate(path);
            Dba = new DBA(path);
            Dba.OpenDBConnection();
        }

        protected DBA Dba { get; }

        public override void Dispose()
        {
            Dba.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// A lamp saved as a node of its own, then linked where it is used, as catalogue lamps are.
        /// </summary>
        protected LampGeometry SaveLamp(string name, double power, double flux)
        {
            var lamp = new LampGeometry();
            lamp.SetName(0, name);
            lamp.LampData.Power = power;
            lamp.LampData.Flux = flux;
            Dba.SaveLamp(lamp, true);
            lamp.LinkOnly = true;
            return lamp;
        }

        /// <summary>
        /// A light-emitting object with, in a combination below it, its equipment and lamp.
        /// </summary>
        protected static GeometryCombi LeoCombi(PhotometricGeometry leo, params Geometry[] equipmentAndLamp)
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

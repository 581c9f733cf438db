/*
 * Reads and writes one data item stream: the size vector, an Int32 count, then that many LEOs,
 * each streamed by LightEmittingObject itself. Read and Write use the same order, so a written
 * item reads back field for field, and each LEO gets the parent passed to Read.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using M3DToolBox.Abstract;
using M3DToolBox.Abstract.DataItem;
using M3DToolBox.Abstract.LEO;
using M3DToolBox.Extensions;
using M3DToolBox.Impl.LEO;
using M3DToolBox.Impl.MathTypes;

namespace M3DToolBox.Impl.DataItem
{
    /// <summary>
    /// The LightEmittingObjData stream: the data item's size, the number of LEOs, then each LEO.
    /// </summary>
    public class DataItem : IDataItem
    {
        public Vector3D Size { get; set; } = new Vector3D();

        public IList<ILightEmittingObject> Leos { get; set; } = new List<ILightEmittingObject>();

        public void Read(BinaryReader reader, int version, IM3dDescr parent)
        {
            Size = reader.ReadVector3D();
            int count = reader.ReadInt32();
            // LEOs are gathered in a local list and replace Leos only after CheckForParsingError,
            // so a read that throws leaves the old list, though Size has already been overwritten.
            // A count of zero or less reads no LEOs.
            var leos = new List<ILightEmittingObject>();
            for (int i = 0; i < count; i++)
            {
                var leo = new LightEmittingObject(parent);
                leo.Read(reader, version);
                leos.Add(leo);
            }

            reader.CheckForParsingError();
            Leos = leos;
        }

        public void Write(BinaryWriter writer)
        {
            // The stream is sized ahead to end where the last LEO will end: the current position
            // plus the vector, the Int32 count and each LEO's SizeOfStream.
            writer.BaseStream.SetLength(writer.BaseStream.Position + SizeCalculator.SizeOfVector3D + sizeof(int)
                + Leos.Sum(MxdSizeCalculator.SizeOfStream));

            writer.Write(Size);
            writer.Write(Leos.Count);
            for (int i = 0; i < Leos.Count; i++)
            {
                Leos[i].Write(writer);
            }
        }
    }
}

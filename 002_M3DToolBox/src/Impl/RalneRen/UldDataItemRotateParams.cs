using System.IO;
using System.Linq;
using M3DToolBox.Abstract.RalneRen;
using M3DToolBox.Extensions;

namespace M3DToolBox.Impl.RalneRen
{
    /// <summary>
    /// Rotation limits of the X, Y and Z axes (AxisParams[0] to [2]). Each axis is written as a
    /// bool (rotatable) and four doubles: Min, Max, Step, Default.
    /// </summary>
    public class UldDataItemRotateParams : IUldDataItemRotateParams
    {
        private const int AxisCount = 3;

        public AxisData[] AxisParams { get; set; } = { new AxisData(), new AxisData(), new AxisData() };

        /// <summary>
        /// True when any axis may be rotated.
        /// </summary>
        public bool IsRotatable => AxisParams.Any(x => x.IsRotatable);

        public void Read(BinaryReader reader)
        {
            var axisParams = new AxisData[AxisCount];
            for (int i = 0; i < AxisCount; i++)
            {
                axisParams[i] = new AxisData
                {
                    IsRotatable = reader.ReadBoolean(),
                    Min = reader.ReadDouble(),
                    Max = reader.ReadDouble(),
                    Step = reader.ReadDouble(),
                    Default = reader.ReadDouble()
                };
            }

            reader.CheckForParsingError();
            AxisParams = axisParams;
        }

        public void Write(BinaryWriter writer)
        {
            for (int i = 0; i < AxisCount; i++)
            {
                writer.Write(AxisParams[i].IsRotatable);
                writer.Write(AxisParams[i].Min);
                writer.Write(AxisParams[i].Max);
                writer.Write(AxisParams[i].Step);
                writer.Write(AxisParams[i].Default);
            }
        }
    }
}

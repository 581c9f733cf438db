using System;

namespace Structure
{
    /// <summary>
    /// Shape, size (m), position (m) and rotation (degrees) of a named light-emitting object, as a
    /// model or a ULD gives them.
    /// </summary>
    public class LeoGeometryValues
    {
        public LeoGeometryValues(string leoName)
        {
            LeoName = leoName;
        }

        public string LeoName { get; }

        public int Shape2DId { get; set; }

        public double[] Size { get; set; }

        public double[] Position { get; set; }

        public double[] Rotation { get; set; }
    }
}

using System;
using System.Globalization;

namespace M3DToolBox.Impl.MathTypes
{
    /// <summary>
    /// A point, size or rotation in model space. Stored as three little-endian doubles (X, Y, Z).
    /// </summary>
    public class Vector3D
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public Vector3D()
        {
        }

        public Vector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// The COM form: three numbers in X, Y, Z order.
        /// </summary>
        public Vector3D(object[] values)
            : this(Convert.ToDouble(values[0], CultureInfo.InvariantCulture),
                Convert.ToDouble(values[1], CultureInfo.InvariantCulture),
                Convert.ToDouble(values[2], CultureInfo.InvariantCulture))
        {
        }

        /// <summary>
        /// Each component times the factor, as a new vector (e.g. a size in m times 1000 is in mm).
        /// </summary>
        public static Vector3D operator *(Vector3D vector, double factor)
        {
            return new Vector3D(vector.X * factor, vector.Y * factor, vector.Z * factor);
        }
    }
}

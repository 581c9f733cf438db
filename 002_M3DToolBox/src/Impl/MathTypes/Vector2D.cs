namespace M3DToolBox.Impl.MathTypes
{
    /// <summary>
    /// A texture coordinate. Stored as two little-endian doubles (X, Y).
    /// </summary>
    public class Vector2D
    {
        public double X { get; set; }

        public double Y { get; set; }
    }
}

namespace M3DToolBox.Impl.RalneRen
{
    /// <summary>
    /// Rotation limits of one axis of a data item.
    /// </summary>
    public class AxisData
    {
        public bool IsRotatable { get; set; }

        public double Min { get; set; }

        public double Max { get; set; }

        public double Step { get; set; }

        public double Default { get; set; }
    }
}

namespace Structure
{
    /// <summary>
    /// Node types of the geometry group elements, set by their constructors into NodeType.
    /// </summary>
    public static class GroupElementType
    {
        public const int Geometry = 1;
        public const int GeometryGroup = 2;
        public const int GeometryOptional = 3;
        public const int GeometryGroupOptional = 15;
    }
}

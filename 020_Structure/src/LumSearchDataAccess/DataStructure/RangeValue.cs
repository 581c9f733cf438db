/*
 * Mutable value type holding a Min and Max pair, copied on assignment.
 */
namespace Structure.LumSearchDataAccess.DataStructure
{
    public struct RangeValue
    {
        public double Min;
        public double Max;
    }
}

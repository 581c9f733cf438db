/*
 * Values are powers of two, though the enum lacks the Flags attribute.
 */
namespace Structure
{
    public enum LightDirection
    {
        Down = 1,
        Front = 2,
        Side = 4,
    }
}

/*
 * Luminaire kinds with explicit values 0 to 4, Simple being the default.
 */
namespace Structure
{
    public enum LuminaireType
    {
        Simple = 0,
        SimpleWithModel = 1,
        SimpleLED = 2,
        SimpleWithModelLED = 3,
        Complex = 4,
    }
}

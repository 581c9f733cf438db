/*
 * The in modifier lets a modificator of a base type stand in for a derived type.
 */
namespace Structure
{
    public interface IObjectModificator<in T>
    {
        void Modify(T operand);
    }
}

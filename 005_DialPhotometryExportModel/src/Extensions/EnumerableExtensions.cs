/*
 * Copies a sequence by cloning each element into a new list.
 */
using Dial.PhotometryExport.Model.Abstractions;

namespace Dial.PhotometryExport.Model.Extensions;

public static class EnumerableExtensions
{
    public static IEnumerable<T> Clone<T>(this IEnumerable<T> enumerable)
        where T : ICloneable<T>
    {
        // ToList clones eagerly, once, rather than on every enumeration.
        return enumerable.Select(x => x.Clone()).ToList();
    }
}

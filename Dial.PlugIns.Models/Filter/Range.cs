namespace Dial.PlugIns.Models.Filter;

/// <summary>
/// A range selected in the filter; a null bound is open.
/// </summary>
public class Range<T> where T : struct
{
    public T? Min { get; set; }
    public T? Max { get; set; }
}

/// <summary>
/// A whole-number range, e.g. millimetres or kelvin.
/// </summary>
public class Range : Range<int>
{
}

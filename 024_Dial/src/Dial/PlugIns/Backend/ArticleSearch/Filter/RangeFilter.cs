/*
 * Tests one numeric value against an optional inclusive min/max range, in an int and a double
 * variant chosen by the constructor used. Each instance sets only one range field, so the IsMatch
 * overload that doesn't fit the constructor finds its range null and returns true. A range with
 * both ends zero matches every value, and a missing end leaves that side unbounded.
 */
using Dial.PlugIns.Models.Filter;
using Range = Dial.PlugIns.Models.Filter.Range;

namespace Dial.PlugIns.Backend.ArticleSearch.Filter;

/// <summary>
///     This filter represents the numeric filters in the UI: <see cref="Range" />
/// </summary>
// ReSharper disable once InconsistentNaming
internal class RangeFilter
{
    private readonly Range _selectedRangeInt;
    private readonly Dial.PlugIns.Models.Filter.Range<double> _selectedRangeDouble;

    public RangeFilter(Range selectedRange)
    {
        _selectedRangeInt = selectedRange;
    }

    public RangeFilter(Dial.PlugIns.Models.Filter.Range<double> selectedRange)
    {
        _selectedRangeDouble = selectedRange;
    }

    public bool IsMatch(int value)
    {
        if (_selectedRangeInt is null || _selectedRangeInt.Min == 0 && _selectedRangeInt.Max == 0)
            // No model has been selected => All models are matching
            return true;

        // Both ends are inclusive: with Min 100 and Max 200, the values 100 and 200 match and 201
        // does not.
        if (_selectedRangeInt.Min != null && _selectedRangeInt.Max != null)
            return value >= _selectedRangeInt.Min && value <= _selectedRangeInt.Max;

        if (_selectedRangeInt.Min != null && _selectedRangeInt.Max == null)
            return value >= _selectedRangeInt.Min;

        if (_selectedRangeInt.Min == null && _selectedRangeInt.Max != null)
            return value <= _selectedRangeInt.Max;

        return true;
    }

    public bool IsMatch(double value)
    {
        if (_selectedRangeDouble is null || CompareDouble(_selectedRangeDouble.Min, 0) && CompareDouble(_selectedRangeDouble.Max, 0))
            // No model has been selected => All models are matching
            return true;

        if (_selectedRangeDouble.Min != null && _selectedRangeDouble.Max != null)
            return value >= _selectedRangeDouble.Min && value <= _selectedRangeDouble.Max;

        if (_selectedRangeDouble.Min != null && _selectedRangeDouble.Max == null)
            return value >= _selectedRangeDouble.Min;

        if (_selectedRangeDouble.Min == null && _selectedRangeDouble.Max != null)
            return value <= _selectedRangeDouble.Max;

        return true;
    }
    
    /// <summary>
    /// Both values are boxed and compared by value, so 0.0 equals 0, but a null Min or Max never
    /// counts as zero.
    /// </summary>
    private static bool CompareDouble(double? a, double? b)
    {
        return a.HasValue && b.HasValue && Equals(a, b);
    }
}

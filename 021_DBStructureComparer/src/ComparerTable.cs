/*
 * Identifies a table by name alone. Equality and hashing ignore case under the current culture,
 * while sorting is case-sensitive.
 */
using System;

namespace DBStructureComparer;

public class ComparerTable : IEquatable<ComparerTable>, IComparable<ComparerTable>
{
    public ComparerTable(string name)
    {
        Name = name;
    }

    public string Name { get; private set; }

    /// <summary>
    /// This ordering is case-sensitive, so names that Equals treats as the same, such as "Orders"
    /// and "orders", still sort as different.
    /// </summary>
    public int CompareTo(ComparerTable other) => string.Compare(Name, other.Name, StringComparison.CurrentCulture);

    public bool Equals(ComparerTable other) => string.Compare(Name, other.Name, StringComparison.CurrentCultureIgnoreCase) == 0;

    public override bool Equals(object obj) => obj is ComparerTable other && Equals(other);

    public override int GetHashCode() => Name == null ? 0 : StringComparer.CurrentCultureIgnoreCase.GetHashCode(Name);

    public override string ToString() => Name;
}

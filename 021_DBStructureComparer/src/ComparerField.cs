/*
 * Holds one table column's name, type, position, key flag, default and OleDb type. Instances sort
 * by ordinal but count as equal when name and type match without regard to case, so column order
 * and key membership don't affect equality.
 */
using System;
using System.Data.OleDb;

namespace DBStructureComparer;

public class ComparerField : IComparable<ComparerField>, IEquatable<ComparerField>
{
    public ComparerField(string name, string type, int ordinal, bool isPartKey, OleDbType oleDbType)
    {
        // make oledbtype required, when constructing new Comparerfield
        OleDbType = oleDbType;
        _name = name;
        DataType = type;
        Ordinal = ordinal;
        IsPartOfKey = isPartKey;
    }

    public ComparerField(string name, string type, int ordinal, bool isPartOfKey, object? defaultValue, OleDbType oleDbType)
        : this(name, type, ordinal, isPartOfKey, oleDbType)
    {
        Default = defaultValue;
    }

    private string _name;

    public string Name
    {
        // Reading returns the stored name wrapped in brackets, while the setter stores the raw
        // text, so assigning "[a]" reads back as "[[a]]".
        get => $"[{_name}]";
        set => _name = value;
    }

    public string DataType { get; set; }

    public int Ordinal { get; set; }

    public bool IsPartOfKey { get; set; }

    public string IndexName { get; set; }

    public object? Default { get; private set; }

    public OleDbType OleDbType { get; private set; }

    public int CompareTo(ComparerField other) => Ordinal.CompareTo(other.Ordinal);

    /// <summary>
    /// Compares the raw names, not the bracketed ones; ordinal, key flag, index name, default and
    /// OleDbType are ignored.
    /// </summary>
    public bool Equals(ComparerField other)
    {
        // just check if name and type is the same
        if (StringComparer.CurrentCultureIgnoreCase.Equals(_name, other._name)
            && StringComparer.CurrentCultureIgnoreCase.Equals(DataType, other.DataType))
            return true;

        return false;
    }

    public override string ToString() => $"{_name} | {DataType} | {IsPartOfKey} | {Ordinal} | {Default}";
}

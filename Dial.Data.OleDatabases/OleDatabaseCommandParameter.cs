namespace Dial.Data.OleDatabases;

using System;
using System.Data.OleDb;

/// <summary>
/// A value bound to the <c>[Name:]</c> placeholders of a command text. The name may be given as
/// <c>Name</c>, <c>Name:</c> or <c>[Name:]</c>.
/// </summary>
public class OleDatabaseCommandParameter
{
    public OleDatabaseCommandParameter(string name, OleDbType type, object value)
    {
        this.Name = name;
        this.Type = type;
        this.Value = value;
    }

    public string Name { get; }

    public OleDbType Type { get; }

    public object Value { get; }

    /// <summary>
    /// The name without brackets and colon, so "[Name:]", "Name:" and "Name" all give "Name".
    /// </summary>
    internal string PlaceholderName => this.Name.Trim().TrimStart('[').TrimEnd(']').TrimEnd(':');
}

namespace Dial.Data.OleDatabases;

using System;
using System.Data;
using System.Data.OleDb;
using System.Text.RegularExpressions;

/// <summary>
/// One SQL command. Its <c>[Name:]</c> placeholders become positional <c>?</c> markers, and each
/// occurrence is bound, in text order, to the parameter of that name.
/// </summary>
public sealed class OleDatabaseCommand : IDisposable
{
    private static readonly Regex Placeholder = new Regex(@"\[([^\[\]]+):\]", RegexOptions.Compiled);

    private static readonly Regex QueryStart = new Regex(@"^[\s(]*(SELECT|TRANSFORM)\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private readonly OleDbCommand _command;

    /// <summary>
    /// True when the text starts with SELECT or TRANSFORM.
    /// </summary>
    private readonly bool _isQuery;

    public OleDatabaseCommand(OleDbConnection connection, string commandText, OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = null, OleDbTransaction transaction = null)
    {
        this._isQuery = QueryStart.IsMatch(commandText);
        this._command = new OleDbCommand(null, connection, transaction);

        // A placeholder without a parameter of its name stays in the text, and the provider
        // rejects the command.
        this._command.CommandText = Placeholder.Replace(commandText, match =>
        {
            OleDatabaseCommandParameter parameter = parameters?.Find(match.Groups[1].Value);
            if (parameter is null)
                return match.Value;

            this._command.Parameters.Add(new OleDbParameter(parameter.PlaceholderName, parameter.Type) { Value = parameter.Value ?? DBNull.Value });
            return "?";
        });
    }

    /// <summary>
    /// Runs the command: a query returns a <see cref="DataTable"/>, anything else the number of
    /// rows it affected as an <see cref="int"/>.
    /// </summary>
    public object Execute()
        => this._isQuery ? this.ExecuteQuery() : this.ExecuteNonQuery();

    internal DataTable ExecuteQuery()
    {
        DataTable table = new DataTable();
        using (OleDbDataAdapter adapter = new OleDbDataAdapter(this._command))
        {
            adapter.Fill(table);
        }

        return table;
    }

    internal int ExecuteNonQuery()
        => this._command.ExecuteNonQuery();

    public void Dispose()
        => this._command.Dispose();
}

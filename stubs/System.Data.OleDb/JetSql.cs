// Part of the stand-in for the Jet/ACE OLE DB provider (Windows only): rewrites the Jet SQL forms
// SQLite lacks into SQLite's own (TOP n, Left(, DELETE * / t.* FROM, DISTINCTROW, qualified
// SET t.col=, UPDATE ... INNER JOIN ... SET, @@IDENTITY, "text", * and ? in LIKE patterns, text
// columns compared without case, index names per table, ALTER TABLE ... ADD a, b).
namespace System.Data.OleDb;

using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

internal static class JetSql
{
    private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled;

    /// <summary>
    /// A quoted string or a quoted name; each is masked while the statement is rewritten.
    /// </summary>
    private static readonly Regex Quoted = new Regex(@"'(?:[^']|'')*'|""(?:[^""]|"""")*""|\[[^\]]*\]|`[^`]*`", Options);

    /// <summary>
    /// A name: a masked quoted name or a word.
    /// </summary>
    private const string Name = @"(?:\u0001\d+\u0002|\w+)";

    private static readonly Regex Mask = new Regex(@"\u0001(\d+)\u0002", Options);

    private static readonly Regex Top = new Regex(@"^(\s*SELECT\s+(?:DISTINCT\s+)?)TOP\s+(\d+)\s+(.*?)\s*(;?)\s*$", Options);

    private static readonly Regex Delete = new Regex(@"^\s*DELETE\s+(?:(?:\*|(" + Name + @")\.\*)\s+)?FROM\s+(.*?)\s*;?\s*$", Options);

    private static readonly Regex UpdateJoin = new Regex(@"^\s*UPDATE\s+(" + Name + @"(?:\s+AS\s+" + Name + @")?)\s+INNER\s+JOIN\s+(" + Name + @"(?:\s+AS\s+" + Name + @")?)\s+ON\s+(.*?)\s+SET\s+(.*?)(?:\s+WHERE\s+(.*?))?\s*;?\s*$", Options);

    private static readonly Regex QualifiedSet = new Regex(@"((?:\bSET|,)\s*)" + Name + @"\.(" + Name + @"\s*=)", Options);

    private static readonly Regex CreateTable = new Regex(@"^(\s*CREATE\s+TABLE\s+" + Name + @"\s*\()(.*)\)\s*;?\s*$", Options);

    private static readonly Regex AddColumns = new Regex(@"^\s*ALTER\s+TABLE\s+(" + Name + @")\s+ADD\s+(?:COLUMN\s+)?(?!CONSTRAINT\b)(.*?)\s*;?\s*$", Options);

    private static readonly Regex CreateIndex = new Regex(@"^(\s*CREATE\s+(?:UNIQUE\s+)?INDEX\s+)(" + Name + @")(\s+ON\s+)(" + Name + @")", Options);

    private static readonly Regex DropIndex = new Regex(@"^\s*DROP\s+INDEX\s+(" + Name + @")\s+ON\s+(" + Name + @")\s*;?\s*$", Options);

    private static readonly Regex Like = new Regex(@"(\bLIKE\s+)\u0001(\d+)\u0002", Options);

    /// <summary>
    /// The SQLite text of a Jet statement.
    /// </summary>
    internal static string Translate(string jetSql)
    {
        List<string> quoted = new List<string>();
        string sql = Quoted.Replace(jetSql, match =>
        {
            quoted.Add(match.Value);
            return "\u0001" + (quoted.Count - 1) + "\u0002";
        });

        // The positional ? markers are numbered (@p1, @p2, ...), so the rewrites below may move them.
        int marker = 0;
        sql = Regex.Replace(sql, @"\?", _ => "@p" + ++marker);

        // In a LIKE pattern Jet's * and ? are SQLite's % and _.
        sql = Like.Replace(sql, match =>
        {
            int index = int.Parse(match.Groups[2].Value);
            quoted[index] = quoted[index].Replace('*', '%').Replace('?', '_');
            return match.Value;
        });

        sql = Regex.Replace(sql, @"@@IDENTITY", "last_insert_rowid()", Options);
        sql = Regex.Replace(sql, @"\bDISTINCTROW\s+", string.Empty, Options);
        sql = Regex.Replace(sql, @"\bLEFT\s*\(", "JETLEFT(", Options);
        sql = Top.Replace(sql, "$1$3 LIMIT $2$4");

        Match match = Delete.Match(sql);
        if (match.Success)
        {
            string rest = match.Groups[2].Value;
            // A delete through a join removes the rows of the starred table (else the first).
            string table = match.Groups[1].Success ? match.Groups[1].Value : Regex.Match(rest, @"^\(*\s*(" + Name + ")").Groups[1].Value;
            sql = Regex.IsMatch(rest, @"\bJOIN\b", Options)
                ? $"DELETE FROM {table} WHERE rowid IN (SELECT {table}.rowid FROM {rest})"
                : $"DELETE FROM {rest}";
        }

        if (Regex.IsMatch(sql, @"^\s*UPDATE\b", Options))
        {
            sql = QualifiedSet.Replace(sql, "$1$2");
            match = UpdateJoin.Match(sql);
            if (match.Success)
            {
                string where = match.Groups[5].Success ? $"({match.Groups[3].Value}) AND ({match.Groups[5].Value})" : match.Groups[3].Value;
                sql = $"UPDATE {match.Groups[1].Value} SET {match.Groups[4].Value} FROM {match.Groups[2].Value} WHERE {where}";
            }
        }

        match = CreateTable.Match(sql);
        if (match.Success)
            sql = match.Groups[1].Value + string.Join(",", SplitTopLevel(match.Groups[2].Value).Select(WithCollation)) + ")";

        match = AddColumns.Match(sql);
        if (match.Success)
            sql = string.Join("; ", SplitTopLevel(match.Groups[2].Value).Select(column => $"ALTER TABLE {match.Groups[1].Value} ADD COLUMN {WithCollation(column)}"));

        // SQLite's index names are unique per file, Jet's per table: the table's name goes first.
        sql = CreateIndex.Replace(sql, index => index.Groups[1].Value + IndexName(Unmask(index.Groups[4].Value, quoted), Unmask(index.Groups[2].Value, quoted)) + index.Groups[3].Value + index.Groups[4].Value);
        match = DropIndex.Match(sql);
        if (match.Success)
            sql = "DROP INDEX " + IndexName(Unmask(match.Groups[2].Value, quoted), Unmask(match.Groups[1].Value, quoted));

        return Mask.Replace(sql, masked => StringLiteral(quoted[int.Parse(masked.Groups[1].Value)]));
    }

    /// <summary>
    /// The SQLite name of a Jet index.
    /// </summary>
    internal static string IndexName(string table, string index)
        => "[" + table + "_" + index + "]";

    /// <summary>
    /// The parts of a list separated by commas outside parentheses.
    /// </summary>
    internal static List<string> SplitTopLevel(string list)
    {
        List<string> parts = new List<string>();
        StringBuilder part = new StringBuilder();
        int depth = 0;
        foreach (char c in list)
        {
            depth += c == '(' ? 1 : c == ')' ? -1 : 0;
            if (c == ',' && depth == 0)
            {
                parts.Add(part.ToString().Trim());
                part.Clear();
            }
            else
            {
                part.Append(c);
            }
        }

        parts.Add(part.ToString().Trim());
        return parts;
    }

    /// <summary>
    /// A column definition ("Name TYPE ...") with NOCASE added when its type is text.
    /// </summary>
    private static string WithCollation(string definition)
    {
        Match column = Regex.Match(definition, @"^" + Name + @"\s+(\w+)", Options);
        if (!column.Success || Regex.IsMatch(definition, @"\bCOLLATE\b", Options))
            return definition;

        return definition + JetTypes.Collation(column.Groups[1].Value);
    }

    /// <summary>
    /// A masked name without its quotes.
    /// </summary>
    private static string Unmask(string name, List<string> quoted)
        => Mask.Replace(name, masked => quoted[int.Parse(masked.Groups[1].Value)]).Trim('[', ']', '`');

    /// <summary>
    /// Jet's "text" is a string, as 'text' is in SQLite.
    /// </summary>
    private static string StringLiteral(string quoted)
        => quoted[0] == '"' ? "'" + quoted.Substring(1, quoted.Length - 2).Replace("\"\"", "\"").Replace("'", "''") + "'" : quoted;
}

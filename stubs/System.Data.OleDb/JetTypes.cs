// Part of the stand-in for the Jet/ACE OLE DB provider (Windows only): Jet's column types, read
// from the type names that the SQLite file keeps as they were declared.
namespace System.Data.OleDb;

using System.Text.RegularExpressions;

internal static class JetTypes
{
    private static readonly Regex Length = new Regex(@"\(\s*(\d+)", RegexOptions.Compiled);

    /// <summary>
    /// The provider type of a declared column type: a Jet DDL name (LONG, BIT, TEXT(50), MEMO, ...)
    /// or an OleDbType name (Integer, Date, Binary, ...). Empty when nothing is declared.
    /// </summary>
    internal static OleDbType OleDbTypeOf(string declaredType)
    {
        string name = Regex.Replace(declaredType ?? string.Empty, @"\(.*", string.Empty).Trim().ToUpperInvariant();
        switch (name)
        {
            case "INT":
            case "LONG":
            case "COUNTER":
            case "AUTOINCREMENT":
                return OleDbType.Integer;
            case "BIT":
            case "YESNO":
            case "LOGICAL":
                return OleDbType.Boolean;
            case "FLOAT":
            case "NUMBER":
                return OleDbType.Double;
            case "REAL":
                return OleDbType.Single;
            case "SHORT":
                return OleDbType.SmallInt;
            case "BYTE":
            case "TINYINT":
                return OleDbType.UnsignedTinyInt;
            case "MONEY":
                return OleDbType.Currency;
            case "DATETIME":
            case "TIME":
            case "TIMESTAMP":
                return OleDbType.Date;
            case "TEXT":
            case "MEMO":
            case "LONGTEXT":
            case "NOTE":
            case "NVARCHAR":
                return OleDbType.WChar;
            case "LONGBINARY":
            case "OLEOBJECT":
            case "IMAGE":
            case "BLOB":
                return OleDbType.Binary;
        }

        if (!Regex.IsMatch(name, "^[A-Z]+$") || !Enum.TryParse(name, true, out OleDbType type))
            return OleDbType.Empty;

        switch (type)
        {
            case OleDbType.Char:
            case OleDbType.VarChar:
            case OleDbType.VarWChar:
            case OleDbType.LongVarChar:
            case OleDbType.LongVarWChar:
            case OleDbType.BSTR:
                return OleDbType.WChar;
            case OleDbType.VarBinary:
            case OleDbType.LongVarBinary:
                return OleDbType.Binary;
            default:
                return type;
        }
    }

    /// <summary>
    /// The .NET type Jet returns for a provider type; null for one without a declared type.
    /// </summary>
    internal static Type ClrTypeOf(OleDbType type)
    {
        switch (type)
        {
            case OleDbType.Integer: return typeof(int);
            case OleDbType.SmallInt: return typeof(short);
            case OleDbType.UnsignedTinyInt: return typeof(byte);
            case OleDbType.BigInt: return typeof(long);
            case OleDbType.Boolean: return typeof(bool);
            case OleDbType.Double: return typeof(double);
            case OleDbType.Single: return typeof(float);
            case OleDbType.Currency:
            case OleDbType.Decimal:
            case OleDbType.Numeric: return typeof(decimal);
            case OleDbType.Date: return typeof(DateTime);
            case OleDbType.WChar: return typeof(string);
            case OleDbType.Binary: return typeof(byte[]);
            case OleDbType.Guid: return typeof(Guid);
            default: return null;
        }
    }

    /// <summary>
    /// The maximum length Jet reports for a text column: the declared one, 0 for memo, else 255.
    /// </summary>
    internal static int MaximumLength(string declaredType)
    {
        Match length = Length.Match(declaredType);
        if (length.Success)
            return int.Parse(length.Groups[1].Value);

        return Regex.IsMatch(declaredType, "MEMO|LONG|NOTE", RegexOptions.IgnoreCase) ? 0 : 255;
    }

    /// <summary>
    /// Jet compares text without regard to case; a text column therefore gets SQLite's NOCASE.
    /// </summary>
    internal static string Collation(string declaredType)
        => OleDbTypeOf(declaredType) == OleDbType.WChar ? " COLLATE NOCASE" : string.Empty;
}

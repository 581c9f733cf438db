// Part of the stand-in for the Jet/ACE OLE DB provider (Windows only): the Jet functions SQLite
// lacks (Left, First, StrComp, Switch), registered with SQLite before a file is opened.
namespace System.Data.OleDb;

using Mono.Data.Sqlite;

internal static class JetFunctions
{
    internal static void Register()
    {
        SqliteFunction.RegisterFunction(typeof(JetLeft));
        SqliteFunction.RegisterFunction(typeof(JetFirst));
        SqliteFunction.RegisterFunction(typeof(JetStrComp));
        SqliteFunction.RegisterFunction(typeof(JetSwitch));
    }

    private static bool IsNull(object value)
        => value is null || value == DBNull.Value;

    /// <summary>
    /// Left(text, n); LEFT is a keyword in SQLite, so the translation calls it JETLEFT.
    /// </summary>
    [SqliteFunction(Name = "JETLEFT", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal sealed class JetLeft : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (IsNull(args[0]))
                return null;

            string text = Convert.ToString(args[0]);
            int length = Convert.ToInt32(args[1]);
            return text.Length <= length ? text : text.Substring(0, length);
        }
    }

    /// <summary>
    /// First(value): the value of the group's first row.
    /// </summary>
    [SqliteFunction(Name = "FIRST", Arguments = 1, FuncType = FunctionType.Aggregate)]
    internal sealed class JetFirst : SqliteFunction
    {
        public override void Step(object[] args, int stepNumber, ref object contextData)
        {
            if (stepNumber == 1)
                contextData = args[0];
        }

        public override object Final(object contextData)
            => contextData;
    }

    /// <summary>
    /// StrComp(a, b[, compare]): -1, 0 or 1; compare 0 (the default) is binary, 1 ignores case.
    /// </summary>
    [SqliteFunction(Name = "STRCOMP", Arguments = -1, FuncType = FunctionType.Scalar)]
    internal sealed class JetStrComp : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (IsNull(args[0]) || IsNull(args[1]))
                return null;

            bool ignoreCase = args.Length > 2 && Convert.ToInt32(args[2]) == 1;
            int result = string.Compare(Convert.ToString(args[0]), Convert.ToString(args[1]), ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
            return Math.Sign(result);
        }
    }

    /// <summary>
    /// Switch(condition1, value1, condition2, value2, ...): the value of the first true condition.
    /// </summary>
    [SqliteFunction(Name = "SWITCH", Arguments = -1, FuncType = FunctionType.Scalar)]
    internal sealed class JetSwitch : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (!IsNull(args[i]) && Convert.ToDouble(args[i]) != 0)
                    return args[i + 1];
            }

            return null;
        }
    }
}

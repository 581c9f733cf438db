/*
 * Error categories numbered in steps of 100, with Unknown as zero.
 */
namespace Structure
{
    public enum ErrorClass
    {
        Unknown = 0,
        DebugInfo = 100,
        DebugWarning = 200,
        Warning = 300,
        Error = 400,
        Crashlog = 500,
    }
}

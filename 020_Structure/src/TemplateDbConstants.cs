/*
 * Holds version number 29 as a const, so callers compile the value in.
 */
namespace Structure
{
    public static class TemplateDbConstants
    {
        public const int IncrementalDatabaseVersion = 29;
    }
}

/*
 * Compacts a Jet database into a new file through the JRO engine, exiting with code 1 for a wrong
 * argument count or a missing source file and 0 otherwise.
 */
using System;

namespace Structure.RepairAndCompressConsole
{
    internal static class Program
    {
        #region Methods

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Environment.Exit(1);
            }

            RepairAndCompact(args[0], args[1]);

            Environment.Exit(0);
        }

        private static void RepairAndCompact(string dbPath, string newPath)
        {
            if (!System.IO.File.Exists(dbPath))
            {
                Environment.Exit(1);
            }

            JRO.JetEngine jet = new JRO.JetEngineClass();

            // Each path is wrapped as a bare Data Source connection string; an exception thrown
            // here escapes Main before Exit(0) is reached.
            jet.CompactDatabase("Data Source=" + dbPath, "Data Source=" + newPath);
        }

        #endregion
    }
}

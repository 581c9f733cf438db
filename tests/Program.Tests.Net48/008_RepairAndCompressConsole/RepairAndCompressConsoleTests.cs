/*
 * Runs the repair-and-compress console as a separate mono process and checks its exit codes. It
 * must return 0 after compacting a SQLite source into a target that keeps the rows. It must return
 * 1 for a single argument or a missing source, and in the missing-source case no target is
 * written. Query opens a new SQLite connection per call and returns the first column of the first
 * row.
 */
using System;
using System.Diagnostics;
using System.IO;
using Mono.Data.Sqlite;
using Xunit;

namespace Program.Tests.Net48.RepairAndCompressConsole
{
    public class RepairAndCompressConsoleTests : TestFolder
    {
        [Fact]
        public void CompactsTheDatabaseIntoTheTargetAndExitsZero()
        {
            string source = Path.Combine(Folder, "Catalogue.dxb");
            string target = Path.Combine(Folder, "Compacted.dxb");
            // Creating the source through Query leaves an Article table with two rows.
            Query(source, "CREATE TABLE Article (Id INTEGER, Name TEXT); INSERT INTO Article VALUES (1, 'Downlight'), (2, 'Spot');");

            Assert.Equal(0, Run(source, target));
            // SQLite returns COUNT(*) as a 64-bit integer, hence 2L.
            Assert.Equal(2L, Query(target, "SELECT COUNT(*) FROM Article WHERE Name IN ('Downlight', 'Spot')"));
        }

        [Fact]
        public void ExitsOneForAWrongArgumentCountOrAMissingSource()
        {
            Assert.Equal(1, Run(Path.Combine(Folder, "a.dxb")));
            Assert.Equal(1, Run(Path.Combine(Folder, "missing.dxb"), Path.Combine(Folder, "b.dxb")));
            Assert.False(File.Exists(Path.Combine(Folder, "b.dxb")));
        }

        private static object Query(string file, string sql)
        {
            using (var connection = new SqliteConnection("Data Source=" + file))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    return command.ExecuteScalar();
                }
            }
        }

        private static int Run(params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Structure.RepairAndCompressConsole.exe");
            // Each argument is wrapped in double quotes, so a path containing spaces stays one
            // argument.
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" \"" + string.Join("\" \"", args) + "\"")
            {
                UseShellExecute = false
            };
            using (var process = Process.Start(start))
            {
                // Waits without a timeout until the console exits.
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}

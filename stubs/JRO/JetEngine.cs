// Stand-in for the JRO COM library's JetEngine (Windows only): compacts the SQLite database file
// named by the source connection string into the file named by the target one (VACUUM INTO),
// through Mono's Mono.Data.Sqlite.
using System;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace JRO
{
    public interface JetEngine
    {
        void CompactDatabase(string SourceConnection, string Destconnection);
    }

    public class JetEngineClass : JetEngine
    {
        public void CompactDatabase(string SourceConnection, string Destconnection)
        {
            string source = DataSource(SourceConnection);
            string target = DataSource(Destconnection);
            if (File.Exists(target))
            {
                throw new IOException("The target database already exists: " + target);
            }

            using (var connection = new SqliteConnection("Data Source=" + source))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "VACUUM INTO @target";
                    command.Parameters.AddWithValue("@target", target);
                    command.ExecuteNonQuery();
                }
            }
        }

        private static string DataSource(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            return builder.TryGetValue("Data Source", out object value)
                ? value.ToString()
                : throw new ArgumentException("No Data Source in " + connectionString);
        }
    }
}

/*
 * Exercises the DBI database wrapper and the DBStructureCompare comparer against database files
 * created under the test folder. Each test builds its files through Open, which opens a connection
 * and runs raw statements. The tests then check typed parameter binding with Jet SQL, a
 * transaction rollback, and how a comparison of a template file against a checked file reports and
 * adds missing tables and columns. They also check how it changes a column of another type and how
 * it treats a primary key with another name. In the comparer tests every DBI is closed or disposed
 * before Compare is handed the two file paths.
 */
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using DBStructureComparer;
using Dial.Data.OleDatabases;
using Structure;
using Xunit;

namespace Program.Tests.Net48.Structure
{
    /// <summary>
    /// Folder comes from TestFolder, and every database file these tests use is a path under it.
    /// </summary>
    public class DatabaseTests : TestFolder
    {
        /// <summary>
        /// Puts the given parameters, in their order, into the collection type that the
        /// parameterised ExecuteDBNonQuery and ExecuteDBQuery calls take.
        /// </summary>
        private static OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> Parameters(params OleDatabaseCommandParameter[] parameters)
        {
            var collection = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            collection.AddRange(parameters);
            return collection;
        }

        /// <summary>
        /// Opens the named file under Folder and runs each statement unparameterised with false as
        /// the second argument. The caller owns the returned DBI and must dispose or close it. With
        /// no statements it only opens the file, which is how the checks after a comparison reopen
        /// Catalogue.dxb.
        /// </summary>
        private DBI Open(string name, params string[] statements)
        {
            var dbi = new DBI(Path.Combine(Folder, name));
            dbi.OpenDBConnection();
            foreach (string statement in statements)
            {
                dbi.ExecuteDBNonQueryRaw(statement, false);
            }

            return dbi;
        }

        /// <summary>
        /// Parameter names are given in three spellings: bare, with a trailing colon, and bracketed
        /// with a colon. All of them must bind to the [Name:] placeholders, since the values are
        /// read back below. Each asserted 1 is the affected row count of one insert.
        /// </summary>
        [Fact]
        public void JetSqlWithNamedParametersInsertsSelectsUpdatesAndDeletesTypedValues()
        {
            using DBI dbi = Open("Catalogue.dxb",
                "CREATE TABLE [Node] ([ID] LONG, [Name] VARCHAR(255), [Flux] DOUBLE, [Visible] BIT, [Content] LONGBINARY)",
                "CREATE TABLE [NodeLink] ([ParentID] LONG, [ChildID] LONG)",
                "CREATE TABLE [Info] ([NodeID] LONG, [Text] MEMO)");

            const string insert = "INSERT INTO [Node] ([ID], [Name], [Flux], [Visible], [Content]) VALUES ([ID:], [Name:], [Flux:], [Visible:], [Content:])";
            // Three rows are inserted. Id 2 is the only one with Visible false, Flux is id * 1.5
            // (so row 3 has 4.5), each node is linked under parent 0, and each has an Info text
            // "Text of <id>".
            for (int id = 1; id <= 3; id++)
            {
                Assert.Equal(1, dbi.ExecuteDBNonQuery(insert, Parameters(
                    new OleDatabaseCommandParameter("ID", OleDbType.Integer, id),
                    new OleDatabaseCommandParameter("Name:", OleDbType.VarWChar, "Lamp " + id),
                    new OleDatabaseCommandParameter("[Flux:]", OleDbType.Double, id * 1.5),
                    new OleDatabaseCommandParameter("[Visible:]", OleDbType.Boolean, id != 2),
                    new OleDatabaseCommandParameter("[Content:]", OleDbType.Binary, new byte[] { (byte)id, 0 })), false));
                dbi.ExecuteDBNonQuery("INSERT INTO NodeLink VALUES (0, [ID:])", Parameters(new OleDatabaseCommandParameter("ID", OleDbType.Integer, id)), false);
                dbi.ExecuteDBNonQuery("INSERT INTO Info VALUES ([ID:], [Text:])", Parameters(
                    new OleDatabaseCommandParameter("ID", OleDbType.Integer, id),
                    new OleDatabaseCommandParameter("Text", OleDbType.LongVarWChar, "Text of " + id)), false);
            }

            // Nested joins, IIf, Left, TOP and text compared without case, as the repositories send them.
            DataTable table = dbi.ExecuteDBQuery(
                "SELECT TOP 2 Node.ID, Node.Name, Node.Flux, Node.Visible, Node.Content, IIf(Node.Visible, 'yes', 'no') AS Shown, Left(Info.Text, 4) AS Short " +
                "FROM (NodeLink INNER JOIN Node ON NodeLink.ChildID = Node.ID) INNER JOIN Info ON Info.NodeID = Node.ID " +
                "WHERE NodeLink.ParentID = [ParentID:] AND Node.Name LIKE 'LAMP*' ORDER BY Node.ID DESC;",
                Parameters(new OleDatabaseCommandParameter("ParentID", OleDbType.Integer, 0)), false);

            // TOP 2 with ORDER BY Node.ID DESC keeps ids 3 and 2, so the first row is id 3 and the
            // second is the invisible id 2. Left of "Text of 3" with length 4 is "Text", and IIf
            // turns Visible true into "yes".
            Assert.Equal(2, table.Rows.Count);
            DataRow row = table.Rows[0];
            Assert.Equal(3, (int)row["ID"]);
            Assert.Equal("Lamp 3", (string)row["Name"]);
            Assert.Equal(4.5, (double)row["Flux"]);
            Assert.True((bool)row["Visible"]);
            Assert.Equal(new byte[] { 3, 0 }, (byte[])row["Content"]);
            Assert.Equal("yes", row["Shown"]);
            Assert.Equal("Text", row["Short"]);
            Assert.False((bool)table.Rows[1]["Visible"]);

            // The WHERE clause compares with "lamp 1" while the stored name is "Lamp 1", and still
            // exactly one row is renamed to Spot.
            Assert.Equal(1, dbi.ExecuteDBNonQuery("UPDATE Node SET Node.Name = [Name:] WHERE Node.Name = 'lamp 1'",
                Parameters(new OleDatabaseCommandParameter("Name", OleDbType.VarWChar, "Spot")), false));
            // The joined delete removes only node 2 from Node and leaves its NodeLink row, so the
            // unfiltered NodeLink delete that follows still counts 3 rows.
            Assert.Equal(1, dbi.ExecuteDBNonQueryRaw("DELETE Node.* FROM NodeLink INNER JOIN Node ON NodeLink.ChildID = Node.ID WHERE NodeLink.ChildID = 2", false));
            Assert.Equal(3, dbi.ExecuteDBNonQueryRaw("DELETE * FROM NodeLink", false));

            // What remains is Lamp 3 and Spot (the former Lamp 1), once each; ORDER BY Name puts
            // "Lamp 3" first.
            DataTable rest = dbi.ExecuteDBQueryRaw("SELECT Name, Count(*) AS Number FROM Node GROUP BY Name ORDER BY Name", false);
            Assert.Equal(new[] { "Lamp 3", "Spot" }, rest.Rows.Cast<DataRow>().Select(r => (string)r["Name"]));
            Assert.Equal(1, (int)rest.Rows[0]["Number"]);
        }

        /// <summary>
        /// The insert and the first select pass true while the transaction begun above is open, and
        /// that select sees the row. After the rollback, a select passing false finds the table
        /// empty.
        /// </summary>
        [Fact]
        public void ARolledBackTransactionLeavesNothing()
        {
            using DBI dbi = Open("Catalogue.dxb", "CREATE TABLE Lamp (ID INT, Name VARCHAR(255))");

            dbi.BeginTransaction();
            dbi.ExecuteDBNonQuery("INSERT INTO Lamp (ID, Name) VALUES ([ID:], [Name:])",
                Parameters(new OleDatabaseCommandParameter("ID", OleDbType.Integer, 1), new OleDatabaseCommandParameter("Name", OleDbType.VarWChar, "LED")), true);
            Assert.Single(dbi.ExecuteDBQueryRaw("SELECT * FROM Lamp", true).Rows);
            dbi.RollBackTransaction();

            Assert.Empty(dbi.ExecuteDBQueryRaw("SELECT * FROM Lamp", false).Rows);
        }

        /// <summary>
        /// The template has Lamp with an extra Flux column and a primary key, plus a Spectrum table
        /// the checked file lacks. The checked file holds one Lamp row, 7/LED, that must survive
        /// the comparison.
        /// </summary>
        [Fact]
        public void ComparisonReportsTheMissingTableAndColumnAndAddsThemWhenAsked()
        {
            string template = Path.Combine(Folder, "Template.tmp");
            string check = Path.Combine(Folder, "Catalogue.dxb");
            // A relation that both have does not make the differing tables identical.
            string relation = "CREATE TABLE LampMF (ID INT, LampID INT REFERENCES Lamp (ID))";
            Open("Template.tmp",
                "CREATE TABLE Lamp (ID INT, Name VARCHAR(255), Flux DOUBLE, CONSTRAINT PK_Lamp PRIMARY KEY (ID))",
                "CREATE TABLE Spectrum (ID INT, Data MEMO)", relation).CloseDBConnection();
            using (DBI dbi = Open("Catalogue.dxb", "CREATE TABLE Lamp (ID INT, Name VARCHAR(255))", relation))
            {
                dbi.ExecuteDBNonQueryRaw("INSERT INTO Lamp VALUES (7, 'LED')", false);
            }

            var comparer = new DBStructureCompare();
            // With false as the last argument the comparer only reports: DifferentTables for
            // Spectrum, DifferentFields for Flux, and Success.
            CompareResult report = comparer.Compare(template, string.Empty, check, string.Empty, false);
            Assert.Equal(CompareResult.DifferentTables | CompareResult.DifferentFields | CompareResult.Success, report);

            // With true it also adds what is missing, which sets CreatedTables and CreatedFields
            // as well. SaveLog then writes its log to the given path, and that log names the
            // created table.
            CompareResult added = comparer.Compare(template, string.Empty, check, string.Empty, true);
            Assert.Equal(CompareResult.DifferentTables | CompareResult.DifferentFields | CompareResult.CreatedTables | CompareResult.CreatedFields | CompareResult.Success, added);
            string log = Path.Combine(Folder, "compare.txt");
            Assert.True(comparer.SaveLog(ref log, false));
            Assert.Contains("Table created: Spectrum", System.IO.File.ReadAllText(log));

            // A third report-only comparison now finds the files Identical. The existing row keeps
            // ID 7, and its added Flux column reads 0.0.
            Assert.Equal(CompareResult.Identical | CompareResult.Success, comparer.Compare(template, string.Empty, check, string.Empty, false));
            using (DBI dbi = Open("Catalogue.dxb"))
            {
                DataRow lamp = dbi.ExecuteDBQueryRaw("SELECT * FROM Lamp", false).Rows[0];
                Assert.Equal(7, lamp["ID"]);
                Assert.Equal(0.0, lamp["Flux"]);
            }
        }

        [Fact]
        public void APlainComparisonLeavesAPrimaryKeyUnderAnotherNameAsItIs()
        {
            string template = Path.Combine(Folder, "Template.tmp");
            string check = Path.Combine(Folder, "Catalogue.dxb");
            Open("Template.tmp", "CREATE TABLE Lamp (ID INT, Name VARCHAR(255), CONSTRAINT PK_Lamp PRIMARY KEY (ID))").CloseDBConnection();
            Open("Catalogue.dxb", "CREATE TABLE Lamp (ID INT, Name VARCHAR(255), CONSTRAINT LampKey PRIMARY KEY (ID))").CloseDBConnection();

            // A key that differs from the template's only in its constraint name still counts as
            // Identical when nothing is to be added.
            Assert.Equal(CompareResult.Identical | CompareResult.Success, new DBStructureCompare().Compare(template, string.Empty, check, string.Empty, false));
            // The checked key keeps its name: it can be dropped under that name.
            using DBI dbi = Open("Catalogue.dxb");
            dbi.ExecuteDBNonQueryRaw("ALTER TABLE Lamp DROP CONSTRAINT LampKey", false);
        }

        [Fact]
        public void AColumnOfAnotherTypeIsAlteredInPlaceOfAdded()
        {
            string template = Path.Combine(Folder, "Template.tmp");
            string check = Path.Combine(Folder, "Catalogue.dxb");
            Open("Template.tmp", "CREATE TABLE Lamp (ID INT, Flux DOUBLE)").CloseDBConnection();
            Open("Catalogue.dxb", "CREATE TABLE Lamp (ID INT, Flux VARCHAR(255))", "INSERT INTO Lamp VALUES (1, '2.5')").CloseDBConnection();

            // The checked Flux column is text where the template has DOUBLE. With adding on, this
            // is reported as DifferentFields and CreatedFields, with no table flags, and the
            // stored text "2.5" then reads back as the double 2.5 rather than being lost.
            CompareResult result = new DBStructureCompare().Compare(template, string.Empty, check, string.Empty, true);

            Assert.Equal(CompareResult.DifferentFields | CompareResult.CreatedFields | CompareResult.Success, result);
            using DBI dbi = Open("Catalogue.dxb");
            Assert.Equal(2.5, dbi.ExecuteDBQueryRaw("SELECT Flux FROM Lamp", false).Rows[0]["Flux"]);
        }
    }
}

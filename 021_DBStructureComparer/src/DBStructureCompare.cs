/*
 * Compares the structure of two OLE DB databases, a template and one to check, and can add to the
 * checked one what it lacks. Compare opens both connections, runs CheckTables (which calls
 * CheckFields for each shared table) and then CheckRelations, and ORs each step's CompareResult
 * flags into one value that ends with Identical, Success or Fail. Missing tables, columns and
 * primary keys are created from SQL DDL built out of schema rows that GetAllFieldsOfTable turns
 * into ComparerField objects. Most steps record whether a connection was open, open it if needed,
 * and close and restore that state in finally. Progress goes to the Log property, and the last
 * creation error message is kept in a shared field for logging.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Dial.Data.OleDatabases;
using System.Globalization;

namespace DBStructureComparer
{
    public class DBStructureCompare
    {
        /// <summary>
        /// Tells Connect which database is meant; both values lead to the same connection steps.
        /// </summary>
        public enum DBSpecifier {
            Template,
            DBToCheck
        }
        /// <summary>
        /// Message of the most recent exception caught in CreateTable or CreateField; the Check
        /// methods log it right after a Fail result, so it only fits the call that just failed.
        /// </summary>
        string _lastErrorMsg = string.Empty;

        /// <summary>
        /// Replaced with a new Log at the start of each Compare call, so SaveLog writes only the
        /// latest comparison.
        /// </summary>
        public Log Log { get; private set; }

        /// <summary>
        /// Connects to both databases and delegates to the connection-based overload. When
        /// connectionStringTemplate is blank, each path is opened with its password through the
        /// path overload of Connect, which also requires the file to exist. Otherwise the path
        /// fills the {0} slot, e.g. 'Data Source={0}' with a.mdb gives 'Data Source=a.mdb', and the
        /// passwords are not used.
        /// </summary>
        public CompareResult Compare(string pathTemplate, string passTemplate, string pathToCheck,string passToCheck, bool addMissingItems, string? connectionStringTemplate = null) {

            this.Log = new Log();

            StringBuilder sb = new StringBuilder();
            
            sb.AppendLine("Involved pathes:");
            sb.Append("Template DB: ");
            sb.Append(pathTemplate);
            
            OleDatabaseConnection templateCon;

            // Connect hands back the connection closed again after a test open; the inner Compare
            // opens it when needed.
            if (string.IsNullOrWhiteSpace( connectionStringTemplate ) && Connect(DBSpecifier.Template, pathTemplate, passTemplate, out templateCon))
            {
                sb.AppendLine(" - connection possible");
            }
            else if (!string.IsNullOrWhiteSpace(connectionStringTemplate) && Connect(DBSpecifier.Template, string.Format(CultureInfo.InvariantCulture, connectionStringTemplate, pathTemplate), out templateCon))
            {
                sb.AppendLine(" - connection possible");
            }
            else
            {
                sb.AppendLine(" - connection failed");
                MessageBox.Show("Template connection failed");
                // The template is tried first, so a template failure returns without any attempt
                // on the other database.
                return CompareResult.ErrorDuringConnection;
            }

            // The using blocks dispose both wrappers when Compare returns, including on the early
            // return for a failed second connection.
            using (templateCon)
            {
                sb.Append("DB to check: ");
                sb.Append(pathToCheck);

                OleDatabaseConnection checkCon;

                if (string.IsNullOrWhiteSpace(connectionStringTemplate) && Connect(DBSpecifier.DBToCheck, pathToCheck, passToCheck, out checkCon))
                {
                    sb.AppendLine(" - connection possible");
                }
                else if (!string.IsNullOrWhiteSpace(connectionStringTemplate) && Connect(DBSpecifier.DBToCheck, string.Format(CultureInfo.InvariantCulture, connectionStringTemplate, pathToCheck), out checkCon))
                {
                    sb.AppendLine(" - connection possible");
                }
                else
                {
                    sb.AppendLine(" - connection failed");
                    MessageBox.Show("Connection failed");
                    return CompareResult.ErrorDuringConnection;
                }

                this.Log.AddPlain(sb.ToString());

                using (checkCon)
                {
                    // Passes false so the inner overload doesn't write its own path and connection
                    // lines.
                    return Compare(templateCon.Reference, checkCon.Reference, addMissingItems, false);
                }
            }
        }

        /// <summary>
        /// Opens closed connections, runs the table check (with fields) and the relation check, and
        /// derives the final flags from what they reported.
        /// </summary>
        public CompareResult Compare(OleDbConnection template, OleDbConnection check, bool addMissingItems, bool logInitialization = true)
        {
            // Remembered so finally can return each connection to the caller's state: a closed one
            // stays closed, an open one is reopened after the close.
            bool tWasOpen = (template.State == ConnectionState.Open);
            bool cWasOpen = (check.State == ConnectionState.Open);

            try
            {
                this.Log = new Log();
                // Starts with no flags; each check ORs in its own bits.
                CompareResult result = 0;
                StringBuilder sb = new StringBuilder();

                if (logInitialization)
                {
                    sb.AppendLine("Involved pathes:");
                    sb.Append("Template DB: ");
                    sb.Append(template.DataSource);
                }

                // An exception from Open leaves this method; the finally still runs and restores
                // the connection states.
                if (!tWasOpen) { template.Open(); }

                if (logInitialization)
                {
                    sb.AppendLine(" - connection possible");
                    sb.Append("DB to check: ");
                    sb.Append(check.DataSource);
                }

                if (!cWasOpen) { check.Open(); }

                if (logInitialization)
                {
                    sb.AppendLine(" - connection possible");

                    this.Log.AddPlain(sb.ToString());
                }

                // Tables and fields first, so CheckRelations reads foreign keys from the checked
                // database after any tables and columns were created.
                result |= CheckTables(template, check, addMissingItems, true);
                result |= CheckRelations(template, check, addMissingItems);

                // Identical is added only when neither DifferentFields nor DifferentTables is set
                // and no flag at or above 524288 is present; relation flags are not tested by this
                // condition.
                if ((result & CompareResult.DifferentFields) != CompareResult.DifferentFields &&
                    (result & CompareResult.DifferentTables) != CompareResult.DifferentTables &&
                    (int)result < 524288)
                {
                    result |= CompareResult.Identical;
                }

                // Any bit at or above 524288 makes the whole result Fail; otherwise it is Success,
                // even when differences were found.
                if ((int)result >= 524288)
                {
                    result |= CompareResult.Fail;
                }
                else
                {
                    result |= CompareResult.Success;
                }


                return result;
            }
            finally
            {
                // Closed unconditionally; a connection that arrived open is reopened, so the
                // caller gets it back open.
                template.Close();
                if (tWasOpen) { template.Open(); }

                check.Close();
                if (cWasOpen) { check.Open(); }
            }
        }

        /// <summary>
        /// Chooses the format by an exact, case-sensitive extension match: 'out.rtf' is saved as
        /// RTF, while 'out.RTF' or 'out.txt' go to the text writer. path is passed on by ref to the
        /// Log method.
        /// </summary>
        public bool SaveLog(ref string path, bool overwrite)
        {
            if (Path.GetExtension(path) == ".rtf")
            {
                return this.Log.SaveToRtfFile(ref path, overwrite);
            }
            else
            {
                return this.Log.SaveToTextFile(ref path, overwrite);
            }
        }

        /// <summary>
        /// Lists user tables of both databases and checks each template table against the other
        /// list. A found table has its fields compared when checkFields is set; a missing one sets
        /// DifferentTables and, with createMissing, is created from the template's columns. Tables
        /// present only in the checked database are not reported.
        /// </summary>
        private CompareResult CheckTables(OleDbConnection template, OleDbConnection check, bool createMissing, bool checkFields)
        {
            CompareResult result = 0;
            bool tWasOpen = (template.State == ConnectionState.Open);
            bool cWasOpen = (check.State == ConnectionState.Open);
            try
            {
                this.Log.AddParagraph ("Check Tables...");
                if (!tWasOpen) { template.Open(); }
                if (!cWasOpen) { check.Open(); }


                // Both lists are read once before the loop; tables created below are not added to
                // cTables.
                List<ComparerTable> tTables = GetAllTables(template);
                List<ComparerTable> cTables = GetAllTables(check);

                this.Log.AddPlain("Number of Tables in Template DB: " + tTables.Count);
                this.Log.AddPlain("Number of Tables in DB to check: " + cTables.Count);

                foreach (ComparerTable table in tTables)
                {
                    this.Log.AddSubParagraphBegin("Checking Table " + table);
                    // Contains uses ComparerTable equality, so what counts as the same table is
                    // decided by that class.
                    if (cTables.Contains(table))
                    {

                        this.Log.Add("Table: " + table + " Found!");

                        if (checkFields)
                        {
                            // CheckFields closes and restores both connections itself, so they are
                            // open again here for the next table.
                            result |= CheckFields(template, check, table.Name, createMissing);
                        }

                    }
                    else
                    {
                        result |= CompareResult.DifferentTables;
                        this.Log.Add("Table: " + table + " NOT FOUND!", true);

                        // A created table is not field-checked in this pass; its columns come from
                        // CreateTable alone.
                        if (createMissing)
                        {
                            NonQueryResult nonQueryResult = CreateTable(template, check, table.Name);
                            switch (nonQueryResult)
                            {
                                case NonQueryResult.NoAction:
                                    result |= CompareResult.NoActionDuringTableCreation;
                                    this.Log.Add("Table not created: " + table, Color.DarkRed);
                                    break;
                                case NonQueryResult.Success:
                                    result |= CompareResult.CreatedTables;
                                    this.Log.Add("Table created: " + table);
                                    break;
                                case NonQueryResult.Fail:
                                    result |= CompareResult.ErrorDuringTableCreation;
                                    this.Log.Add("Error during creation of table: " + table, true);
                                    this.Log.Add("Message: " + _lastErrorMsg, true);
                                    break;


                            }
                        }
                    }

                    this.Log.AddSubParagraphEnd("Checking Table " + table);
                }

            }
            catch
            {
                // Flags gathered for earlier tables are kept, but the loop stops, so later tables
                // are not checked.
                result |= CompareResult.ErrorDuringTableCompare;
            }
            finally
            {
                template.Close();
                if (tWasOpen) { template.Open(); }
                check.Close();
                if (cWasOpen) { check.Open(); }
            }

            return result;
        }

        /// <summary>
        /// Builds and runs CREATE TABLE on the checked database from the template table's columns,
        /// in the order GetAllFieldsOfTable sorts them. Only names and mapped types go into the
        /// statement; defaults and primary keys do not. Returns NoAction when the checked
        /// connection is closed, Success after the statement runs, and Fail with _lastErrorMsg set
        /// on any exception.
        /// </summary>
        private NonQueryResult CreateTable( OleDbConnection template, OleDbConnection check, string tableName)
        {
            NonQueryResult result = NonQueryResult.NoAction;
            try
            {
                


                if (check.State == ConnectionState.Open)
                {

                    // GetAllFieldsOfTable throws on defaults it can't parse; that ends up here as
                    // Fail.
                    List<ComparerField> tFields = GetAllFieldsOfTable(tableName, template);


                    StringBuilder sb = new StringBuilder("CREATE TABLE [");
                    sb.Append(tableName);
                    sb.Append("] ( ");

                    // A separator follows every field but the last. Example: Id INT and Name
                    // VARCHAR(255) in table T give 'CREATE TABLE [T] ( Id INT, Name VARCHAR(255)
                    // );'.
                    int last = tFields.Count - 1;
                    int count = 0;

                    foreach (ComparerField field in tFields)
                    {
                        sb.Append(field.Name);
                        sb.Append(" ");
                        sb.Append(field.DataType);
                        if ( count++ < last ) sb.Append(", "); 
                    }

                    sb.Append(" );");




                    using (OleDatabaseCommand cmd = new OleDatabaseCommand(check, sb.ToString()))
                    {
                        cmd.Execute();
                    }

                    result = NonQueryResult.Success;
                }
            }
            catch (Exception ex)
            {
                _lastErrorMsg = ex.Message;
                result = NonQueryResult.Fail;
            }
            finally
            {
                // The checked connection is closed and opened again whether or not it was open on
                // entry, so CheckTables finds it open for the next table.
                check.Close();
                check.Open();
            }

            return result;
        }

        /// <summary>
        /// Compares one table's columns: template columns absent from the checked table set
        /// DifferentFields and, with createMissing, go to CreateField. Afterwards the template's
        /// primary key columns are gathered for the key rebuild below. Columns present only in the
        /// checked table are not reported.
        /// </summary>
        private CompareResult CheckFields(OleDbConnection template, OleDbConnection check, string tableName, bool createMissing)
        {
            CompareResult result = 0;
            bool tWasOpen = (template.State == ConnectionState.Open);
            bool cWasOpen = (check.State == ConnectionState.Open);

            try
            {
                if (!tWasOpen) { template.Open(); }
                if (!cWasOpen) { check.Open(); }


                List<ComparerField> tFields = GetAllFieldsOfTable(tableName, template);
                List<ComparerField> cFields = GetAllFieldsOfTable(tableName, check);

                this.Log.Add("  Number of fields in template Db, table " + tableName + ": " + tFields.Count);
                this.Log.Add("  Number of fields in Db to check, table " + tableName + ": " + cFields.Count);

                foreach (ComparerField field in tFields)
                {
                    // Contains uses ComparerField equality, so whether a different type or default
                    // counts as missing is decided by that class.
                    if (cFields.Contains(field))
                    {
                        this.Log.Add("  Field: " + field.Name + " [" + field.DataType + "] Found!");
                    }
                    else
                    {
                        result |= CompareResult.DifferentFields;
                        this.Log.Add("  Field: " + field.Name + " [" + field.DataType + "] NOT FOUND!", true);

                        if (createMissing)
                        {
                            // singleAction true makes CreateField close the checked connection
                            // after each column and reopen it if it was open.
                            NonQueryResult nonQueryResult = CreateField(check, tableName, field, true);
                            switch (nonQueryResult)
                            {
                                case NonQueryResult.NoAction:
                                    result |= CompareResult.NoActionDuringFieldCreation;
                                    this.Log.Add("  Field not created: " + field.Name + " [" + field.DataType + "]", Color.DarkRed);
                                    break;
                                case NonQueryResult.Success:
                                    result |= CompareResult.CreatedFields;
                                    this.Log.Add("  Field created: " + field.Name + " [" + field.DataType + "]");
                                    break;
                                case NonQueryResult.Fail:
                                    result |= CompareResult.ErrorDuringFieldCreation;
                                    this.Log.Add("  Error during field creation of: " + field.Name + " [" + field.DataType + "]", true);
                                    this.Log.Add("  Message: " + _lastErrorMsg, true);
                                    break;
                                // Changed means the ADD failed and ALTER COLUMN succeeded instead;
                                // it is counted as CreatedFields as well.
                                case NonQueryResult.Changed:
                                    result |= CompareResult.CreatedFields;
                                    this.Log.Add("  Field datatype changed: " + field.Name + " [" + field.DataType + "]", Color.DarkGreen);
                                    break;


                            }
                        }

                    }
                }

                // Each key column name is taken once; pkName ends as the IndexName of the last key
                // column in the sorted template list.
                List<string> keyFields = new List<string>();
                string pkName = string.Empty;
                foreach (ComparerField field in tFields)
                {
                    if (field.IsPartOfKey && !keyFields.Contains(field.Name))
                    {
                        keyFields.Add(field.Name);
                        pkName = field.IndexName;
                    }
                }

                // Tests whether any checked column already carries a key of that name, which
                // decides below whether a DROP runs before the ADD.
                bool keyExists = cFields.Any(f => f.IndexName.Equals(pkName));

                // When missing items are added, the primary key is rebuilt whenever the template
                // table has key columns. An
                // existing constraint with the same name is dropped first, because a table can
                // hold only one primary key and adding a second one fails. If either statement
                // throws, the catch below adds ErrorDuringFieldCompare for the whole table.
                if (createMissing && keyFields.Count > 0)
                {
                    StringBuilder dropKey = new StringBuilder();
                    dropKey.Append("ALTER TABLE [");
                    dropKey.Append(tableName);
                    dropKey.Append("] DROP CONSTRAINT ");
                    dropKey.Append(pkName);
                    dropKey.Append(";");

                    StringBuilder addKey = new StringBuilder();
                    addKey.Append("ALTER TABLE [");
                    addKey.Append(tableName);
                    addKey.Append("] ADD CONSTRAINT ");
                    addKey.Append(pkName);
                    addKey.Append(" PRIMARY KEY (");
                    addKey.Append(string.Join(", ", keyFields));
                    addKey.Append(");");

                    if (keyExists)
                    {
                        using (OleDatabaseCommand cmd = new OleDatabaseCommand(check, dropKey.ToString()))
                        {
                            cmd.Execute();
                        }
                    }

                    using (OleDatabaseCommand cmd = new OleDatabaseCommand(check, addKey.ToString()))
                    {
                        cmd.Execute();
                    }
                }

            }
            catch
            {
                // An exception from the field lookups or the key statements lands here and adds
                // ErrorDuringFieldCompare for the table; flags set before it are kept.
                result |= CompareResult.ErrorDuringFieldCompare;
            }
            finally
            {
                template.Close();
                if (tWasOpen) { template.Open(); }
                check.Close();
                if (cWasOpen) { check.Open(); }
            }

            return result;
        }

        /// <summary>
        /// Adds a template column to the checked table or changes an existing one. It first tries
        /// ALTER TABLE ... ADD with the default; if that throws, it retries as ALTER COLUMN and
        /// reports Changed. Either way it then sets rows where the column is NULL to the default.
        /// Fail comes back when an exception escapes these steps, such as from the fallback ALTER
        /// COLUMN, and sets _lastErrorMsg.
        /// </summary>
        private NonQueryResult CreateField(OleDbConnection check, string tableName, ComparerField fieldInTemplate, bool singleAction)
        {
            bool wasOpen = (check.State == ConnectionState.Open);
            NonQueryResult result = NonQueryResult.NoAction;
            try
            {
                if (!wasOpen) { check.Open(); }

                if (check.State == ConnectionState.Open)
                {
                    try
                    {
                        StringBuilder sb = new StringBuilder("ALTER TABLE [");
                        sb.Append(tableName);
                        sb.Append("] ADD ");
                        sb.Append(fieldInTemplate.Name);
                        sb.Append(" ");
                        sb.Append(fieldInTemplate.DataType);
                        // The default goes into the SQL text as stored in the field: string
                        // defaults already carry double quotes from GetAllFieldsOfTable, and
                        // booleans print as True or False.
                        sb.Append(" DEFAULT ");
                        sb.Append(fieldInTemplate.Default);

                        using (OleDatabaseCommand cmd = new OleDatabaseCommand(check, sb.ToString()))
                        {
                            cmd.Execute();
                        }

                        result = NonQueryResult.Success;
                    }
                    catch
                    {
                        StringBuilder sb = new StringBuilder("ALTER TABLE [");
                        sb.Append(tableName);
                        sb.Append("] ALTER COLUMN ");
                        sb.Append(fieldInTemplate.Name);
                        sb.Append(" ");
                        sb.Append(fieldInTemplate.DataType);
                        // String defaults from GetAllFieldsOfTable always include their quotes and
                        // typed defaults aren't strings, so only columns of unmapped types skip
                        // the DEFAULT clause.
                        if (fieldInTemplate.Default is not "")
                        {
                            sb.Append(" DEFAULT ");
                            sb.Append(fieldInTemplate.Default);
                        }

                        using (OleDatabaseCommand cmd = new OleDatabaseCommand(check, sb.ToString()))
                        {
                            cmd.Execute();
                        }

                        result = NonQueryResult.Changed;
                    }

                    // The NULL fill runs after both ADD and ALTER COLUMN; the value is passed as a
                    // parameter of the column's OleDbType, with surrounding quotes stripped by
                    // UnquoteDefault.
                    string updateSql = string.Format("UPDATE [{0}] SET {1}=[NewContent:] WHERE {1} IS NULL", tableName, fieldInTemplate.Name);
                    OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    parameters.Add(new OleDatabaseCommandParameter("[NewContent:]", fieldInTemplate.OleDbType, UnquoteDefault(fieldInTemplate.Default)));

                    using (OleDatabaseCommand cmd = new OleDatabaseCommand(check, updateSql, parameters))
                    {
                        try
                        {
                            cmd.Execute();
                        }
                        catch (Exception)
                        {
                            this.Log.Add(string.Format("Failed to set default values for created or modified field '{0}.{1}'", tableName, fieldInTemplate.Name));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _lastErrorMsg = ex.Message;
                result = NonQueryResult.Fail;
            }
            finally
            {
                // With singleAction false the connection is left as the statements left it, for
                // callers that manage it themselves.
                if (singleAction)
                {
                    check.Close();
                    if (wasOpen) { check.Open(); }
                }
            }

            return result;
        }

        /// <summary>
        /// Strips one pair of surrounding double quotes from a string, so "abc" in quotes becomes
        /// abc. Non-strings and strings without a quote at both ends, including a lone quote
        /// character, are returned unchanged.
        /// </summary>
        private static object UnquoteDefault(object value)
        {
            if (value is string s && s.Length >= 2 && s.StartsWith("\"") && s.EndsWith("\""))
            {
                return s.Substring(1, s.Length - 2);
            }
            return value;
        }

        /// <summary>
        /// Reads table names through the OLE DB Tables schema, restricted to TABLE_TYPE 'TABLE' so
        /// views and system tables are left out. Unlike the other readers it doesn't open the
        /// connection; a closed one yields an empty list.
        /// </summary>
        private static List<ComparerTable> GetAllTables(OleDbConnection con)
        {
            List<ComparerTable> list = new List<ComparerTable>();


            if (con.State == ConnectionState.Open)
            {

                DataTable dTable = con.GetOleDbSchemaTable(OleDbSchemaGuid.Tables,
                 new object[] { null, null, null, "TABLE" });


                foreach (System.Data.DataRow row in dTable.Rows)
                {
                    list.Add(new ComparerTable(row["TABLE_NAME"].ToString()));
                }

                dTable.Dispose();
            }

            return list;

        }

        /// <summary>
        /// Reads one table's columns from the Columns schema and marks key columns from the
        /// Primary_Keys schema. The OleDbType is mapped to a DDL type name and the default text to
        /// a typed value for the four handled types; any other type keeps its OleDbType name, such
        /// as Date, and gets an empty-string default. The connection is closed again only if this
        /// method opened it, and the list is sorted with ComparerField's own ordering.
        /// </summary>
        private static List<ComparerField> GetAllFieldsOfTable(string tableName, OleDbConnection con)
        {
            bool needsClosing = ( con.State != ConnectionState.Open);
            if (needsClosing) { con.Open(); } 
            
            List<ComparerField> list = new List<ComparerField>();


            if (!needsClosing || con.State == ConnectionState.Open)
            {

                DataTable dTable = con.GetOleDbSchemaTable(OleDbSchemaGuid.Columns,
                 new object[] { null, null, tableName });

                DataTable keyTbl = con.GetOleDbSchemaTable(OleDbSchemaGuid.Primary_Keys, new object[] { null, null, tableName });

                foreach (System.Data.DataRow row in dTable.Rows)
                {
                    // DATA_TYPE holds the OLE DB type code; casting it to OleDbType lets its enum
                    // name drive the switch below.
                    var dataType = (OleDbType)row["DATA_TYPE"];
                    string type = dataType.ToString();

                    object? defaultValue = null;

                    // A database null in COLUMN_DEFAULT converts to an empty string, which the
                    // branches treat like no default.
                    string defValStr = row["COLUMN_DEFAULT"].ToString();
                    switch (type.ToLower())
                    {
                        case "boolean":
                            if (string.IsNullOrWhiteSpace(defValStr) || defValStr == "0" || defValStr == "Null")
                            { 
                                defaultValue = false; 
                            }
                            else
                            {
                                // bool.TryParse accepts only "true" or "false" text, ignoring
                                // case. Jet's other true forms -1, 1, Yes and On count as true.
                                bool result;
                                if (!bool.TryParse(defValStr, out result))
                                {
                                    result = new[] { "-1", "1", "Yes", "On" }.Contains(defValStr.Trim(), StringComparer.OrdinalIgnoreCase);
                                }
                                defaultValue = result;
                            }

                            type = "BIT";
                            break;
                        case "wchar":
                            // Inner double quotes become single quotes so the text can sit inside
                            // the added double quotes; a default of Hi becomes "Hi" in quotes.
                            defaultValue = "\"" + defValStr.Replace("\"", "'") + "\"";
                            // A maximum length of 0 maps to MEMO; any other length becomes
                            // VARCHAR(255), whatever the template's actual length.
                            if ( row["CHARACTER_MAXIMUM_LENGTH"].ToString() == "0")
                            {
                                type = "MEMO";
                            } else {
                                type = "VARCHAR(255)";
                            }
                            break;

                        case "integer":
                            if (string.IsNullOrWhiteSpace(defValStr) || defValStr == "Null")
                            {
                                defaultValue = 0;
                            }
                            else
                            {
                                // int.Parse here and double.Parse below throw on text they can't
                                // read, and the exception leaves this method for the caller's
                                // catch.
                                defaultValue = int.Parse(defValStr);
                            }
                            type = "INT";
                            break;
                        case "double":
                            if (string.IsNullOrWhiteSpace(defValStr) || defValStr == "Null")
                            {
                                defaultValue = (double)0;
                            }
                            else
                            {
                                defaultValue = double.Parse(defValStr);
                            }
                            type = "DOUBLE";
                            break;
                    }

                    string colName = row["COLUMN_NAME"].ToString();

                    bool isKey = false;
                    try
                    {
                        // A column counts as key when exactly one Primary_Keys row names it;
                        // quotes in the name are doubled for the filter expression, and a failing
                        // filter leaves false.
                        isKey = keyTbl.Select("COLUMN_NAME = '" + colName.Replace("'", "''") + "'").Length == 1;
                    }
                    catch { }

                    string keyName = string.Empty;
                    try
                    {
                        // If several key rows name the column, the PK_NAME of the last one wins;
                        // an error leaves the name empty.
                        foreach (DataRow dr in keyTbl.Rows)
                        {
                            if (dr["COLUMN_NAME"].Equals(colName))
                            {
                                keyName = Convert.ToString(dr["PK_NAME"]);
                            }
                        }
                    }
                    catch { }

                    // Unmapped types leave the switch with no default; they get an empty string so
                    // every ComparerField has a non-null Default.
                    defaultValue = defaultValue ?? string.Empty;
                    list.Add(new ComparerField(colName,
                            type,
                            Convert.ToInt32(row["ORDINAL_POSITION"]),
                            isKey,
                            defaultValue,
                            dataType) { IndexName = keyName});

                }

                dTable.Dispose();
            }

            if (needsClosing)
            {
                con.Close();
            }

            list.Sort();

            return list;

        }

        /// <summary>
        /// Lists names from the Procedures schema with all three restrictions null, so every object
        /// of that schema is returned; the connection is opened and closed here only if it arrived
        /// closed.
        /// </summary>
        private static List<string> GetAllQueries(OleDbConnection con)
        {
            bool needsClosing = (con.State != ConnectionState.Open);
            if (needsClosing) { con.Open(); }

            List<string> list = new List<string>();


            if (!needsClosing || con.State == ConnectionState.Open)
            {

                DataTable dTable = con.GetOleDbSchemaTable(OleDbSchemaGuid.Procedures,
                 new object[3]);

                foreach (System.Data.DataRow row in dTable.Rows)
                {
                    list.Add(row["PROCEDURE_NAME"].ToString());
                }

                dTable.Dispose();
            }

            if (needsClosing)
            {
                con.Close();
            }

            return list;

        }

        /// <summary>
        /// Describes each Foreign_Keys row as 'PKTable.PKColumn-&gt;FKTable.FKColumn', e.g.
        /// 'Orders.Id-&gt;Lines.OrderId'. Relations are then compared only by this text, so the
        /// constraint name plays no part, and a key over several columns yields one string per
        /// column row.
        /// </summary>
        private static List<string> GetAllRelations(OleDbConnection con)
        {
            bool needsClosing = (con.State != ConnectionState.Open);
            if (needsClosing) { con.Open(); }

            List<string> list = new List<string>();


            if (!needsClosing || con.State == ConnectionState.Open)
            {

                DataTable dTable = con.GetOleDbSchemaTable(OleDbSchemaGuid.Foreign_Keys,
                 new object[3]);

                foreach (System.Data.DataRow row in dTable.Rows)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(row["PK_TABLE_NAME"]);
                    sb.Append(".");
                    sb.Append(row["PK_COLUMN_NAME"]);
                    sb.Append("->");
                    sb.Append(row["FK_TABLE_NAME"]);
                    sb.Append(".");
                    sb.Append(row["FK_COLUMN_NAME"]);

                    list.Add(sb.ToString());
                }

                dTable.Dispose();
            }

            if (needsClosing)
            {
                con.Close();
            }

            return list;
        }

        /// <summary>
        /// Succeeds only if the file exists and a connection with the password opens. The finally
        /// closes the connection again, so a successful call hands back a closed connection object;
        /// on failure the out value may still be a non-null, closed object while the method returns
        /// false.
        /// </summary>
        private static bool Connect(DBSpecifier db, string path, string passwd, out OleDatabaseConnection con)
        {
            con = null;
            bool success = false;
            if (File.Exists(path))
            {
                try
                {

                    switch (db)
                    {
                        case DBSpecifier.Template:
                            con = new OleDatabaseConnection(path, passwd);
                            con.Open();
                            success = true;
                            break;
                        case DBSpecifier.DBToCheck:
                            con = new OleDatabaseConnection(path, passwd);
                            con.Open();
                            success = true;
                            break;

                    }
                }
                catch
                {

                }
                finally
                {
                    if (con!= null)
                    {
                        con.Close();
                    }
                }
            }
            return success;
        }


        /// <summary>
        /// Same test as the path overload but from a finished connection string and with no file
        /// check; the connection also comes back closed.
        /// </summary>
        private static bool Connect(DBSpecifier db, string connectionString, out OleDatabaseConnection con)
        {
            con = null;
            bool success = false;

            try
            {

                switch (db)
                {
                    case DBSpecifier.Template:
                        con = new OleDatabaseConnection(connectionString);
                        con.Open();
                        success = true;
                        break;
                    case DBSpecifier.DBToCheck:
                        con = new OleDatabaseConnection(connectionString);
                        con.Open();
                        success = true;
                        break;

                }
            }
            catch
            {

            }
            finally
            {
                if (con != null)
                {
                    con.Close();
                }
            }
            
            return success;
        }

        /// <summary>
        /// Compares procedure names of both databases and, with createMissing, passes missing ones
        /// to CreateQuery. Both connections are opened at the start and closed in finally without
        /// restoring their earlier state; any exception adds ErrorDuringQueryCompare.
        /// </summary>
        private CompareResult CheckQueries(OleDbConnection template, OleDbConnection check, bool createMissing)
        {
            CompareResult result = 0;
            

            try
            {

                this.Log.AddParagraph("Check Queries...");
                template.Open();
                check.Open();


                List<string> tQueries = GetAllQueries(template);
                List<string> cQueries = GetAllQueries(check);

                this.Log.AddPlain("    Number of Queries in Template DB: " + tQueries.Count);
                this.Log.AddPlain("    Number of Queries in DB to check: " + cQueries.Count);

                foreach (string query in tQueries)
                {
                    result |= CompareResult.DifferentQueries;

                    if (cQueries.Contains(query))
                    {
                        result |= CompareResult.Identical;

                        this.Log.Add("Query: " + query + " Found!");
                    }
                    else
                    {
                        this.Log.Add("Query: " + query + " NOT FOUND!", true);

                        if (createMissing)
                        {
                            NonQueryResult nonQueryResult = CreateQuery(check, query);
                            switch (nonQueryResult)
                            {
                                case NonQueryResult.NoAction:
                                    result |= CompareResult.NoActionDuringQueryCreation;
                                    this.Log.Add("Query not created: " + query, Color.DarkRed);
                                    break;
                                case NonQueryResult.Success:
                                    result |= CompareResult.CreatedQueries;
                                    this.Log.Add("Query created: " + query);
                                    break;
                                case NonQueryResult.Fail:
                                    result |= CompareResult.ErrorDuringQueryCreation;
                                    this.Log.Add("Error during creation of query: " + query, true);
                                    this.Log.Add("Message: " + _lastErrorMsg, true);
                                    break;


                            }
                        }

                        
                    }
                }

            }
            catch
            {
                result |= CompareResult.ErrorDuringQueryCompare;
            }
            finally
            {
                template.Close();
                check.Close();
            }

            return result;
        }

        /// <summary>
        /// Records whether the checked connection was open and, in finally, closes it and reopens
        /// it only in that case.
        /// </summary>
        private NonQueryResult CreateQuery(OleDbConnection check, string templateQuery)
        {
            bool wasOpen = (check.State == ConnectionState.Open);
            NonQueryResult result = NonQueryResult.NoAction;
            try
            {

            }

            finally
            {
                check.Close();
                if (wasOpen)
                {
                    check.Open();
                }
            }


            return result;
        }

        /// <summary>
        /// Compares relation strings from GetAllRelations; each template relation missing from the
        /// checked database sets DifferentRelations and, with createMissing, goes to
        /// CreateRelation. Relations only in the checked database aren't reported, and connection
        /// states are restored in finally as in CheckTables.
        /// </summary>
        private CompareResult CheckRelations(OleDbConnection template, OleDbConnection check, bool createMissing)
        {
            CompareResult result = 0;
            bool tWasOpen = (template.State == ConnectionState.Open);
            bool cWasOpen = (check.State == ConnectionState.Open);
            try
            {

                this.Log.AddParagraph("Check Relations...");
                if (!tWasOpen) { template.Open(); }
                if (!cWasOpen) { check.Open(); }

                List<string> tRelations = GetAllRelations(template);
                List<string> cRelations = GetAllRelations(check);

                this.Log.AddPlain("    Number of Relations in Template DB: " + tRelations.Count);
                this.Log.AddPlain("    Number of Relations in DB to check: " + cRelations.Count);

                foreach (string relation in tRelations)
                {

                    if (cRelations.Contains(relation))
                    {
                        this.Log.Add("Relation: " + relation + " Found!");
                    }
                    else
                    {
                        result |= CompareResult.DifferentRelations;

                        this.Log.Add("Relation: " + relation + " NOT FOUND!", true);

                        if (createMissing)
                        {
                            NonQueryResult nonQueryResult = CreateRelation(check, relation);
                            switch (nonQueryResult)
                            {
                                case NonQueryResult.NoAction:
                                    result |= CompareResult.NoActionDuringRelationCreation;
                                    this.Log.Add("Relation not created: " + relation, Color.DarkRed);
                                    break;
                                case NonQueryResult.Success:
                                    result |= CompareResult.CreatedRelations;
                                    this.Log.Add("Relation created: " + relation);
                                    break;
                                case NonQueryResult.Fail:
                                    result |= CompareResult.ErrorDuringRelationCreation;
                                    this.Log.Add("Error during creation of relation: " + relation, true);
                                    this.Log.Add("Message: " + _lastErrorMsg, true);
                                    break;


                            }
                        }


                    }
                }

            }
            catch
            {
                // Flags from relations already checked are kept; the remaining relations are
                // skipped.
                result |= CompareResult.ErrorDuringRelationCompare;
            }
            finally
            {
                template.Close();
                if (tWasOpen) { template.Open(); }
                check.Close();
                if (cWasOpen) { check.Open(); }
            }

            return result;
        }

        /// <summary>
        /// Closes the checked connection in finally and reopens it only if it was open on entry, so
        /// CheckRelations keeps its connection as it had it.
        /// </summary>
        private NonQueryResult CreateRelation(OleDbConnection check, string templateRelation)
        {
            bool wasOpen = (check.State == ConnectionState.Open);
            NonQueryResult result = NonQueryResult.NoAction;
            try
            {

                

            }

            finally
            {
                check.Close();
                if (wasOpen)
                {
                    check.Open();
                }
            }


            return result;
        }
    }
}

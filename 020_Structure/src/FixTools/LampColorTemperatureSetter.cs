/*
 * Fills in missing colour temperatures in LampData from the colour text stored with each lamp's
 * geometry. FixIssue first builds a map in a read pass over the lamp list on its own connection.
 * It then writes that map back in a second pass, on a new connection, inside one transaction. The
 * read pass considers only lamps whose ColorTemp is empty, turns colour text such as 3000K or 930
 * into a kelvin value, and skips text it cannot map. A read failure is added to the shared error
 * list, and whatever was collected up to that point is still written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace Structure.FixTools {
    internal sealed class LampColorTemperatureSetter : IIssueFixer {
        private readonly List<ErrorItem> _errors;

        /// <summary>
        /// Set by FixIssue before either pass; both passes take the path from here, and the write
        /// pass also takes the template.
        /// </summary>
        private string _pathToDatabase;
        private string _connectionStringTemplate;

        public LampColorTemperatureSetter(List<ErrorItem> errors)
        {
            _errors = errors;
        }

        public void FixIssue(string pathToDatabaseToUpdate, string connectionStringTemplate, DatabaseVersionInformation versionInformation)
        {
            if (string.IsNullOrEmpty(pathToDatabaseToUpdate) || !System.IO.File.Exists(pathToDatabaseToUpdate))
                return;
            _pathToDatabase = pathToDatabaseToUpdate;
            _connectionStringTemplate = connectionStringTemplate;

            Dictionary<int, int> colorTemperaturesToWrite = GetColorTemperaturesToWrite(connectionStringTemplate);
            WriteColorTemperaturesToDatabase(colorTemperaturesToWrite);
        }

        public bool UpdateRequired(DatabaseVersionInformation versionInformation)
        {
            if (!Helper.IsSecondVersionBigger(versionInformation.LastOpenendWithDmsVersion, "3.8.1.0"))
                return false;

            return true;
        }

        private void WriteColorTemperaturesToDatabase(Dictionary<int, int> colorTemperaturesToWrite)
        {
            // If the DBA cannot be created, the method returns and nothing is written.
            DBA dba;
            try
            {
                dba = new DBA(_pathToDatabase, false, _connectionStringTemplate);
            }
            catch
            {
                return;
            }

            try
            {
                dba.OpenDBConnection();
                dba.BeginTransaction();
                // Each key is used as the ID of a LampData row, with one UPDATE per entry.
                foreach (int guid in colorTemperaturesToWrite.Keys)
                {
                    int colorTemp;
                    if (colorTemperaturesToWrite.TryGetValue(guid, out colorTemp))
                    {
                        string query = string.Format("UPDATE LampData SET ColorTemp = {0} WHERE ID={1};", colorTemp,guid);
                        dba.ExecuteDBNonQuery(query, null, true);
                    }
                }
            }
            catch (Exception)
            {
                // A failure rolls back every update of this pass and is not added to the error
                // list.
                dba.RollBackTransaction();
            }
            finally
            {
                // Runs after commit and after rollback alike; the DBA is disposed here because it
                // is not in a using block.
                dba.EndTransaction();
                if (dba.State == ConnectionState.Open)
                {
                    dba.CloseDBConnection();
                }
                dba.Dispose();
            }
        }

        private Dictionary<int, int> GetColorTemperaturesToWrite(string connectionStringTemplate)
        {
            DBA dba;
            var GUIDColorTemperatureDictionary = new Dictionary<int, int>();
            try
            {
                dba = new DBA(_pathToDatabase, false, connectionStringTemplate);
            }
            catch
            {
                return GUIDColorTemperatureDictionary;
            }

            try
            {
                dba.OpenDBConnection();

                using (DataTable dtLampList = dba.GetLampList(0, false, false))
                {
                    foreach (DataRow lampDataRow in dtLampList.Rows)
                    {
                        // Rows without an Id are skipped.
                        if (lampDataRow["Id"] != System.DBNull.Value)
                        {
                            int lampDataId = Convert.ToInt32(lampDataRow["Id"]);
                             // The map is keyed by this LampDataID value, not by Id; when several
                             // rows share one, the first that yields a temperature wins.
                             int geometryId = Convert.ToInt32(lampDataRow["LampDataID"]);                           
                            string colorTempFromLampData = string.Empty;
                            if (lampDataRow["ColorTemp"] != System.DBNull.Value){
                                colorTempFromLampData = Convert.ToString(lampDataRow["ColorTemp"]);
                            }


                            LampGeometry lampGeometry = dba.GetLampUsingFileCache(lampDataId, 0, false);
                            // Only lamps with colour text at index 0 and no stored ColorTemp are
                            // candidates, so temperatures already set are never overwritten.
                            if (lampGeometry != null
                                && !string.IsNullOrEmpty(lampGeometry.GetLampColor(0))
                                && string.IsNullOrEmpty(colorTempFromLampData))
                            {
                                int lampColorNumeric;
                                // Text that still contains other characters after cleaning fails
                                // the parse and is skipped; for example, 4000/6500 fails, while
                                // 827 parses but then maps to -1.
                                if (int.TryParse(CleanLampColor(lampGeometry.GetLampColor(0)), out lampColorNumeric))
                                {
                                    int colorTemperature = GetColorTemperatureFromLampColor(lampColorNumeric);
                                    if (!GUIDColorTemperatureDictionary.ContainsKey(geometryId) && colorTemperature != -1)
                                    {
                                        GUIDColorTemperatureDictionary.Add(geometryId, colorTemperature);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                _errors.Add(new ErrorItem(exc, "Exception occured in LampColorTemperatureSetter."));
            }
            finally
            {
                if (dba.State == ConnectionState.Open)
                {
                    dba.CloseDBConnection();
                }
                dba.Dispose();
            }

            return GUIDColorTemperatureDictionary;
        }

        /// <summary>
        /// Values above 1000 are taken as kelvin unchanged. Values from 901 to 999 are read as
        /// their last two digits times 100, so 930 gives 3000 and 965 gives 6500. Anything else,
        /// including exactly 1000 and 900, returns -1, which the caller skips.
        /// </summary>
        private int GetColorTemperatureFromLampColor(int lampColorNumeric)
        {
            int colorTemperature = -1;
            if (lampColorNumeric > 1000)
            {
                colorTemperature = lampColorNumeric;
            }
            if (lampColorNumeric < 1000 && lampColorNumeric > 900)
            {
                colorTemperature = (lampColorNumeric - 900)*100;
            }
            return colorTemperature;
        }

        /// <summary>
        /// Removes unit letters and some prefix forms before parsing; for example, " ww/3000K "
        /// becomes 3000 and 2700/3000K becomes 3000. The replacements run in the order written and
        /// apply anywhere in the text, not only at its ends.
        /// </summary>
        private string CleanLampColor(string lampColor)
        {
            return lampColor.Trim().Replace("K", "")
                .Replace("ww/", "").Replace("WW/", "").Replace("k", "")
                .Replace("2700/", "")
                .Replace("3000/", "")
                .Replace("3200/", "")
                .Replace("C", "")
                .Replace("CW", "")
                .Replace("W/", "");
        }
    }
}

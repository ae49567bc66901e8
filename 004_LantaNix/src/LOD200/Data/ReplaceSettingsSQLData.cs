/*
 * Reads replacement settings through Dapper from the SQLite file ReplaceSettings.db3 beside the
 * executing assembly, opening a read-only connection for each call and closing it before
 * returning.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;

namespace LOD200.Data
{
    public class ReplaceSettingsSQLData
    {
        /// <summary>
        /// Built once from the assembly folder; the setter lets the path be replaced, and later
        /// calls use the new value.
        /// </summary>
        public static string ConnectionString { get; set; } = "Data Source=" + Path.Combine(GetRootFolder(), "ReplaceSettings.db3") + ";Version=3;Read Only=True;";

        public static IEnumerable<ReplaceSetting> GetAllDataFromTable()
        {
            string query = "select * from 'ReplaceSettings'";

            using (SQLiteConnection cnn = new SQLiteConnection(ConnectionString))
            {
                // Each raw row is wrapped in a ReplaceSetting; Dapper buffers rows by default, so
                // the mapping still works after the connection closes.
                return cnn.Query<ReplaceSettingRaw>(query).Select(x => new ReplaceSetting(x));
            }
        }

        public static IEnumerable<string> GetManufacturers()
        {
            string query = "select DISTINCT Manufacturer from ReplaceSettings";

            using (SQLiteConnection cnn = new SQLiteConnection(ConnectionString))
            {
                // Manufacturer values are returned as stored; callers choose exact or
                // case-insensitive comparison.
                return cnn.Query<string>(query);
            }
        }

        public static Dictionary<string, string> GetSystemReplacementNames()
        {
            Dictionary<string, string> systemReplacementNames = new Dictionary<string, string>();
            // Only rows for the same GUID that SwitchCommand reads as the series parameter are
            // used.
            string query = "select DISTINCT SystemName, NeutralValue from ReplaceSettings where Guid = \"bdd0bf55-494a-49e3-9be0-c9ec4444374d\"";

            using (SQLiteConnection cnn = new SQLiteConnection(ConnectionString))
            {
                foreach (dynamic r in cnn.Query(query))
                {
                    // Add throws on a repeated SystemName, and DISTINCT removes only identical
                    // pairs, so two rows sharing a SystemName with different NeutralValue make
                    // this call fail.
                    systemReplacementNames.Add(r.SystemName, r.NeutralValue);
                }
            }

            return systemReplacementNames;
        }

        private static string GetRootFolder()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
    }
}

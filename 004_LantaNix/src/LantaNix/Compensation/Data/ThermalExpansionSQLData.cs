/*
 * Reads thermal expansion rows through Dapper from a SQLite file opened read-only. Raw rows keep
 * Alfa and K as text. ThermalExpansionRow parses them to doubles, accepting either a comma or a
 * dot as the decimal separator. GetSystems returns the distinct system names from the same table.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Resources;

namespace LantaNix.Compensation.Data
{
    class ThermalExpansionDataRowRaw
    {
        public string System { get; set; }
        public string Alfa { get; set; }
        public string K { get; set; }
    }

    class ThermalExpansionRow
    {
        public string System { get; set; }
        public double Alfa { get; set; }
        public double K { get; set; }

        public ThermalExpansionRow(ThermalExpansionDataRowRaw thermalExpansionDataRowRaw)
        {
            System = thermalExpansionDataRowRaw.System;
            Alfa = ConvertToDouble(thermalExpansionDataRowRaw.Alfa);
            K = ConvertToDouble(thermalExpansionDataRowRaw.K);
        }

        private double ConvertToDouble(string input)
        {
            var cultureEN_NL = new System.Globalization.CultureInfo("en") { NumberFormat = { NumberDecimalSeparator = ",", } };
            var cultureEN = new System.Globalization.CultureInfo("en") { NumberFormat = { NumberDecimalSeparator = ".", } };
            input = input.Trim();
            // A value with one comma is read with a comma separator, for example "1,5" as 1.5. One
            // dot reads "1.5" the same way. Anything else, such as "12", uses the current culture.
            if (input.Contains(",") && input.Split(',').Length == 2) return Convert.ToDouble(input, cultureEN_NL);
            if (input.Contains(".") && input.Split('.').Length == 2) return Convert.ToDouble(input, cultureEN);
            return Convert.ToDouble(input);         
        }
    }

    class ThermalExpansionSQLData
    {
        public static IEnumerable<ThermalExpansionRow> GetAllDataFromTable()
        {
            string sqlCommand = "select * from 'ThermalExpansion'";
            using (SQLiteConnection connection = new SQLiteConnection(ConnectionString))
            {
                // Each raw row is wrapped in a ThermalExpansionRow, which does the numeric
                // parsing.
                IEnumerable<ThermalExpansionRow> resultSet = connection.Query<ThermalExpansionDataRowRaw>(sqlCommand).Select(x=>new ThermalExpansionRow(x));
                return resultSet;
            }
        }        
        
        public static IEnumerable<string> GetSystems()
        {
            string sqlCommand = "select DISTINCT System from ThermalExpansion";
            using (SQLiteConnection connection = new SQLiteConnection(ConnectionString))
            {
                IEnumerable<string> systems = connection.Query<string>(sqlCommand);
                return systems;
            }
        }


        private static string GetRootFolder()
        {
           // The trailing separator lets the file name be appended directly.
           return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + System.IO.Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Points at ThermalExpansionData.db in the assembly's folder. The setter allows another
        /// path.
        /// </summary>
        public static string ConnectionString { get; set; } = $@"Data Source={GetRootFolder()}ThermalExpansionData.db;Version=3;Read Only=True;";
    }
}

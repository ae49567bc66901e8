using System;
using System.Collections.ObjectModel;
using System.IO;
using Newtonsoft.Json;
using LantaNix.Utilities;

namespace LantaNix.Hangers.Data
{
    /// <summary>
    ///     Class containing observable collection of settings.
    /// </summary>
    internal class HangerSettingsDataTable
    {
        public ObservableCollection<HangerSettingsData> HangerDataList { get; set; }
        /// <summary>
        /// Serialization of HangerDataList is switched on only while SaveToFile runs, by way of the
        /// Newtonsoft ShouldSerialize convention.
        /// </summary>
        private bool serialize;
        
        /// <summary>
        ///     Returns serialize flag which determines whether object state
        ///     should be serialized.
        /// </summary>
        public bool ShouldSerializeHangerDataList()
        {
            return serialize;
        }

        /// <summary> 
        ///     Saves current HangerSettingsData to file.
        /// </summary> 
        public void SaveToFile()
        { 
            // Sets the serialization flag to true, serializes the current object into a JSON string, 
            // and writes the JSON string to the specified file path.
            serialize = true;
            // Must run after serialize is set to true, or the JSON would omit HangerDataList.
            var json = JsonConvert.SerializeObject(this, Formatting.Indented);
            File.WriteAllText(Path.Combine(BelvodorApp.AddInFilesDirectory, Properties.Resources.HangerDistanceSettingsFilePath),
                json);
            // Reset straight away so that other serializations of this object leave the list out.
            serialize = false;
            // Refreshes the static cache from the file just written, so the next read sees the new
            // write time and data.
            settingsData = TryGetFromFile();
        }

        /// <summary>
        ///     Tries to get HangerSettingsDataTable from file.
        /// </summary>
        /// <returns>HangerSettingsDataTable</returns>
        public static HangerSettingsDataTable TryGetFromFile()
        {
            // Stays null when the file is missing or its JSON fails to parse.
            HangerSettingsDataTable hangerSettingsDataTable = null;

            if (File.Exists(Path.Combine(BelvodorApp.AddInFilesDirectory, Properties.Resources.HangerDistanceSettingsFilePath)))
            {
                var lwt = File.GetLastWriteTime(
                    Path.Combine(BelvodorApp.AddInFilesDirectory, Properties.Resources.HangerDistanceSettingsFilePath));

                // If the file exists and has been modified since the last access, the function reads the file content,
                // deserializes it into a HangerSettingsDataTable object,
                // sets the data and modification time to cache, and returns the object.
                if (lwt.Equals(settingDataTime) && settingsData != null)
                {
                    return settingsData;
                }

                var fileContent = File.ReadAllText(Path.Combine(BelvodorApp.AddInFilesDirectory,
                                                   Properties.Resources.HangerDistanceSettingsFilePath));

                // Bad JSON is swallowed, so a corrupt file yields null and that null is cached
                // too.
                try
                {
                    hangerSettingsDataTable = JsonConvert.DeserializeObject<HangerSettingsDataTable>(fileContent);
                }
                catch
                {
                }

                settingsData = hangerSettingsDataTable;
                // The write time is read again after the content, so a change in between leads to
                // a reload on the next call.
                settingDataTime = File.GetLastWriteTime(
                    Path.Combine(BelvodorApp.AddInFilesDirectory, Properties.Resources.HangerDistanceSettingsFilePath));
            }

            return hangerSettingsDataTable;
        }

        private static HangerSettingsDataTable settingsData = null;
        private static DateTime settingDataTime = DateTime.MinValue;
    }
}

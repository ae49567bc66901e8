using System.Collections.Generic;
using System.Linq;

namespace LantaNix.Hangers.Data
{
    /// <summary>
    /// Holds the chosen preset table index and exposes the rows of that table from the settings
    /// file.
    /// </summary>
    internal class HangerSettingsDataPack
    {
        
        public HangerSettingsDataPack()
        {
            ChosenDataIndex = 0;
        }
        /// <summary>
        /// Constructor with Index parameter.
        /// </summary>
        /// <param name="index">Index of hanger data tables.</param>
        public HangerSettingsDataPack(int index)
        {
            ChosenDataIndex = index;
        }

        public int ChosenDataIndex { get; set; }
        
        // Property returning a list of HangerSettingsDataRows corresponding to the chosen index from HangerDataList, 
        // or an empty list if no data is found.
        public List<HangerSettingsDataRow> HangerSettingsDataRows
        {
            // Getter method which checks if the count of HangerDataList is greater than ChosenDataIndex 
            // and ChosenDataIndex is greater than or equal to 0, then returns the corresponding HangerSettingsDataRows as a list.
            // If these conditions are not met, an empty list is returned.
            get
            {
                // A missing file, failed parse or out-of-range index (negative or too large) all
                // give an empty list rather than an exception.
                if (DataTable?.HangerDataList?.Count > ChosenDataIndex && ChosenDataIndex >= 0)
                {
                    // ToList makes a new list, so adding or removing rows here leaves the stored
                    // table unchanged.
                    return DataTable.HangerDataList[ChosenDataIndex].HangerSettingsDataTable.ToList();
                }

                return new List<HangerSettingsDataRow>();
            }
        }

        /// <summary>
        /// Read once per instance when it is created, and it may be null if the settings file is
        /// missing or unreadable.
        /// </summary>
        public HangerSettingsDataTable DataTable { get; set; } = HangerSettingsDataTable.TryGetFromFile();
    }
}

using System.Collections.Generic;
using LantaNix.ErrorManagement;

namespace LantaNix.Hangers.Data
{
    /// <summary>
    /// The hanger setting chosen by the user, with every length in Revit internal units (feet).
    /// It is stored with each placed hanger, so a host can be refreshed or reversed later.
    /// </summary>
    public class UserDefinedHangerSettingInternalUnits
    {
        /// <summary>
        /// Ids of the levels and categories the hanger heads may be mounted to.
        /// </summary>
        public List<long> AttachHangersTo { get; set; } = new List<long>();

        public long SelectedHangerSymbolId { get; set; }

        public string SelectedHangerSymbolName { get; set; }

        public SpacingMethod SpacingMethod { get; set; }

        public int NumberOfHangers { get; set; }

        /// <summary>
        /// Spacing table rows: outside diameter with the horizontal and vertical spacing.
        /// </summary>
        public List<HangerSettingsDataRow> HangerSettingsDataRows { get; set; } = new List<HangerSettingsDataRow>();

        public double SpacingDistance { get; set; }

        public double DistanceFromCurveEndPoints { get; set; }

        public double MinDistance { get; set; }

        public double MaxDistance { get; set; }

        /// <summary>
        /// A null setting is logged as such.
        /// </summary>
        public static void LogUserDefinedHangerSettings(UserDefinedHangerSettingInternalUnits settings, LogFile log)
        {
            log.AppendLine("---- start User Defined Hanger Settings ----");
            if (settings == null)
            {
                log.AppendLine("Settings: null");
            }
            else
            {
                log.AppendLine($"Attach Hangers To: {string.Join(", ", settings.AttachHangersTo)}");
                log.AppendLine($"Selected Hanger Symbol: {settings.SelectedHangerSymbolId} {settings.SelectedHangerSymbolName}");
                log.AppendLine($"Spacing Method: {settings.SpacingMethod}");
                log.AppendLine($"Number Of Hangers: {settings.NumberOfHangers}");
                log.AppendLine($"Spacing Distance: {settings.SpacingDistance}");
                log.AppendLine($"Distance From Curve End Points: {settings.DistanceFromCurveEndPoints}");
                log.AppendLine($"Min Distance: {settings.MinDistance}");
                log.AppendLine($"Max Distance: {settings.MaxDistance}");
                log.AppendLine($"Spacing Table Rows: {settings.HangerSettingsDataRows?.Count}");
            }
            log.AppendLine("---- end User Defined Hanger Settings ----");
        }
    }
}

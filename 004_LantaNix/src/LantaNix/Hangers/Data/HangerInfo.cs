/*
 * Holds the Revit ids, validated spacing, index, placement geometry, chosen family type and curve
 * values for one hanger. LogHangerInfo writes them to a LogFile as a block of lines between start
 * and end markers, for tracing.
 */
using Autodesk.Revit.DB;
using LantaNix.ErrorManagement;

namespace LantaNix.Hangers.Data
{
    internal class HangerInfo
    {
        public ElementId InstanceId { get; set; }
        public ElementId HostId { get; set; }
        public ElementId AttachedToId { get; set; }
        public HangerValuesToInsert HangerValuesToInsert { get; set; }
        public UserDefinedHangerSettingInternalUnits UserDefinedHangerSettingInternalUnits { get; set; }
        /// <summary>
        /// Holds the spacing exactly as it was set; this class does not check its range.
        /// </summary>
        public double ValidatedSpacing { get; set; }
        public int HangerIndex { get; set; }
        public HangerPosition HangerPosition { get; set; }
        public FamilySymbol HangerSymbol { get; set; }

        /// <summary>
        /// Position values are read through ?., so a null HangerPosition prints empty coordinates.
        /// HangerSymbol and HangerValuesToInsert are read directly, so both must be set before this
        /// is called.
        /// </summary>
        public static void LogHangerInfo(HangerInfo hangerInfo, LogFile log)
        {
            log.AppendLine("----------- Start Output Hanger Info --------------");
            log.AppendLine($"Instance Id: {hangerInfo.InstanceId}");
            log.AppendLine($"Host Id: {hangerInfo.HostId}");
            log.AppendLine($"Attached To Id: {hangerInfo.AttachedToId}");
            log.AppendLine($"Validated Spacing: {hangerInfo.ValidatedSpacing}");
            log.AppendLine($"Hanger Index: {hangerInfo.HangerIndex}");
            log.AppendLine("Hanger Position:");
            // Each point is written as its X, Y and Z components. These are XYZ values in Revit's
            // internal length unit, which is feet.
            log.AppendLine($"  Insertion Point: " +
                           $"X: {hangerInfo.HangerPosition?.InsertionPoint.X} " +
                           $"Y:{hangerInfo.HangerPosition?.InsertionPoint.Y} " +
                           $"Z: {hangerInfo.HangerPosition?.InsertionPoint.Z}");
            log.AppendLine($"  Head To Point -  " +
                           $"X: {hangerInfo.HangerPosition?.HeadToPoint.X} " +
                           $"Y:{hangerInfo.HangerPosition?.HeadToPoint.Y} " +
                           $"Z: {hangerInfo.HangerPosition?.HeadToPoint.Z}");
            log.AppendLine($"  Reference Direction: " +
                           $"X: {hangerInfo.HangerPosition?.ReferenceDirection.X} " +
                           $"Y:{hangerInfo.HangerPosition?.ReferenceDirection.Y} " +
                           $"Z: {hangerInfo.HangerPosition?.ReferenceDirection.Z}");
            log.AppendLine($"Start Point Index: {hangerInfo.HangerPosition?.StartPointIndex}");
            log.AppendLine("Hanger Symbol: " + hangerInfo.HangerSymbol.FamilyName);
            // Only MountingDistance is logged from the curve values; LogHangerValuesToInsert
            // writes the full set.
            log.AppendLine($"MountingDistance: {hangerInfo.HangerValuesToInsert.MountingDistance}");
            log.AppendLine("----------- End Output Hanger Info --------------");
        }
    }
}

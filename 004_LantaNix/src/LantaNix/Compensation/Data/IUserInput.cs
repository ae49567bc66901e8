namespace LantaNix.Compensation.Data
{
    public interface IUserInput
    {
        /// <summary>
        /// User defined segment length, in metric mm
        /// </summary>
        double UserDefinedLength { get; set; }
        /// <summary>
        /// Length of delta movement in euqivalent to Revit internal units
        /// </summary>
        double InternalUnitDefinedLength { get; set; }
        /// <summary>
        /// User defined delta temperature, in Celsius
        /// </summary>
        double UserDefinedDeltaTemperature { get; set; }
        /// <summary>
        /// User defined system name
        /// </summary>
        string SystemName { get; set; }
        /// <summary>
        /// Whether the new segment will be a fixing point
        /// </summary>
        bool IsFixingPoint { get; set; }
        /// <summary>
        /// Whether a dimension is created for the segment.
        /// </summary>
        bool IsDimension { get; set; }
    }
}

namespace LantaNix.TankGenerator.Data.GUI
{
    /// <summary>
    /// The start point of a distance measurement, shared by all walls; valid once a corner was
    /// clicked.
    /// </summary>
    public class SpherePoint
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public bool IsValid { get; set; }
    }
}

namespace LantaNix.TankGenerator.Data.GUI
{
    /// <summary>
    /// Which walls of a box are on the outside of the grid and are shown.
    /// </summary>
    public struct WallsToBuild
    {
        public bool Top;
        public bool Bottom;
        public bool Back;
        public bool Front;
        public bool Left;
        public bool Right;
    }
}

// Plain stand-in for HelixToolkit.Wpf's LinesVisual3D and BillboardTextVisual3D (package not served): they hold their settings and draw nothing.
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    /// <summary>
    /// Line segments between each pair of points.
    /// </summary>
    public class LinesVisual3D : ModelVisual3D
    {
        public Point3DCollection Points { get; set; } = new Point3DCollection();

        public Color Color { get; set; } = Colors.Black;

        public double Thickness { get; set; } = 1;
    }

    /// <summary>
    /// A text label at a point, facing the camera.
    /// </summary>
    public class BillboardTextVisual3D : ModelVisual3D
    {
        public string Text { get; set; }

        public Point3D Position { get; set; }

        public Brush Foreground { get; set; } = Brushes.Black;

        public double FontSize { get; set; }
    }
}

// Plain stand-in for HelixToolkit.Wpf's HelixViewport3D (package not served): a Viewport3D with a camera, no camera controls.
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    /// <summary>
    /// Hosts a Viewport3D; Children and Camera are the viewport's own.
    /// </summary>
    public class HelixViewport3D : Border
    {
        public HelixViewport3D()
        {
            Viewport = new Viewport3D
            {
                Camera = new PerspectiveCamera(new Point3D(0, 0, 10), new Vector3D(0, 0, -10), new Vector3D(0, 1, 0), 45)
            };
            Background = Brushes.Transparent;
            Child = Viewport;
        }

        public Viewport3D Viewport { get; }

        public Visual3DCollection Children => Viewport.Children;

        public ProjectionCamera Camera
        {
            get => Viewport.Camera as ProjectionCamera;
            set => Viewport.Camera = value;
        }
    }
}

// Stand-in for HelixToolkit.Wpf's Viewport3DHelper, Visual3DHelper and CameraHelper (package not served): hit tests, transforms and view fitting with WPF's own 3D tools.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public enum SelectionHitMode
    {
        Inside,
        Touch
    }

    public static class Viewport3DHelper
    {
        /// <summary>
        /// A model hit under a screen point; Position is in world coordinates.
        /// </summary>
        public class HitResult
        {
            public Point3D Position { get; set; }
            public double Distance { get; set; }
            public Model3D Model { get; set; }
            public Visual3D Visual { get; set; }
        }

        /// <summary>
        /// The meshes under the point, nearest first.
        /// </summary>
        public static IList<HitResult> FindHits(Viewport3D viewport, Point position)
        {
            var hits = new List<HitResult>();
            VisualTreeHelper.HitTest(viewport, null, result =>
            {
                if (result is RayMeshGeometry3DHitTestResult mesh)
                {
                    hits.Add(new HitResult
                    {
                        Position = Visual3DHelper.GetTransform(mesh.VisualHit).Transform(mesh.PointHit),
                        Distance = mesh.DistanceToRayOrigin,
                        Model = mesh.ModelHit,
                        Visual = mesh.VisualHit
                    });
                }

                return HitTestResultBehavior.Continue;
            }, new PointHitTestParameters(position));
            return hits.OrderBy(h => h.Distance).ToList();
        }

        /// <summary>
        /// The nearest model under each point of the rectangle, sampled every few pixels, once each.
        /// Inside keeps the models that are hit at none of the rectangle's edge points.
        /// </summary>
        public static IEnumerable<HitResult> FindHits(Viewport3D viewport, Rect rectangle, SelectionHitMode mode)
        {
            const double step = 4;
            var hits = new Dictionary<Model3D, HitResult>();
            var onEdge = new HashSet<Model3D>();
            for (var x = rectangle.Left; x <= rectangle.Right; x = x < rectangle.Right ? Math.Min(x + step, rectangle.Right) : double.MaxValue)
            {
                for (var y = rectangle.Top; y <= rectangle.Bottom; y = y < rectangle.Bottom ? Math.Min(y + step, rectangle.Bottom) : double.MaxValue)
                {
                    var hit = FindHits(viewport, new Point(x, y)).FirstOrDefault();
                    if (hit == null) continue;
                    hits.TryAdd(hit.Model, hit);
                    if (x == rectangle.Left || x == rectangle.Right || y == rectangle.Top || y == rectangle.Bottom)
                        onEdge.Add(hit.Model);
                }
            }

            return mode == SelectionHitMode.Inside && rectangle.Width > 0 && rectangle.Height > 0
                ? hits.Values.Where(h => !onEdge.Contains(h.Model)).ToList()
                : hits.Values.ToList();
        }
    }

    public static class Visual3DHelper
    {
        /// <summary>
        /// The visual's transform to world coordinates: its own, then each parent's.
        /// </summary>
        public static Matrix3D GetTransform(Visual3D visual)
        {
            var matrix = Matrix3D.Identity;
            DependencyObject current = visual;
            while (current is Visual3D v)
            {
                if (v.Transform != null) matrix.Append(v.Transform.Value);
                current = VisualTreeHelper.GetParent(v);
            }

            return matrix;
        }
    }

    public static class CameraHelper
    {
        /// <summary>
        /// Looks along lookDirection at the centre of everything in the viewport, from the distance
        /// at which its bounding sphere fills the view. The change is not animated.
        /// </summary>
        public static void FitView(ProjectionCamera camera, Viewport3D viewport, Vector3D lookDirection, Vector3D upDirection, double animationTime = 0)
        {
            var bounds = Rect3D.Empty;
            foreach (var child in viewport.Children)
            {
                var childBounds = VisualTreeHelper.GetDescendantBounds(child);
                childBounds.Union(VisualTreeHelper.GetContentBounds(child));
                if (childBounds.IsEmpty) continue;
                bounds.Union(child.Transform == null ? childBounds : child.Transform.TransformBounds(childBounds));
            }

            if (bounds.IsEmpty) return;

            var center = new Point3D(bounds.X + bounds.SizeX / 2, bounds.Y + bounds.SizeY / 2, bounds.Z + bounds.SizeZ / 2);
            var radius = new Vector3D(bounds.SizeX, bounds.SizeY, bounds.SizeZ).Length / 2;
            var look = lookDirection;
            look.Normalize();
            var distance = camera is PerspectiveCamera perspective
                ? radius / Math.Sin(perspective.FieldOfView * Math.PI / 360)
                : radius * 2;
            if (camera is OrthographicCamera orthographic) orthographic.Width = radius * 2;

            camera.LookDirection = look * distance;
            camera.UpDirection = upDirection;
            camera.Position = center - look * distance;
        }
    }
}

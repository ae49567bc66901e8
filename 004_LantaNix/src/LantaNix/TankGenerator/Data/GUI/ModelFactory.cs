/*
 * Builds WPF 3D meshes by hand: first the vertex positions, then triangles given as index triples
 * into those positions. Each mesh is wrapped in a ModelUIElement3D, so it can take mouse input in
 * the view. Every call makes a new mesh and a new material.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace LantaNix.TankGenerator.Data.GUI
{
    /// <summary>
    /// Builds the small meshes of the tank view: connection pipes and corner markers.
    /// </summary>
    public class ModelFactory
    {
        public enum AxisDirection
        {
            X,
            Y,
            Z
        }

        /// <summary>
        /// A closed cylinder that starts at the origin and runs length along the axis, with the
        /// given number of segments around it.
        /// </summary>
        public ModelUIElement3D CreateCylinder(double diameter, double length, int segments, AxisDirection axis, Color color)
        {
            var mesh = new MeshGeometry3D();
            var radius = diameter / 2;

            // Maps a distance along the axis and an angle to a point on the cylinder wall. For X
            // the circle lies in the Y-Z plane, for Y the circle's a goes to Z and its b to X, and
            // otherwise the circle lies in X-Y.
            Point3D Point(double along, double angle)
            {
                var a = radius * Math.Cos(angle);
                var b = radius * Math.Sin(angle);
                return axis switch
                {
                    AxisDirection.X => new Point3D(along, a, b),
                    AxisDirection.Y => new Point3D(b, along, a),
                    _ => new Point3D(a, b, along)
                };
            }

            // Indices 0 and 1 are the centres of the two end caps; the ring vertices start at
            // index 2.
            mesh.Positions.Add(new Point3D(0, 0, 0));
            mesh.Positions.Add(axis switch
            {
                AxisDirection.X => new Point3D(length, 0, 0),
                AxisDirection.Y => new Point3D(0, length, 0),
                _ => new Point3D(0, 0, length)
            });

            // Ring vertex i has its bottom at index 2+2i and its top at 3+2i. For example, with 4
            // segments the angles are 0, π/2, π and 3π/2, and the positions fill indices 2 to 9.
            // With 0 segments neither loop runs and the mesh has no triangles.
            for (var i = 0; i < segments; i++)
            {
                var angle = 2 * Math.PI * i / segments;
                mesh.Positions.Add(Point(0, angle));
                mesh.Positions.Add(Point(length, angle));
            }

            for (var i = 0; i < segments; i++)
            {
                var bottom = 2 + 2 * i;
                var top = bottom + 1;
                // The modulo wraps the last segment back to the first one. With 4 segments, i=3
                // gives nextBottom = 2 + 2·0 = 2.
                var nextBottom = 2 + 2 * ((i + 1) % segments);
                var nextTop = nextBottom + 1;

                // Two triangles cover each side face between neighbouring ring vertices.
                mesh.TriangleIndices.Add(bottom);
                mesh.TriangleIndices.Add(nextBottom);
                mesh.TriangleIndices.Add(top);
                mesh.TriangleIndices.Add(top);
                mesh.TriangleIndices.Add(nextBottom);
                mesh.TriangleIndices.Add(nextTop);

                // Fan triangles join each ring edge to the centre of its cap. The bottom cap and
                // the top cap are wound in opposite orders, so the two caps face opposite ways.
                mesh.TriangleIndices.Add(0);
                mesh.TriangleIndices.Add(nextBottom);
                mesh.TriangleIndices.Add(bottom);
                mesh.TriangleIndices.Add(1);
                mesh.TriangleIndices.Add(top);
                mesh.TriangleIndices.Add(nextTop);
            }

            return new ModelUIElement3D
            {
                Model = new GeometryModel3D(mesh, new DiffuseMaterial(new SolidColorBrush(color)))
            };
        }

        /// <summary>
        /// A red sphere centred on the origin.
        /// </summary>
        public ModelUIElement3D CreateSphere(double diameter)
        {
            // 16 slices around the sphere and 8 stacks from pole to pole.
            const int slices = 16;
            const int stacks = 8;
            var radius = diameter / 2;
            var mesh = new MeshGeometry3D();

            // Builds a grid of (8+1)·(16+1) = 153 points. Phi runs from 0 at +Z to π at -Z. Slice
            // 16 repeats slice 0's point, so the seam closes without wrap-around indices.
            for (var stack = 0; stack <= stacks; stack++)
            {
                var phi = Math.PI * stack / stacks;
                for (var slice = 0; slice <= slices; slice++)
                {
                    var theta = 2 * Math.PI * slice / slices;
                    mesh.Positions.Add(new Point3D(radius * Math.Sin(phi) * Math.Cos(theta),
                        radius * Math.Sin(phi) * Math.Sin(theta), radius * Math.Cos(phi)));
                }
            }

            for (var stack = 0; stack < stacks; stack++)
            {
                for (var slice = 0; slice < slices; slice++)
                {
                    // a is the point at (stack, slice) and b is the point below it, one row of 17
                    // points later. For example, stack 1, slice 2 gives a = 19 and b = 36.
                    var a = stack * (slices + 1) + slice;
                    var b = a + slices + 1;
                    mesh.TriangleIndices.Add(a);
                    mesh.TriangleIndices.Add(b);
                    mesh.TriangleIndices.Add(a + 1);
                    mesh.TriangleIndices.Add(a + 1);
                    mesh.TriangleIndices.Add(b);
                    mesh.TriangleIndices.Add(b + 1);
                }
            }

            // The colour is always red; unlike the cylinder, this method has no colour parameter.
            return new ModelUIElement3D
            {
                Model = new GeometryModel3D(mesh, new DiffuseMaterial(Brushes.Red))
            };
        }
    }
}

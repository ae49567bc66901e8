/*
 * Builds one rectangular wall of a 3D tank preview from four corner points, using WPF and
 * HelixToolkit, and keeps it in a scene collection that other walls share. The constructor adds
 * the filled quad, four clickable red corner spheres and four outline lines to that collection. It
 * also works out where the pipe-connection cylinders sit, based on the wall's connection type, the
 * pipe axis and the winding flag. Two sphere clicks in a row measure the distance between them and
 * show it in a Revit task dialog. Hiding and showing the wall removes its visuals from the
 * collection and adds them back, and materials are swapped in place to mark selection and
 * highlighting.
 */
using HelixToolkit.Wpf;

using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;

using LantaNix.Utilities;

using static LantaNix.TankGenerator.Data.GUI.ModelFactory;

namespace LantaNix.TankGenerator.Data.GUI
{
    public class Wall
    {
        /// <summary>
        /// Clickable element that holds the filled quad. The Selected and Highlighted setters cast
        /// its Model to GeometryModel3D and replace the material, so they need the constructor to
        /// have run first.
        /// </summary>
        public ModelUIElement3D Wall3d { get; set; }

        /// <summary>
        /// Spheres and lines that belong to this wall. Hide and Show go through this list, so any
        /// visual added to the scene for the wall must also be added here or it will stay visible.
        /// </summary>
        public List<Visual3D> UIElements { get; set; } = new List<Visual3D>();

        public string Name { get; set; }
        public ModelFactory ModelFactory { get; set; }
        public WallConnectionType WallConnectionType { get; set; }

        /// <summary>
        /// Corner picked by the first click of a measuring pair, stored in translated world
        /// coordinates. It starts as the point passed to the constructor, and the IsValid flag
        /// tells Sphere_MouseDown whether a first pick is waiting.
        /// </summary>
        private SpherePoint lastClickedPoint;
        /// <summary>
        /// Sphere that made the pending first pick. Clicking the same sphere again stores it again
        /// instead of measuring a zero distance.
        /// </summary>
        private ModelUIElement3D lastClickedSphere;
        /// <summary>
        /// Wall offset from the constructor. Sphere_MouseDown adds it to the local corner
        /// coordinates before it measures.
        /// </summary>
        private TranslateTransform3D translateTransform3D;

        private DiffuseMaterial _selectionMaterialColor { get; set; } = new DiffuseMaterial(new SolidColorBrush(Colors.Yellow));

        private bool _selected;
        public bool Selected
        {
            get 
            { 
                return _selected;
            }
            set 
            { 
                // The material is written no matter what Highlighted holds, so setting Selected
                // while the wall is highlighted replaces the blue highlight.
                _selected = value;

                GeometryModel3D geometryModel = Wall3d.Model as GeometryModel3D;

                if (_selected)
                {
                    geometryModel.Material = _selectionMaterialColor;
                }
                else
                {
                    geometryModel.Material = DefaultMaterial;
                }
            }
        }

        private DiffuseMaterial _highLigthMaterial { get; set; } = new DiffuseMaterial(new SolidColorBrush(Colors.Blue));

        private bool _highlighted;
        public bool Highlighted
        {
            get
            {
                return _highlighted;
            }
            set
            {
                _highlighted = value;

                GeometryModel3D geometryModel = Wall3d.Model as GeometryModel3D;

                // Highlight wins over selection. When the highlight is turned off, the selection
                // color comes back if Selected is true, and otherwise the material given to the
                // constructor comes back.
                if (_highlighted)
                {
                    geometryModel.Material = _highLigthMaterial;
                }
                else
                {
                    if (_selected)
                    {
                        geometryModel.Material = _selectionMaterialColor;
                    }
                    else
                    {
                        geometryModel.Material = DefaultMaterial;
                    }
                }

            }
        }

        private bool visible = true;
        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                // The flag is stored before the visuals change. Hide and Show both check
                // membership first, so setting the same value twice does not remove or add an
                // element twice.
                visible = value;

                if (value == false)
                {
                    Hide();
                }
                else
                {
                    Show();
                }
            }
        }

        public WallConnection ConnectionLeft { get; set; }
        internal WallConnection ConnectionRight { get; set; }

        /// <summary>
        /// Materials used for corner spheres under the mouse and for spheres at rest. Red matches
        /// the color that AddSphereAtPoint gives each new sphere.
        /// </summary>
        DiffuseMaterial _highlightedDotMaterial = new DiffuseMaterial(new SolidColorBrush(Colors.Green));
        DiffuseMaterial _dotMaterial = new DiffuseMaterial(new SolidColorBrush(Colors.Red));

        /// <summary>
        /// Half of the last measured distance between two clicked spheres, in the same units as the
        /// point coordinates.
        /// </summary>
        public double SphereDistance { get; private set; }

        private Material DefaultMaterial { get; set; }

        /// <summary>
        /// Shared scene collection passed to the constructor. Every visual of this wall is added to
        /// it and later removed from it.
        /// </summary>
        private Visual3DCollection ElementCollection { get; set; }

        /// <summary>
        /// The points are used as corners where p1–p2 and p1–p3 are adjacent edges and p4 is
        /// opposite p1. The clockwise flag picks the triangle winding and also flips the sign of
        /// several cylinder offsets. KulkaPoint seeds the click-measuring state.
        /// </summary>
        public Wall(string name, Point3D p1, Point3D p2, Point3D p3, Point3D p4, TranslateTransform3D transform, Material material, AxisDirection pipeAxis, WallConnectionType connection, bool clockwise, Visual3DCollection elementCollection ,SpherePoint KulkaPoint, double cylinderLength)
        {
            ElementCollection = elementCollection;

            translateTransform3D = transform;

            WallConnectionType = connection;

            ModelFactory = new ModelFactory();

            lastClickedPoint = KulkaPoint;

            // Both connections are created for every wall type. Only some types give the right
            // connection transforms and a cylinder.
            ConnectionLeft = new WallConnection(elementCollection);
            ConnectionRight = new WallConnection(elementCollection);

            Name = name;

            // This is the only place that sets Reverse before the TopSide branch reads it, so on
            // construction that branch places the cylinder at TopRightTransform.
            ConnectionLeft.Reverse = false;

            DefaultMaterial = material;

            // The quad is two triangles, 0-1-2 and 1-3-2, or the same triangles with the other
            // winding. WPF treats counterclockwise triangles as front faces, so the flag decides
            // which side of the wall is rendered.
            MeshGeometry3D myMeshGeometry3D = new MeshGeometry3D
            {
                Positions = new Point3DCollection
                {
                    p1, p2, p3, p4
                },
                TriangleIndices = clockwise ? new Int32Collection { 0, 1, 2, 1, 3, 2} : new Int32Collection { 0, 2, 1, 1, 2, 3} 
            };


            GeometryModel3D myGeometryModel = new GeometryModel3D
            {
                Geometry = myMeshGeometry3D,
                Material = material
            };

            // Create lines for p1 to p2, p1 to p3, and p4 to p2, p4 to p3
            
            LinesVisual3D line1 = CreateLine(p1, p2);
            LinesVisual3D line2 = CreateLine(p1, p3);
            LinesVisual3D line3 = CreateLine(p3, p4);
            LinesVisual3D line4 = CreateLine(p4, p2);

            line1.Transform = transform;
            line2.Transform = transform;
            line3.Transform = transform;
            line4.Transform = transform;
            
            // Sizes are scaled from the shorter of the two edges that meet at p1. For edges of 2
            // and 4 the shortest is 2, giving a sphere of 0.1, a top cylinder of 0.6 and a side
            // cylinder of 0.2.
            double d1 = CalculateDistance(p1, p2);
            double d2 = CalculateDistance(p1, p3);

            double shortestDistance = d1 < d2 ? d1 : d2;
             
            double sphereDiameter = shortestDistance * 0.05;
            double cylinderDiameter = shortestDistance * 0.30;
            double cylinderDiameterSide = shortestDistance * 0.1;



            // Spheres are added to the scene inside AddSphereAtPoint and also kept in UIElements.
            // The lines below are added to both by hand.
            UIElements.Add(AddSphereAtPoint(sphereDiameter, p1, transform, elementCollection));
            UIElements.Add(AddSphereAtPoint(sphereDiameter, p2, transform, elementCollection));
            UIElements.Add(AddSphereAtPoint(sphereDiameter, p3, transform, elementCollection));
            UIElements.Add(AddSphereAtPoint(sphereDiameter, p4, transform, elementCollection));

            elementCollection.Add(line1);
            elementCollection.Add(line2);
            elementCollection.Add(line3);
            elementCollection.Add(line4);

            UIElements.Add(line1);
            UIElements.Add(line2);
            UIElements.Add(line3);
            UIElements.Add(line4);

            Color cylinderColor = Colors.DarkSlateGray;
            // The side diameter is the default. Only the TopSide branch switches to the larger
            // diameter and the dark blue color.
            double _cylinderDiameter = cylinderDiameterSide;

            Wall3d = new ModelUIElement3D
            {
                Model = myGeometryModel,
            };


            // This is a fresh copy of the wall offset, so moving the cylinder never moves the
            // wall's own transform.
            TranslateTransform3D cylinderVectors = new TranslateTransform3D(transform.OffsetX, transform.OffsetY, transform.OffsetZ);

            // The cylinder base is pushed along the pipe axis by half of the wall's extent on that
            // axis, as given by Offset. On the sides where it is shifted back, it also goes back
            // by the cylinder length. For Z the counterclockwise case shifts back, while for Y and
            // X the clockwise case does.
            if (pipeAxis == AxisDirection.Z)
            {
                if (!clockwise)
                {
                    cylinderVectors.OffsetZ -= cylinderLength + Offset(p1.Z, p2.Z, p3.Z, p4.Z);
                }
                else
                {
                    cylinderVectors.OffsetZ += Offset(p1.Z, p2.Z, p3.Z, p4.Z);
                }
            }
            if (pipeAxis == AxisDirection.Y)
            {
                if (clockwise)
                {
                    cylinderVectors.OffsetY -= cylinderLength + Offset(p1.Y, p2.Y, p3.Y, p4.Y);
                }
                else
                {
                    cylinderVectors.OffsetY +=  Offset(p1.Y, p2.Y, p3.Y, p4.Y);
                }
            }
            if (pipeAxis == AxisDirection.X)
            {
                if (clockwise)
                {
                    cylinderVectors.OffsetX -= cylinderLength + Offset(p1.X, p2.X, p3.X, p4.X);
                }
                else
                {
                    cylinderVectors.OffsetX += Offset(p1.X, p2.X, p3.X, p4.X);
                }
            }
                
            // A top connection gets two slots a quarter of the dominant extent either side of the
            // base point. For an X extent of 4 that gives +1 and −1 on X. Only the left connection
            // receives transforms in this branch.
            if(WallConnectionType == WallConnectionType.TopSide)
            {
                cylinderColor = Colors.DarkBlue;
                _cylinderDiameter = cylinderDiameter;

                ConnectionLeft.TopLeftTransform = new TranslateTransform3D(cylinderVectors.OffsetX, cylinderVectors.OffsetY, cylinderVectors.OffsetZ);
                ConnectionLeft.TopRightTransform = new TranslateTransform3D(cylinderVectors.OffsetX, cylinderVectors.OffsetY, cylinderVectors.OffsetZ);

                double diffX = Difference(p1.X, p2.X, p3.X, p4.X);
                double diffY = Difference(p1.Y, p2.Y, p3.Y, p4.Y);
                double diffZ = Difference(p1.Z, p2.Z, p3.Z, p4.Z);

                // The dominant axis is the one with the largest extent. On ties the checks run X
                // first, then Y, then Z.
                if(diffX >= diffY && diffX >= diffZ)
                {
                    ConnectionLeft.TopLeftTransform.OffsetX += diffX / 4;
                    ConnectionLeft.TopRightTransform.OffsetX -= diffX / 4;
                }
                else if(diffY >= diffX && diffY >= diffZ)
                {
                    ConnectionLeft.TopLeftTransform.OffsetY += diffY / 4;
                    ConnectionLeft.TopRightTransform.OffsetY -= diffY / 4;
                }
                else if (diffZ >= diffY && diffZ >= diffX)
                {
                    ConnectionLeft.TopLeftTransform.OffsetZ += diffZ / 4;
                    ConnectionLeft.TopRightTransform.OffsetZ -= diffZ / 4;
                }

                if (ConnectionLeft.Reverse == true)
                {
                    cylinderVectors = ConnectionLeft.TopLeftTransform;
                }
                else
                {
                    cylinderVectors = ConnectionLeft.TopRightTransform;
                }
            }
            else if (WallConnectionType == WallConnectionType.LongSide)
            {
                // Extents come from Difference, so each is the first non-zero gap between the
                // first corner and another corner on that axis, not the full span.
                double diffX = Difference(p1.X, p2.X, p3.X, p4.X);
                double diffY = Difference(p1.Y, p2.Y, p3.Y, p4.Y);
                double diffZ = Difference(p1.Z, p2.Z, p3.Z, p4.Z);

                // Winding flips the side on which the left slot is placed.
                double inverse = 1;

                if (clockwise)
                {
                    inverse = -1;
                }

                // The whole connection group moves a quarter of the dominant extent away from the
                // center. The sign differs per axis: +X, −Y, +Z, each times inverse.
                if (diffX >= diffY && diffX >= diffZ)
                {
                    cylinderVectors.OffsetX +=  inverse * (diffX) / 4;
                    
                }
                else if (diffY >= diffX && diffY >= diffZ)
                {
                    cylinderVectors.OffsetY -= inverse * diffY / 4;
                }
                else if (diffZ >= diffY && diffZ >= diffX)
                {
                    cylinderVectors.OffsetZ += inverse * diffZ / 4;
                }

                // Four corner slots start at the same point and are spread across the two axes
                // other than the pipe axis. The spread is an eighth of the extent on one axis,
                // with its sign set by inverse, and a quarter on the other axis.
                ConnectionLeft.TopLeftTransform = new TranslateTransform3D(cylinderVectors.OffsetX, cylinderVectors.OffsetY, cylinderVectors.OffsetZ);
                ConnectionLeft.TopRightTransform = new TranslateTransform3D(cylinderVectors.OffsetX, cylinderVectors.OffsetY, cylinderVectors.OffsetZ);
                ConnectionLeft.BottomLeftTransform = new TranslateTransform3D(cylinderVectors.OffsetX, cylinderVectors.OffsetY, cylinderVectors.OffsetZ);
                ConnectionLeft.BottomRightTransform = new TranslateTransform3D(cylinderVectors.OffsetX, cylinderVectors.OffsetY, cylinderVectors.OffsetZ);
                
                    if(pipeAxis == AxisDirection.Z)
                    {
                    ConnectionLeft.TopLeftTransform.OffsetX += inverse * diffX / 8;
                    ConnectionLeft.BottomLeftTransform.OffsetX += inverse * diffX / 8;

                    ConnectionLeft.TopRightTransform.OffsetX += inverse * (-1 * diffX) / 8;
                    ConnectionLeft.BottomRightTransform.OffsetX += inverse * (-1 * diffX) / 8;


                    ConnectionLeft.TopLeftTransform.OffsetY += diffY / 4;
                    ConnectionLeft.BottomLeftTransform.OffsetY += -1 * diffY / 4;

                    ConnectionLeft.TopRightTransform.OffsetY += diffY / 4;
                    ConnectionLeft.BottomRightTransform.OffsetY += -1 * diffY / 4;
                    }
                    else if(pipeAxis == AxisDirection.Y)
                    {
                    ConnectionLeft.TopLeftTransform.OffsetX += inverse * diffX / 8;
                    ConnectionLeft.BottomLeftTransform.OffsetX += inverse * diffX / 8;

                    ConnectionLeft.TopRightTransform.OffsetX += inverse * (-1 * diffX) / 8;
                    ConnectionLeft.BottomRightTransform.OffsetX += inverse * (-1 * diffX) / 8;


                    ConnectionLeft.TopLeftTransform.OffsetZ += diffZ / 4;
                    ConnectionLeft.BottomLeftTransform.OffsetZ += -1 * diffZ / 4;

                    ConnectionLeft.TopRightTransform.OffsetZ += diffZ / 4;
                    ConnectionLeft.BottomRightTransform.OffsetZ += -1 * diffZ / 4;
                    }
                    else if(pipeAxis == AxisDirection.X)
                    {
                    ConnectionLeft.TopLeftTransform.OffsetZ += diffZ / 4;
                    ConnectionLeft.BottomLeftTransform.OffsetZ += -1 * diffZ / 4;

                    ConnectionLeft.TopRightTransform.OffsetZ += diffZ / 4;
                    ConnectionLeft.BottomRightTransform.OffsetZ += -1 * diffZ / 4;


                    ConnectionLeft.TopLeftTransform.OffsetY += inverse * (-1 * diffY) / 8;
                    ConnectionLeft.BottomLeftTransform.OffsetY += inverse * (-1 * diffY) / 8;

                    ConnectionLeft.TopRightTransform.OffsetY += inverse * diffY / 8;
                    ConnectionLeft.BottomRightTransform.OffsetY += inverse * diffY / 8;
                    }


                // The left cylinder uses the TopLeft slot itself, not a copy, so a later change to
                // TopLeftTransform's offsets also moves the cylinder.
                cylinderVectors = ConnectionLeft.TopLeftTransform;
                

                // The right connection starts as a copy of the left slots and is then moved half
                // the dominant extent the other way. With diffX = 4 and inverse = 1, left sits at
                // +1 and right at 1 − 2 = −1, balanced about the base point.
                ConnectionRight.TopLeftTransform = new TranslateTransform3D(ConnectionLeft.TopLeftTransform.OffsetX, ConnectionLeft.TopLeftTransform.OffsetY, ConnectionLeft.TopLeftTransform.OffsetZ);
                ConnectionRight.TopRightTransform = new TranslateTransform3D(ConnectionLeft.TopRightTransform.OffsetX, ConnectionLeft.TopRightTransform.OffsetY, ConnectionLeft.TopRightTransform.OffsetZ);
                ConnectionRight.BottomLeftTransform = new TranslateTransform3D(ConnectionLeft.BottomLeftTransform.OffsetX, ConnectionLeft.BottomLeftTransform.OffsetY, ConnectionLeft.BottomLeftTransform.OffsetZ);
                ConnectionRight.BottomRightTransform = new TranslateTransform3D(ConnectionLeft.BottomRightTransform.OffsetX, ConnectionLeft.BottomRightTransform.OffsetY, ConnectionLeft.BottomRightTransform.OffsetZ);
                
                if (diffX >= diffY && diffX >= diffZ)
                {
                    ConnectionRight.TopLeftTransform.OffsetX += inverse * (-1 * diffX) / 2;
                    ConnectionRight.TopRightTransform.OffsetX += inverse * (-1 * diffX) / 2;
                    ConnectionRight.BottomLeftTransform.OffsetX += inverse * (-1 * diffX) / 2;
                    ConnectionRight.BottomRightTransform.OffsetX += inverse * (-1 * diffX) / 2;
                }
                else if (diffY >= diffX && diffY >= diffZ)
                {
                    ConnectionRight.TopLeftTransform.OffsetY += inverse * diffY / 2;
                    ConnectionRight.TopRightTransform.OffsetY += inverse * diffY / 2;
                    ConnectionRight.BottomLeftTransform.OffsetY += inverse * diffY / 2;
                    ConnectionRight.BottomRightTransform.OffsetY += inverse * diffY / 2;
                }
                else if (diffZ >= diffY && diffZ >= diffX)
                {
                    ConnectionRight.TopLeftTransform.OffsetZ += inverse * (-1 * diffZ) / 2;
                    ConnectionRight.TopRightTransform.OffsetZ += inverse * (-1 * diffZ) / 2;
                    ConnectionRight.BottomLeftTransform.OffsetZ += inverse * (-1 * diffZ) / 2;
                    ConnectionRight.BottomRightTransform.OffsetZ += inverse * (-1 * diffZ) / 2;
                }

                // The right connection gets its own cylinder and starts at TopLeft. No transform
                // is assigned to this cylinder in this constructor.
                ConnectionRight.Cylinder = ModelFactory.CreateCylinder(_cylinderDiameter, cylinderLength, 36, pipeAxis, cylinderColor);
                ConnectionRight.Location = WallConnectionLocation.TopLeft;
            }
            else if (WallConnectionType == WallConnectionType.ShortOrEqualSide)
            {   
                // Same corner layout as the long side, but without the shift along the dominant
                // axis and with a quarter spread where the long side uses an eighth. No right-hand
                // slots or cylinder are made here.
                double diffX = Difference(p1.X, p2.X, p3.X, p4.X);
                double diffY = Difference(p1.Y, p2.Y, p3.Y, p4.Y);
                double diffZ = Difference(p1.Z, p2.Z, p3.Z, p4.Z);

                double inverse = 1;

                if (clockwise)
                {
                    inverse = -1;
                }

                ConnectionLeft.TopLeftTransform = new TranslateTransform3D(cylinderVectors.OffsetX, cylinderVectors.OffsetY, cylinderVectors.OffsetZ);
                ConnectionLeft.TopRightTransform = new TranslateTransform3D(cylinderVectors.OffsetX, cylinderVectors.OffsetY, cylinderVectors.OffsetZ);
                ConnectionLeft.BottomLeftTransform = new TranslateTransform3D(cylinderVectors.OffsetX, cylinderVectors.OffsetY, cylinderVectors.OffsetZ);
                ConnectionLeft.BottomRightTransform = new TranslateTransform3D(cylinderVectors.OffsetX, cylinderVectors.OffsetY, cylinderVectors.OffsetZ);


                if (pipeAxis == AxisDirection.Z)
                {
                    ConnectionLeft.TopLeftTransform.OffsetX += inverse * diffX / 4;
                    ConnectionLeft.BottomLeftTransform.OffsetX += inverse * diffX / 4;

                    ConnectionLeft.TopRightTransform.OffsetX += inverse * (-1 * diffX) / 4;
                    ConnectionLeft.BottomRightTransform.OffsetX += inverse * (-1 * diffX) / 4;


                    ConnectionLeft.TopLeftTransform.OffsetY += diffY / 4;
                    ConnectionLeft.BottomLeftTransform.OffsetY += -1 * diffY / 4;

                    ConnectionLeft.TopRightTransform.OffsetY += diffY / 4;
                    ConnectionLeft.BottomRightTransform.OffsetY += -1 * diffY / 4;
                }
                else if (pipeAxis == AxisDirection.Y)
                {
                    ConnectionLeft.TopLeftTransform.OffsetX += inverse * diffX / 4;
                    ConnectionLeft.BottomLeftTransform.OffsetX += inverse * diffX / 4;

                    ConnectionLeft.TopRightTransform.OffsetX += inverse * (-1 * diffX) / 4;
                    ConnectionLeft.BottomRightTransform.OffsetX += inverse * (-1 * diffX) / 4;


                    ConnectionLeft.TopLeftTransform.OffsetZ += diffZ / 4;
                    ConnectionLeft.BottomLeftTransform.OffsetZ += -1 * diffZ / 4;

                    ConnectionLeft.TopRightTransform.OffsetZ += diffZ / 4;
                    ConnectionLeft.BottomRightTransform.OffsetZ += -1 * diffZ / 4;
                }
                else if (pipeAxis == AxisDirection.X)
                {
                    ConnectionLeft.TopLeftTransform.OffsetZ += diffZ / 4;
                    ConnectionLeft.BottomLeftTransform.OffsetZ += -1 * diffZ / 4;

                    ConnectionLeft.TopRightTransform.OffsetZ += diffZ / 4;
                    ConnectionLeft.BottomRightTransform.OffsetZ += -1 * diffZ / 4;


                    ConnectionLeft.TopLeftTransform.OffsetY += inverse * (-1 * diffY) / 4;
                    ConnectionLeft.BottomLeftTransform.OffsetY += inverse * (-1 * diffY) / 4;

                    ConnectionLeft.TopRightTransform.OffsetY += inverse * diffY / 4;
                    ConnectionLeft.BottomRightTransform.OffsetY += inverse * diffY / 4;
                }

                cylinderVectors = ConnectionLeft.TopLeftTransform;
            }

            // Each connection type reaches this point with cylinderVectors already chosen. TopSide
            // uses a top slot, the other two types use TopLeft, and any other type keeps the
            // pipe-axis offset from above.
            ConnectionLeft.Cylinder = ModelFactory.CreateCylinder(_cylinderDiameter, cylinderLength, 36, pipeAxis, cylinderColor);
            ConnectionLeft.Cylinder.Transform = cylinderVectors;

            // The wall quad is added to the scene last, after its spheres and lines.
            Wall3d.Transform = transform;
            elementCollection.Add(Wall3d);
        }

        /// <summary>
        /// The sphere is moved to its corner first and then by the wall transform, so it ends up at
        /// the same place as the rendered corner. The returned sphere also goes into UIElements
        /// through the caller.
        /// </summary>
        private ModelUIElement3D AddSphereAtPoint(double diameter, Point3D point, Transform3D wallTransform, Visual3DCollection elementCollection)
        {
            ModelUIElement3D sphere = ModelFactory.CreateSphere(diameter);

            Transform3DGroup transformGroup = new Transform3DGroup();
            transformGroup.Children.Add(new TranslateTransform3D(point.X, point.Y, point.Z));
            transformGroup.Children.Add(wallTransform);

            sphere.Transform = transformGroup;

            Material material = new DiffuseMaterial(new SolidColorBrush(Colors.Red));

            if (sphere.Model is GeometryModel3D geometryModel)
            {
                geometryModel.Material = material;
            }

            // The lambda captures this sphere's local corner, so the click handler knows which
            // corner was picked without reading the sphere's transform back.
            sphere.MouseDown += (sender, e) => Sphere_MouseDown(sender, e, point);
            sphere.MouseEnter += (sender, e) => Sphere_MouseEnter(sender, e);
            sphere.MouseLeave += (sender, e) => Sphere_MouseLeave(sender, e);

            elementCollection.Add(sphere);
            return sphere;
        }

        private void Sphere_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e, Point3D currentPoint)
        {
            // The first click stores a corner. A click on a different sphere then measures from
            // the stored corner, shows the result and clears the pending state.
            if (sender is ModelUIElement3D sphere)
            {
                if (lastClickedPoint.IsValid && (lastClickedSphere != sphere))
                {
                    // Only the wall's translation is added here, the same one added when the first
                    // corner was stored, so both points are in matching coordinates. Corners
                    // (11,0,0) and (11,4,0) are 4 apart, which gives SphereDistance = 2.
                    currentPoint = new Point3D(currentPoint.X + translateTransform3D.OffsetX, currentPoint.Y + translateTransform3D.OffsetY, currentPoint.Z + translateTransform3D.OffsetZ);
                    SphereDistance = CalculateDistance(new Point3D(lastClickedPoint.X, lastClickedPoint.Y, lastClickedPoint.Z), currentPoint) / 2;
                    // The stored half-distance is shown in meters and also converted to feet.
                    Autodesk.Revit.UI.TaskDialog.Show("Distance", $"Distance: {SphereDistance:F2} [m] = {UnitConversionUtils.Convert(SphereDistance, BelvodorUnit.Meters, BelvodorUnit.Feet):F2} [ft]");
                    lastClickedPoint.IsValid = false;
                    lastClickedSphere = null;
                }
                else
                {
                    lastClickedPoint.X = (currentPoint.X + translateTransform3D.OffsetX);
                    lastClickedPoint.Y = (currentPoint.Y + translateTransform3D.OffsetY);
                    lastClickedPoint.Z = (currentPoint.Z + translateTransform3D.OffsetZ);
                    lastClickedPoint.IsValid = true;
                    lastClickedSphere = sphere;
                }
            }
        }

        private void Sphere_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Every model element in the scene whose full transform equals this sphere's is
            // recolored green. That includes this sphere and any other element placed at exactly
            // the same spot.
            if (sender is ModelUIElement3D currentSphere)
            {
                if (currentSphere.Model is GeometryModel3D sphereModel)
                {
                    foreach (var item in ElementCollection)
                    {
                        var wallTransformMatrix = Visual3DHelper.GetTransform(item);
                        var currentSphereMatrix = Visual3DHelper.GetTransform(currentSphere);

                        if (wallTransformMatrix == currentSphereMatrix)
                        {
                            if (item is ModelUIElement3D modelUIElement3D)
                            {
                                if (modelUIElement3D.Model is GeometryModel3D geometryModel3D)
                                {
                                    geometryModel3D.Material = _highlightedDotMaterial;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void Sphere_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (sender is ModelUIElement3D currentSphere)
            {
                // Mirrors the enter handler and puts the red dot material back on every element
                // that shares the sphere's transform.
                foreach (var item in ElementCollection)
                {
                    var wallTransformMatrix = Visual3DHelper.GetTransform(item);
                    var currentSphereMatrix = Visual3DHelper.GetTransform(currentSphere);

                    if (wallTransformMatrix == currentSphereMatrix)
                    {
                        if (item is ModelUIElement3D modelUIElement3D)
                        {
                            if (modelUIElement3D.Model is GeometryModel3D geometryModel3D)
                            {
                                geometryModel3D.Material = _dotMaterial;
                            }
                        }
                    }
                }
            }
        }

        private double CalculateDistance(Point3D point1, Point3D point2)
        {
            // Straight-line distance, for example (0,0,0) to (3,4,0) gives 5.
            return Math.Sqrt(Math.Pow(point2.X - point1.X, 2) +
                             Math.Pow(point2.Y - point1.Y, 2) +
                             Math.Pow(point2.Z - point1.Z, 2));
        }

        private void Hide()
        {
            // Each removal checks membership first, so hiding an already hidden wall changes
            // nothing in the scene.
            if (ElementCollection.Contains(Wall3d))
            {
                ElementCollection.Remove(Wall3d);
            }

            foreach (var element in UIElements)
            {
                if (ElementCollection.Contains(element))
                {
                    ElementCollection.Remove(element);
                }
            }

            // Hiding also turns off both connections. Show does not turn them back on, so they
            // must be re-enabled through SetLeftConnection or SetRightConnection.
            ConnectionLeft.Visible = false;
            ConnectionRight.Visible = false;
        }

        private void Show()
        {
            if (!ElementCollection.Contains(Wall3d))
            {
                ElementCollection.Add(Wall3d);
            }

            foreach (var element in UIElements)
            {
                if (!ElementCollection.Contains(element))
                {
                    ElementCollection.Add(element);
                }
            }
        }

        private LinesVisual3D CreateLine(Point3D start, Point3D end)
        {
            // A single two-point segment. The caller assigns the wall transform and adds the line
            // to the scene.
            LinesVisual3D line = new LinesVisual3D();

            line.Points.Add(start);
            line.Points.Add(end);

            line.Color = Colors.AliceBlue;
            return line;
        }

        /// <summary>
        /// Returns the first non-zero gap between a and b, then c, then d. For a=0, b=0, c=3 it
        /// returns 3, and it returns 0 when all four values are equal.
        /// </summary>
        private double Difference(double a, double b, double c, double d)
        {
            if (Math.Abs(a - b) > 0)
            {
                return Math.Abs(a - b);
            }
            else if (Math.Abs(a - c) > 0)
            {
                return Math.Abs(a - c);
            }
            else if (Math.Abs(a - d) > 0)
            {
                return Math.Abs(a - d);
            }

            return 0;
        }

        /// <summary>
        /// Same search as Difference, but the gap is halved. When all four values are equal it
        /// returns |a| instead of 0, so a flat wall at 5 gives 5.
        /// </summary>
        private double Offset(double a, double b, double c, double d)
        {
            if (Math.Abs(a - b) > 0)
            {
                return Math.Abs(a - b)/2;
            }
            else if (Math.Abs(a - c) > 0)
            {
                return Math.Abs(a - c)/2;
            }
            else if (Math.Abs(a - d) > 0)
            {
                return Math.Abs(a - d)/2;
            }
            return Math.Abs(a);
        }

        public void MoveConnection4()
        {
            // Each connection steps through TopLeft, TopRight, BottomLeft, BottomRight and back to
            // TopLeft. Any other location value falls through to TopLeft.
            if (ConnectionLeft.Location == WallConnectionLocation.TopLeft)
            {
                ConnectionLeft.Location = WallConnectionLocation.TopRight;
            }
            else if (ConnectionLeft.Location == WallConnectionLocation.TopRight)
            {
                ConnectionLeft.Location = WallConnectionLocation.BottomLeft;
            }
            else if (ConnectionLeft.Location == WallConnectionLocation.BottomLeft)
            {
                ConnectionLeft.Location = WallConnectionLocation.BottomRight;
            }
            else
            {
                ConnectionLeft.Location = WallConnectionLocation.TopLeft;
            }

            if (ConnectionRight.Location == WallConnectionLocation.TopLeft)
            {
                ConnectionRight.Location = WallConnectionLocation.TopRight;
            }
            else if (ConnectionRight.Location == WallConnectionLocation.TopRight)
            {
                ConnectionRight.Location = WallConnectionLocation.BottomLeft;
            }
            else if (ConnectionRight.Location == WallConnectionLocation.BottomLeft)
            {
                ConnectionRight.Location = WallConnectionLocation.BottomRight;
            }
            else
            {
                ConnectionRight.Location = WallConnectionLocation.TopLeft;
            }
        }

        public void MoveConnection2()
        {
            // Flips only the left connection's Reverse flag. The right connection is not changed.
            ConnectionLeft.Reverse = !ConnectionLeft.Reverse;
        }

        public ChosenFamily GetLeftConnection()
        {
            // A hidden connection reports no family, whatever family it still holds.
            if(ConnectionLeft.Visible)
            {
                return ConnectionLeft.Family;
            }
            return null;
        }

        public ChosenFamily GetRightConnection()
        {
            if(ConnectionRight.Visible)
            {
                return ConnectionRight.Family;
            }
            return null;
        }

        public void SetLeftConnection(bool value, ChosenFamily chosenFamily)
        {
            // Visibility and family are always set together, so turning a connection off still
            // stores the family passed in.
            ConnectionLeft.Visible = value;
            ConnectionLeft.Family = chosenFamily;
        }

        public void SetRightConnection(bool value, ChosenFamily chosenFamily)
        {
            ConnectionRight.Visible = value;
            ConnectionRight.Family = chosenFamily;
        }

        private string GetConnectionLocationString(WallConnection connection)
        {
            // Any location that is not matched above, including BottomRight, is reported as
            // "Bottom Right".
            switch (connection.Location)
            {
                case WallConnectionLocation.TopLeft:
                    return "Top Left";
                case WallConnectionLocation.BottomLeft:
                    return "Bottom Left";
                case WallConnectionLocation.TopRight:
                    return "Top Right";
                default:
                    return "Bottom Right";
            }
        }
    }
}

/*
 * Builds one cell of the tank grid as six Wall objects around a box centred at the origin and
 * placed by the transform it is given. Selected, Highlighted and Visible each fan out to all six
 * walls. The constructor makes every wall, then hides the faces its WallsToBuild flags leave off,
 * and Walls reports only the walls still visible.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace LantaNix.TankGenerator.Data.GUI
{
    public class CubicBox
    {
        /// <summary>
        /// Every wall is built, even ones about to be hidden, each with four corners, an axis, a
        /// connection type and the collection it is given. Corners sit at ±length/2 on X, ±height/2
        /// on Y and ±width/2 on Z. So Back and Front lie at X = -length/2 and +length/2, Right and
        /// Left at Y = -height/2 and +height/2, and Bottom and Top at Z = -width/2 and +width/2.
        /// </summary>
        public CubicBox(double width, double length, double height, Color prismColor, Color bottomColor, int x, int y, int z,
            WallsToBuild walls, TranslateTransform3D transform, Visual3DCollection elementCollection, SpherePoint kulkaPoint)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;

            DiffuseMaterial mat = new DiffuseMaterial(new SolidColorBrush(prismColor));
            // The top wall receives doublePlateDefect where every other wall receives defectSize.
            double defectSize = 0.5;
            double doublePlateDefect = 2;

            WallBack = new Wall(TankGenerator.Translations.TankGeneratorDict.BackWall,
                new Point3D(-length / 2, -height / 2, -width / 2),
                new Point3D(-length / 2, -height / 2, width / 2),
                new Point3D(-length / 2, height / 2, -width / 2),
                new Point3D(-length / 2, height / 2, width / 2),
                transform, mat, ModelFactory.AxisDirection.X, WallConnectionType.ShortOrEqualSide, true, elementCollection, kulkaPoint, defectSize);

            WallFront = new Wall(TankGenerator.Translations.TankGeneratorDict.FrontWall,
                new Point3D(length / 2, -height / 2, -width / 2),
                new Point3D(length / 2, -height / 2, width / 2),
                new Point3D(length / 2, height / 2, -width / 2),
                new Point3D(length / 2, height / 2, width / 2),
                transform, mat, ModelFactory.AxisDirection.X, WallConnectionType.ShortOrEqualSide, false, elementCollection, kulkaPoint, defectSize);

            WallLeft = new Wall(TankGenerator.Translations.TankGeneratorDict.LeftWall,
                new Point3D(-length / 2, height / 2, -width / 2),
                new Point3D(length / 2, height / 2, -width / 2),
                new Point3D(-length / 2, height / 2, width / 2),
                new Point3D(length / 2, height / 2, width / 2),
                transform, mat, ModelFactory.AxisDirection.Y, WallConnectionType.LongSide, false, elementCollection, kulkaPoint, defectSize);

            WallRight = new Wall(TankGenerator.Translations.TankGeneratorDict.RightWall,
                new Point3D(-length / 2, -height / 2, -width / 2),
                new Point3D(length / 2, -height / 2, -width / 2),
                new Point3D(-length / 2, -height / 2, width / 2),
                new Point3D(length / 2, -height / 2, width / 2),
                transform, mat, ModelFactory.AxisDirection.Y, WallConnectionType.LongSide, true, elementCollection, kulkaPoint, defectSize);

            WallTop = new Wall(TankGenerator.Translations.TankGeneratorDict.TopWall,
                new Point3D(-length / 2, -height / 2, width / 2),
                new Point3D(length / 2, -height / 2, width / 2),
                new Point3D(-length / 2, height / 2, width / 2),
                new Point3D(length / 2, height / 2, width / 2),
                transform, mat, ModelFactory.AxisDirection.Z, WallConnectionType.TopSide, true, elementCollection, kulkaPoint, doublePlateDefect);

            // Reassigned only after the first five walls are built, so they keep prismColor and
            // just the bottom uses bottomColor.
            mat = new DiffuseMaterial(new SolidColorBrush(bottomColor));

            WallBottom = new Wall(TankGenerator.Translations.TankGeneratorDict.BottomWall,
                new Point3D(-length / 2, -height / 2, -width / 2),
                new Point3D(length / 2, -height / 2, -width / 2),
                new Point3D(-length / 2, height / 2, -width / 2),
                new Point3D(length / 2, height / 2, -width / 2),
                transform, mat, ModelFactory.AxisDirection.Z, WallConnectionType.TopSide, false, elementCollection, kulkaPoint, defectSize);

            // Visibility is set after all six walls exist, from flags the caller derives from the
            // cell's grid position.
            WallTop.Visible = walls.Top;
            WallBottom.Visible = walls.Bottom;
            WallLeft.Visible = walls.Left;
            WallRight.Visible = walls.Right;
            WallFront.Visible = walls.Front;
            WallBack.Visible = walls.Back;
        }

        public Wall WallTop { get; private set; }
        public Wall WallBottom { get; private set; }
        public Wall WallBack { get; private set; }
        public Wall WallFront { get; private set; }
        public Wall WallLeft { get; private set; }
        public Wall WallRight { get; private set; }

        /// <summary>
        /// Grid indices of this cell in the CubicArray, set by the constructor.
        /// </summary>
        public int X { get; set; }
        public int Y { get; set; }
        public int Z { get; set; }

        private bool selected = false;
        /// <summary>
        /// Setting this pushes the same value to all six walls, hidden ones included.
        /// </summary>
        public bool Selected
        {
            get => selected;
            set
            {
                selected = value;
                this.WallTop.Selected = selected;
                this.WallBottom.Selected = selected;
                this.WallLeft.Selected = selected;
                this.WallRight.Selected = selected;
                this.WallBack.Selected = selected;
                this.WallFront.Selected = selected;
            }
        }
        private bool highlighted = false;
        /// <summary>
        /// Same fan-out to all six walls as Selected.
        /// </summary>
        public bool Highlighted
        {
            get => highlighted;
            set
            {
                highlighted = value;
                this.WallTop.Highlighted = highlighted;
                this.WallBottom.Highlighted = highlighted;
                this.WallLeft.Highlighted = highlighted;
                this.WallRight.Highlighted = highlighted;
                this.WallBack.Highlighted = highlighted;
                this.WallFront.Highlighted = highlighted;
            }
        }

        private bool visible = true;
        /// <summary>
        /// The backing field starts true whatever the constructor hid. Setting true here shows all
        /// six walls, including inner faces that WallsToBuild left off, and the getter does not
        /// reflect per-wall changes.
        /// </summary>
        public bool Visible
        {
            get => visible;
            set
            {
                visible = value;
                this.WallTop.Visible = visible;
                this.WallBottom.Visible = visible;
                this.WallLeft.Visible = visible;
                this.WallRight.Visible = visible;
                this.WallBack.Visible = visible;
                this.WallFront.Visible = visible;
            }
        }

        /// <summary>
        /// A new array on every read, holding only currently visible walls in the order top,
        /// bottom, left, right, back, front; a fully hidden box gives an empty array.
        /// </summary>
        public Wall[] Walls
        {
            get
            {
                var ret = new List<Wall>();
                if (WallTop.Visible) ret.Add(WallTop);
                if (WallBottom.Visible) ret.Add(WallBottom);
                if (WallLeft.Visible) ret.Add(WallLeft);
                if (WallRight.Visible) ret.Add(WallRight);
                if (WallBack.Visible) ret.Add(WallBack);
                if (WallFront.Visible) ret.Add(WallFront);
                return ret.ToArray();
            }
        }
    }
}

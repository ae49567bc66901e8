using System.Windows.Media.Media3D;

namespace LantaNix.TankGenerator.Data.GUI
{
    /// <summary>
    /// A connection slot on a wall: the pipe cylinder drawn for it, the corner positions it can take,
    /// and the family chosen for it. The cylinder is in the scene only while the connection is visible.
    /// </summary>
    public class WallConnection
    {
        private readonly Visual3DCollection _elementCollection;
        private WallConnectionLocation _location;
        private bool _visible;

        public WallConnection()
        {
        }

        public WallConnection(Visual3DCollection elementCollection)
        {
            _elementCollection = elementCollection;
        }

        public bool Reverse { get; set; }

        public TranslateTransform3D TopLeftTransform { get; set; }
        public TranslateTransform3D TopRightTransform { get; set; }
        public TranslateTransform3D BottomLeftTransform { get; set; }
        public TranslateTransform3D BottomRightTransform { get; set; }

        public ModelUIElement3D Cylinder { get; set; }

        public ChosenFamily Family { get; set; }

        /// <summary>
        /// The tooltip of the cylinder: the chosen family's name.
        /// </summary>
        public object Tip => Family?.Family?.Name;

        /// <summary>
        /// Moves the cylinder to the corner's position, where the wall has one.
        /// </summary>
        public WallConnectionLocation Location
        {
            get => _location;
            set
            {
                _location = value;
                var transform = value switch
                {
                    WallConnectionLocation.TopLeft => TopLeftTransform,
                    WallConnectionLocation.TopRight => TopRightTransform,
                    WallConnectionLocation.BottomLeft => BottomLeftTransform,
                    _ => BottomRightTransform
                };
                if (Cylinder != null && transform != null)
                {
                    Cylinder.Transform = transform;
                }
            }
        }

        public bool Visible
        {
            get => _visible;
            set
            {
                _visible = value;
                if (_elementCollection == null || Cylinder == null)
                {
                    return;
                }

                if (value && !_elementCollection.Contains(Cylinder))
                {
                    _elementCollection.Add(Cylinder);
                }
                else if (!value && _elementCollection.Contains(Cylinder))
                {
                    _elementCollection.Remove(Cylinder);
                }
            }
        }
    }
}

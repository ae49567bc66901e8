/*
 * Rebuilds a 3D tank preview as a grid of CubicBox cells and wires mouse interaction onto it.
 * UpdateCubics drives the path. UpdateModel chooses the X and Y cell counts, and BuildTank fills
 * the CubicArray and a fresh view-model container. BuildTank then swaps that container into the
 * viewport with a light and refits the camera, after which dimensions are recomputed. Wall and
 * connection hover handlers share the view model's tooltip text and timer, and a shared mouse-move
 * handler draws a red measuring line from KulkaPoint to the point under the cursor.
 */
using HelixToolkit.Wpf;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using LantaNix.TankGenerator.Data.GUI;
using LantaNix.TankGenerator.GUI;
using LantaNix.TankGenerator.ViewModel;
using LantaNix.Utilities;

namespace LantaNix.TankGenerator.Data;

internal class CubicTankUpdater
{
    /// <summary>
    /// Shared with the caller; CreateModels resets it with NewBox and refills every cell on each
    /// rebuild.
    /// </summary>
    private CubicArray _cubics;

    private TankCustomizerWindowViewModel _viewModel { get; set; }
    private Wall _selectedWall { get; set; }
    /// <summary>
    /// Scales the tank system's millimetre sizes to scene units, and Wall3d_MouseMove uses it to
    /// turn scene distances back into metres; with 0.002, a 1000 mm side becomes 2 units.
    /// </summary>
    private double _factorKorygujacySmieszny { get; set; } = 0.002;
    private Color bottomColor { get; set; } = Colors.Brown;
    /// <summary>
    /// One field serves all connection cylinders, so PrismModel_MouseLeave restores the right
    /// material only if each enter is followed by its own leave.
    /// </summary>
    private Material lastMaterial { get; set; } = new DiffuseMaterial(new SolidColorBrush(Colors.LightBlue));
    /// <summary>
    /// Compared by reference: a cylinder holding this exact instance keeps it on mouse leave.
    /// </summary>
    private DiffuseMaterial _selectionMaterialColor { get; set; } = new DiffuseMaterial(new SolidColorBrush(Colors.Yellow));


    public CubicTankUpdater(TankCustomizerWindowViewModel viewModel, CubicArray cubicArray)
    {
        _viewModel = viewModel;
        _cubics = cubicArray;
    }

    public void UpdateDimensions()
    {
        var calculator = new TankDimensionsCalculator(_viewModel, _cubics);
        calculator.UpdateDimensions();
    }

    /// <summary>
    /// The model is rebuilt first so the dimensions calculator receives _cubics after CreateModels
    /// has refilled it.
    /// </summary>
    public void UpdateCubics()
    {
        UpdateModel();
        UpdateDimensions();
    }

    /// <summary>
    /// Invalidating KulkaPoint makes later mouse moves take the clearing branch instead of
    /// redrawing.
    /// </summary>
    public void ClearMeasureLine()
    {
        if (_viewModel.ViewPort.Children.Contains(_viewModel.MeasureLine))
        {
            _viewModel.ViewPort.Children.Remove(_viewModel.MeasureLine);
        }

        if (_viewModel.ViewPort.Children.Contains(_viewModel.DistanceText))
        {
            _viewModel.ViewPort.Children.Remove(_viewModel.DistanceText);
        }

        _viewModel.KulkaPoint.IsValid = false;
    }

    private void UpdateModel()
    {
        // When checked, Width sets the X count and Length the Y count; otherwise they swap, and
        // Height always gives the Z layers.
        if (_viewModel.IsLongerSideFrontChecked)
        {
            BuildTank(_viewModel.Width, _viewModel.Length, _viewModel.Height);
        }
        else
        {
            BuildTank(_viewModel.Length, _viewModel.Width, _viewModel.Height);
        }
    }

    /// <summary>
    /// UpdateChildren needs the container CreateModels just made, and the camera is fitted last so
    /// it frames the new content.
    /// </summary>
    private void BuildTank(int liczbaModeliOX, int liczbaModeliOY, int liczbaModeliOZ)
    {
        CreateModels(liczbaModeliOX, liczbaModeliOY, liczbaModeliOZ);
        UpdateChildren();
        SetDefaultView();
    }

    private void CreateModels(int liczbaModeliOX, int liczbaModeliOY, int liczbaModeliOZ)
    {
        _viewModel.FamilyChooserUserControls = new System.Collections.Generic.List<FamilyChooserUserControl>();
        var height = _viewModel.SelectedTankSystem.HeigthMmm * _factorKorygujacySmieszny;
        var length = _viewModel.SelectedTankSystem.LengthMm * _factorKorygujacySmieszny;
        var width = _viewModel.SelectedTankSystem.WidthMmm * _factorKorygujacySmieszny;
        WallsToBuild walls = default;

        _viewModel.Models = new global::System.Windows.Media.Media3D.ContainerUIElement3D();

        _cubics.NewBox(liczbaModeliOX, liczbaModeliOY, liczbaModeliOZ);

        // Each cell is a box centred at the origin, offset by its index times the cell size. Wall
        // flags mark only faces on the grid boundary. In a 2×1×1 grid, x=0 gets Back and x=1 gets
        // Front, and both get Left, Right, Top and Bottom because index 0 is there both first and
        // last.
        for (int z = 0; z < liczbaModeliOZ; z++)
        {
            for (int x = 0; x < liczbaModeliOX; x++)
            {
                for (int y = 0; y < liczbaModeliOY; y++)
                {
                    TranslateTransform3D transform = new TranslateTransform3D();
                    transform.OffsetX = x * length;
                    transform.OffsetY = y * width;
                    transform.OffsetZ = z * height;

                    walls.Top = z == liczbaModeliOZ - 1;
                    walls.Bottom = z == 0;
                    walls.Back = x == 0;
                    walls.Front = x == liczbaModeliOX - 1;
                    walls.Left = y == liczbaModeliOY - 1;
                    walls.Right = y == 0;
                    // Height goes into the constructor's first parameter and width into its third;
                    // inside CubicBox the third spans Y and the first spans Z, matching the
                    // offsets above.
                    var prism = new CubicBox(height, length, width, _viewModel.SelectedTankSystem.Color, bottomColor, x, y, z, walls, transform,
                        _viewModel.Models.Children, _viewModel.KulkaPoint);

                    if (prism.WallBack != null)
                    {
                        AddMouseEvents(prism.WallBack, prism);
                    }
                    if (prism.WallFront != null)
                    {
                        AddMouseEvents(prism.WallFront, prism);
                    }
                    if (prism.WallLeft != null)
                    {
                        AddMouseEvents(prism.WallLeft, prism);
                    }
                    if (prism.WallRight != null)
                    {
                        AddMouseEvents(prism.WallRight, prism);
                    }
                    if (prism.WallTop != null)
                    {
                        AddMouseEvents(prism.WallTop, prism);
                    }
                    if (prism.WallBottom != null)
                    {
                        AddMouseEvents(prism.WallBottom, prism);
                    }

                    _cubics.SetCubicBox(x, y, z, prism);
                }
            }
        }
    }

    /// <summary>
    /// Both handlers close over this wall and its box, so the tooltip text shows the box's grid
    /// indices. Highlighting skips the wall held in _selectedWall, and leaving stops the timer and
    /// closes any open tooltip.
    /// </summary>
    private void AddMouseEvents(Wall wall, CubicBox prism)
    {
        wall.Wall3d.MouseEnter += delegate (object sender, MouseEventArgs args)
        {
            ModelUIElement3D pm = sender as ModelUIElement3D;

            if (pm != null && pm.Model is GeometryModel3D && _selectedWall != wall)
            {
                wall.Highlighted = true;
            }

            _viewModel.ToolTipContent = "Tank: " + prism.X + ", " + prism.Y + ", " + prism.Z;

            _viewModel._timer.Interval = 1000;
            _viewModel._timer.Start();
        };

        wall.Wall3d.MouseLeave += delegate (object sender, MouseEventArgs args)
        {
            ModelUIElement3D pm = sender as ModelUIElement3D;

            if (pm != null && pm.Model is GeometryModel3D && _selectedWall != wall)
            {
                wall.Highlighted = false;
            }


            _viewModel._timer.Stop();
            if (_viewModel._toolTip != null)
                _viewModel._toolTip.IsOpen = false;
        };

        wall.Wall3d.MouseMove += Wall3d_MouseMove;

        AddWallConnectionMouseEvents(wall.ConnectionLeft);
        AddWallConnectionMouseEvents(wall.ConnectionRight);
    }

    private bool CheckConnection(Wall wall, CubicBox prism, bool left)
    {
        for (int z = 0; z < _cubics.GetZLength(); z++)
        {
            if (z == prism.Z) continue;

            var matchedPrism = _cubics.GetCubicBox(prism.X, prism.Y, z);

            foreach (var w in matchedPrism.Walls)
            {
                if (wall.Name == w.Name)
                {
                    if (left)
                    {
                        if (w.ConnectionLeft != null && w.ConnectionLeft.Visible)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (w.ConnectionRight != null && w.ConnectionRight.Visible)
                        {
                            return false;
                        }
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Connections without a Cylinder are skipped. On enter, the current material is saved to
    /// lastMaterial and the cylinder is painted blue; the connection's tip is then shown and the
    /// timer starts with a far smaller interval value than walls use.
    /// </summary>
    private void AddWallConnectionMouseEvents(WallConnection connection)
    {
        if (connection.Cylinder != null)
        {
            connection.Cylinder.MouseEnter += delegate (object sender, MouseEventArgs args)
            {
                ModelUIElement3D pm = sender as ModelUIElement3D;

                if (pm != null)
                {
                    GeometryModel3D geo = pm.Model as GeometryModel3D;
                    if (geo != null)
                    {
                        lastMaterial = geo.Material;
                        DiffuseMaterial mat = new DiffuseMaterial(new SolidColorBrush(Colors.Blue));
                        geo.Material = mat;
                    }
                }
                _viewModel.ToolTipContent = connection.Tip;

                _viewModel._timer.Interval = 1d;
                _viewModel._timer.Start();
            };

            connection.Cylinder.MouseLeave += PrismModel_MouseLeave;

            connection.Cylinder.MouseMove += Wall3d_MouseMove;

        }
    }

    /// <summary>
    /// While KulkaPoint is valid, each move removes the previous line and label, then draws a new
    /// red line from KulkaPoint to the first hit under the cursor; with no hit, nothing is redrawn.
    /// </summary>
    private void Wall3d_MouseMove(object sender, MouseEventArgs e)
    {
        if (_viewModel.KulkaPoint.IsValid)
        {
            if (_viewModel.ViewPort.Children.Contains(_viewModel.MeasureLine))
            {
                _viewModel.ViewPort.Children.Remove(_viewModel.MeasureLine);
            }
            if (_viewModel.ViewPort.Children.Contains(_viewModel.DistanceText))
            {
                _viewModel.ViewPort.Children.Remove(_viewModel.DistanceText);
            }
            Point mousePosition = e.GetPosition(_viewModel.ViewPort.Viewport);
            Viewport3DHelper.HitResult hit = HelixToolkit.Wpf.Viewport3DHelper.FindHits(_viewModel.ViewPort.Viewport, mousePosition).FirstOrDefault();
            if (hit != null)
            {
                Point3D pt = hit.Position;
                Point3D OldPoint = new(_viewModel.KulkaPoint.X, _viewModel.KulkaPoint.Y, _viewModel.KulkaPoint.Z);

                _viewModel.MeasureLine = new LinesVisual3D();
                _viewModel.MeasureLine.Points.Add(OldPoint);
                _viewModel.MeasureLine.Points.Add(pt);
                _viewModel.MeasureLine.Thickness = 5;
                _viewModel.MeasureLine.Color = Colors.Red;

                Vector3D diff = pt - OldPoint;
                // Undoes _factorKorygujacySmieszny to get millimetres and divides by 1000: with
                // 0.002, a 3-unit line reads 3 / 2 = 1.50 m.
                var distance = diff.Length / (_factorKorygujacySmieszny * 1000);

                _viewModel.ViewPort.Children.Add(_viewModel.MeasureLine);

                _viewModel.DistanceText = new BillboardTextVisual3D();
                _viewModel.DistanceText.Text = _viewModel.IsImperial ?
                    UnitConversionUtils.Convert(distance, BelvodorUnit.Meters, BelvodorUnit.Feet).ToString("F2") + " [ft]" : distance.ToString("F2") + " [m]";
                _viewModel.DistanceText.Position = new Point3D(pt.X, pt.Y, pt.Z + 0.2);
                _viewModel.DistanceText.Foreground = Brushes.Red;
                _viewModel.DistanceText.FontSize = 20;

                _viewModel.ViewPort.Children.Add(_viewModel.DistanceText);
            }
        }
        else
        {
            ClearMeasureLine();
        }
    }

    /// <summary>
    /// Restores lastMaterial unless the cylinder holds the selection material instance.
    /// </summary>
    private void PrismModel_MouseLeave(object sender, MouseEventArgs e)
    {
        ModelUIElement3D pm = sender as ModelUIElement3D;

        if (pm != null)
        {
            if (pm.Model is GeometryModel3D geo)
            {

                if (geo.Material != _selectionMaterialColor)
                {
                    geo.Material = lastMaterial;
                }

            }
        }


        _viewModel._timer.Stop();
        if (_viewModel._toolTip != null)
            _viewModel._toolTip.IsOpen = false;
    }

    private void SetDefaultView()
    {

        // Z is up, matching the layer offsets in CreateModels.
        var upDirection = new Vector3D(0, 0, 1);

        var lookDirection = new Vector3D(-3, 7, -7);

        CameraHelper.FitView(_viewModel.ViewPort.Camera, _viewModel.ViewPort.Viewport, lookDirection, upDirection, 10);
    }

    private void UpdateChildren()
    {
        AmbientLight light = new AmbientLight(Colors.LightBlue);
        ModelVisual3D LightVisual = new ModelVisual3D();
        LightVisual.Content = light;

        // Clearing also drops any measuring line, its label and the previous light.
        _viewModel.ViewPort.Children.Clear();
        _viewModel.ViewPort.Children.Add(_viewModel.Models);
        _viewModel.ViewPort.Children.Add(LightVisual);
    }
}

/*
 * Exposes a WPF 3D viewport, with a settable projection camera and its collection of child
 * visuals.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace LantaNix.TankGenerator.Interfaces
{
    internal interface I3dViewport
    {
        ProjectionCamera Camera { get; set; }
        Visual3DCollection Children { get; }
        Viewport3D Viewport { get; }
    }
}

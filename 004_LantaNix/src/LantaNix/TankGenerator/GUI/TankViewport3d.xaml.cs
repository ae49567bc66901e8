/*
 * Subclass of the Helix 3D viewport that exposes its camera and child visuals through I3dViewport,
 * so other code can work with it through that interface.
 */
using System.Windows;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using LantaNix.TankGenerator.Interfaces;
using LantaNix.TankGenerator.ViewModel;

namespace LantaNix.TankGenerator.GUI;

public class TankViewport3d : HelixViewport3D, I3dViewport
{
    public TankViewport3d()
    {
    }
    ProjectionCamera I3dViewport.Camera { get => Camera; set => Camera = value; }

    Visual3DCollection I3dViewport.Children => Children;
}

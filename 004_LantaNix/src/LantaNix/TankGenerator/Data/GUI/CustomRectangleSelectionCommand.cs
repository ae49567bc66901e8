/*
 * Extends the Helix rectangle selection so that, during a drag, boxes under the rectangle are
 * highlighted as whole columns in a CubicArray, while a click without a drag goes to the array as
 * a box click.
 */
using HelixToolkit.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace LantaNix.TankGenerator.Data.GUI;

public class CustomRectangleSelectionCommand : RectangleSelectionCommand
{
    /// <summary>
    /// Spans from the mouse-down point to the current position; rebuilt on every Delta.
    /// </summary>
    private Rect selectionRect;

    private CubicArray cubics;
    private List<Model3D> highlightedModels = [];
    private Dictionary<Model3D, Material> originalMaterials = [];

    public CustomRectangleSelectionCommand(Viewport3D viewport, EventHandler<ModelsSelectedEventArgs> modelsSelectedEventHandler)
        : base(viewport, modelsSelectedEventHandler) { }

    public CustomRectangleSelectionCommand(Viewport3D viewport, EventHandler<VisualsSelectedEventArgs> visualsSelectedEventHandler)
        : base(viewport, visualsSelectedEventHandler) { }

    /// <summary>
    /// Only this constructor supplies the CubicArray used by the highlighting.
    /// </summary>
    public CustomRectangleSelectionCommand(Viewport3D viewport, EventHandler<ModelsSelectedEventArgs> modelsSelectedEventHandler, EventHandler<VisualsSelectedEventArgs> visualsSelectedEventHandler, CubicArray cubicArray)
        : base(viewport, modelsSelectedEventHandler, visualsSelectedEventHandler)
    {
        this.cubics = cubicArray;
    }

    protected override void Delta(ManipulationEventArgs e)
    {
        base.Delta(e);
        selectionRect = new Rect(MouseDownPoint, e.CurrentPosition);
        HighlightModelsInRectangle();
    }

    private void HighlightModelsInRectangle()
    {
        List<Model3D> models = [.. Viewport3DHelper.FindHits(Viewport, selectionRect, SelectionHitMode).Select(hit => hit.Model)];
        // Zero width or height counts as a click: the first hit, if any, goes to BoxClicked and
        // the list is emptied so no column gets highlighted. Down at (100, 50) and now at (100,
        // 80) gives width 0, so this vertical drag also counts as a click.
        if(selectionRect.Width == 0 || selectionRect.Height == 0)
        {
            if(models.Count > 0)
            {
                cubics.BoxClicked(models[0] as GeometryModel3D);
            }
            models.Clear();
        }
        
        // Previous highlighting is cleared on every pass, so only columns under the current
        // rectangle stay highlighted.
        cubics.ClearHighlightAll();

        foreach (var model in models)
        {
            var geoModel = model as GeometryModel3D;
            cubics.HighlightCubicColumn(geoModel);
        }

        highlightedModels = models;
    }
    private void ApplyFinalSelectionMaterial()
    {
        foreach (var model in highlightedModels)
        {
            var geoModel = model as GeometryModel3D;
            cubics.SelectCubicColumn(geoModel);
        }
    }

    private void ClearHighlighting()
    {
        foreach (var model in highlightedModels)
        {
            var geoModel = model as GeometryModel3D;
            if (geoModel != null && originalMaterials.TryGetValue(model, out var originalMaterial))
            {
                geoModel.Material = originalMaterial;
            }
        }
        highlightedModels.Clear();
        originalMaterials.Clear();
    }
}

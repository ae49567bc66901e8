/*
 * Reads an imported DWG's geometry in two ways. CollectDwgGeometryObjects gathers the objects
 * inside each geometry instance of the placed import, and CollectCadLayers lists the distinct
 * layer categories found on the import's type element. Both use default Options.
 */
using Autodesk.Revit.DB;

namespace LantaNix.PipeTypeChange.Data;

public static class DwgElementsCollector
{
    public static List<GeometryObject> CollectDwgGeometryObjects(ImportInstance dwg)
    {
        var geometryObjects = new List<GeometryObject>();
        var options = new Options();

        foreach (var geometryObject in dwg.get_Geometry(options))
        {
            if (geometryObject is not GeometryInstance geometryInstance) continue;

            foreach (var symbolObject in geometryInstance.SymbolGeometry)
            {
                // Objects whose graphics style id is invalid have no layer and are dropped;
                // SymbolGeometry is expressed in the symbol's own coordinates, not the instance's.
                if (symbolObject.GraphicsStyleId.Value != ElementId.InvalidElementId.Value)
                    geometryObjects.Add(symbolObject);
            }
        }

        return geometryObjects;
    }

    public static List<Category> CollectCadLayers(ImportInstance dwg)
    {
        var layers = new List<Category>();
        var cadType = dwg.Document.GetElement(dwg.GetTypeId());
        var options = new Options();

        foreach (var geometryObject in cadType.get_Geometry(options))
        {
            if (dwg.Document.GetElement(geometryObject.GraphicsStyleId) is GraphicsStyle graphicsStyle)
                layers.Add(graphicsStyle.GraphicsStyleCategory);
        }

        // Categories repeated across objects collapse to the first one seen by id, then sort by
        // name.
        layers = layers
            .GroupBy(p => p.Id)
            .Select(p => p.First())
            .OrderBy(p => p.Name)
            .ToList();
        return layers;
    }
}

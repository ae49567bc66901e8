using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using LantaNix.TankGenerator.Translations;

namespace LantaNix.TankGenerator.Data;

/// <summary>
/// Places the tank that TankParameters describes on a level, in one transaction: an instance of the
/// unit symbol at each visible box, a connection plate on the wall it was chosen on, a shaft on top
/// of its column, and a side plate on every other outer side of a box. X runs east along the module
/// length, Y north along its width, and Z up from the level plus the tank bottom. Units sit at the
/// centre of their box's underside; plates at the centre of their wall quarter, turned to face out.
/// </summary>
internal static class TankPlacer
{
    public static List<ElementId> Place(Document doc, TankParameters parameters, Level level) =>
        Place(doc, parameters, level, parameters.SouthUnitDim, parameters.WestUnitDim, parameters.SelectedTankSystem.HeigthMmm);

    internal static List<ElementId> Place(Document doc, TankParameters parameters, Level level, double lengthMm, double widthMm, double heightMm)
    {
        var length = UnitUtils.ConvertToInternalUnits(lengthMm, UnitTypeId.Millimeters);
        var width = UnitUtils.ConvertToInternalUnits(widthMm, UnitTypeId.Millimeters);
        var height = UnitUtils.ConvertToInternalUnits(heightMm, UnitTypeId.Millimeters);
        var bottom = level.Elevation + UnitUtils.ConvertToInternalUnits(parameters.TankBottom, UnitTypeId.Millimeters);
        var boxes = parameters.Boxes;
        var placed = new List<ElementId>();

        bool IsVisible(int x, int y, int z) =>
            x >= 0 && y >= 0 && x < boxes.GetLength(0) && y < boxes.GetLength(1) && boxes[x, y, z].Visible;

        XYZ FaceCentre(int x, int y, int z, TankSide side) =>
            new XYZ((x + 0.5) * length, (y + 0.5) * width, bottom + (z + 0.5) * height)
            + GetNormal(side) * (side is TankSide.East or TankSide.West ? length / 2 : width / 2);

        XYZ WallPoint(int x, int y, int z, TankSide side, bool left, bool lower)
        {
            var alongWall = XYZ.BasisZ.CrossProduct(GetNormal(side).Negate());
            var wallWidth = side is TankSide.East or TankSide.West ? width : length;
            return FaceCentre(x, y, z, side) + alongWall * ((left ? 1 : -1) * wallWidth / 4) + XYZ.BasisZ * ((lower ? -1 : 1) * height / 4);
        }

        using (var transaction = new Transaction(doc, TankGeneratorDict.GenerateModel))
        {
            transaction.Start();

            var unit = GetSymbol(doc, parameters.InfiltrationUnitSymbolId);
            var sidePlate = GetSymbol(doc, parameters.SidePlateSymbolId);
            for (var x = 0; x < boxes.GetLength(0); x++)
            {
                for (var y = 0; y < boxes.GetLength(1); y++)
                {
                    for (var z = 0; z < boxes.GetLength(2); z++)
                    {
                        if (!boxes[x, y, z].Visible) continue;
                        if (unit != null)
                        {
                            placed.Add(Create(doc, unit, new XYZ((x + 0.5) * length, (y + 0.5) * width, bottom + z * height), level, 0));
                        }

                        if (sidePlate == null) continue;
                        foreach (var side in new[] { TankSide.North, TankSide.South, TankSide.East, TankSide.West })
                        {
                            var normal = GetNormal(side);
                            if (IsVisible(x + (int)normal.X, y + (int)normal.Y, z)) continue;
                            if (parameters.TankConnections.Any(c => c.LocationX == x && c.LocationY == y && c.Level == z && c.Side == side)) continue;
                            placed.Add(Create(doc, sidePlate, FaceCentre(x, y, z, side), level, GetAngle(side)));
                        }
                    }
                }
            }

            foreach (var connection in parameters.TankConnections)
            {
                var symbol = GetSymbol(doc, connection.ConnFamily);
                if (symbol == null) continue;
                var point = WallPoint(connection.LocationX, connection.LocationY, connection.Level, connection.Side, connection.Left, connection.Bottom);
                placed.Add(Create(doc, symbol, point, level, GetAngle(connection.Side)));
            }

            foreach (var shaft in parameters.Shafts)
            {
                var symbol = GetSymbol(doc, shaft.ShaftFamily);
                if (symbol == null) continue;
                var top = Enumerable.Range(0, boxes.GetLength(2)).LastOrDefault(z => boxes[shaft.LocationX, shaft.LocationY, z].Visible);
                var point = new XYZ((shaft.LocationX + 0.5 + (shaft.ShaftRight ? -0.25 : 0.25)) * length, (shaft.LocationY + 0.5) * width,
                    bottom + (top + 1) * height);
                placed.Add(Create(doc, symbol, point, level, 0));
            }

            transaction.Commit();
        }

        return placed;
    }

    /// <summary>
    /// The outward direction of a tank side.
    /// </summary>
    private static XYZ GetNormal(TankSide side) => side switch
    {
        TankSide.North => XYZ.BasisY,
        TankSide.South => XYZ.BasisY.Negate(),
        TankSide.East => XYZ.BasisX,
        _ => XYZ.BasisX.Negate()
    };

    /// <summary>
    /// The turn about Z that points a family's X axis out of the side.
    /// </summary>
    private static double GetAngle(TankSide side) => side switch
    {
        TankSide.North => Math.PI / 2,
        TankSide.South => -Math.PI / 2,
        TankSide.East => 0,
        _ => Math.PI
    };

    private static FamilySymbol GetSymbol(Document doc, ElementId id) =>
        id == null || id == ElementId.InvalidElementId ? null : doc.GetElement(id) as FamilySymbol;

    private static ElementId Create(Document doc, FamilySymbol symbol, XYZ point, Level level, double angle)
    {
        if (!symbol.IsActive)
        {
            symbol.Activate();
        }

        var instance = doc.Create.NewFamilyInstance(point, symbol, level, StructuralType.NonStructural);
        if (angle != 0)
        {
            ElementTransformUtils.RotateElement(doc, instance.Id, Line.CreateBound(point, point + XYZ.BasisZ), angle);
        }

        return instance.Id;
    }
}

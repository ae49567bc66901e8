/*
 * Three enums: the names of integer and boolean schema fields, and units of length, angle, area
 * and volume.
 */
using Microsoft.Win32;

using System.CodeDom;
using System.Data.SQLite;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;

namespace LantaNix.Utilities
{
    public enum SchemaIntFields
    {
        SchemaVersion,
        TemplateVersion
    }

    public enum SchemaBoolFields
    {
        GeneratedWithPrefabTool,
        IsPipe,
        IsManufacturerHidden
    }

    /// <summary>
    /// Values run from zero in the declared order, so reordering the members changes their integer
    /// values.
    /// </summary>
    public enum BelvodorUnit
    {
        Meters,
        Millimeters,
        Centimeters,
        Feet,
        Degrees,
        CubicMillimeters,
        Radians,
        SquareMillimeters
    }
}

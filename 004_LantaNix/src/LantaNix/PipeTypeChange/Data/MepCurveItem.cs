/*
 * Holds one MEP curve type as a display item: id, preview image, name, display unit system and
 * profile shape, plus optional system types and nominal diameters. The two constructors differ
 * only in whether those optional lists are supplied.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using LantaNix.Utilities;
using System.Windows.Media.Imaging;

namespace LantaNix.PipeTypeChange.Data;

public class MepCurveItem
{
    /// <summary>
    /// Short form: MepSystemTypes and InternalDiameters are left null, so readers must allow for
    /// that.
    /// </summary>
    public MepCurveItem(ElementId id, System.Drawing.Bitmap bmp, string name, DisplayUnit displayUnit,
        ConnectorProfileType connectorProfileType)
    {
        Id = id;
        // Converts the System.Drawing bitmap into the WPF BitmapSource the Image property exposes.
        Image = Utils.ConvertBitmapToBitmapSource(bmp);
        Name = name;
        DisplayUnit = displayUnit;
        ConnectorProfileType = connectorProfileType;
    }

    public MepCurveItem(ElementId id, System.Drawing.Bitmap bmp, string name,
        List<MEPSystemType> pipingSystemTypes, List<double> internalDiameters, DisplayUnit displayUnit,
        ConnectorProfileType connectorProfileType)
    {
        Id = id;
        Image = Utils.ConvertBitmapToBitmapSource(bmp);
        Name = name;
        // The list is stored as given rather than copied, so later changes to the caller's list
        // show up here.
        MepSystemTypes = pipingSystemTypes;
        InternalDiameters = internalDiameters;
        DisplayUnit = displayUnit;
        ConnectorProfileType = connectorProfileType;
    }

    public ElementId Id { get; set; }
    public BitmapSource Image { get; set; }
    public string Name { get; set; }
    public List<MEPSystemType> MepSystemTypes { get; set; }
    public List<double> InternalDiameters { get; set; }
    public DisplayUnit DisplayUnit { get; set; }
    public ConnectorProfileType ConnectorProfileType { get; set; }
}

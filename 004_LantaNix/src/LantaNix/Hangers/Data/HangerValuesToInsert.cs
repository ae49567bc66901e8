/*
 * Reads size, insulation, offset, length and system values from a pipe or duct once, in the
 * constructor, and keeps them as settable properties for hanger placement. The verticality check
 * runs for any element with a location curve. Parameter reads run only for pipes, and for ducts
 * that have at least one connector. Width, Heigth and OutsideDiameter start at 5, so any size the
 * element does not supply keeps that default. The other numbers stay 0 and the strings stay null.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using LantaNix.ErrorManagement;

namespace LantaNix.Hangers.Data
{
    /// <summary>
    ///     Class that handles Hanger values to insert in project.
    /// </summary>
    public class HangerValuesToInsert
    {
        /// <summary>
        ///     Hanger values constructor.
        /// </summary>
        public HangerValuesToInsert(Autodesk.Revit.DB.Element curveElement)
        {
            // All reading happens here. After construction the properties are plain storage, and
            // nothing re-reads the element if it changes later.
            ReadValues(curveElement);
        }

        /// <summary>
        ///     Mounting distance.
        /// </summary>
        public double MountingDistance { get; set; }

        /// <summary>
        ///     Jacket outside diameter of the system.
        /// </summary>
        public double OutsideDiameter { get; set; } = 5;

        /// <summary>
        ///     Heigth.
        /// </summary>
        public double Heigth { get; set; } = 5;

        /// <summary>
        ///     Width.
        /// </summary>
        public double Width { get; set; } = 5;

        /// <summary>
        ///     Thickness of insulation.
        /// </summary>
        public double InsulationThickness { get; set; }

        /// <summary>
        ///     Length of selected curve element.
        /// </summary>
        public double CurveLength { get; set; }

        /// <summary>
        /// Start middle elevation.
        /// </summary>
        public double StartMiddleElevation { get; set; }

        /// <summary>
        ///     End middle elevation.
        /// </summary>
        public double EndMiddleElevation { get; set; }

        /// <summary>
        ///     Indicates if curve is vertical.
        /// </summary>
        public bool IsVerticalCurve { get; set; }

        /// <summary>
        /// Display text of the system type parameter: RBS_PIPING_SYSTEM_TYPE_PARAM for pipes,
        /// RBS_DUCT_SYSTEM_TYPE_PARAM for ducts. It stays null when the element is neither.
        /// </summary>
        public string SystemClassification { get; set; }

        /// <summary>
        /// Read as a display string from RBS_SYSTEM_TYPE_PARAM for pipes and from
        /// RBS_SYSTEM_CLASSIFICATION_PARAM for ducts.
        /// </summary>
        public string SystemType { get; set; }

        /// <summary>
        /// Raw value of RBS_SYSTEM_NAME_PARAM, read with AsString rather than AsValueString.
        /// </summary>
        public string SystemName { get; set; }

        private void ReadValues(Autodesk.Revit.DB.Element curveElement)
        {
            // The element must have a LocationCurve, or the cast gives null and the endpoint reads
            // below throw. A curve counts as vertical when its endpoints differ by less than 1e-6
            // in both X and Y. For example, (2, 3, 0) to (2, 3, 10) is vertical, but (2, 3, 0) to
            // (2.001, 3, 10) is not.
            var locationCurve = curveElement.Location as Autodesk.Revit.DB.LocationCurve;

            // If the element is a vertical curve, set IsVerticalCurve to true
            IsVerticalCurve = Math.Abs(locationCurve.Curve.GetEndPoint(1).X -
                                       locationCurve.Curve.GetEndPoint(0).X) < 0.000001 &&
                              Math.Abs(locationCurve.Curve.GetEndPoint(1).Y -
                                       locationCurve.Curve.GetEndPoint(0).Y) < 0.000001;

            // If the element is a pipe, get the diameter, insulation thickness, start and end middle elevation,
            // curve length, and system information
            if (curveElement is Autodesk.Revit.DB.Plumbing.Pipe pipe)
            {
                // AsDouble returns Revit internal units, so diameter, thickness, offsets and
                // length are stored in feet, not in project display units.
                OutsideDiameter = pipe.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.RBS_PIPE_OUTER_DIAMETER)
                    .AsDouble();
                InsulationThickness = pipe.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.RBS_REFERENCE_INSULATION_THICKNESS).AsDouble();
                StartMiddleElevation = pipe.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.RBS_START_OFFSET_PARAM).AsDouble();
                EndMiddleElevation = pipe.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.RBS_END_OFFSET_PARAM).AsDouble();
                CurveLength = pipe.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.CURVE_ELEM_LENGTH)
                    .AsDouble();
                SystemClassification =
                    pipe.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM)
                        .AsValueString();
                SystemName = pipe.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.RBS_SYSTEM_NAME_PARAM).AsString();
                SystemType = pipe.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.RBS_SYSTEM_TYPE_PARAM)
                    .AsValueString();
            }
            // If the element is a duct, get the insulation thickness, start and end middle elevation,
            // curve length, and system information
            else if (curveElement is Autodesk.Revit.DB.Mechanical.Duct duct)
            {
                // Takes the first non-null connector. Its shape decides whether the diameter or
                // the width and height are filled.
                var ductConnector = duct.ConnectorManager.Connectors.Cast<Connector>()
                    .Where(x => x != null)
                    .FirstOrDefault();

                // A duct with no connector keeps every default: 5 for the three sizes, 0 for
                // thickness, offsets and length, and null for the strings.
                if (ductConnector != null)
                {
                    InsulationThickness = duct.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.RBS_REFERENCE_INSULATION_THICKNESS).AsDouble();
                    StartMiddleElevation = duct.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.RBS_START_OFFSET_PARAM).AsDouble();
                    EndMiddleElevation = duct.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.RBS_END_OFFSET_PARAM).AsDouble();
                    CurveLength = duct.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.CURVE_ELEM_LENGTH).AsDouble();
                    SystemClassification =
                        duct.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM)
                            .AsValueString();
                    SystemName = duct.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.RBS_SYSTEM_NAME_PARAM).AsString();
                    SystemType = duct.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM)
                        .AsValueString();

                    // For a round connector the diameter is twice the radius, so radius 0.25 gives
                    // 0.5, and Width and Heigth stay 5. Rectangular and oval connectors copy width
                    // and height and leave OutsideDiameter at 5. Any other shape changes none of
                    // the three.
                    switch (ductConnector.Shape)
                    {
                        case ConnectorProfileType.Round:
                            OutsideDiameter = ductConnector.Radius * 2;
                            break;
                        case ConnectorProfileType.Rectangular:
                        case ConnectorProfileType.Oval:
                            Width = ductConnector.Width;
                            Heigth = ductConnector.Height;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the numeric fields and the vertical flag between start and end markers. The three
        /// system strings are not written.
        /// </summary>
        public static void LogHangerValuesToInsert(HangerValuesToInsert hangerValuesToInsert, LogFile Log)
        {
            Log.AppendLine("---- start Hanger Values To Insert ----");
            Log.AppendLine($"Mounting Distance: {hangerValuesToInsert.MountingDistance}");
            Log.AppendLine($"Outside Diameter: {hangerValuesToInsert.OutsideDiameter}");
            Log.AppendLine($"Height: {hangerValuesToInsert.Heigth}");
            Log.AppendLine($"Width: {hangerValuesToInsert.Width}");
            Log.AppendLine($"Insulation Thickness: {hangerValuesToInsert.InsulationThickness}");
            Log.AppendLine($"Curve Length: {hangerValuesToInsert.CurveLength}");
            Log.AppendLine($"Start Middle Elevation: {hangerValuesToInsert.StartMiddleElevation}");
            Log.AppendLine($"End Middle Elevation: {hangerValuesToInsert.EndMiddleElevation}");
            Log.AppendLine($"Is Vertical Curve: {hangerValuesToInsert.IsVerticalCurve}");
            Log.AppendLine("---- end Hanger Values To Insert ----");
        }
    }
}

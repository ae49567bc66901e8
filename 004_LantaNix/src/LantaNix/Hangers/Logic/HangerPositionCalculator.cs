/*
 * Works out where a hanger goes on a straight MEP curve and turns a placed hanger to line up with
 * that curve. CalculateHangerPosition picks the lower endpoint as the start unless told to reverse
 * it, moves along the axis by the hanger's offset, and builds a circle of the pipe's radius at
 * that point. It then looks for mounting points on levels or on elements of the chosen categories,
 * keeps those within the configured min/max distance, and tries them nearest first. The circle
 * point and mount point found this way become a HangerPosition. RotatePlaneBasedFamilyOnCurveAxis
 * runs after the instance exists, so that its transform and host can be read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using LantaNix.ErrorManagement;
using LantaNix.Hangers.Data;
using LantaNix.Utilities.Extensions;

namespace LantaNix.Hangers.Logic
{
    class HangerPositionCalculator
    {
        public static HangerPosition CalculateHangerPosition(
            HangerInfo hangerInfo, Element curveElement, int startPointIndex,
            Boolean isReversed, LogFile log)
        {
            // The start index is settled first because every later step measures from that
            // endpoint, and the reference direction always points from it to the other endpoint.
            startPointIndex = CalcStartPointIndex(curveElement, startPointIndex, isReversed);
            int endPointIndex = CalcOppositePoint(startPointIndex);
            double distance = CalcDistanceFromStartPoint(hangerInfo, curveElement);
            XYZ referenceDir = CalcRefDir(curveElement, startPointIndex, endPointIndex);
            XYZ offsetVector = CalcOffsetVector(referenceDir, distance);
            XYZ insertionPoint = CalcInsertionPointOnCenterLine(curveElement, offsetVector, startPointIndex);

            // The circle is centred on the axis point nearest the insertion point, so it stays on
            // the pipe's centre line.
            Arc perimeter = FindElementPerimeterForInsertionPoint(curveElement, insertionPoint);
            return BuildHangerPosition(insertionPoint, perimeter, referenceDir,
                hangerInfo.UserDefinedHangerSettingInternalUnits,
                curveElement.Document, startPointIndex, log);
        }

        public static void RotatePlaneBasedFamilyOnCurveAxis(Element famInstance, int startPointIndex)
        {
            // Regenerate makes the new instance's transform and location current before they are
            // read, and the instance is fetched again by id after that.
            famInstance.Document.Regenerate();
            FamilyInstance hanger = famInstance.Document.GetElement(famInstance.Id) as FamilyInstance;
            int endPointIndex = CalcOppositePoint(startPointIndex);
            Curve baseCurve = ((hanger.Host as MEPCurve).Location as LocationCurve).Curve;
            // The curve direction runs from the hanger's start endpoint to the other one, so the
            // same start index used during placement must be passed in.
            XYZ referenceDir = baseCurve.GetEndPoint(endPointIndex) - baseCurve.GetEndPoint(startPointIndex);
            Transform tr = (hanger as Instance).GetTransform();
            XYZ FamBasisX = tr.BasisX;
            XYZ FamBasisZ = tr.BasisZ;
            Line rotationAxe =
                Line.CreateUnbound((hanger.Location as LocationPoint).Point, FamBasisZ);
            // The angle is measured in the plane normal to the instance's Z axis, so only a spin
            // about that axis is applied and the hanger's tilt is left as it is.
            double angle = FamBasisX.AngleOnPlaneTo(referenceDir, FamBasisZ);

            ElementTransformUtils.RotateElement(famInstance.Document, famInstance.Id, rotationAxe, angle);
        }

        private static XYZ CalcRefDir(Element curveElement, int startPointIndex, int endPointIndex)
        {
            LocationCurve lc = curveElement.Location as LocationCurve;
            Autodesk.Revit.DB.XYZ startPoint = lc.Curve.GetEndPoint(startPointIndex);
            XYZ referenceDir = lc.Curve.GetEndPoint(endPointIndex) - startPoint;
            return referenceDir;
        }

        private static int CalcOppositePoint(int startPointIndex)
        {
            // Any index other than 0 maps to 0, so the method expects indices of 0 or 1, which are
            // the two endpoints of a Revit curve.
            return startPointIndex == 0 ? 1 : 0;
        }

        private static int CalcStartPointIndex(Element curveElement, int startPointIndex, Boolean isReversed)
        {
            LocationCurve lc = curveElement.Location as LocationCurve;
            // When reversed, the given index is flipped without looking at the endpoint heights.
            if (isReversed)
            {
                return CalcOppositePoint(startPointIndex);
            }
            else
            {
                XYZ start = lc.Curve.GetEndPoint(startPointIndex);
                XYZ end = lc.Curve.GetEndPoint(CalcOppositePoint(startPointIndex));
                // When IsEqualTo treats the two heights as equal, as on a level run, the caller's
                // index is kept.
                if (end.Z.IsEqualTo(start.Z))
                {
                    return startPointIndex;
                }
                else if (end.Z > start.Z)
                {
                    // A higher end point means the given start is the lower one, so it is kept.
                    return startPointIndex;
                }
                else if (start.Z > end.Z)
                {
                    return CalcOppositePoint(startPointIndex);
                }
            }
            // Reached only if no height comparison matched, for example when a coordinate is NaN,
            // and the given index is then kept.
            return startPointIndex;
        }

        private static XYZ CalcOffsetVector(XYZ referenceDirection, double distanceFromStartPoint)
        {
            // Normalizing makes the offset length equal to the distance in internal units,
            // whatever the length of the curve.
            return referenceDirection.Normalize().Multiply(distanceFromStartPoint);
        }

        private static double CalcDistanceFromStartPoint(HangerInfo hangerInfo, Element curveElement)
        {
            LocationCurve lc = curveElement.Location as LocationCurve;
            Autodesk.Revit.DB.XYZ start = lc.Curve.GetEndPoint(0);
            Autodesk.Revit.DB.XYZ end = lc.Curve.GetEndPoint(1);
            // Uses the straight-line distance between the endpoints, which is the curve length
            // only for a straight curve.
            double curveLength = start.DistanceTo(end);
            // Example: end offset 1, HangerIndex 2 and spacing 4 give 1 + 2·4 = 9 from the start
            // point.
            double distanceFromStartPoint =
                hangerInfo.UserDefinedHangerSettingInternalUnits.DistanceFromCurveEndPoints +
                hangerInfo.HangerIndex * hangerInfo.ValidatedSpacing;

            if (distanceFromStartPoint > curveLength)
            {
                // When the result would pass the far end, the offset is subtracted rather than
                // added. With offset 0.5, index 3, spacing 3 and length 9, the first value of 9.5
                // becomes 9 − 0.5 = 8.5.
                distanceFromStartPoint =
                    hangerInfo.HangerIndex * hangerInfo.ValidatedSpacing -
                    hangerInfo.UserDefinedHangerSettingInternalUnits.DistanceFromCurveEndPoints;
            }
            return distanceFromStartPoint;
        }

        private static XYZ CalcInsertionPointOnCenterLine(Element curveElement, XYZ offsetVector, int startPointIndex)
        {
            LocationCurve lc = curveElement.Location as LocationCurve;
            return lc.Curve.GetEndPoint(startPointIndex) + offsetVector;
        }

        private static HangerPosition BuildHangerPosition(XYZ insertionPointOnTheCenterLine,
            Curve perimeter, XYZ referenceDirection, UserDefinedHangerSettingInternalUnits userDefinedHangerSettingInternalUnits,
            Document activeDoc, int startPointIndex, LogFile log)
        {
            log.AppendLine($"insertionPointOnTheCenterLine - X: {insertionPointOnTheCenterLine.X} Y: {insertionPointOnTheCenterLine.Y} Z: {insertionPointOnTheCenterLine.Z}");

            // Gathers the candidate mounting elements again for each hanger, using the ids stored
            // in the user settings.
            List<Element> attachedToElements = GetAttachedToElements(userDefinedHangerSettingInternalUnits.AttachHangersTo, activeDoc);
            log.AppendLine($"attachedToElements = {attachedToElements.Count}");

            Dictionary<double, XYZ> headToPoints =
                FindClosestPointsToMountHanger(insertionPointOnTheCenterLine, userDefinedHangerSettingInternalUnits, attachedToElements, referenceDirection);

            log.AppendLine($"headToPoints = {headToPoints.Count}");

            // Candidates arrive nearest first. The first one whose point can be projected onto the
            // perimeter wins, and one that throws is logged before the next is tried.
            foreach (var headToPoint in headToPoints)
            {
                log.AppendLine($"headToPoint distance = {headToPoint.Key} - X: {headToPoint.Value.X} Y: {headToPoint.Value.Y} Z: {headToPoint.Value.Z}");
                try
                {
                    // Projecting the mount point onto the circle gives the point on the pipe
                    // surface nearest to it, which is where the hanger meets the pipe.
                    return new HangerPosition(perimeter.Project(headToPoint.Value).XYZPoint, headToPoint.Value, referenceDirection, startPointIndex);
                }
                catch (Exception ex)
                {
                    log.AppendLine("ERROR: " + ex.Message);
                }
            }
            
            log.AppendLine("Default hanger position created - head to point not meet conditions");
            // With no usable mount point, the hanger goes on the centre line and the head point is
            // the origin.
            return new HangerPosition(insertionPointOnTheCenterLine, new XYZ(0, 0, 0), referenceDirection, startPointIndex);
        }


        private static Dictionary<double, XYZ> FindClosestPointsToMountHanger(
            XYZ insertionPoint, UserDefinedHangerSettingInternalUnits userDefinedHangerSettingInternalUnits,
            List<Element> attachedToElements, XYZ referenceDirection)
        {
            Dictionary<double, XYZ> headPoints = new Dictionary<double, XYZ>();

            foreach (Element element in attachedToElements)
            {
                XYZ closestPoint = GetClosestPointForElement(insertionPoint, userDefinedHangerSettingInternalUnits, element, referenceDirection);
                if (closestPoint != null)
                {
                    double distance = insertionPoint.DistanceTo(closestPoint);

                    // The min/max window is applied here as well as inside GetClosestPointOnSolid,
                    // because level points skip the solid check.
                    if (distance >= userDefinedHangerSettingInternalUnits.MinDistance &&
                        distance <= userDefinedHangerSettingInternalUnits.MaxDistance)
                    {
                        // Distance is the key, so a second element at the exact same distance is
                        // dropped and the first one found is kept.
                        if (!headPoints.ContainsKey(distance))
                        {
                            headPoints[distance] = closestPoint;
                        }
                    }
                }
            }
            
            // Rebuilds the dictionary from the distances in ascending order, so the nearest
            // candidate is inserted first.
            return headPoints.OrderBy(kv => kv.Key).ToDictionary(kv => kv.Key, kv => kv.Value);
        }

        private static XYZ GetClosestPointForElement(XYZ insertionPoint, UserDefinedHangerSettingInternalUnits userDefinedHangerSettingInternalUnits,
            Element element, XYZ referenceDirection)
        {
            // A level has no solid here, so the point used is straight above or below the
            // insertion point at the level's elevation.
            if (element is Level level)
            {
                double elevation = level.Elevation;
                return new XYZ(insertionPoint.X, insertionPoint.Y, elevation);
            }

            Options geometryOptions = new Options
            {
                ComputeReferences = true
            };

            GeometryElement geomElement = element.get_Geometry(geometryOptions);

            if (geomElement != null)
            {
                // Returns the first solid or instance that has a face within the distance window,
                // not the nearest one across all of the element's geometry.
                foreach (GeometryObject geomObj in geomElement)
                {
                    if (geomObj is Solid solid)
                    {
                        XYZ closestPoint = GetClosestPointOnSolid(insertionPoint,
                            userDefinedHangerSettingInternalUnits, solid, referenceDirection);
                        if (closestPoint != null)
                        {
                            return closestPoint;
                        }
                    }
                    else if (geomObj is GeometryInstance geomInstance)
                    {
                        XYZ closestPoint = GetClosestPointOnGeometryInstance(insertionPoint,
                            userDefinedHangerSettingInternalUnits, geomInstance, referenceDirection);
                        if (closestPoint != null)
                        {
                            return closestPoint;
                        }
                    }
                }
            }

            return null;
        }

        private static XYZ GetClosestPointOnSolid(XYZ insertionPoint, UserDefinedHangerSettingInternalUnits userDefinedHangerSettingInternalUnits,
            Solid solid, XYZ referenceDirection)
        {
            XYZ closestPoint = null;
            double minDistance = double.MaxValue;

            // Each face is checked, and the nearest projected point that falls inside the min/max
            // window is kept. Null is returned when no face qualifies.
            foreach (Face face in solid.Faces)
            {
                XYZ faceNormal = face.ComputeNormal(new UV(0, 0));

                // Face.Project returns null when the point cannot be projected onto the face, and
                // such faces are skipped.
                IntersectionResult result = face.Project(insertionPoint);
                
                if (result != null && result.XYZPoint != null)
                {
                    XYZ projection = result.XYZPoint;
                    double distance = insertionPoint.DistanceTo(projection);

                    if (distance >= userDefinedHangerSettingInternalUnits.MinDistance &&
                        distance <= userDefinedHangerSettingInternalUnits.MaxDistance &&
                        distance < minDistance)
                    {
                        minDistance = distance;
                        closestPoint = projection;
                    }
                }
            }

            return closestPoint;
        }



        private static XYZ GetClosestPointOnGeometryInstance(XYZ insertionPoint, UserDefinedHangerSettingInternalUnits userDefinedHangerSettingInternalUnits,
            GeometryInstance geomInstance, XYZ referenceDirection)
        {
            // GetInstanceGeometry gives the geometry in model coordinates, so its distances can be
            // compared directly with the insertion point.
            GeometryElement geomElement = geomInstance.GetInstanceGeometry();

            if (geomElement != null)
            {
                foreach (GeometryObject geomObj in geomElement)
                {
                    if (geomObj is Solid solid)
                    {
                        XYZ closestPoint = GetClosestPointOnSolid(insertionPoint,
                            userDefinedHangerSettingInternalUnits, solid, referenceDirection);
                        if (closestPoint != null)
                        {
                            return closestPoint;
                        }
                    }
                }
            }
            return null;
        }

        private static List<Element> GetAttachedToElements(List<long> attachedTo, Document activeDoc)
        {
            List<Element> attachedToElements = new List<Element>();
            // The ids of hanger families are used below to keep existing hangers out of the
            // mounting candidates.
            List<ElementId> hangerIds = HangerData.FindHangerFamilies(activeDoc)?
                .Where(x => x != null)
                .Select(x => x.Id)
                .ToList();
            
            // Each stored id is either a level's element id or a category id. Anything that is not
            // a Level is used as a category filter.
            foreach (long id in attachedTo)
            {
                ElementId elementId = new ElementId(id);
                Element element = activeDoc.GetElement(elementId);
                
                if (element is Level)
                {
                    attachedToElements.Add(element);
                    continue;
                }
                
                ElementCategoryFilter categoryFilter = new ElementCategoryFilter(elementId);
                FilteredElementCollector collector = new FilteredElementCollector(activeDoc);
                collector.WherePasses(categoryFilter);
                // The category collector returns types as well as instances, which is why type
                // classes are removed further down.
                attachedToElements.AddRange(collector.Cast<Element>());

              
                // A snapshot of ids taken before any removal, used by RemoveSubComponents to tell
                // which nested parts are in the list.
                List<ElementId> attachedToElementsIds = attachedToElements?
                    .Where(x => x != null)
                    .Select(x => x.Id)
                    .ToList();

                // Iterates over a copy so that items can be removed from the list during the loop.
                // The whole accumulated list is filtered again after each id is added.
                foreach (var selectedElement in attachedToElements.ToList())
                {
                    Type elementType = selectedElement.GetType();
                    // Comparing type names matches the exact runtime class only, so subclasses of
                    // these types are not matched.
                    if (elementType.Name == "FamilyInstance")
                    {
                        FamilyInstance fi = selectedElement as FamilyInstance;
                        
                        if (hangerIds.Contains(fi.Symbol.Family.Id))
                        {
                            // Sub-components of a hanger are removed along with it, so that no
                            // part of an existing hanger becomes a mounting target.
                            RemoveSubComponents(attachedToElements, attachedToElementsIds, fi);
                            attachedToElements.Remove(selectedElement);
                        }
                    }
                    else if (elementType.Name == "FamilySymbol" ||
                             elementType.Name == "WallType" ||
                             elementType.Name == "FloorType" ||
                             elementType.Name == "RoofType")
                    {
                        attachedToElements.Remove(selectedElement);
                    }
                }
            }
            return attachedToElements;
        }

        private static void RemoveSubComponents(List<Element> selectedElements, List<ElementId> selectedElementsIds, FamilyInstance instance)
        {
            // Only nested family instances that are present in the snapshot are removed, each
            // through the first list entry with the same id.
            foreach (ElementId id in instance.GetSubComponentIds())
            {
                Element element = instance.Document.GetElement(id);
                if (element is FamilyInstance componentFamilyInstance)
                {
                    if (selectedElementsIds.Contains(componentFamilyInstance.Id))
                    {
                        var toRemove = selectedElements.FirstOrDefault(e => e.Id == componentFamilyInstance.Id);
                        if (toRemove != null)
                        {
                            selectedElements.Remove(toRemove);
                        }
                    }
                }
            }
        }
        
        private static Arc FindElementPerimeterForInsertionPoint(
            Element curveElement, XYZ insertionPoint)
        {
            // The cast expects a straight curve, and the MEPCurve cast below expects an element
            // with a Diameter, such as a round pipe or duct.
            Line axisLine = (curveElement.Location as LocationCurve).Curve as Line;
            XYZ cpOnAxisLine = axisLine.Project(insertionPoint).XYZPoint;
            // The plane's normal is the axis direction, so the circle lies across the pipe at the
            // insertion point.
            Plane plane = Plane.CreateByNormalAndOrigin(axisLine.Direction, cpOnAxisLine);
            double radius =
                (curveElement as MEPCurve).Diameter / 2;
            // A full circle of the pipe's outer radius, running from 0 to 2π.
            return Arc.Create(plane, radius, 0, 2 * Math.PI);
        }
    }
}

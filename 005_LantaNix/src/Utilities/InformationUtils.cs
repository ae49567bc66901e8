/*
 * Static helpers that classify Revit MEP elements and read product data from them. Most
 * classifiers first check the manufacturer parameter through ValidateByManufacturer or IsBelvodor.
 * They then check the family part type from GetPartTypeFrom, and after that type comments, size
 * tables, nested families or material volume. For pipes, ducts and conduits, the product index and
 * description come from JSON stored on the segment or type element, read through
 * BelvodorEStorageManager, deserialized into SegmentData with Newtonsoft.Json and matched by the
 * element's EAN parameter; other elements read shared parameters directly. The ValidateLevelId
 * overloads can create a Level, so a caller must hold an open transaction in case no existing
 * level matches.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Newtonsoft.Json;
using LantaNix.PipeData.Data;
using System;
using System.Collections.Generic;
using System.Linq;
namespace LantaNix.Utilities
{
    /// <summary>
    /// Every member is static, and several are extension methods on Revit elements; the only shared
    /// state is the read-only OutsideDiameters table used by IsSuperBendWithVisiblePipe.
    /// </summary>
    public static class InformationUtils
    {
        /// <summary>
        /// The key is the connector diameter in millimeters, the value the outside diameter.
        /// </summary>
        public static Dictionary<double, double> OutsideDiameters { get; } = new Dictionary<double, double>
        {
            { 30, 32 },
            { 32, 32 },
            { 40, 40 },
            { 50, 50 },
            { 56, 58 },
            { 60, 63 },
            { 63, 63 },
            { 70, 75 },
            { 75, 75 },
            { 82, 82 },
            { 90, 90 },
            { 100, 110 },
            { 110, 110 },
            { 125, 125 },
            { 135, 135 },
            { 150, 160 },
            { 160, 160 },
            { 200, 200 },
            { 250, 250 },
            { 300, 315 },
            { 315, 315 },
            { 400, 400 },
            { 500, 500 },
            { 600, 630 },
            { 630, 630 }
        };

        /// <summary>
        /// Returns rise over plan run between the curve's end points, positive when Z grows from
        /// start to end. For example, ends at (0,0,0) and (3,4,1) give a plan distance of 5 and a
        /// slope of 0.2. A vertical pipe has zero plan length, so the double division gives an
        /// infinity, or NaN when the ends coincide.
        /// </summary>
        public static double GetSlope(Pipe pipe)
        {
            Curve curve = (pipe.Location as LocationCurve).Curve;
            XYZ p1 = curve.GetEndPoint(0);
            XYZ p2 = curve.GetEndPoint(1);
            var deltaZ = p2.Z - p1.Z;
            var lineLenght = GetPlanDistance(p1, p2);
            return (deltaZ / lineLenght);
        }

        /// <summary>
        /// Both Z values are dropped so only horizontal distance counts; (0,0,0) and (0,0,10) give
        /// 0.
        /// </summary>
        public static double GetPlanDistance(XYZ p1, XYZ p2)
        {
            return (new XYZ(p1.X, p1.Y, 0) - new XYZ(p2.X, p2.Y, 0)).GetLength();
        }

        /// <summary>
        /// The part type is read from the family, not the instance or symbol, so every type of one
        /// family gives the same answer. Elements that are not family instances, and families
        /// without the parameter, give Undefined; otherwise the stored integer is cast straight to
        /// the enum.
        /// </summary>
        public static PartType GetPartTypeFrom(this Element el)
        {
            var fi = el as FamilyInstance;
            if (fi == null) return PartType.Undefined;
            var ptParam = fi.Symbol.Family.get_Parameter(BuiltInParameter.FAMILY_CONTENT_PART_TYPE);
            if (ptParam == null) return PartType.Undefined;
            return (PartType)ptParam.AsInteger();
        }
        /// <summary>
        /// Maps each distinct type id among the given elements to its hidden flag from extensible
        /// storage; a type with no stored flag maps to false.
        /// </summary>
        public static Dictionary<ElementId, bool> GetPipeTypeIsHiddenStates(this IEnumerable<Element> pipes)
        {
            //Pipes type
            Dictionary<ElementId, bool> pipesTypeIsHidden = new Dictionary<ElementId, bool>();
            // Grouping by Id and keeping the first element leaves one type per id; without it, two
            // pipes of one type would make Add throw on the duplicate key.
            var pipesType = (from p in pipes
                             select p.Document.GetElement(p.GetTypeId()))
                             .GroupBy(x => x.Id)
                             .Select(g => g.First());
            foreach (var pipeType in pipesType)
            {
                // The stored flag may come back null when the type has no value, and the next line
                // turns that into false.
                var isHiddern = BelvodorEStorageManager.GetBoolValue(pipeType, SchemaBoolFields.IsManufacturerHidden);
                pipesTypeIsHidden.Add(pipeType.Id, isHiddern == null ? false : (bool)isHiddern);
            }
            return pipesTypeIsHidden;
        }
        /// <summary>
        /// Tests an elbow from the accepted manufacturer for being a compound bend, trying three
        /// tests in order and returning true at the first that matches: both named parameters
        /// present, a size table named with "bend_pipesegment" in any case, or exactly two nested
        /// elbow fittings.
        /// </summary>
        public static bool IsSuperBend(Element el)
        {
            if (!ValidateByManufacturer(el)) return false;
            if (GetPartTypeFrom(el) != PartType.Elbow) return false;
            var doc = el.Document;
            // Both parameters must resolve on the instance; either one alone falls through to the
            // next test.
            if(el.LookupParameter("Alternative") != null && el.LookupParameter("Add Pipe Segment") != null) return true;
            // The part-type check above returned false for anything but a family instance, because
            // GetPartTypeFrom gives Undefined there, so this cast is not null.
            var fi = el as FamilyInstance;
            // A family without size tables may give no manager, and then the nested-elbow test
            // decides.
            var sizeTableManager = FamilySizeTableManager.GetFamilySizeTableManager(doc, fi.Symbol.Family.Id);
            if(sizeTableManager != null)
            {
                var s = sizeTableManager.GetAllSizeTableNames().ToList();
                var hasBendPipesegment = s.Where(x => x.ToLower().Contains("bend_pipesegment")).FirstOrDefault() != null; // Bends with pipesegment type catalog
                if(hasBendPipesegment)
                {
                    return hasBendPipesegment;
                }
            }
            
            // Only nested family instances are kept; the query is lazy, so it runs once for Count
            // and again for the loop.
            var subElements = from id in fi.GetSubComponentIds() where doc.GetElement(id) is FamilyInstance select doc.GetElement(id);
            int validSubElements = 0;
            if(subElements.Count() > 0)
            {
                foreach(var subElement in subElements)
                {
                    var fitting = (subElement as FamilyInstance).MEPModel as MechanicalFitting;
                    if (fitting != null && fitting.PartType == PartType.Elbow) validSubElements++;
                }
            }
            // Exactly two nested elbows mark the bend; one, three or more give false.
            return validSubElements == 2;
        }
        /// <summary>
        /// Compares the family's material volume with a reference cylinder derived from the first
        /// connector. If the family holds more material than that cylinder, the bend is treated as
        /// carrying a visible pipe piece.
        /// </summary>
        public static bool IsSuperBendWithVisiblePipe(Element el)
        {
            if (!IsSuperBend(el)) return false;
            var fi = el as FamilyInstance;
            // Only the first connector's radius is read, doubled to a diameter in internal units
            // before conversion to millimetres.
            var connectorsRadius = ConnectionUtils.GetConnectors(el).First().Radius * 2;
            var connectorDiameter = UnitConversionUtils.ConvertFromInternalUnits(connectorsRadius, BelvodorUnit.Millimeters);
            // The key is matched against the converted diameter rounded to whole millimetres, so a
            // value with a rounding residue still finds its entry. A diameter with no entry stays
            // the connector diameter. For example, 100 and 99.9999 both map to 110.
            var diameterKey = Math.Round(connectorDiameter);
            if (OutsideDiameters.ContainsKey(diameterKey))
                connectorDiameter = OutsideDiameters[diameterKey];
            // A cylinder with cross-section pi*d^2/4 and length 0.8*d, in cubic millimetres; for d
            // = 110 that is about 9503 * 88, roughly 836,290 mm³.
            double pipeVolume = (System.Math.PI * Math.Pow(connectorDiameter, 2) / 4) * connectorDiameter * 0.8;
            ICollection<ElementId> materialIds = fi.GetMaterialIds(false);
            // Only the first material is measured, and a family with no material ids gives false.
            ElementId materialId = materialIds.FirstOrDefault();
            if (materialId == null) return false;
            // GetMaterialVolume is in internal cubic units, converted next so both sides of the
            // comparison are in cubic millimetres.
            var volume = fi.GetMaterialVolume(materialId);
            var curveVolumMm = UnitConversionUtils.ConvertFromInternalUnits(volume, BelvodorUnit.CubicMillimeters);
            if (curveVolumMm > pipeVolume) return true;
            return false;
        }
        /// <summary>
        /// A tee from the accepted manufacturer counts as empty when its type comments carry the
        /// "do not" marker.
        /// </summary>
        public static bool IsEmptySuperTee(Element el)
        {
            if (!ValidateByManufacturer(el)) return false;
            if (GetPartTypeFrom(el) != PartType.Tee) return false;
            var fi = el as FamilyInstance;
            return TypeCommentsContainDoNotUse(fi);
        }
        /// <summary>
        /// Same test as IsEmptySuperTee, applied to transitions instead of tees.
        /// </summary>
        public static bool IsMultireducer(Element el)
        {
            if (!ValidateByManufacturer(el)) return false;
            if (GetPartTypeFrom(el) != PartType.Transition) return false;
            var fi = el as FamilyInstance;
            return TypeCommentsContainDoNotUse(fi);
        }
        /// <summary>
        /// A missing or valueless comment becomes an empty string and never matches. The search
        /// keeps its trailing space, so "Do not use" matches but "DO NOTHING" does not.
        /// </summary>
        private static bool TypeCommentsContainDoNotUse(FamilyInstance fi)
        {
            var commentsParam = fi.Symbol.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS);
            string commentsVal = commentsParam != null && commentsParam.HasValue ? commentsParam.AsString() : "";
            return commentsVal.ToUpper().Contains("DO NOT ");
        }
        /// <summary>
        /// Dispatches on the runtime type to a private overload. Family instances read the symbol,
        /// pipes read the pipe type, and any other element goes to ValidateByManufacturerAny.
        /// </summary>
        public static bool ValidateByManufacturer(Element el)
        {
            if (el is FamilyInstance)
                return ValidateByManufacturer(el as FamilyInstance);
            else if (el is Pipe)
                return ValidateByManufacturer(el as Pipe);
            else
                return ValidateByManufacturerAny(el);
        }
        /// <summary>
        /// The manufacturer is read from the family symbol; a null or empty value gives false.
        /// </summary>
        private static bool ValidateByManufacturer(FamilyInstance fi)
        {
            var manufactParam = fi.Symbol.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER);
            var manufactVal = manufactParam?.AsString();
            if (!string.IsNullOrEmpty(manufactVal))
            {
                // Conduit fittings and electrical fixtures also accept "ZENRITIA". Every other
                // family accepts only "BELVODOR", compared without regard to case.
                if (IsConduitFitting(fi) && (manufactVal.ToUpper() == "ZENRITIA" || manufactVal.ToUpper() == "BELVODOR"))
                    return true;
                else if (manufactVal.ToUpper() == "BELVODOR")
                    return true;
            }
            return false;
        }
        /// <summary>
        /// The manufacturer is read from the pipe type, upper-cased and compared; an empty value
        /// gives false.
        /// </summary>
        private static bool ValidateByManufacturer(Pipe pipe)
        {
            var manufactParam = pipe.PipeType.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER);
            var manufactVal = manufactParam.AsString();
            if (string.IsNullOrEmpty(manufactVal) || manufactVal.ToUpper() != "BELVODOR") return false;
            return true;
        }
        /// <summary>
        /// An element that can carry a type is judged only by its type's parameter; otherwise its
        /// own parameter is read.
        /// </summary>
        private static bool ValidateByManufacturerAny(Element el)
        {
            var manufactParam = el.CanHaveTypeAssigned() ? el.Document.GetElement(el.GetTypeId()).get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER) : el.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER);
            var manufactVal = manufactParam?.AsString();
            if (string.IsNullOrEmpty(manufactVal) || manufactVal.ToUpper() != "BELVODOR") return false;
            return true;
        }
        /// <summary>
        /// The stored level id is returned unchanged when it resolves to a Level; the search below
        /// runs only for an invalid id or one that names something else.
        /// </summary>
        public static ElementId ValidateLevelId(this ImportInstance importInstance)
        {
            ElementId levelId = importInstance.LevelId;
            var level = importInstance.Document.GetElement(levelId) as Level;
            if (level == null)
            {
                // With no valid level, the level is matched to the bottom of the bounding box in
                // the active view. A level within 1e-5 feet of it is reused, and otherwise a new
                // level is created at that height. Creating one needs an open transaction. An
                // element not shown in the active view uses its model bounding box instead.
                var bb = importInstance.get_BoundingBox(importInstance.Document.ActiveView) ?? importInstance.get_BoundingBox(null);
                var collector = new FilteredElementCollector(importInstance.Document);
                var allLevels = collector.OfClass(typeof(Level)).Cast<Level>();
                // The first level in collector order within the tolerance wins, so when two levels
                // share one elevation the collector decides which is used.
                var levelMatch = allLevels.Where(x => Math.Abs(x.Elevation - bb.Min.Z) < 1e-5).FirstOrDefault();
                Level result;
                if (levelMatch != null)
                    result = levelMatch;
                else
                    result = Level.Create(importInstance.Document, bb.Min.Z);
                levelId = result.Id;
            }
            return levelId;
        }
        /// <summary>
        /// Same lookup as the ImportInstance overload, but the bounding box is read from the active
        /// view only. Overloads are chosen at compile time, so an ImportInstance held in an Element
        /// variable comes here.
        /// </summary>
        public static ElementId ValidateLevelId(this Element element)
        {
            ElementId levelId = element.LevelId;
            var level = element.Document.GetElement(levelId) as Level;
            if (level == null)
            {
                var bb = element.get_BoundingBox(element.Document.ActiveView);
                var collector = new FilteredElementCollector(element.Document);
                var allLevels = collector.OfClass(typeof(Level)).Cast<Level>();
                var levelMatch = allLevels.Where(x => Math.Abs(x.Elevation - bb.Min.Z) < 1e-5).FirstOrDefault();
                Level result;
                if (levelMatch != null)
                    result = levelMatch;
                else
                    result = Level.Create(element.Document, bb.Min.Z);
                levelId = result.Id;
            }
            return levelId;
        }
        /// <summary>
        /// Compares the category id against the document's conduit-fitting and electrical-fixture
        /// categories, so either one counts.
        /// </summary>
        public static bool IsConduitFitting(FamilyInstance fi)
        {
            var doc = fi.Document;
            var conduitFittingCategoryId = doc.Settings.Categories[BuiltInCategory.OST_ConduitFitting].Id;
            if (fi.Category.Id == doc.Settings.Categories[BuiltInCategory.OST_ConduitFitting].Id || fi.Category.Id == doc.Settings.Categories[BuiltInCategory.OST_ElectricalFixtures].Id)
                return true;
            return false;
        }
        /// <summary>
        /// Only the length is tested: the parameter must exist, have a value and hold exactly 13
        /// characters.
        /// </summary>
        public static bool HasProperEan(Element el)
        {
            var eanGuid = new Guid("8f6f6ccc-ca2a-4af0-af0c-0e359c6cf984");
            var productEanParam = el.get_Parameter(eanGuid);
            return (productEanParam == null || !productEanParam.HasValue || productEanParam.AsString().Length != 13) ? false : true;
        }
        /// <summary>
        /// A catalog code needs at least two characters, so a one-character value gives false.
        /// </summary>
        public static bool HasSomeCatalogCode(Element el)
        {
            var Guid = new Guid("69bbe648-b1ac-419c-aec7-de9be9dffd6b");
            var param = el.get_Parameter(Guid);
            return (param == null || !param.HasValue || param.AsString().Length < 2) ? false : true;
        }
        /// <summary>
        /// Family instances, pipes, conduits and ducts are judged by their type's manufacturer; any
        /// other element uses its own parameter.
        /// </summary>
        public static bool IsBelvodor(Element el)
        {
            Parameter manufactParam = null;
            if (el is FamilyInstance || el is Pipe || el is Conduit || el is Duct)
                manufactParam = el.Document.GetElement(el.GetTypeId()).get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER);
            else
            {
                // An object whose runtime type is Element itself, not a subclass, gives false
                // without reading any parameter.
                if (!el.GetType().IsSubclassOf(typeof(Element)))
                    return false;
                manufactParam = el.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER);
            }
            return IsBelvodor(manufactParam);
        }
        /// <summary>
        /// A null or valueless parameter becomes an empty string and gives false; otherwise the
        /// value is upper-cased before the comparison.
        /// </summary>
        public static bool IsBelvodor(Parameter p)
        {
            var manufactVal = p != null && p.HasValue ? p.AsString() : "";
            return manufactVal.ToUpper() == "BELVODOR";
        }
        /// <summary>
        /// Check if element is FlexibleCurve.
        /// </summary>
        public static bool IsFlexCurve(Element el)
        {
            // A flexible conduit family counts at once. Otherwise the element must be an elbow
            // from the accepted manufacturer with exactly two connectors, must not be a compound
            // bend, and must carry a valued Length parameter; the && chain stops at the first
            // failing test.
            if (IsFlexConduit(el))
                return true;
            if (el != null && ValidateByManufacturer(el) && GetPartTypeFrom(el) == PartType.Elbow && ConnectionUtils.GetConnectors(el).Count() == 2 && !IsSuperBend(el))
            {
                var lengthParam = el.get_Parameter(Constants.BelvodorParameters["Length"]);
                return (lengthParam == null || !lengthParam.HasValue) ? false : true;
            }
            return false;
        }
        /// <summary>
        /// Determine if element is ConduitLine family.
        /// </summary>
        public static bool IsFlexConduit(Element el)
        {
            // Needs both marker parameters from IsDummyCurveCreatedAsFamily and the
            // conduit-fitting category.
            return IsDummyCurveCreatedAsFamily(el) && el.Category.Id == el.Document.Settings.Categories[BuiltInCategory.OST_ConduitFitting].Id;
        }
        /// <summary>
        /// True only when both the Length parameter and the GUID-identified parameter exist and
        /// have values; their values themselves are never read.
        /// </summary>
        public static bool IsDummyCurveCreatedAsFamily(Element el)
        {
            var lengthParam = el.get_Parameter(Constants.BelvodorParameters["Length"]);
            var curveIsCurrentParamGuid = new Guid("5771ee19-4365-4b1a-83e7-0900d32c60dd");
            var curveIsCurrentParam = el.get_Parameter(curveIsCurrentParamGuid);
            return (curveIsCurrentParam == null || !curveIsCurrentParam.HasValue || lengthParam == null || !lengthParam.HasValue) ? false : true;
        }
        /// <summary>
        /// Gives a pipe's segment id, or null when the pipe has no segment; any other element gives
        /// its type id. The stored JSON is read from the element this id names.
        /// </summary>
        public static ElementId GetSegmentId(this Element pipe)
        {
            return (pipe is Pipe) ? (pipe as Pipe).PipeSegment?.Id : pipe.GetTypeId();
        }
        /// <summary>
        /// For pipes, ducts and conduits, the Sap of the first stored record whose Ean equals the
        /// element's EAN string is returned; no segment, no JSON or no match gives "0". Other
        /// elements read an integer from one parameter and fall back to the second only when the
        /// first is absent, not when it has no value.
        /// </summary>
        public static string GetProductIndex(Element e)
        {
            if (e is Pipe || e is Duct || e is Conduit)
            {
                var segmentId = GetSegmentId(e);
                if (segmentId == null) return "0";
                var json = BelvodorEStorageManager.GetJsonValue(e.Document.GetElement(segmentId));
                if (json == null) return "0";
                SegmentData segmentData = JsonConvert.DeserializeObject<SegmentData>(json);
                var productEanParamGuid = new Guid("8f6f6ccc-ca2a-4af0-af0c-0e359c6cf984");
                var productEanParam = e.get_Parameter(productEanParamGuid);
                var eanVal = productEanParam != null && productEanParam.HasValue ? productEanParam.AsString() : "";
                var productIndex = segmentData.PipeRecords.FirstOrDefault(pipe => pipe.Ean == eanVal)?.Sap;
                return productIndex == null ? "0" : productIndex.ToString();
            }
            else
            {
                var Guid = new Guid("502c590c-de35-40d6-b9c7-a9f3d74d4959");
                var SapGuid = new Guid("f40b4fa0-7f9e-4a71-b754-140ac3e4a6d9");
                Parameter param = e.get_Parameter(SapGuid);
                if(param == null)
                    param = e.get_Parameter(Guid);
                return (param == null || !param.HasValue) ? "0" : param.AsInteger().ToString();
            }
        }
        /// <summary>
        /// Mirrors GetProductIndex but returns the matched record's Description, or a string
        /// parameter for other elements; every miss gives an empty string.
        /// </summary>
        public static string GetItemDescription(Element e)
        {
            if (e is Pipe || e is Duct || e is Conduit)
            {
                var segmentId = GetSegmentId(e);
                if (segmentId == null) return "";
                var json = BelvodorEStorageManager.GetJsonValue(e.Document.GetElement(segmentId));
                if (json == null) return "";
                SegmentData segmentData = JsonConvert.DeserializeObject<SegmentData>(json);
                var productEanParamGuid = new Guid("8f6f6ccc-ca2a-4af0-af0c-0e359c6cf984");
                var productEanParam = e.get_Parameter(productEanParamGuid);
                var eanVal = productEanParam != null && productEanParam.HasValue ? productEanParam.AsString() : "";
                var description = segmentData.PipeRecords.FirstOrDefault(pipe => pipe.Ean == eanVal)?.Description;
                return description == null ? "" : description;
            }
            else
            {
                var Guid = new Guid("506cda0f-2d06-4e59-91a7-1a4f2cbde4fa");
                Parameter param = e.get_Parameter(Guid);
                return (param == null || !param.HasValue) ? "" : param.AsString();
            }
        }
        /// <summary>
        /// The instance value wins over the type value, and an unset instance parameter falls
        /// through to the type. The type is read only when the element can have one, and when
        /// neither holds a value the result is an empty string.
        /// </summary>
        public static string GetProductSerie(Element e)
        {
            var prdSerieGuid = Constants.BelvodorParameters["product_serie"];
            var prdSerieParam = e.get_Parameter(prdSerieGuid);
            Parameter typePrdSerieParam = null;
            if (e.CanHaveTypeAssigned())
            {
                ElementId typeId = e.GetTypeId();
                Element tempType = e.Document.GetElement(typeId);
                typePrdSerieParam = tempType.get_Parameter(prdSerieGuid);
            }
            if (prdSerieParam != null && prdSerieParam.HasValue)
                return prdSerieParam.AsString();
            else if(typePrdSerieParam != null && typePrdSerieParam.HasValue)
                return typePrdSerieParam.AsString();
            else
                return "";
        }
        /// <summary>
        /// The return value tells whether the parameter held a value. lengthInMm is always
        /// assigned, to 0 in the internal unit when the value is missing, and it is converted to
        /// millimetres either way.
        /// </summary>
        public static bool TryGetLengthFromFamily(FamilyInstance fi, out double lengthInMm)
        {
            var lengthGuid = new Guid("0248d0d9-aee7-42c0-9e58-7ff840cee6df");
            var testParam = fi.get_Parameter(lengthGuid);
            bool hasData = testParam != null && testParam.HasValue;
            lengthInMm = hasData ? testParam.AsDouble() : 0;
            lengthInMm = UnitConversionUtils.ConvertFromInternalUnits(lengthInMm, BelvodorUnit.Millimeters);
            return hasData;
        }

        /// <summary>
        /// A null segment or no stored JSON gives null; otherwise the stored JSON is deserialized
        /// into a new SegmentData.
        /// </summary>
        public static SegmentData GetSegmentData(Element segment)
        {
            if (segment == null) return null;
            string segmentJsonData = BelvodorEStorageManager.GetJsonValue(segment);
            if (segmentJsonData == null) return null;
            return JsonConvert.DeserializeObject<SegmentData>(segmentJsonData);
        }
        /// <summary>
        /// Returns pipe, duct and conduit types that carry stored JSON, in that order. The query is
        /// lazy, so the collectors and storage reads run only when the caller enumerates it.
        /// </summary>
        public static IEnumerable<Element> GetAllCurveTypesWithSegmentData(Document doc)
        {
            var pipeTypesWithData = from pt in new FilteredElementCollector(doc).OfClass(typeof(PipeType))
                                    where HasJson(pt)
                                    select pt;
            var ductTypesWithData = from pt in new FilteredElementCollector(doc).OfClass(typeof(DuctType))
                                    where HasJson(pt)
                                    select pt;
            var conduitTypesWithData = from pt in new FilteredElementCollector(doc).OfClass(typeof(ConduitType))
                                       where HasJson(pt)
                                       select pt;
            var result = pipeTypesWithData.Concat(ductTypesWithData).Concat(conduitTypesWithData); ;
            return result;
        }
        /// <summary>
        /// Adds to GetAllCurveTypesWithSegmentData the segments named by those pipe types' routing
        /// rules. No de-duplication is done, so a segment used by several pipe types appears once
        /// per type.
        /// </summary>
        public static IEnumerable<Element> GetAllElementsWithSegmentData(Document doc)
        {
            var pipeTypesWithData = from pt in new FilteredElementCollector(doc).OfClass(typeof(PipeType))
                                    where HasJson(pt)
                                    select pt;
            // The segments used by those pipe types that carry their own data are returned along
            // with the types. Rule ids that resolve to no element are skipped.
            var pipesWithData = from pt in pipeTypesWithData.SelectMany(pt => GetPipeSegments(pt as PipeType))
                                where pt != null && HasJson(pt)
                                select pt;
            var ductTypesWithData = from pt in new FilteredElementCollector(doc).OfClass(typeof(DuctType))
                                    where HasJson(pt)
                                    select pt;
            var conduitTypesWithData = from pt in new FilteredElementCollector(doc).OfClass(typeof(ConduitType))
                                       where HasJson(pt)
                                       select pt;
            var result = pipeTypesWithData.Concat(pipesWithData).Concat(ductTypesWithData).Concat(conduitTypesWithData);
            return result;
        }
        /// <summary>
        /// Yields the element for each rule in the Segments group, in rule order, and yields null
        /// when a rule's id resolves to no element. Being an iterator, it reads the routing
        /// preferences only as the caller enumerates.
        /// </summary>
        public static IEnumerable<Element> GetPipeSegments(PipeType pt)
        {
            var doc = pt.Document;
            var routingMgr = pt.RoutingPreferenceManager;
            var segments = RoutingPreferenceRuleGroupType.Segments;
            for (int i = 0; i < routingMgr.GetNumberOfRules(segments); i++)
            {
                RoutingPreferenceRule rule = routingMgr.GetRule(segments, i);
                Element segment = doc.GetElement(rule.MEPPartId);
                yield return segment;
            }
        }
        /// <summary>
        /// Only a null result from storage counts as missing; any returned string counts as data.
        /// </summary>
        private static bool HasJson(Element segment)
        {
            string segmentJsonData = BelvodorEStorageManager.GetJsonValue(segment);
            return segmentJsonData != null;
        }
        /// <summary>
        /// An element from the accepted manufacturer counts unless its type comments say "do not".
        /// A compound bend counts only when the material-volume test also finds a visible pipe
        /// piece.
        /// </summary>
        public static bool IsReferenceToRealBelvodorProduct(Element e)
        {
            return IsBelvodor(e) && !ShouldBeIgnoredByTypeComments(e) && (!IsSuperBend(e) || IsSuperBendWithVisiblePipe(e));
        }
        /// <summary>
        /// The instance parameter is replaced by the type's whenever the element can have a type,
        /// even if the type lacks it. Unlike TypeCommentsContainDoNotUse, the search text has no
        /// trailing space, so "DO NOTHING" also matches here.
        /// </summary>
        public static bool ShouldBeIgnoredByTypeComments(Element e)
        {
            var commentsParam = e.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS);
            if (e.CanHaveTypeAssigned())
            {
                ElementId typeId = e.GetTypeId();
                Element tempType = e.Document.GetElement(typeId);
                commentsParam = tempType.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS);
            }
            if (commentsParam != null && commentsParam.HasValue && commentsParam.AsString().ToUpper().Contains("DO NOT"))
                return true;
            return false;
        }
    }
}

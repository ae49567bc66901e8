/*
 * Builds a list of MepCurveItem entries from the curve types in a Revit document, each carrying
 * the type's id, a 30 by 30 preview image, its name, the document's display unit system and its
 * profile shape. The constructor is private, so callers go through one of the two static
 * factories, which create the collector and fill PipeItems once. The basic factory reads only
 * PipeType elements and leaves system types and diameters unset. The advanced factory reads every
 * MEPCurveType and, per kind, attaches matching system types and a list of nominal diameters.
 */
using System.Drawing;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using LantaNix.ErrorManagement;
using LantaNix.Utilities;

namespace LantaNix.PipeTypeChange.Data
{
    internal class BrandPipeItemCollector
    {
        /// <summary>
        /// Resolved through Context.Current on every access, so messages go to whatever log the
        /// current context holds at that moment.
        /// </summary>
        private LogFile Log => Context.Current.LogFile;
        public Document ActiveDoc { get; }
        public List<MepCurveItem> PipeItems { get; set; } = new List<MepCurveItem>();

        /// <summary>
        /// Private, so an instance always arrives already filled by one of the factories.
        /// </summary>
        private BrandPipeItemCollector(Document activedoc)
        {
            ActiveDoc = activedoc;
        }

        public static BrandPipeItemCollector InitializePipeTypesBasic(Document activedoc)
        {
            var collector = new BrandPipeItemCollector(activedoc);
            collector.CollectPipeTypesBasic();
            return collector;
        }

        public static BrandPipeItemCollector InitializePipeTypesAdvanced(Document activedoc)
        {
            var collector = new BrandPipeItemCollector(activedoc);
            collector.CollectPipeTypesAdvanced();
            return collector;
        }

        private void CollectPipeTypesBasic()
        {
            Log.AppendLine("Collect manufacturers from database");
            var pipetTypeFec = new FilteredElementCollector(ActiveDoc).OfClass(typeof(PipeType)).ToList();
            var imageDimensions = new Size(30, 30);

            foreach (PipeType pipeType in pipetTypeFec)
            {
                // Types that fail ValidationUtils.ValidateContent are skipped, and the log's
                // AppendLine is handed over as the sink for its messages.
                if (!ValidationUtils.ValidateContent(pipeType, Log.AppendLine)) continue;
                var bmp = pipeType.GetPreviewImage(imageDimensions);
                // Uses the short MepCurveItem constructor, so MepSystemTypes and InternalDiameters
                // stay null for these items.
                var mepCurveItem = new MepCurveItem(pipeType.Id, bmp, pipeType.Name, ActiveDoc.DisplayUnitSystem,
                    pipeType.Shape);
                PipeItems.Add(mepCurveItem);
            }
        }

        private void CollectPipeTypesAdvanced()
        {
            Log.AppendLine("Collect manufacturers from database");

            var mepCurveTypeCollector = new FilteredElementCollector(ActiveDoc).OfClass(typeof(MEPCurveType));
            var imageDimensions = new Size(30, 30);

            foreach (MEPCurveType mepCurveType in mepCurveTypeCollector.ToList())
            {
                if (!ValidationUtils.ValidateContent(mepCurveType, Log.AppendLine)) continue;

                // Starts empty so a type that matches no case below still gets empty lists rather
                // than null.
                var mepSystemTypes = new List<MEPSystemType>();

                var routingPreferenceManager = mepCurveType.RoutingPreferenceManager;

                var diameters = new List<double>();
                switch (mepCurveType)
                {
                    case PipeType:
                        // Pipe sizes come from the type's routing preference segments, via
                        // GetDiameters below.
                        diameters = GetDiameters(routingPreferenceManager);
                        mepSystemTypes = new FilteredElementCollector(ActiveDoc).OfClass(typeof(PipingSystemType))
                            .OfType<MEPSystemType>().ToList();
                        break;

                    // Ducts
                    case DuctType ductType:
                    {
                        // DuctSizeSettings is keyed by shape, and the entry whose key text equals
                        // the duct's shape text is chosen; First throws InvalidOperationException
                        // if no key matches.
                        diameters = DuctSizeSettings.GetDuctSizeSettings(ActiveDoc)
                            .First(x => x.Key.ToString().Equals(ductType.Shape.ToString()))
                            .Value
                            .Select(x => x.NominalDiameter)
                            .ToList();
                        mepSystemTypes = new FilteredElementCollector(ActiveDoc).OfClass(typeof(MechanicalSystemType))
                            .OfType<MEPSystemType>().ToList();
                        break;
                    }
                    // Conduits
                    case ConduitType conduitType:
                        ConduitSettings.GetConduitSettings(ActiveDoc);

                        var conduitSizeSettings = ConduitSizeSettings.GetConduitSizeSettings(ActiveDoc);

                        // The conduit standard is read as display text and matched against the
                        // size-setting keys by string; when it is null, diameters stays empty.
                        var standardParam = conduitType
                            .get_Parameter(BuiltInParameter.RBS_CONDUIT_STANDARD_PARAM)
                            .AsValueString();
                        if (standardParam != null)
                            diameters = conduitSizeSettings
                                .Where(x => x.Key.ToString().Equals(standardParam))
                                .First().Value
                                .Select(x => x.NominalDiameter)
                                .ToList();

                        break;
                }

                var bmp = mepCurveType.GetPreviewImage(imageDimensions);

                var mepCurveItem = new MepCurveItem(mepCurveType.Id, bmp, mepCurveType.Name,
                    mepSystemTypes, diameters, ActiveDoc.DisplayUnitSystem, mepCurveType.Shape);
                PipeItems.Add(mepCurveItem);
            }
        }

        /// <summary>
        /// Gathers nominal diameters from every segment rule, keeping only sizes flagged
        /// UsedInSizeLists, then sorts and removes duplicates; for example, rule sizes 0.5, 0.25
        /// and 0.5 become 0.25, 0.5.
        /// </summary>
        private List<double> GetDiameters(RoutingPreferenceManager routingMgr)
        {
            var ruleGroupType = RoutingPreferenceRuleGroupType.Segments;
            var ruleCount = routingMgr.GetNumberOfRules(RoutingPreferenceRuleGroupType.Segments);

            var diameters = new List<double>();
            for (var i = 0; i < ruleCount; i++)
            {
                var thisRule = routingMgr.GetRule(ruleGroupType, i);

                var nominalDiameter = (ActiveDoc.GetElement(thisRule.MEPPartId) as PipeSegment)
                    .GetSizes().Where(x => x.UsedInSizeLists).Select(x => Math.Round(x.NominalDiameter, 10));

                diameters.AddRange(nominalDiameter);
            }

            diameters.Sort();
            return diameters.Distinct().ToList();
        }
    }
}

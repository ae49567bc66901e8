/*
 * Builds the test documents for the auto-connect tests. The product_serie shared parameter is
 * bound as an instance parameter to pipes, pipe fittings, pipe accessories and ducts, so each of
 * these can carry a series value. A pipe type gets routing rules that point elbows, transitions
 * and unions at symbols named after their part type. NewDocument must run first, because it sets
 * the region and the command context that the other helpers and the command rely on. Belvodor
 * writes the series value, and NewPipe marks every pipe it creates.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using LantaNix.App;
using LantaNix.Tests.Core;
using LantaNix.Utilities;

namespace LantaNix.Tests.AutoConnector
{
    /// <summary>
    /// A stand-in model in the EMEA region whose MEP elements can carry the Belvodor product series,
    /// with a pipe type that routes elbows, transitions and unions.
    /// </summary>
    internal static class MepModel
    {
        public static Document NewDocument(out PipeType pipeType)
        {
            // AppSettings is static, so this region stays in force for later tests until something
            // resets it.
            AppSettings.BelvodorGroupLocation = BelvodorGroupLocation.Emea;
            var doc = new Document();
            var categories = new CategorySet();
            foreach (var c in new[] { BuiltInCategory.OST_PipeCurves, BuiltInCategory.OST_PipeFitting, BuiltInCategory.OST_PipeAccessory, BuiltInCategory.OST_DuctCurves })
                categories.Insert(doc.Settings.Categories.get_Item(c));
            // Without this binding, get_Parameter for product_serie would find nothing on the
            // elements that Belvodor marks.
            doc.ParameterBindings.Insert(Utils.GetExternalDefinition(doc.Application, "product_serie", BelvodorApp.ExtDefFilePath), new InstanceBinding(categories));
            pipeType = new PipeType(doc, "PP-R");
            // Each rule's symbol and family are named after the PartType, which is why tests can
            // check family names such as "Elbow" or "Transition".
            foreach (var (group, part) in new[] { (RoutingPreferenceRuleGroupType.Elbows, PartType.Elbow), (RoutingPreferenceRuleGroupType.Transitions, PartType.Transition), (RoutingPreferenceRuleGroupType.Unions, PartType.Union) })
                pipeType.RoutingPreferenceManager.AddRule(group, new RoutingPreferenceRule(Symbol(doc, part.ToString(), BuiltInCategory.OST_PipeFitting, part).Id, ""));
            // The context is tied to this document, so commands started through Context.Current
            // act on it.
            TestModel.SetCommandContext(doc);
            return doc;
        }

        public static T Belvodor<T>(T element) where T : Element
        {
            // Tests make an element foreign by overwriting this value with a different string.
            element.get_Parameter(Constants.BelvodorParameters["product_serie"]).Set("Belvodor PP-R");
            return element;
        }

        /// <summary>
        /// Each call makes a new Family, so two calls with the same name give two distinct
        /// families.
        /// </summary>
        public static FamilySymbol Symbol(Document doc, string name, BuiltInCategory category, PartType partType = PartType.Undefined) =>
            new(new Family(doc, name, category, partType), name);

        public static Pipe NewPipe(Document doc, PipeType type, XYZ start, XYZ end) =>
            Belvodor(Pipe.Create(doc, ElementId.InvalidElementId, type.Id, ElementId.InvalidElementId, start, end));

        /// <summary>
        /// A family instance with one piping connector per local direction, one foot from its origin.
        /// </summary>
        public static FamilyInstance NewFitting(FamilySymbol symbol, XYZ origin, params XYZ[] directions)
        {
            var fi = new FamilyInstance(symbol, origin);
            foreach (var d in directions)
                fi.MEPModel.ConnectorManager.AddConnector(d, d, Domain.DomainPiping, 50 / 304.8);
            return fi;
        }
    }
}

/*
 * Tests how PipeDataUpdater writes catalogue data into each curve's item description, catalogue
 * codes and custom-code parameters. The data comes from records stored on a pipe segment or a
 * conduit type. It also tests how FillPipeDataProcess fills or clears those values in a batch.
 * Curves are registered with DocPipeDataCache before UpdateSinglePipe is called on them.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Plumbing;
using LantaNix.PipeData.Data;
using LantaNix.PipeData.Logic;
using LantaNix.PipeData.Translations;
using LantaNix.Tests.Core;
using LantaNix.Utilities;

namespace LantaNix.Tests.PipeData
{
    /// <summary>
    /// Pipes of 3048 mm and 50 mm outside diameter on segments whose catalogue has 3, 4 and 6 m
    /// pieces; the catalogue parameters are not in the model until the updater creates them.
    /// </summary>
    public class PipeDataTests : CommandContextTests
    {
        /// <summary>
        /// CatalogueCode is the parameter that receives the segment's custom code named "code",
        /// because the segment data maps that name to this GUID.
        /// </summary>
        private static readonly Guid ItemDescription = Constants.BelvodorParameters["item_description"];
        private static readonly Guid CatalogueCode = new("fcfeaf5c-01d3-47d0-aa2e-868894953cd0");

        private readonly Document doc = new();
        private readonly ElementId systemId, levelId;

        /// <summary>
        /// Each test gets a new document with one piping system type and a level. The updater is
        /// constructed only for what its constructor sets up, and the tests then call
        /// PipeDataUpdater.This.
        /// </summary>
        public PipeDataTests()
        {
            systemId = new PipingSystemType(doc, "Water").Id;
            levelId = Level.Create(doc, 0).Id;
            TestModel.SetCommandContext(doc);
            _ = new PipeDataUpdater(new AddInId(Guid.NewGuid()));
        }

        /// <summary>
        /// Creates a branded pipe type whose only segment holds four catalogue records: 50 mm
        /// pieces of 3, 6 and 4 m and one 63 mm piece, listed out of length order. Each field of a
        /// record is prefixed text, so the chosen record can be told apart by its values, and
        /// plainEnded marks the segment as plain-ended.
        /// </summary>
        private PipeType NewType(string name, bool plainEnded)
        {
            var segment = new PipeSegment(doc, name + " segment");
            PipeRecord Record(double d, double l, string text) => new()
            {
                Do = d, L = l, Description = text, Cat = "cat " + text, Ean = "ean " + text, Gtin = "gtin " + text,
                CustomCodes = new Dictionary<string, string> { { "code", "code " + text } }
            };
            segment.StoreObjectInElement(new SegmentData
            {
                IsPlainEnded = plainEnded,
                CustomCodes = new Dictionary<string, string> { { "code", CatalogueCode.ToString() } },
                PipeRecords = new[] { Record(50, 3000, "3 m"), Record(50, 6000, "6 m"), Record(63, 4000, "63 mm"), Record(50, 4000, "4 m") }
            });
            var type = new PipeType(doc, name);
            type.AddParameter(BuiltInParameter.ALL_MODEL_MANUFACTURER, "Belvodor");
            type.RoutingPreferenceManager.AddRule(RoutingPreferenceRuleGroupType.Segments, new RoutingPreferenceRule(segment.Id, ""));
            return type;
        }

        /// <summary>
        /// The default 10 ft is 3048 mm, longer than the 3 m piece.
        /// </summary>
        private Pipe NewPipe(PipeType type, double lengthFeet = 10) => Pipe.Create(doc, systemId, type.Id, levelId, XYZ.Zero, new XYZ(lengthFeet, 0, 0));

        /// <summary>
        /// Returns null when the parameter is missing or holds no text.
        /// </summary>
        private static string Text(Element e, Guid guid) => e.get_Parameter(guid)?.AsString();

        [Fact]
        public void RecordIsTheShortestPieceLongEnoughOrTheLongestForPlainEnds()
        {
            var socketed = NewType("Socketed", false);
            Pipe pipe = NewPipe(socketed), plain = NewPipe(NewType("Plain", true)), tooLong = NewPipe(socketed, 30);
            DocPipeDataCache.CacheIfNeeded(doc, new Element[] { pipe, plain, tooLong });

            foreach (var p in new[] { pipe, plain, tooLong })
                PipeDataUpdater.This.UpdateSinglePipe(doc, p, false);

            // A socketed 3048 mm pipe takes the shortest 50 mm piece that is at least as long: 3 m
            // is too short, so it gets 4 m, and the 63 mm record does not match the diameter. Each
            // field of the 4 m record reaches its own parameter, and the custom code goes through
            // the GUID stored in the segment.
            Assert.Equal(("4 m", "cat 4 m", "ean 4 m", "code 4 m"), (Text(pipe, ItemDescription), Text(pipe, Constants.BelvodorParameters["catalog_code"]),
                Text(pipe, Constants.BelvodorParameters["EAN_code"]), Text(pipe, CatalogueCode)));
            // A plain-ended pipe takes the longest 50 mm piece, which is 6 m.
            Assert.Equal("6 m", Text(plain, ItemDescription));
            // A 30 ft (9144 mm) pipe is longer than every piece, so the text for an unavailable
            // length goes into both the description and the custom code.
            Assert.Equal((PipeDataDict.LengthNotAvailable, PipeDataDict.LengthNotAvailable), (Text(tooLong, ItemDescription), Text(tooLong, CatalogueCode)));
        }

        [Fact]
        public void ConduitIsFilledFromItsTypesCatalogue()
        {
            var type = new ConduitType(doc, "EMT");
            type.AddParameter(BuiltInParameter.ALL_MODEL_MANUFACTURER, "Belvodor");
            // The conduit type stores its records on the type itself, without a segment.
            type.StoreObjectInElement(new SegmentData { PipeRecords = new[] { new PipeRecord { Do = 20, L = 4000, Description = "EMT 20" } } });
            var conduit = Conduit.Create(doc, type.Id, XYZ.Zero, new XYZ(10, 0, 0), levelId);
            DocPipeDataCache.CacheIfNeeded(doc, new[] { conduit });

            PipeDataUpdater.This.UpdateSinglePipe(doc, conduit, false);

            Assert.Equal("EMT 20", Text(conduit, ItemDescription));
        }

        [Fact]
        public void BatchFillFillsTheChosenTypesAndClearsTheOnesLod200Hid()
        {
            // Only the Hidden and Other pipes are filled before the flag is set; the Shown pipe is
            // filled only by the batch run.
            PipeType shown = NewType("Shown", false), hidden = NewType("Hidden", false), other = NewType("Other", false);
            Pipe shownPipe = NewPipe(shown), hiddenPipe = NewPipe(hidden), otherPipe = NewPipe(other);
            DocPipeDataCache.CacheIfNeeded(doc, new Element[] { hiddenPipe, otherPipe });
            PipeDataUpdater.This.UpdateSinglePipe(doc, hiddenPipe, false);
            PipeDataUpdater.This.UpdateSinglePipe(doc, otherPipe, false);
            hidden.StoreBoolInElement(SchemaBoolFields.Hidden, true);
            other.StoreBoolInElement(SchemaBoolFields.Hidden, true);

            // The batch runs over Shown and Hidden only. Shown gets filled, Hidden, which is
            // flagged, is cleared, and Other, left out of the list, keeps its earlier values
            // despite its flag.
            new FillPipeDataProcess(doc, new Element[] { shown, hidden }).FillPipeData();

            Assert.Equal("4 m", Text(shownPipe, ItemDescription));
            Assert.Equal((null, null), (Text(hiddenPipe, ItemDescription), Text(hiddenPipe, CatalogueCode)));
            Assert.Equal("4 m", Text(otherPipe, ItemDescription));
        }
    }
}

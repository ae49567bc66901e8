/*
 * Tests the per-tool JSON report kept in a Revit document and the error list view model that shows
 * it. Each test builds a document with two pipes in one transaction. It then saves report items
 * under a tool name in another transaction, and reads, removes or ignores them. Reports of
 * different tools stay apart, and items whose element was deleted are dropped on read. In the view
 * model, raising the ignore event removes the item from both the list and the stored report.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using LantaNix.App.Data;
using LantaNix.App.Logic;
using LantaNix.App.ViewModel;

namespace LantaNix.Tests.App
{
    public class ReportAndErrorListTests
    {
        /// <summary>
        /// Both pipes share one system, pipe type and level, so report items for them differ only
        /// in element id and name.
        /// </summary>
        private static (Document doc, Pipe pipe, Pipe other) NewModel()
        {
            var doc = new Document();
            using var t = new Transaction(doc, "model");
            t.Start();
            var system = new PipingSystemType(doc, "Hot water");
            var type = new PipeType(doc, "PP-R");
            var level = new Level(doc, 0);
            var pipe = Pipe.Create(doc, system.Id, type.Id, level.Id, XYZ.Zero, new XYZ(10, 0, 0));
            var other = Pipe.Create(doc, system.Id, type.Id, level.Id, new XYZ(0, 5, 0), new XYZ(10, 5, 0));
            t.Commit();
            return (doc, pipe, other);
        }

        /// <summary>
        /// Each call makes a new object, so Remove and the grouping below can only find the stored
        /// item by its fields, not by reference.
        /// </summary>
        private static ErrorItemInfo ItemFor(Pipe pipe) => new(ErrorItemType.Pipe, pipe.Id, pipe.Name, "not converted");

        /// <summary>
        /// The report is written into the document, so Save needs an open transaction. The tool
        /// name decides which report receives the items.
        /// </summary>
        private static void Save(Document doc, string tool, params ErrorItemInfo[] items)
        {
            using var t = new Transaction(doc, "save");
            t.Start();
            new JsonReportStorage(tool).Save(doc, items.ToList());
            t.Commit();
        }

        [Fact]
        public void ReportsOfTwoToolsAreSavedReadAndRemovedApart()
        {
            var (doc, pipe, other) = NewModel();
            Save(doc, "TypeChange", ItemFor(pipe), ItemFor(other));
            Save(doc, "Hangers", ItemFor(other));

            var typeChange = new JsonReportStorage("TypeChange");
            Assert.Equal(2, typeChange.ReadFrom(doc).ErrorItemInfos.Count);
            Assert.Single(new JsonReportStorage("Hangers").ReadFrom(doc).ErrorItemInfos);

            // Only the TypeChange report loses the pipe. The Hangers report still holds its one
            // item for the other pipe.
            typeChange.Remove(doc, ItemFor(pipe));

            Assert.Equal(other.Id, Assert.Single(new JsonReportStorage("TypeChange").ReadFrom(doc).ErrorItemInfos).ElId);
            Assert.Single(new JsonReportStorage("Hangers").ReadFrom(doc).ErrorItemInfos);
        }

        [Fact]
        public void ReadDropsItemsWhoseElementIsGone()
        {
            var (doc, pipe, other) = NewModel();
            Save(doc, "TypeChange", ItemFor(pipe), ItemFor(other));
            using (var t = new Transaction(doc, "delete"))
            {
                t.Start();
                doc.Delete(pipe.Id);
                t.Commit();
            }

            // The stored report still holds two items, but reading checks each element, and the
            // deleted pipe's item is left out.
            Assert.Single(new JsonReportStorage("TypeChange").ReadFrom(doc).ErrorItemInfos);
        }

        [Fact]
        public void IgnoreHandlerRaisedFromTheListRemovesTheItem()
        {
            var (doc, pipe, other) = NewModel();
            Save(doc, "TypeChange", ItemFor(pipe), ItemFor(other));
            var storage = new JsonReportStorage("TypeChange");
            var showHandler = new ShowErrorItemHandler();
            var ignoreHandler = new IgnoreErrorItemHandler(storage);
            // The object is not kept. Constructing it sets UIApplication.Last, which the stubbed
            // ExternalEvent.Raise hands to the handler, so the ignore handler reaches this
            // document.
            new UIApplication(new UIDocument(doc));
            var viewModel = new ErrorWindowViewModel("Report", storage.ReadFrom(doc).ErrorItemInfos,
                ExternalEvent.Create(showHandler), showHandler, ExternalEvent.Create(ignoreHandler), ignoreHandler);

            // In the stub the raised event runs the handler at once, so the stored report has
            // already changed by the time the asserts run.
            viewModel.IgnoreCommand.Execute(viewModel.ErrorItemLists[0].ErrorItemInfos[0]);

            Assert.Single(viewModel.ErrorItemLists[0].ErrorItemInfos);
            Assert.Equal(other.Id, Assert.Single(storage.ReadFrom(doc).ErrorItemInfos).ElId);
        }

        [Fact]
        public void ViewModelGroupsItemsByTypeAndFollowsTheStoredReport()
        {
            var (doc, pipe, other) = NewModel();
            var family = new ErrorItemInfo(ErrorItemType.Family, new ElementId(77L), "Elbow", "no equivalent", false);
            var showHandler = new ShowErrorItemHandler();
            // Four items give two groups. The two items for the same pipe count once, so the pipe
            // group holds 2 (pipe, other) and the family group holds 1. No ignore event is passed,
            // since this test never ignores.
            var viewModel = new ErrorWindowViewModel("Report", new List<ErrorItemInfo> { ItemFor(pipe), ItemFor(pipe), ItemFor(other), family },
                ExternalEvent.Create(showHandler), showHandler, null, null);

            Assert.Equal(new[] { 2, 1 }, viewModel.ErrorItemLists.Select(l => l.ErrorItemInfos.Count));
            Assert.Equal("Family Info", viewModel.ErrorItemLists[1].Name);

            var changed = new List<string>();
            // The handler is attached before the update so it records the change notification from
            // the family group.
            viewModel.ErrorItemLists[1].PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            // The new list has no family item, so the family group empties, its InfoVisible turns
            // false and it raises PropertyChanged for that property.
            viewModel.UpdateCollections(new List<ErrorItemInfo> { ItemFor(other) });

            Assert.Equal(other.Id, Assert.Single(viewModel.ErrorItemLists[0].ErrorItemInfos).ElId);
            Assert.False(viewModel.ErrorItemLists[1].InfoVisible);
            Assert.Contains(nameof(ErrorItemList.InfoVisible), changed);
        }
    }
}

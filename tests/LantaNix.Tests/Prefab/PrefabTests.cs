/*
 * Tests the prefab commands and their helpers on a fresh PrefabModel in each test. The tests cover
 * the unsaved-project guard, rejection of invalid selections, grouping of identical elements into
 * schedule rows, ignore marks stored on an assembly, mark and tag editing with apply and cancel,
 * repeated parameter setup, the presets file, title block loading, and the part list schedule.
 * Tests that place tags or schedules first replace the progress dialog with a silent one and set
 * up the project parameters.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LantaNix.ErrorManagement;
using LantaNix.Prefab;
using LantaNix.Prefab.Data;
using LantaNix.Prefab.Translations;
using LantaNix.Utilities;
using LantaNix.Tests.Core;

namespace LantaNix.Tests.Prefab
{
    public class PrefabTests : CommandContextTests
    {
        [Fact]
        public void CreateStopsWithAWarningOnAnUnsavedProject()
        {
            var model = new PrefabModel();
            // A blank path stands for a project that was never saved.
            model.Doc.PathName = "";
            var commandData = model.CommandData;
            commandData.Application.ActiveUIDocument.Selection.SetElementIds(model.Pipes);
            string message = null;

            Assert.Equal(Result.Cancelled, new CreatePrefabCommand().RealExecute(commandData, ref message, new ElementSet()));
            Assert.Contains(TaskDialog.Shown.ToList(), d => d.MainInstruction == PrefabDict.PleaseSaveThisProjectBeforeProceeding);
            // The command is cancelled and leaves the user's selection as it was.
            Assert.Equal(model.Pipes, commandData.Application.ActiveUIDocument.Selection.GetElementIds());
        }

        [Fact]
        public void SelectionWithAssembliesOtherAssembliesOrNothingToPrefabIsRejected()
        {
            var model = new PrefabModel();
            // The assembly takes every model element, so afterwards each element belongs to it.
            var assembly = model.CreateAssembly();

            // The three cases are: the assembly itself is selected; pipes that already belong to
            // an assembly are selected; and only a level is selected, which is not a prefab
            // element.
            Assert.Throws<PFSelectionContainsAssembliesException>(() => new SelectionInfo(new List<ElementId> { assembly.Id }, null).Initialize());
            Assert.Throws<PFElementsBelongToAssemblyException>(() => new SelectionInfo(model.Pipes, null).Initialize());
            var level = new Level(model.Doc, 1).Id;
            Assert.Throws<PFNoValidElementsException>(() => new SelectionInfo(new List<ElementId> { level }, null).Initialize());
        }

        [Fact]
        public void SelectionInfoGroupsIdenticalElementsIntoRowsByKind()
        {
            var model = new PrefabModel();
            var info = model.Sorted();

            // The two elbows share one type, so they make a single fitting row of two.
            Assert.Equal(2, info.Schedule.FittingDataRows.Values.Single().Elements.Count);
            // The pipe lengths of 2, 1 and 2 ft give a row of one pipe and a row of two pipes.
            Assert.Equal(new[] { 1, 2 }, info.Schedule.PipeDataRows.Values.Select(r => r.Elements.Count));
            Assert.Single(info.Schedule.ConduitDataRows);
            Assert.Single(info.Schedule.DuctDataRows);
            // The total of five rows is one fitting row, two pipe rows, one conduit row and one
            // duct row.
            Assert.Equal(5, info.Schedule.AllDataRows.Count);
            Assert.True(model.Pipes.All(info.Pipes.Contains));
            Assert.Equal(new[] { model.Conduit }, info.Conduits);
            // Nothing is stored on an element yet, so every element counts as processed for the
            // first time.
            Assert.Equal(info.AllElements, info.ElementsProcessedForTheFirstTime);
        }

        [Fact]
        public void StoredPrefabKeepsTheIgnoredElementsStillInIt()
        {
            var model = new PrefabModel();
            var assembly = model.CreateAssembly();
            var stored = PrefabJsonStorage.CreateStorage(model.Sorted(assembly), assembly);
            // Id 1 is not part of the assembly, while the duct is.
            stored.Ignore(new[] { model.Duct, new ElementId(1) });
            // Transact needs a result, so the lambda returns a dummy 0.
            model.Transact(() => { assembly.StoreObjectInElement(stored); return 0; });

            var read = PrefabJsonStorage.GetStorage(assembly);
            var next = PrefabJsonStorage.CreateStorage(model.Sorted(assembly), assembly);
            // Ignore marks carry over only for elements still in the prefab: the duct stays
            // ignored and id 1 is dropped.
            next.AdjustIgnoredElements(read);

            Assert.Equal(stored.ElementIds, read.ElementIds);
            Assert.True(next.IsIgnored(model.Duct));
            Assert.False(next.IsIgnored(new ElementId(1)));
            // Nothing was stored on the conduit itself, so reading its storage gives null.
            Assert.Null(PrefabJsonStorage.GetStorage(model.Doc.GetElement(model.Conduit)));
            // Once storage exists on the assembly, no element counts as new.
            Assert.Empty(model.Sorted(assembly).ElementsProcessedForTheFirstTime);
        }

        [Fact]
        public void EditorNumbersAndTagsAPrefabLeavesAnIgnoredMarkOutAndCancelUndoesOnlyWhatFollowedApply()
        {
            var model = new PrefabModel();
            model.AddTemplates();
            var assembly = model.CreateAssembly();
            Context.Current.IProgDialogA = new TestModel.SilentProgress();
            new BelvodorPrefab(model.Sorted(assembly), assembly).SetUpProjectParameters();
            var sheet = model.Transact(() =>
            {
                // The sheet carries a 3D orthographic viewport and the CreatorScript flag set to
                // true.
                var s = AssemblyViewUtils.CreateSheet(model.Doc, assembly.Id, ElementId.InvalidElementId);
                Viewport.Create(model.Doc, s.Id, AssemblyViewUtils.Create3DOrthographic(model.Doc, assembly.Id).Id, XYZ.Zero);
                s.StoreBoolInElement(SchemaBoolFields.CreatorScript, true);
                return s;
            });
            // The transaction group is started before the editor is built, and the editor receives
            // it.
            var group = new TransactionGroup(model.Doc);
            group.Start();
            var editor = new EditorViewModel(group);
            editor.CollectBelvodorPrefabs();
            editor.ActiveView = sheet;
            int Tags() => new FilteredElementCollector(model.Doc).OfClass(typeof(IndependentTag)).Count();

            editor.ReTag(sheet);
            // There are five marks, one per schedule row, and seven tags, one for each of the
            // seven elements.
            Assert.Equal(new[] { "1", "2", "3", "4", "5" }, editor.Marks);
            Assert.Equal(7, Tags());
            editor.Apply();

            // The second model pipe, model.Pipes[1] (the 1 ft one), is the element left out of
            // marks by ignoring "2". The marks drop to four and the tags to six.
            editor.Ignore(sheet, "2");
            editor.ReTag(sheet);
            Assert.Equal(new[] { "1", "2", "3", "4" }, editor.Marks);
            Assert.True(PrefabJsonStorage.GetStorage(assembly).IsIgnored(model.Pipes[1]));
            Assert.Equal(6, Tags());

            // Cancel reverts only the changes made after Apply, so the state recorded at Apply
            // returns.
            editor.Cancel();
            Assert.Equal(new[] { "1", "2", "3", "4", "5" }, editor.Marks);
            Assert.Equal(7, Tags());
        }

        [Fact]
        public void ASecondPrefabFindsTheProjectParametersAlreadyBound()
        {
            var model = new PrefabModel();
            var assembly = model.CreateAssembly();
            Context.Current.IProgDialogA = new TestModel.SilentProgress();
            new BelvodorPrefab(model.Sorted(assembly), assembly).SetUpProjectParameters();

            // The second setup runs with the parameters already bound and must complete without
            // throwing.
            new BelvodorPrefab(model.Sorted(assembly), assembly).SetUpProjectParameters();
        }

        [Fact]
        public void PresetsFileIsReadWithADefaultPresetAndWrittenBack()
        {
            var model = new PrefabModel();
            model.AddTemplates();
            // The presets file is deleted first, so this test starts from the default preset
            // alone.
            File.Delete(PresetSettingsUtils.FilePath);
            var utils = new PresetSettingsUtils();
            utils.InitializePresetOptions(model.Doc);
            utils.SelectPreset(0);
            var preset = Assert.Single(utils.PrefabPresets.SourcePresets);
            Assert.True(preset.IsDefaultPreset);
            // The default preset picks up the sheet size named "Belvodor A3" that AddTemplates
            // added.
            Assert.Equal("Belvodor A3", preset.SelectedSheetSize.Name);

            utils.AddPreset("Alpha");
            utils.SelectedPreset.SelectedScale = "1:50";
            var threeD = utils.ViewSettings.Single(v => v.BelvodorPrefabViewOrientation == BelvodorPrefabViewOrientation.ThreeD);
            // Index 1 is the entry that later reads back as "Belvodor 3D".
            threeD.SelectedViewTemplateInfo = threeD.AvailableViewTemplates[1];
            utils.SavePresetsToFile();

            // A new instance reads back the file that was just saved.
            var again = new PresetSettingsUtils();
            again.InitializePresetOptions(model.Doc);
            again.SelectPreset(again.PrefabPresets.SelectedIndex);
            // The file is deleted before the asserts run, so a failing assert still leaves no file
            // behind.
            File.Delete(PresetSettingsUtils.FilePath);
            Assert.Equal(new[] { "Alpha", "Belvodor_default_preset" }, again.PrefabPresets.SourcePresets.Select(p => p.Name));
            Assert.Equal("Alpha", again.SelectedPreset.Name);
            Assert.Equal("1:50", again.SelectedPreset.SelectedScale);
            Assert.Equal("Belvodor 3D", again.ViewSettings.Single(v => v.BelvodorPrefabViewOrientation == BelvodorPrefabViewOrientation.ThreeD).SelectedViewTemplateInfo.Name);
        }

        [Fact]
        public void MissingTitleBlockIsLoadedFromTheInstalledFamilyFile()
        {
            var model = new PrefabModel();
            var file = Path.Combine(BelvodorApp.AddInFilesDirectory, "Belvodor_metric_2025.rfa");
            File.Delete(file);
            // The title block family is neither in the document nor installed as a file, so
            // loading throws.
            Assert.Throws<TemplateLoadingException>(() => new PresetSettingsUtils().GetTitleBlocks(model.Doc));

            // The written file lists the title block category followed by the two type names the
            // test expects to get back.
            File.WriteAllText(file, "OST_TitleBlocks\nBelvodor A3\nBelvodor A1");
            var titleBlocks = new PresetSettingsUtils().GetTitleBlocks(model.Doc);
            File.Delete(file);
            Assert.Equal(new[] { "Belvodor A3", "Belvodor A1" }, titleBlocks.Select(t => t.Name));
            Assert.All(titleBlocks, t => Assert.Equal("Belvodor_metric_2025", t.FamilyName));
        }

        [Fact]
        public void PartListHasOneRowPerMarkWithSizesForCurves()
        {
            var model = new PrefabModel();
            var assembly = model.CreateAssembly();
            Context.Current.IProgDialogA = new TestModel.SilentProgress();
            var info = model.Sorted(assembly);
            new BelvodorPrefab(info, assembly).SetUpProjectParameters();
            var partList = new PrefabPartList(assembly.Id, info);
            var sheet = model.Transact(() =>
            {
                var s = AssemblyViewUtils.CreateSheet(model.Doc, assembly.Id, ElementId.InvalidElementId);
                partList.PrepareAndPlacePartList(s.Id);
                return s;
            });

            var definition = partList.PartList.Definition;
            var names = definition.GetFieldOrder().Select(id => definition.GetField(id).GetName()).ToList();
            // Index 1 is skipped here and checked on the next line, because its field name can
            // take either of two values.
            Assert.Equal(new[] { "BelvodorMark", "BelvodorDiameter", "BelvodorLength", "Count" }, names.Where((_, i) => i != 1));
            Assert.Contains(names[1], new[] { "item_description", "Product Description" });
            Assert.False(definition.IsItemized);
            // The schedule is sorted and grouped by its first field, the mark, and only by that
            // field.
            Assert.Equal(definition.GetFieldOrder()[0], definition.GetSortGroupFields().Single().FieldId);
            Assert.Equal(ScheduleFilterType.HasValue, definition.GetFilters().Single().FilterType);
            Assert.Equal(assembly.Id, partList.PartList.AssociatedAssemblyInstanceId);
            // Exactly one schedule instance is placed on the new sheet.
            Assert.Single(new FilteredElementCollector(model.Doc).OfClass(typeof(ScheduleSheetInstance)).Cast<ScheduleSheetInstance>(), s => s.OwnerViewId == sheet.Id);
        }
    }
}

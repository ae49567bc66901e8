/*
 * Keeps the editor dialog's state and runs its actions on the sheets the tool made for assemblies.
 * CollectBelvodorPrefabs fills the sheet list. The active sheet drives Marks, Ignore and the
 * single-prefab paths, while AllPrefabs and AllViews widen Update and the display actions to every
 * listed sheet through TargetSheets. Ignoring and visibility changes each run in their own
 * transaction. Re-tagging goes through SelectionInfo and BelvodorPrefab under a progress window
 * that RunWithProgress closes even on failure. The group passed to the constructor must be started
 * before any action runs, since Assimilate and RollBack both need an open group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using LantaNix.Prefab.Data;
using LantaNix.Prefab.Translations;
using LantaNix.Utilities;
using LantaNix.Utilities.GUI;
using static LantaNix.Constants;

namespace LantaNix.Prefab
{
    /// <summary>
    /// Edits prefabs made by the tool: shows or hides their pipes and other elements on the
    /// sheet's views, leaves marked items out and re-numbers and re-tags. All changes belong to
    /// the command's transaction group, which Apply and OK keep and Cancel undoes.
    /// </summary>
    public class EditorViewModel : NotifyPropertyChangeBase
    {
        /// <summary>
        /// Read on each use, so the model follows whichever document the shared context holds at
        /// that moment.
        /// </summary>
        private Document Doc => Context.Current.Doc;
        private TransactionGroup Tg { get; }
        private View _activeView;

        public EditorViewModel(TransactionGroup tg)
        {
            Tg = tg;
        }

        public PrefabSheets BelvodorPrefabSheets { get; } = new PrefabSheets();

        public bool NoBelvodorPrefabs => BelvodorPrefabSheets.Count == 0;

        /// <summary>
        /// Update re-tags every prefab instead of the selected one.
        /// </summary>
        public bool AllPrefabs { get; private set; }

        /// <summary>
        /// The display choices apply to the views of every prefab instead of the selected one.
        /// </summary>
        public bool AllViews { get; private set; }

        public View ActiveView
        {
            get => _activeView;
            // Marks is computed from the active sheet, so its change is raised as well, and the
            // mark list refills when another prefab is picked.
            set
            {
                _activeView = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Marks));
            }
        }

        /// <summary>
        /// The marks of the selected prefab, in numeric order.
        /// </summary>
        public List<string> Marks => GetAssembly(ActiveView as ViewSheet)?.GetMemberIds()
            .Select(id => Doc.GetElement(id).get_Parameter(BelvodorParameters["BelvodorMark"])?.AsString())
            .Where(m => !string.IsNullOrEmpty(m)).Distinct()
            .OrderBy(m => int.TryParse(m, out int n) ? n : int.MaxValue).ThenBy(m => m).ToList() ?? new List<string>();

        /// <summary>
        /// Lists the sheets the tool made for an assembly that still exists.
        /// </summary>
        public void CollectBelvodorPrefabs()
        {
            // Every sheet is scanned, but only those flagged in the tool's schema as its own and
            // still linked to an assembly instance are listed, so sheets whose assembly was
            // deleted drop out; a missing flag compares unequal to true.
            foreach (ViewSheet sheet in new FilteredElementCollector(Doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>())
            {
                if (sheet.GetBoolValue(SchemaBoolFields.CreatorScript) == true && GetAssembly(sheet) != null)
                {
                    BelvodorPrefabSheets.Add(sheet.Name, sheet.Id);
                }
            }

            // Raised once after the loop so the empty-state display updates.
            OnPropertyChanged(nameof(NoBelvodorPrefabs));
        }

        public void ShowAll() => SetVisibility(true, true);

        public void HidePipes() => SetVisibility(false, true);

        public void HideNonPipes() => SetVisibility(true, false);

        public void HideAll() => SetVisibility(false, false);

        /// <summary>
        /// Each call flips the flag, so it mirrors the checkbox only as long as it is called on
        /// every check and uncheck.
        /// </summary>
        public void CheckAllChanged() => AllPrefabs = !AllPrefabs;

        public void CheckAllViewsChanged() => AllViews = !AllViews;

        public void Update(Window owner)
        {
            // With AllPrefabs set, every listed sheet is re-tagged; otherwise only the active
            // view, and only if it is a sheet with an assembly.
            RunWithProgress(ProgWindowWrapper.DisplayProgWindow(PrefabDict.ProcessingSelection, owner), TargetSheets(AllPrefabs));
        }

        /// <summary>
        /// Leaves the elements with the given mark out of the selected prefab, clears their mark,
        /// then re-numbers and re-tags the prefab.
        /// </summary>
        public void IgnoreRemoveAndRenumber(string pos)
        {
            ViewSheet sheet = ActiveView as ViewSheet;
            // A null active view or a sheet without an assembly makes Ignore return false, and
            // nothing is re-tagged.
            if (Ignore(sheet, pos))
            {
                RunWithProgress(ProgWindowWrapper.DisplayProgWindow(PrefabDict.ProcessingSelection, true), new[] { sheet });
            }
        }

        public void Apply()
        {
            // Assimilate merges the group's transactions into one undo step; Start then opens a
            // fresh group so edits made after Apply can still be kept by OK or undone by Cancel.
            Tg.Assimilate();
            Tg.Start();
        }

        public void OK() => Tg.Assimilate();

        /// <summary>
        /// Undoes every transaction since the group was last started, that is, since the dialog
        /// opened or since the last Apply.
        /// </summary>
        public void Cancel() => Tg.RollBack();

        internal bool Ignore(ViewSheet sheet, string pos)
        {
            AssemblyInstance assembly = GetAssembly(sheet);
            if (assembly == null)
            {
                return false;
            }

            Guid markGuid = BelvodorParameters["BelvodorMark"];
            // Members match on exact mark text; an element without the mark parameter yields null
            // and never matches a non-null pos.
            List<ElementId> ids = assembly.GetMemberIds().Where(id => Doc.GetElement(id).get_Parameter(markGuid)?.AsString() == pos).ToList();
            using (Transaction tr = new Transaction(Doc, "Ignoring prefab items"))
            {
                tr.Start();
                // An assembly without stored JSON gets a new storage, so the ignore list is still
                // written.
                PrefabJsonStorage storage = PrefabJsonStorage.GetStorage(assembly) ?? new PrefabJsonStorage();
                storage.Ignore(ids);
                // The ignore list and the blanked marks are committed in the same transaction.
                // With no mark, these elements are left out of the part list, whose filter keeps
                // only rows that have a mark.
                BelvodorEStorageManager.StoreObjectInElement(assembly, storage);
                foreach (ElementId id in ids)
                {
                    Doc.GetElement(id).get_Parameter(markGuid).Set(string.Empty);
                }

                tr.Commit();
            }

            // True even when no member carried the mark, so the caller still re-numbers.
            return true;
        }

        /// <summary>
        /// Numbers the prefab's elements again and tags those not tagged yet, keeping the ignored
        /// ones out.
        /// </summary>
        internal void ReTag(ViewSheet sheet)
        {
            AssemblyInstance assembly = GetAssembly(sheet);
            // All members are passed in as the selection, with the assembly as their owner, so
            // Initialize accepts them instead of refusing them as belonging to another assembly.
            SelectionInfo selInfo = new SelectionInfo(assembly.GetMemberIds().ToList(), assembly);
            // Initialize must come first: CreateSchedule reads the kinds it records. Initialize
            // throws when no member is in a prefab category.
            selInfo.Initialize();
            selInfo.CreateSchedule();

            BelvodorPrefab prefab = new BelvodorPrefab(selInfo, assembly);
            prefab.CreateAndEmbedPrefabStorage();
            prefab.ReTagExistingAssemblySheet();
            // Renumbering can change the marks, so the list is refreshed.
            OnPropertyChanged(nameof(Marks));
        }

        private void RunWithProgress(IProgressDialogAbort progress, IEnumerable<ViewSheet> sheets)
        {
            // The dialog stays on the shared context after the run; it is not cleared here.
            Context.Current.IProgDialogA = progress;
            try
            {
                // ToList evaluates TargetSheets once, before any sheet is re-tagged.
                foreach (ViewSheet sheet in sheets.ToList())
                {
                    ReTag(sheet);
                }
            }
            finally
            {
                // The dialog is closed even when re-tagging throws, for example on a refused
                // selection.
                progress.Close();
            }
        }

        private void SetVisibility(bool showPipes, bool showNonPipes)
        {
            using (Transaction tr = new Transaction(Doc, "Prefab view display"))
            {
                tr.Start();
                // One transaction covers every target sheet. A failure on any sheet leaves it
                // uncommitted, so the whole display change is lost.
                foreach (ViewSheet sheet in TargetSheets(AllViews))
                {
                    ICollection<ElementId> members = GetAssembly(sheet).GetMemberIds();
                    // Only MEPCurve members count as pipes. Family instances, including those
                    // SelectionInfo treats as flexible or dummy curves, fall under non-pipes here.
                    List<ElementId> pipes = members.Where(id => Doc.GetElement(id) is MEPCurve).ToList();
                    List<ElementId> nonPipes = members.Except(pipes).ToList();
                    // Each placed view gets both calls, so HidePipes, for example, hides the
                    // curves and also unhides everything else.
                    foreach (View view in sheet.GetAllPlacedViews().Select(Doc.GetElement).OfType<View>())
                    {
                        SetVisibility(view, pipes, showPipes);
                        SetVisibility(view, nonPipes, showNonPipes);
                    }
                }

                tr.Commit();
            }
        }

        private static void SetVisibility(View view, ICollection<ElementId> ids, bool show)
        {
            // An empty group is skipped, so a prefab with no curves makes no call for its pipes.
            if (ids.Count == 0)
            {
                return;
            }

            if (show)
            {
                view.UnhideElements(ids);
            }
            else
            {
                view.HideElements(ids);
            }
        }

        private IEnumerable<ViewSheet> TargetSheets(bool all)
        {
            // For a single sheet, the active view is wrapped as a one-item list. Either way, the
            // ids are narrowed to sheets still linked to an assembly.
            IEnumerable<ElementId> ids = all ? BelvodorPrefabSheets.Rows.Select(r => r.Id) : new[] { ActiveView?.Id };
            return ids.Select(Doc.GetElement).OfType<ViewSheet>().Where(s => GetAssembly(s) != null);
        }

        /// <summary>
        /// A sheet without an associated assembly yields null, as does an id that resolves to
        /// another kind of element.
        /// </summary>
        private AssemblyInstance GetAssembly(ViewSheet sheet) => sheet == null ? null : Doc.GetElement(sheet.AssociatedAssemblyInstanceId) as AssemblyInstance;
    }
}

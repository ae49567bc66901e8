/*
 * Builds a Revit prefab assembly from a user selection and documents it on a sheet with views, a
 * part list and tags. BelvodorPrefab handles the model side. It binds shared project parameters,
 * then creates a new assembly or extends an existing one. If the assembly produced a new type, it
 * asks for a name and preset. It also stores a JSON record of the prefab on the assembly and
 * writes mark, description, diameter and length values into the member elements. The nested
 * PrefabSheet works through the outer instance's templates, views and sheet. It creates or
 * collects the assembly views, places them on a sheet and tags elements. Several steps depend on
 * earlier ones: GetExternalElements loads the templates and CreateAndEmbedPrefabStorage fills
 * NewStorage, and parameter assignment reads both.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using LantaNix.ErrorManagement;
using LantaNix.Prefab.Data;
using LantaNix.Prefab.Translations;
using LantaNix.Template;
using LantaNix.Utilities;
using LantaNix.Utilities.Exceptions;
using LantaNix.Utilities.GUI;
using static LantaNix.Constants;

namespace LantaNix.Prefab
{
    internal class BelvodorPrefab
    {
        /// <summary>
        /// Document, log file, progress dialog and abort flag are read from Context.Current on
        /// every access, so this class always works on whatever command context is active.
        /// </summary>
        private Document Doc => Context.Current.Doc;
        private LogFile LogFile => Context.Current.LogFile;
        /// <summary>
        /// The template wrappers stay null until GetExternalElements runs; PrefabSheet reads them
        /// through the outer instance.
        /// </summary>
        private MultiCategoryTag? MultiCatTagTemplate { get; set; }
        private TitleBlock? TitleBlockTemplate { get; set; }
        private ViewTemplate? ViewTemplate { get; set; }
        private ViewTitle? ViewTitleTemplate { get; set; }
        private PrefabTag? PrefabTag { get; set; }
        /// <summary>
        /// Selection data gathered before this class runs. It supplies the element ids, the
        /// schedule rows used for marking, and any storage already present on an existing prefab.
        /// </summary>
        internal SelectionInfo SManager { get; private set; }
        /// <summary>
        /// Replaced by CreateBelvodorAssembly with the newly created instance, so members called
        /// later work on the new assembly.
        /// </summary>
        internal AssemblyInstance AssemblyInstance { get; set; }
        private IProgressDialogAbort ProgDialog => Context.Current.IProgDialogA;
        /// <summary>
        /// Filled by the nested PrefabSheet through its setters, either with newly created views or
        /// with views collected from an existing sheet; ClosePrefabViews uses it to find open
        /// views.
        /// </summary>
        internal IList<PrefabView>? PrefabViews { get; private set; }
        internal ViewSheet PrefabViewSheet { get; private set; }
        /// <summary>
        /// Set by ExpandExistingAssembly, RenameAssemblyIfNecessary or ReTagExistingAssemblySheet;
        /// FillPrefabName reads it to write the prefab name onto the assembly type.
        /// </summary>
        private ElementId AssemblyTypeId { get; set; }
        /// <summary>
        /// Built by CreateAndEmbedPrefabStorage. AssignPrefabParameterValues uses it to skip
        /// ignored elements, so that method must have run first.
        /// </summary>
        private PrefabJsonStorage NewStorage { get; set; }
        private bool AbortFlag => Context.Current.CommandAbortFlag;
        /// <summary>
        /// Chosen in the name dialog. CreateAssemblyViews writes it back after checking it, so it
        /// is non-null once views have been created.
        /// </summary>
        private Preset? _selectedPreset { get; set; }
        private string _prefabName { get; set; }

        internal BelvodorPrefab(SelectionInfo sman, AssemblyInstance assemblyInstance)
        {
            SManager = sman;
            AssemblyInstance = assemblyInstance;
        }

        /// <summary>
        /// Adds the selection's new elements to an existing assembly. createViews starts true and
        /// is cleared when the failure preprocessor reports the result can merge into an existing
        /// assembly type, or when the resulting type already existed before the change.
        /// </summary>
        internal void ExpandExistingAssembly(out bool createViews)
        {
            createViews = true;
            AssemblyTypeId = Doc.GetElement(SManager.ExistingAssemblyId).GetTypeId();
            // With nothing new to add, the method returns before any transaction or rename, and
            // createViews stays true.
            if (SManager.NewElementsToInclude.Count == 0)
            { return; }
            // Assembly type ids are recorded before the change so RenameAssemblyIfNecessary can
            // tell whether adding members produced a new type.
            var preExistingAssemblyTypes = new FilteredElementCollector(Doc).OfClass(typeof(AssemblyType)).ToElementIds().ToList();
            using (Transaction tr = new Transaction(Doc, "Adding new items to existing assembly"))
            {
                LogFile.AppendLine(tr.GetName());
                tr.Start();
                // The preprocessor is obtained for this transaction so it can inspect failures
                // raised while members are added; its CanMergeWithExistingAssemblyType flag is
                // read after commit.
                var failurePreprocessor = MultiInstancePrefabFailurePreprocessor.GetInstance(tr);
                // Validity is checked against the current members plus the new ones under the
                // assembly's own naming category, before anything changes. An invalid combination
                // throws inside the transaction and skips Commit.
                ICollection<ElementId> union = AssemblyInstance.GetMemberIds().Union(SManager.NewElementsToInclude).ToList();
                if (!AssemblyInstance.AreElementsValidForAssembly(Doc, union, AssemblyInstance.NamingCategoryId))
                {
                    throw new InvalidInputException(PrefabDict.RevitCannotCreateAnAssemblyOutOfTheSpecifiedSelectionPleaseAdjustItAndRetry);
                }
                AssemblyInstance.AddMemberIds(SManager.NewElementsToInclude);

                tr.Commit();

                // if the transaction gets rolled back on success,
                //we will not be able to proceed anyway
                if (tr.GetStatus() == TransactionStatus.RolledBack)
                {
                    throw new ProcessAbortedByUserException();
                }
                // When the extended assembly can merge with an existing type, no new views are
                // wanted.
                if (failurePreprocessor.CanMergeWithExistingAssemblyType)
                {
                    createViews = false;
                }
            }
            // Adding members can leave the instance invalid, so it is checked before its type id
            // is read.
            if (AssemblyInstance == null || !AssemblyInstance.IsValidObject)
            {
                throw new PFCreateAssemblyFailureException();
            }
            RenameAssemblyIfNecessary(preExistingAssemblyTypes, ref createViews);
        }

        /// <summary>
        /// Binds five shared parameters from the external definition file to their categories, then
        /// hands the whole list to ProjectParameterManager. A false result from SetUpParameters
        /// stops the command with an exception.
        /// </summary>
        internal void SetUpProjectParameters()
        {
            LogFile.AppendLine("Defining project parameters");
            string definitionFile = LantaNix.BelvodorApp.ExtDefFilePath;
            Categories cats = Doc.Settings.Categories;
            List<SingleProjectParameterInfo> ppars = new();

            #region BelvodorMark
            CategorySet belvodorMarkCatSet = new();
            belvodorMarkCatSet.Insert(cats.get_Item(BuiltInCategory.OST_PipeAccessory));
            belvodorMarkCatSet.Insert(cats.get_Item(BuiltInCategory.OST_PipeFitting));
            belvodorMarkCatSet.Insert(cats.get_Item(BuiltInCategory.OST_DuctTerminal));
            belvodorMarkCatSet.Insert(cats.get_Item(BuiltInCategory.OST_PlumbingFixtures));
            belvodorMarkCatSet.Insert(cats.get_Item(BuiltInCategory.OST_PipeCurves));
            belvodorMarkCatSet.Insert(cats.get_Item(BuiltInCategory.OST_MechanicalEquipment));
            belvodorMarkCatSet.Insert(cats.get_Item(BuiltInCategory.OST_ElectricalFixtures));
            belvodorMarkCatSet.Insert(cats.get_Item(BuiltInCategory.OST_Conduit));
            belvodorMarkCatSet.Insert(cats.get_Item(BuiltInCategory.OST_ConduitFitting));
            belvodorMarkCatSet.Insert(cats.get_Item(BuiltInCategory.OST_DuctFitting));
            belvodorMarkCatSet.Insert(cats.get_Item(BuiltInCategory.OST_DuctCurves));
            ExternalDefinition belvodorMarkParExtDef = Utils.GetExternalDefinition(Doc.Application, "BelvodorMark", definitionFile);
            // BelvodorMark goes on pipe, duct and conduit runs and fittings, plus accessories,
            // terminals, plumbing and electrical fixtures and mechanical equipment.
            // AssignMarkPerSDR later writes to it on every row element.
            ppars.Add(new SingleProjectParameterInfo(belvodorMarkParExtDef, belvodorMarkCatSet, GroupTypeId.Construction, true));
            #endregion

            #region ItemDescription
            CategorySet itemDescriptionCatSet = new();
            itemDescriptionCatSet.Insert(cats.get_Item(BuiltInCategory.OST_PipeCurves));
            itemDescriptionCatSet.Insert(cats.get_Item(BuiltInCategory.OST_PipeFitting));
            itemDescriptionCatSet.Insert(cats.get_Item(BuiltInCategory.OST_ConduitFitting));
            itemDescriptionCatSet.Insert(cats.get_Item(BuiltInCategory.OST_Conduit));
            itemDescriptionCatSet.Insert(cats.get_Item(BuiltInCategory.OST_ConduitFitting));
            itemDescriptionCatSet.Insert(cats.get_Item(BuiltInCategory.OST_DuctCurves));
            itemDescriptionCatSet.Insert(cats.get_Item(BuiltInCategory.OST_DuctFitting));

            // The description parameter's name depends on the group location setting.
            // AssignItemDescriptionPerSDR makes the same choice, so the two must stay in step.
            ExternalDefinition itemDescParExtDef = Utils.GetExternalDefinition(Doc.Application, "item_description", definitionFile);
            if (LantaNix.App.AppSettings.BelvodorGroupLocation == LantaNix.App.BelvodorGroupLocation.Latam)
            {
                itemDescParExtDef = Utils.GetExternalDefinition(Doc.Application, "Product Description", definitionFile);
            }
            ppars.Add(new SingleProjectParameterInfo(itemDescParExtDef, itemDescriptionCatSet, GroupTypeId.IdentityData, true));
            #endregion

            #region BelvodorDiameter
            ExternalDefinition belvodorDiameterParExtDef = Utils.GetExternalDefinition(Doc.Application, "BelvodorDiameter", definitionFile);
            // Diameter and length reuse the description category set, so they are bound only to
            // pipes, conduits, ducts and their fittings.
            ppars.Add(new SingleProjectParameterInfo(belvodorDiameterParExtDef, itemDescriptionCatSet, GroupTypeId.Construction, true));
            #endregion

            #region BelvodorLength
            ExternalDefinition belvodorLengthParExtDef = Utils.GetExternalDefinition(Doc.Application, "BelvodorLength", definitionFile);
            ppars.Add(new SingleProjectParameterInfo(belvodorLengthParExtDef, itemDescriptionCatSet, GroupTypeId.Construction, true));
            #endregion

            #region BelvodorPrefabName
            CategorySet defaultCatSet = new();
            // The prefab name parameter is bound to the Assemblies category only; FillPrefabName
            // writes it on the assembly type.
            defaultCatSet.Insert(cats.get_Item(BuiltInCategory.OST_Assemblies));
            ExternalDefinition belvodorPrefabNameParExtDef = Utils.GetExternalDefinition(Doc.Application, "BelvodorPrefabName", definitionFile);
            // Unlike the other four entries, this one passes false as the final constructor
            // argument.
            ppars.Add(new SingleProjectParameterInfo(belvodorPrefabNameParExtDef, defaultCatSet, GroupTypeId.IdentityData, false));
            #endregion

            ProgDialog.UpdateProgressInfo(PrefabDict.SettingUpProjectParameters);
            var projectParameterManager = new ProjectParameterManager(Doc, ppars, LogFile.AppendLine);
            var success = projectParameterManager.SetUpParameters(ppars, out int coutParamBinding);
            if (!success)
            {
                throw new ProjectParametersSetFailureException();

            }

        }

        /// <summary>
        /// Creates a new assembly from every selected element, using the first element's category
        /// as the naming category. It then runs the same type-based rename check as
        /// ExpandExistingAssembly.
        /// </summary>
        internal void CreateBelvodorAssembly(out bool createViews)
        {
            LogFile.AppendLine("Creating assembly begin");
            // Existing assembly type ids are captured before creation, so a type created by this
            // call can be recognized afterwards.
            var preExistingAssemblyTypes = new FilteredElementCollector(Doc).OfClass(typeof(AssemblyType)).ToElementIds().ToList();
            var assemblyIds = SManager.AllElements;
            var firstElement = Doc.GetElement(assemblyIds.FirstOrDefault());
            ElementId assemblyElementCategoryId = firstElement.Category.Id;
            createViews = true;
            LogFile.AppendLine($"Category is: {(BuiltInCategory)assemblyElementCategoryId.Value}");
            // Revit is asked to validate the selection before a transaction is opened, so an
            // invalid selection throws without touching the model.
            if (!AssemblyInstance.AreElementsValidForAssembly(Doc, assemblyIds, assemblyElementCategoryId))
            {
                throw new InvalidInputException(PrefabDict.RevitCannotCreateAnAssemblyOutOfTheSpecifiedSelectionPleaseAdjustItAndRetry);
            }

            using (Transaction tr = new Transaction(Doc, "creating assembly"))
            {
                tr.Start();

                ProgDialog.UpdateProgressInfo(PrefabDict.CreatingAssembly);
                AssemblyInstance = AssemblyInstance.Create(Doc, assemblyIds, assemblyElementCategoryId);

                tr.Commit();
            }

            if (AssemblyInstance == null)
            {
                throw new PFCreateAssemblyFailureException();
            }
            RenameAssemblyIfNecessary(preExistingAssemblyTypes, ref createViews);
        }

        /// <summary>
        /// If the assembly's type id was not in the captured list, Revit created a new type. The
        /// user is asked for a name and preset, the type is renamed, and a creator flag is stored
        /// on the instance. Otherwise the assembly is just another instance of an existing type:
        /// the user is told so and createViews is cleared.
        /// </summary>
        private void RenameAssemblyIfNecessary(List<ElementId> preExistingAssemblyTypes, ref bool createViews)
        {
            AssemblyTypeId = AssemblyInstance.GetTypeId();

            if (!preExistingAssemblyTypes.Contains(AssemblyTypeId))
            {
                AskUserForPrefabNameAndPreset(AssemblyInstance);

                using (Transaction tr = new Transaction(Doc, "Renaming assembly"))
                {
                    LogFile.AppendLine("Renaming assembly, name provided: " + _prefabName);
                    tr.Start();
                    AssemblyInstance.AssemblyTypeName = _prefabName;
                    BelvodorEStorageManager.StoreBoolInElement(AssemblyInstance, SchemaBoolFields.CreatorScript, true);
                    tr.Commit();
                }
            }
            else
            {
                TaskDialog.Show(PrefabDict.AssemblyCreated, PrefabDict.CreatedNewInstanceOfAssembly + AssemblyInstance.AssemblyTypeName);
                createViews = false;
            }
        }

        /// <summary>
        /// Offers the name dialog with every existing assembly type name in upper case as a list of
        /// names already taken. The instance's own current name is removed from that list, so its
        /// temporary name is not reported as a clash.
        /// </summary>
        private void AskUserForPrefabNameAndPreset(AssemblyInstance assyInstance)
        {

            var allAssemblyTypesNames = new FilteredElementCollector(Doc).OfClass(typeof(AssemblyType)).Select(x => x.Name.ToUpper()).ToList();
            allAssemblyTypesNames.Remove(assyInstance.Name.ToUpper());
            // The progress dialog is hidden while the modal name dialog is open, and shown again
            // only after OK.
            ProgDialog.Hide();
            var dialog = NameDialog.GetNameDialog(allAssemblyTypesNames);
            // Name and preset are saved before the OK check; on cancel the command is aborted by
            // exception.
            _prefabName = dialog.GivenName;
            _selectedPreset = dialog.SelectedPreset;
            if (!dialog.IsOkClicked)
            {
                throw new ProcessAbortedByUserException();
            }
            ProgDialog.UnHide();

        }

        /// <summary>
        /// Each template wrapper loads its element into the document only when needed. This must
        /// run before any PrefabSheet work, because that class reads the template ids through the
        /// outer instance.
        /// </summary>
        internal void GetExternalElements()
        {
            LogFile.AppendLine("Checking if external elements needs to be loaded");
            ProgDialog.UpdateProgressInfo(PrefabDict.SettingUpTemplate);
            ViewTitleTemplate = new ViewTitle(Doc);
            ViewTitleTemplate.LoadElementIfNeccessary();

            MultiCatTagTemplate = new MultiCategoryTag(Doc);
            MultiCatTagTemplate.LoadElementIfNeccessary();

            TitleBlockTemplate = new TitleBlock(Doc);
            TitleBlockTemplate.LoadElementIfNeccessary();

            ViewTemplate = new ViewTemplate(Doc);
            ViewTemplate.LoadElementIfNeccessary();

            PrefabTag = new PrefabTag(Doc);
            PrefabTag.LoadElementIfNeccessary();
        }

        /// <summary>
        /// Used for new prefabs: loads templates, creates views, sheet and part list, then tags the
        /// schedule's elements. The preset is read after CreateAssemblyViews because that call
        /// fills _selectedPreset when it was null.
        /// </summary>
        internal void CrateAndTagAssemblySheet()
        {
            GetExternalElements();
            PrefabSheet sheetRegenarator = new(this);
            LogFile.AppendLine("Creating views and sheet");
            sheetRegenarator.CreateAssemblyViews(AssemblyInstance, _selectedPreset);
            LogFile.AppendLine("Tagging elements");
            // The elements to tag are the element ids of every schedule row. The preset's two
            // flags decide whether family instances and curve elements are tagged.
            sheetRegenarator.TagElementsOnViews(SManager.Schedule.AllDataRows.Values.SelectMany(v => v.ElementIds), _selectedPreset.IsFittingsTag, _selectedPreset.IsPipesTag);
        }

        /// <summary>
        /// Used for existing prefabs: collects the views already on the assembly's sheet, rewrites
        /// parameter values, then re-tags only elements processed for the first time.
        /// </summary>
        internal void ReTagExistingAssemblySheet()
        {
            // AssemblyTypeId is refreshed here because FillPrefabName, called through
            // AssignPrefabParameterValues, reads it.
            AssemblyTypeId = AssemblyInstance.GetTypeId();
            GetExternalElements();
            PrefabSheet sheetRegenarator = new(this);
            LogFile.AppendLine("Collecting prefab's views and sheet");
            sheetRegenarator.GetAssemblyViews(AssemblyInstance);
            using (Transaction tr = new Transaction(Doc, "Assigning prefab param values"))
            {
                tr.Start();
                AssignPrefabParameterValues();
                tr.Commit();
            }
            LogFile.AppendLine("Tagging elements");
            sheetRegenarator.ReTagElementsOnViews();
        }

        internal void CreateAndEmbedPrefabStorage()
        {
            // A new storage object is built from the selection and assembly. When the prefab
            // already had storage, its ignored elements are carried over, so elements ignored
            // before stay excluded from marking.
            NewStorage = PrefabJsonStorage.CreateStorage(SManager, AssemblyInstance); if (SManager.ExistingStorage != null)
            { NewStorage.AdjustIgnoredElements(SManager.ExistingStorage); }

            using (Transaction tr = new Transaction(Doc, "store prefab info"))
            {
                tr.Start();
                BelvodorEStorageManager.StoreObjectInElement(AssemblyInstance, NewStorage);
                tr.Commit();
            }
        }

        /// <summary>
        /// Closes any open UI view whose id belongs to the prefab. The views are activated during
        /// tagging, so they are open at this point; with no prefab views nothing is done.
        /// </summary>
        internal void ClosePrefabViews()
        {
            LogFile.AppendLine("Closing prefab views");
            if (PrefabViews == null)
            { return; }

            foreach (var view in Context.Current.UIDoc.GetOpenUIViews())
            {
                if (PrefabViews.Select(x => x.ViewId).Contains(view.ViewId))
                {
                    view.Close();
                }
            }
        }

        /// <summary>
        /// Numbers schedule rows with a running mark and writes the values into each row's
        /// elements. Fittings are numbered first; pipes, conduits and ducts continue the same
        /// counter. For example, with three fitting rows where the second holds an ignored element,
        /// the fittings get 1 and 2 and the first pipe row gets 3. Must run inside an open
        /// transaction and after NewStorage exists.
        /// </summary>
        private void AssignPrefabParameterValues()
        {
            int markInd = 1;
            LogFile.AppendLine("Filling prefab name to BelvodorPrefabName");
            FillPrefabName();

            LogFile.AppendLine("Assigning parameter values to fittings & others");
            foreach (SingleDataRow sdr in SManager.Schedule.FittingDataRows.Values)
            {
                // The fitting loop only breaks on abort. The next loop still starts, but the flag
                // is still set, so it returns before writing anything.
                if (AbortFlag)
                { break; }

                // A row is skipped, and uses no number, if any one of its elements is ignored in
                // the storage.
                if (sdr.ElementIds.Any(id => NewStorage.IsIgnored(id)))
                { continue; }

                sdr.BelvodorMarkVal = markInd.ToString();
                AssignMarkPerSDR(sdr);
                markInd++;
            }

            LogFile.AppendLine("Assigning parameter values to pipes, conduits & ducts");
            // Union merges the three row sets and drops duplicate rows before numbering. Only
            // these rows also get description, diameter and length.
            foreach (SingleDataRow sdr in SManager.Schedule.PipeDataRows.Values
                .Union(SManager.Schedule.ConduitDataRows.Values)
                .Union(SManager.Schedule.DuctDataRows.Values))
            {
                if (AbortFlag)
                { return; }

                if (sdr.ElementIds.Any(id => NewStorage.IsIgnored(id)))
                { continue; }

                sdr.BelvodorMarkVal = markInd.ToString();
                AssignMarkPerSDR(sdr);
                AssignItemDescriptionPerSDR(sdr);
                AssignBelvodorDiameterPerSDR(sdr);
                AssignBelvodorLengthPerSDR(sdr);
                markInd++;
            }
        }

        /// <summary>
        /// Copies the assembly type's own name into its BelvodorPrefabName parameter.
        /// AssemblyTypeId must already be set.
        /// </summary>
        private void FillPrefabName()
        {
            var assemblyType = Doc.GetElement(AssemblyTypeId);
            assemblyType.get_Parameter(BelvodorParameters["BelvodorPrefabName"]).Set(assemblyType.Name);
        }

        private void AssignMarkPerSDR(SingleDataRow sdr)
        {
            foreach (var element in sdr.Elements)
            {
                if (AbortFlag)
                { return; }

                // The row's mark string is written to each element of the row, so all elements in
                // one row share a mark.
                element.get_Parameter(BelvodorParameters["BelvodorMark"]).Set(sdr.BelvodorMarkVal);
            }
        }

        private void AssignItemDescriptionPerSDR(SingleDataRow sdr)
        {
            foreach (var element in sdr.Elements)
            {
                if (AbortFlag)
                { return; }

                // Both lookups go through the BelvodorParameters map from Constants, keyed by the
                // same names used when binding in SetUpProjectParameters.
                var itemDesc = element.get_Parameter(BelvodorParameters["item_description"]);
                if (LantaNix.App.AppSettings.BelvodorGroupLocation == LantaNix.App.BelvodorGroupLocation.Latam)
                {
                    itemDesc = element.get_Parameter(BelvodorParameters["Product Description"]);
                }

                // Read-only description parameters are left unchanged instead of being written.
                if (!itemDesc.IsReadOnly)
                {
                    itemDesc.Set(sdr.ItemDescriptionVal);
                }

            }
        }
        private void AssignBelvodorDiameterPerSDR(SingleDataRow sdr)
        {
            foreach (var element in sdr.Elements)
            {
                if (AbortFlag)
                { return; }

                element.get_Parameter(BelvodorParameters["BelvodorDiameter"]).Set(sdr.PipeSize);
            }
        }

        private void AssignBelvodorLengthPerSDR(SingleDataRow sdr)
        {
            foreach (var element in sdr.Elements)
            {
                if (AbortFlag)
                { return; }

                element.get_Parameter(BelvodorParameters["BelvodorLength"]).Set(sdr.PipeLength);
            }
        }

        /// <summary>
        /// Works on the outer prefab's state: its template properties, PrefabViews and
        /// PrefabViewSheet are read and written through pass-through properties. Views and sheets
        /// created here are therefore visible to BelvodorPrefab afterwards.
        /// </summary>
        private class PrefabSheet
        {
            BelvodorPrefab Prefab { get; set; }
            private bool AbortFlag => CurrentContext.CommandAbortFlag;
            private Document Doc => CurrentContext.Doc;
            private LogFile LogFile => CurrentContext.LogFile;
            private Context CurrentContext => Context.Current;
            private SelectionInfo SManager => Prefab.SManager;

            private MultiCategoryTag MultiCatTagTemplate => Prefab.MultiCatTagTemplate;
            private TitleBlock TitleBlockTemplate => Prefab.TitleBlockTemplate;
            private ViewTemplate ViewTemplate => Prefab.ViewTemplate;
            private ViewTitle ViewTitleTemplate => Prefab.ViewTitleTemplate;
            private ViewSheet PrefabViewSheet { get => Prefab.PrefabViewSheet; set => Prefab.PrefabViewSheet = value; }
            private IList<PrefabView> PrefabViews { get => Prefab.PrefabViews; set => Prefab.PrefabViews = value; }
            private IProgressDialogAbort ProgDialog => CurrentContext.IProgDialogA;
            public PrefabSheet(BelvodorPrefab prefab)
            {
                Prefab = prefab;
            }

            /// <summary>
            /// Finds the first sheet linked to the assembly instance and adds each view placed on
            /// it, other than sheets, to PrefabViews. Views added this way carry no preset. The
            /// list is created when null; otherwise the views are appended.
            /// </summary>
            public void GetAssemblyViews(AssemblyInstance assyInstance)
            {
                PrefabViewSheet = new FilteredElementCollector(Doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>()
                   .Where(x => x.AssociatedAssemblyInstanceId == assyInstance.Id).FirstOrDefault();

                IEnumerable<ElementId> viewids = PrefabViewSheet.GetAllPlacedViews().Where(x => Doc.GetElement(x).GetType() != typeof(ViewSheet));


                if (PrefabViews == null)
                { PrefabViews = new List<PrefabView>(); }
                foreach (var viewid in viewids)
                {

                    PrefabView v = new PrefabView();
                    v.ViewId = viewid;
                    PrefabViews.Add(v);
                }
            }

            /// <summary>
            /// First activates every prefab view in the UI, then tags elements on each view in its
            /// own transaction. A view whose tagging finishes is committed even if a later one is
            /// aborted.
            /// </summary>
            public void TagElementsOnViews(IEnumerable<ElementId> elements, bool isFittingsTag, bool isPipesTag)
            {
                foreach (var view in PrefabViews.Select(x => Doc.GetElement(x.ViewId) as View))
                {
                    if (AbortFlag)
                    { break; }
                    CurrentContext.UIDoc.ActiveView = view;
                }

                foreach (var view in PrefabViews.Select(x => Doc.GetElement(x.ViewId) as View))
                {
                    using (Transaction tr = new Transaction(Doc, "tagging"))
                    {
                        ProgDialog.UpdateProgressInfo(PrefabDict.TaggingOnView + view.Name);
                        tr.Start();

                        foreach (var id in elements)
                        {
                            if (AbortFlag)
                            { break; }

                            // Family instances count as fittings and MEP curves as pipes, so each
                            // preset flag turns off tagging for one of these groups.
                            if (!isFittingsTag && Doc.GetElement(id) is FamilyInstance)
                            {
                                continue;
                            }

                            if (!isPipesTag && Doc.GetElement(id) is MEPCurve)
                            {
                                continue;
                            }

                            TagElementOnView(view, Doc.GetElement(id));
                        }

                        tr.Commit();
                    }
                }
            }

            /// <summary>
            /// For each view, one transaction removes tags of elements that lost their mark and
            /// locks 3D views. It then tags new elements not already tagged there and moves every
            /// tag so its leader end sits on the element's tag point.
            /// </summary>
            public void ReTagElementsOnViews()
            {
                foreach (var view in PrefabViews.Select(x => Doc.GetElement(x.ViewId) as View))
                {
                    if (AbortFlag)
                    { break; }

                    CurrentContext.UIDoc.ActiveView = view;
                }

                foreach (var view in PrefabViews.Select(x => Doc.GetElement(x.ViewId) as View))
                {
                    using (Transaction tr = new Transaction(Doc, "tagging"))
                    {
                        ProgDialog.UpdateProgressInfo(PrefabDict.ReTaggingOnView + view.Name);
                        tr.Start();

                        RemoveObsoleteTags(view);
                        AssureViewIsLocked(view);

                        // Only elements processed for the first time are considered; elements
                        // already tagged in this view are skipped, so running this twice adds no
                        // duplicate tags.
                        foreach (var id in SManager.ElementsProcessedForTheFirstTime)
                        {
                            if (AbortFlag)
                            { break; }

                            Element el = Doc.GetElement(id);

                            if (IsElementTaggedOnView(view, el))
                            {
                                continue;
                            }

                            TagElementOnView(view, el);
                        }

                        AdjustTagsPlacemtn(view);

                        tr.Commit();
                    }
                }
            }

            /// <summary>
            /// An element is tagged on a view when any IndependentTag depending on it is owned by
            /// that view.
            /// </summary>
            private bool IsElementTaggedOnView(View view, Element el)
            {
                return el.GetDependentElements(new ElementClassFilter(typeof(IndependentTag))).Select(id => Doc.GetElement(id))
                    .Any(tg => tg.OwnerViewId == view.Id);
            }

            private void RemoveObsoleteTags(View view)
            {
                // Only multi-category tags that are not orphaned are checked, so tags of other
                // kinds stay.
                var tags = new FilteredElementCollector(Doc, view.Id).OfClass(typeof(IndependentTag))
                    .Cast<IndependentTag>().Where(tg => !tg.IsOrphaned && tg.IsMulticategoryTag).ToList();

                foreach (var tg in tags)
                {
                    // Multi-category tags whose first tagged element has no BelvodorMark are
                    // deleted, so elements that lost their mark lose their tag when re-tagging.
                    Parameter par = tg.GetTaggedLocalElements().First().get_Parameter(BelvodorParameters["BelvodorMark"]);
                    if (par is null || !par.HasValue || String.IsNullOrEmpty(par.AsString()))
                    {
                        Doc.Delete(tg.Id);
                    }
                }
            }

            /// <summary>
            /// Moves each tag by the difference between its element's tag point and its current
            /// leader end. For example, a leader end at (2,1,0) and a tag point at (2.5,1,0) move
            /// the whole tag 0.5 along X. Tags already within tolerance are left where they are.
            /// </summary>
            private void AdjustTagsPlacemtn(View view)
            {
                var tags = new FilteredElementCollector(Doc, view.Id).OfClass(typeof(IndependentTag)).Cast<IndependentTag>();
                foreach (var tg in tags)
                {
                    var el = tg.GetTaggedLocalElements().FirstOrDefault();
                    if (el is not null)
                    {
                        var leaderEndPoint = tg.GetLeaderEnd(new Reference(el));
                        var elMidPoint = GetTagPoint(el);
                        if (!elMidPoint.IsAlmostEqualTo(leaderEndPoint))
                        {
                            var XYZTransform = elMidPoint - leaderEndPoint;
                            ElementTransformUtils.MoveElement(Doc, tg.Id, XYZTransform);
                        }
                    }
                }
            }

            /// <summary>
            /// Unlocked 3D views are saved and locked. Tags are then added to a locked view, which
            /// Revit requires for tagging in 3D. The document is regenerated whatever kind of view
            /// this is.
            /// </summary>
            private void AssureViewIsLocked(View view)
            {
                if (view is View3D view3D)
                {
                    if (!view3D.IsLocked)
                    {
                        view3D.SaveOrientationAndLock();
                    }
                }

                Doc.Regenerate();
            }

            /// <summary>
            /// Pipes and conduits get the pipe tag type and every other element the standard type.
            /// The tag head and elbow are placed at fixed offsets along the view's right and up
            /// directions, in Revit's internal feet. Head: 0.9 right and 1.212 up from the tag
            /// point. Elbow: 0.3 right and 1.0012 up. The leader end stays free on the tag point.
            /// </summary>
            private void TagElementOnView(View view, Element el)
            {
                XYZ tagPoint = GetTagPoint(el);

                ElementId usedTagId;
                if (SManager.Pipes.Contains(el.Id) || SManager.Conduits.Contains(el.Id))
                {
                    usedTagId = MultiCatTagTemplate.PipeTagId;
                }
                else
                {
                    usedTagId = MultiCatTagTemplate.StandardTagId;
                }

                XYZ tagHeadOffset = view.RightDirection * 0.9 + view.UpDirection * 1.212;
                XYZ tagLeadOffset = view.RightDirection * 0.3 + view.UpDirection * 1.0012;

                IndependentTag tag = IndependentTag.Create(Doc, view.Id, new Reference(el),
                    true, TagMode.TM_ADDBY_MULTICATEGORY, TagOrientation.Horizontal, tagPoint);

                tag.LeaderEndCondition = LeaderEndCondition.Free;
                tag.TagHeadPosition = tagPoint + tagHeadOffset;
                tag.SetLeaderEnd(new Reference(el), tagPoint);
                tag.SetLeaderElbow(new Reference(el), tagPoint + tagLeadOffset);

                // set belvodor tag
                if (tag.GetTypeId() != usedTagId)
                {
                    tag.ChangeTypeId(usedTagId);
                }
            }

            /// <summary>
            /// Curves inside families use the tag point stored for them in the selection; any other
            /// element uses the midpoint computed by Utils.GetMidPoint.
            /// </summary>
            private XYZ GetTagPoint(Element el)
            {
                XYZ tagPoint = null;

                PipeInFamilyInstance pfam = SManager.CurvesInFamilies.FirstOrDefault(p => p.Id == el.Id);
                if (pfam != null)
                {
                    tagPoint = pfam.TagPoint;
                }
                else
                {
                    tagPoint = Utils.GetMidPoint(el);
                }

                return tagPoint;
            }

            /// <summary>
            /// Runs in two transactions. The first settles the preset, creates the sheet with a
            /// title block, and creates the views and part list. The second regenerates, fixes view
            /// templates and scale, places and stacks the viewports, and writes parameter values.
            /// PrefabViewSheet is set only after the second commit.
            /// </summary>
            public void CreateAssemblyViews(AssemblyInstance assyInstance, Preset selectedPreset)
            {

                var assyId = assyInstance.Id;
                ViewSheet viewSheet = null;
                PrefabViews = new List<PrefabView>();
                LogFile.AppendLine("Creating views and sheet");
                using (Transaction tr = new Transaction(Doc, "creating views"))
                {
                    tr.Start();
                    // The checked preset is written back to the outer instance so
                    // CrateAndTagAssemblySheet reads the same preset for its tag flags.
                    selectedPreset = Prefab._selectedPreset = VeryfiSelectedPreset(selectedPreset);
                    Element titleBlockInstance = Doc.GetElement(new ElementId(selectedPreset.SelectedSheetSize.IdLong));

                    // When the preset's sheet size id does not resolve to a title block, the first
                    // title block found in the document is used and the user is warned.
                    if (titleBlockInstance is null || titleBlockInstance.Category.Id.Value != (int)BuiltInCategory.OST_TitleBlocks)
                    {
                        List<LantaNix.Prefab.Data.ElementInfo> titleBlocks = (new PresetSettingsUtils()).GetTitleBlocks(Doc);
                        viewSheet = AssemblyViewUtils.CreateSheet(Doc, assyId, new ElementId(titleBlocks[0].IdLong));
                        TaskDialog.Show(PrefabDict.Warning, PrefabDict.DefaultSheetSizeUsedModifyPrefabConfigurationSettingsIfRequired);
                    }
                    else
                    {
                        viewSheet = AssemblyViewUtils.CreateSheet(Doc, assyId, titleBlockInstance.Id);
                    }

                    // Creator marks are stored on the sheet as a version number and a flag.
                    BelvodorEStorageManager.StoreIntInElement(viewSheet, SchemaIntFields.CreatorScriptVersionNumber, 3);
                    BelvodorEStorageManager.StoreBoolInElement(viewSheet, SchemaBoolFields.CreatorScript, true);


                    CreatePrefabViews(selectedPreset, assyId);

                    PrefabPartList partList = new(assyId, SManager);
                    partList.PrepareAndPlacePartList(viewSheet.Id);

                    tr.Commit();
                }

                LogFile.AppendLine("Unlocking views");
                // workaround for weird API glitch that creates lock on assembly views
                using (Transaction tr = new Transaction(Doc, "unlocking views"))
                {
                    tr.Start();
                    Doc.Regenerate();
                    UnblockViewProperties();
                    SetScalePrefabViews(selectedPreset.SelectedScale);


                    // The first created view is placed at a fixed sheet point. If placement fails,
                    // the view's discipline parameter is changed and placement is tried once more.
                    var vp = Viewport.Create(Doc, viewSheet.Id, PrefabViews[0].ViewId, new XYZ(1.4, 0.35, 0));
                    if (vp is null)
                    {
                        (Doc.GetElement(PrefabViews[0].ViewId) as View).get_Parameter(BuiltInParameter.VIEW_DISCIPLINE).Set(1);
                        Viewport.CanAddViewToSheet(Doc, viewSheet.Id, PrefabViews[0].ViewId);
                        vp = Viewport.Create(Doc, viewSheet.Id, PrefabViews[0].ViewId, new XYZ(1.4, 0.35, 0));
                    }

                    SetViewPortTitle(vp);
                    // The remaining views are stacked above the first one, each top-aligned on the
                    // previous viewport with a 0.078 gap.
                    AddViewToSheetAndTopAllign(viewSheet, vp, PrefabViews.Count - 1, 0.078);

                    LogFile.AppendLine("Filling BelvodorMark values for elements");
                    // Parameter values are written in this same transaction, so they commit
                    // together with the placed views.
                    Prefab.AssignPrefabParameterValues();

                    tr.Commit();
                    PrefabViewSheet = viewSheet;
                }
            }

            /// <summary>
            /// A null preset opens the settings window modally, then takes the preset at the
            /// window's selected index, whatever the user left selected.
            /// </summary>
            private Preset VeryfiSelectedPreset(Preset selectedPreset)
            {
                if (selectedPreset is null)
                {
                    PresetSettingsUtils presetUtils = new();

                    presetUtils.InitializePresetOptions(Doc);

                    PrefabSettingsWindow settsWindow = new PrefabSettingsWindow(presetUtils);
                    settsWindow.ShowDialog();
                    selectedPreset = presetUtils.PrefabPresets.SourcePresets[presetUtils.PrefabPresets.SelectedIndex];
                }
                return selectedPreset;
            }

            /// <summary>
            /// The scale text is split on ':' and its last part parsed. "1:50" and "50" both set
            /// scale 50; text that does not parse leaves the scale unchanged.
            /// </summary>
            private void SetScalePrefabViews(string selectedScale)
            {
                foreach (var prefv in PrefabViews)
                {
                    if (int.TryParse(selectedScale.Split(':').Last(), out int scale))
                    {
                        (Doc.GetElement(prefv.ViewId) as View).Scale = scale;
                    }
                }
            }

            /// <summary>
            /// Only preset views marked selected are created, in preset order. That order sets
            /// PrefabViews order and so sheet placement, with the first one placed at the base.
            /// </summary>
            private void CreatePrefabViews(Preset selectedPreset, ElementId assyId)
            {
                foreach (var item in selectedPreset.PresetViews.Where(x => x.IsSelected))
                {
                    if (item.BelvodorPrefabViewOrientation == BelvodorPrefabViewOrientation.ThreeD)
                    {
                        var view3d = Create3dViewFromPreset(assyId, item);
                        // Each new 3D view is locked right away so it can be tagged later.
                        view3d.SaveOrientationAndLock();
                        AddPrefabViewFromPreset(item, view3d.Id);
                    }
                    else
                    {
                        var view2d = CreateDetailSectionFromPreset(assyId, item);
                        AddPrefabViewFromPreset(item, view2d.Id);
                    }
                }
            }

            private ViewSection CreateDetailSectionFromPreset(ElementId assyId, PrefabViewPreset prefabViewPreset)
            {
                ViewSection view2d;

                // The preset orientation is cast straight to Revit's assembly detail orientation,
                // so the two enums' values must match.
                AssemblyDetailViewOrientation orientation = (AssemblyDetailViewOrientation)prefabViewPreset.BelvodorPrefabViewOrientation;

                // A template id equal to the invalid id value means no template was chosen in the
                // preset; the loaded ViewTemplate element is used instead, not assigned.
                if (prefabViewPreset.SelectedViewTemplate.ElementIdInt == ElementId.InvalidElementId.Value)
                {
                    view2d = AssemblyViewUtils.CreateDetailSection(Doc, assyId, orientation, ViewTemplate.TemplateElementId, false);
                }
                else
                {
                    ElementId templateId = new ElementId(prefabViewPreset.SelectedViewTemplate.ElementIdInt);
                    view2d = AssemblyViewUtils.CreateDetailSection(Doc, assyId, orientation, templateId, prefabViewPreset.IsAssigned);
                    view2d.ViewTemplateId = templateId;
                }

                return view2d;
            }

            private View3D Create3dViewFromPreset(ElementId assyId, PrefabViewPreset prefabViewPreset)
            {
                View3D view3d;

                if (prefabViewPreset.SelectedViewTemplate.ElementIdInt == ElementId.InvalidElementId.Value)
                {
                    view3d = AssemblyViewUtils.Create3DOrthographic(Doc, assyId, ViewTemplate.TemplateElementId, false);
                }
                else
                {
                    ElementId templateId = new ElementId(prefabViewPreset.SelectedViewTemplate.ElementIdInt);
                    view3d = AssemblyViewUtils.Create3DOrthographic(Doc, assyId, templateId, prefabViewPreset.IsAssigned);
                    view3d.ViewTemplateId = templateId;
                }



                return view3d;
            }

            private void AddPrefabViewFromPreset(PrefabViewPreset prefabViewPreset, ElementId viewId)
            {
                PrefabView v_secFront = new PrefabView();
                v_secFront.ViewId = viewId;
                v_secFront.PrefabViewPreset = prefabViewPreset;
                PrefabViews.Add(v_secFront);
            }

            /// <summary>
            /// Writes the loaded view title element into the label parameter of the viewport's
            /// type, which changes every viewport that uses that type. A read-only parameter is
            /// left as is.
            /// </summary>
            private void SetViewPortTitle(Viewport vp)
            {
                var p = Doc.GetElement(vp.GetTypeId()).get_Parameter(BuiltInParameter.VIEWPORT_ATTR_LABEL_TAG);
                if (!p.IsReadOnly)
                {
                    p.Set(ViewTitleTemplate.TemplateElementId);
                }
            }

            /// <summary>
            /// Each view is given its preset's template id. For presets not marked assigned, the
            /// template is cleared right after, so no template is bound to the view. Needs views
            /// that carry a preset, as CreatePrefabViews produces. The result is always true.
            /// </summary>
            private bool UnblockViewProperties()
            {
                foreach (var pView in PrefabViews)
                {
                    View view = Doc.GetElement(pView.ViewId) as View;

                    if (pView.PrefabViewPreset.IsAssigned)
                    {
                        view.ViewTemplateId = new ElementId(pView.PrefabViewPreset.SelectedViewTemplate.ElementIdInt);
                    }
                    else
                    {
                        view.ViewTemplateId = new ElementId(pView.PrefabViewPreset.SelectedViewTemplate.ElementIdInt);
                        view.ViewTemplateId = ElementId.InvalidElementId;
                    }
                }

                return true;
            }

            /// <summary>
            /// Recursive: on each call, the next view in PrefabViews is placed so that its box's
            /// lower-left corner sits on the previous viewport's upper-left corner, raised by
            /// offsetRatio. deltaC keeps the offset between the viewport's center and its minimum
            /// corner, so the center is shifted by the same amount. For example, a previous box
            /// from (1,0.2) to (1.8,0.5) with a 0.078 ratio puts the new box's minimum at
            /// (1,0.578). A failed placement stops the chain.
            /// </summary>
            private void AddViewToSheetAndTopAllign(ViewSheet viewSheet, Viewport vp1, int iterations, double offsetRatio)
            {

                if (iterations == 0) { return; }
                // Starting with iterations equal to Count-1, i runs 1, 2, ... up to the last view;
                // view 0 is the one already placed.
                var i = PrefabViews.Count - iterations;
                var vp2 = Viewport.Create(Doc, viewSheet.Id, PrefabViews[i].ViewId, new XYZ(0, 5, 0));
                if (vp2 is null) { return; }

                SetViewPortTitle(vp2);

                var ovp1 = vp1.GetBoxOutline();
                var ovp2 = vp2.GetBoxOutline();
                var vpDefaultCenter = vp2.GetBoxCenter();

                var vpNewMinPoint = new XYZ(ovp1.MinimumPoint.X, ovp1.MaximumPoint.Y, ovp1.MinimumPoint.Z);

                var deltaC = vpDefaultCenter - ovp2.MinimumPoint;
                var vpNewCenter = vpNewMinPoint + deltaC + new XYZ(0, offsetRatio, 0); //0.078

                vp2.SetBoxCenter(vpNewCenter);

                iterations -= 1;
                AddViewToSheetAndTopAllign(viewSheet, vp2, iterations, offsetRatio);
            }
        }
    }
}

/*
 * Detects which product series in the active Revit project can be switched between
 * manufacturer-specific and neutral data, then opens the switching window or reports why it
 * cannot. RealExecute fills CompatibleSystems and IncompatibleSystems from the replacement table,
 * drops any series found in both, and derives the window's initial state from what is already
 * hidden. SwitchLOD then runs one transaction that either hides manufacturer data through
 * BrandCollector or restores it through LodSwitcherOFF, lists rename conflicts, and finally lists
 * the reversible series. ActiveDoc and both sets are shared state, so RealExecute must run before
 * SwitchLOD.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LOD200.Data;
using LOD200.GUI;
using LOD200.Logic;
using LantaNix.LOD200.Translations;
using LantaNix;
using LantaNix.ErrorManagement;
using LantaNix.Utilities;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Mechanical;

namespace LOD200.Commands
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class SwitchCommand : AbstractBonusCmd
    {
        /// <summary>
        /// Set by the constructor, so it refers to the most recently created command and gives
        /// static access to instance members such as SwitchLOD.
        /// </summary>
        public static SwitchCommand CurrentInstance { get; private set; }

        public Document ActiveDoc { get; set; }

        /// <summary>
        /// Holds replacement-table SystemName keys only: a series found in the project by its
        /// neutral value is stored under its matching key, so each entry can be looked up in
        /// GetSystemReplacementNames.
        /// </summary>
        public HashSet<string> CompatibleSystems { get; set; } = new HashSet<string>();

        /// <summary>
        /// Series of listed manufacturers that are absent from the replacement table, plus series
        /// of listed-manufacturer family symbols lacking the enforcement parameter, stored exactly
        /// as read from the parameter.
        /// </summary>
        public HashSet<string> IncompatibleSystems { get; set; } = new HashSet<string>();

        private LogFile Log
        {
            get { return Context.Current.LogFile; }
        }

        public SwitchCommand()
        {
            CurrentInstance = this;
        }

        public override Result RealExecute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Stored before scanning because every later step, including SwitchLOD after the
            // dialog, reads the document from this property.
            ActiveDoc = commandData.Application.ActiveUIDocument.Document;
            Lod200Window mainGui = null;

            try
            {
                // Order matters: both sets must be filled before overlaps are removed and before
                // the empty checks below run.
                SearchVendorSystems();

                DetectAndRemoveNotFinishedVendorSystems();

                // No series matched the table and none was flagged incompatible, so the detection
                // window is shown instead of the main one.
                if (CompatibleSystems.Count == 0 && IncompatibleSystems.Count == 0)
                {
                    LantaNix.Utilities.GUI.ManufacturerDetectionWindow notFoundWindow = new LantaNix.Utilities.GUI.ManufacturerDetectionWindow();
                    notFoundWindow.Show();
                    return Result.Failed;
                }
                else if (CompatibleSystems.Count == 0 && IncompatibleSystems.Count > 0)
                {
                    // Only unsupported series exist; they are listed and the command ends without
                    // opening the main window.
                    ShowLackOfVendorSystemsInfo();
                    return Result.Failed;
                }
         
                // The tri-state from GetInitialIsHiddenState sets the window's starting toggle;
                // the incompatible series are passed along too.
                mainGui = new Lod200Window(GetInitialIsHiddenState(), IncompatibleSystems);

                Log.AppendLine("display main window");
                // ShowDialog blocks until the window closes, and Succeeded is returned whether or
                // not a switch happened.
                mainGui.ShowDialog();

                return Result.Succeeded;
            }
            catch (Exception exception)
            {
                // mainGui is still null if the failure happened before the window was built, hence
                // the null-conditional close.
                mainGui?.Close();
                ErrorHandler.HandleError(exception);
                return Result.Failed;
            }
        }

        private void DetectAndRemoveNotFinishedVendorSystems()
        {
            List<string> matchingElements = new List<string>();
            // A series in both sets matched the table but also has an unfinished family, so it is
            // treated as incompatible. Example: compatible {A, B} and incompatible {B, C} leave
            // compatible {A}, with incompatible unchanged.
            matchingElements = CompatibleSystems.Intersect(IncompatibleSystems).ToList();

            if (matchingElements.Count > 0)
            {
                CompatibleSystems.ExceptWith(matchingElements);
            }
        }

        private void ShowLackOfVendorSystemsInfo()
        {
            TaskDialog notFoundTasks = new TaskDialog(LOD200Dict.VendorNeutralNA);
            notFoundTasks.MainInstruction = LOD200Dict.VendorNeutralIsNotAvailableForAnyOfTheProductSeriesInTheProjectConsiderCheckingForUpdatesOfTheFollowingSystemsOnBelvodorWebsite;
            notFoundTasks.MainContent = string.Join("\n", IncompatibleSystems.Select(s => " - " + s));
            notFoundTasks.Show();
        }

        private void ShowCompatibleSystemsInfo()
        {
            TaskDialog info = new TaskDialog(LOD200Dict.VendorNeutral);
            Dictionary<string, string> systemNames = ReplaceSettingsSQLData.GetSystemReplacementNames();
            info.MainInstruction = LOD200Dict.SwitchingSuccessfulOperationIsReversibleForTheFollowingSystems;
            // Pairs each compatible key with its neutral value, e.g. S1 ⇆ N1, using a freshly read
            // map, so every entry in CompatibleSystems is expected to be a key of that map.
            info.MainContent = string.Join("\n", CompatibleSystems.Select(s => s + " ⇆ " + systemNames[s]));
            info.MainIcon = TaskDialogIcon.TaskDialogIconInformation;
            info.Show();
        }

        /// <summary>
        /// true means the manufacturer is currently hidden, so the call restores it; false hides
        /// it. Both paths commit their own transaction and then list the reversible series.
        /// </summary>
        internal Result SwitchLOD(bool isManufacturerHidden)
        {
            if (isManufacturerHidden)
            {
                return ExecuteUnhideBelvodor();
            }
            else
            {
                return ExecuteHideBelvodor();
            }
        }

        private Result ExecuteHideBelvodor()
        {
            // All hiding edits happen inside this one transaction; if an exception escapes before
            // Commit, disposing the uncommitted transaction rolls the edits back.
            using (Transaction t = new Transaction(ActiveDoc,"Hide"))
            {
                t.Start();

                // The whole replacement table drives the collector, not only the series found by
                // SearchVendorSystems.
                IEnumerable<ReplaceSetting> replaceSettings = ReplaceSettingsSQLData.GetAllDataFromTable();
                var BrandElementCollector = new BrandCollector(ActiveDoc, replaceSettings);

                BrandElementCollector.Collect();
                var brandElementCollection = BrandElementCollector.BrandElementCollection;

                brandElementCollection.HideManufacturer();

                if (brandElementCollection.RenameConflicts.Count > 0)
                {
                    // Conflicts are shown while the transaction is still open, before Commit.
                    ShowRenameConflicts(brandElementCollection.RenameConflicts);
                }

                t.Commit();
            }

            // Shown after the transaction closes, listing CompatibleSystems as computed at
            // startup.
            ShowCompatibleSystemsInfo();

            return Result.Succeeded;
        }

        private Result ExecuteUnhideBelvodor()
        {
            using (Transaction t = new Transaction(ActiveDoc, "UnHide"))
            {
                t.Start();

                // Hidden elements are found from the document alone; no table data is passed here,
                // unlike the hide path.
                HiddenBrandCollector collectHiddenElements = new HiddenBrandCollector(ActiveDoc);
                collectHiddenElements.CollectHiddenElements();
                var hiddenBrandElementsCollection = collectHiddenElements.HiddenBrandElementCollection;

                LodSwitcherOFF lod_OFF = new LodSwitcherOFF(ActiveDoc, hiddenBrandElementsCollection);

                lod_OFF.RestoreManufacturer();

                if (lod_OFF.RenameConflicts.Count > 0)
                {
                    ShowRenameConflicts(lod_OFF.RenameConflicts);
                }

                t.Commit();
            }

            ShowCompatibleSystemsInfo();

            return Result.Succeeded;
        }

        /// <summary>
        /// Returns null when some element is hidden and some compatible element is still visible,
        /// false when something is hidden and nothing compatible is visible, and true when nothing
        /// is hidden. Each loop stops at the first element that passes its test.
        /// </summary>
        private bool? GetInitialIsHiddenState()
        {
            Log.AppendLine("Checking initial state");
            bool isAnyElementHidden = false;
            bool isAtLeastOneCompatibleElementVisible = false;

            FilteredElementCollector pipeTypeCollector = new FilteredElementCollector(ActiveDoc).OfClass(typeof(PipeType));
            FilteredElementCollector ductTypeCollector = new FilteredElementCollector(ActiveDoc).OfClass(typeof(DuctType));
            FilteredElementCollector familySymbolCollector = new FilteredElementCollector(ActiveDoc).OfClass(typeof(FamilySymbol));
            // Pipe types, family symbols and duct types are chained into one sequence that both
            // loops below enumerate.
            IEnumerable<Element> collector = pipeTypeCollector.Concat(familySymbolCollector).Concat(ductTypeCollector);

            foreach (var element in collector)
            {
                // Hidden state is read from two places, the flag in extensible storage and the
                // parameter looked up by GUID; either one being true or 1 counts as hidden.
                bool? isVariableParameter = BelvodorEStorageManager.GetBoolValue(element, SchemaBoolFields.eEnforcement);

                Parameter oldEnforcementParam = element.get_Parameter(new Guid("640e43a6-969d-45fe-9579-394fbd4b50f7"));

                if (oldEnforcementParam != null && oldEnforcementParam.AsInteger() == 1)
                {
                    isAnyElementHidden = true;
                    break;
                }

                else if (isVariableParameter.HasValue && isVariableParameter.Value)
                {
                    isAnyElementHidden = true;
                    break;
                }
            }
            
            IEnumerable<string> allManufrcturers = ReplaceSettingsSQLData.GetManufacturers();
            
            foreach (var element in collector)
            {
                Parameter manufacturerParam = element.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER);
                string manufacturerValue = manufacturerParam != null && manufacturerParam.HasValue ? manufacturerParam.AsString() : null;

                Parameter prodSerieParam = element.get_Parameter(new Guid("bdd0bf55-494a-49e3-9be0-c9ec4444374d"));
                string prodSerieValue = prodSerieParam != null && prodSerieParam.HasValue ? prodSerieParam.AsString() : null;

                // An element counts as visible and compatible when its manufacturer is listed and
                // its series is in CompatibleSystems, both compared case-insensitively; a missing
                // value is null and never matches.
                if (allManufrcturers.Any(x => x.Equals(manufacturerValue, StringComparison.OrdinalIgnoreCase)))
                {
                    if (CompatibleSystems.Any(x => x.Equals(prodSerieValue, StringComparison.OrdinalIgnoreCase)))
                    {
                        isAtLeastOneCompatibleElementVisible = true;
                        break;
                    }
                }
            }

            if(isAnyElementHidden && isAtLeastOneCompatibleElementVisible)
            {
                //buttons in mixed state
                return null;
            }
            else if (isAnyElementHidden)
            {
                //unchecked, HIDE visible
                return false;
            }
            else
            {
                //checked, UNHIDE visible
                return true;
            }
        }

        private void ShowRenameConflicts(List<string> renameConflicts)
        {
            Log.AppendLine("Display rename conflicts");
            if (renameConflicts.Count > 0)
            {
                TaskDialog info = new TaskDialog(LOD200Dict.RenameConflicts);
                info.MainInstruction = LOD200Dict.DueToNamingConflictsSomeOfTheProcessedElementsWillBeRenamedAsFollows;
                info.MainContent = string.Join("\n", renameConflicts.Select(n => " - " + n));
                info.Show();
            }
        }

        /// <summary>
        /// Sorts every non-annotation family symbol and MEP curve type by its series parameter.
        /// Example with map {S1 → N1}: series S1 adds S1 to compatible, series N1 also adds key S1,
        /// and series X adds X to incompatible only if its manufacturer is listed.
        /// </summary>
        private void SearchVendorSystems()
        {
            Log.AppendLine("Begin searching for compatible & incompatible systems in project");

            IEnumerable<string> allManufrcturers = ReplaceSettingsSQLData.GetManufacturers();
            Dictionary<string, string> systemReplacementNames = ReplaceSettingsSQLData.GetSystemReplacementNames();

            // Despite its name, this collector starts with family symbols and then receives MEP
            // curve types through UnionWith.
            FilteredElementCollector pipeTypeCollector = new FilteredElementCollector(ActiveDoc).OfClass(typeof(FamilySymbol));
            FilteredElementCollector ductTypeCollector = new FilteredElementCollector(ActiveDoc).OfClass(typeof(MEPCurveType));
            pipeTypeCollector.UnionWith(ductTypeCollector);

            foreach (var element in pipeTypeCollector)
            {
                // Annotation symbols are skipped; an element with no category passes, because the
                // null-conditional yields null, which differs from Annotation.
                if (element.Category?.CategoryType != CategoryType.Annotation)
                {
                    var currentMEPCurveType = element;

                    var manufacturerParam = currentMEPCurveType.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER);

                    var prodSerieParam = currentMEPCurveType.get_Parameter(new Guid("bdd0bf55-494a-49e3-9be0-c9ec4444374d"));

                    var isVariableParameter = currentMEPCurveType.get_Parameter(new Guid("640e43a6-969d-45fe-9579-394fbd4b50f7"));

                    // Elements without a series value are ignored entirely, including by the
                    // unfinished-family check below.
                    if (prodSerieParam != null && prodSerieParam.HasValue)
                    {
                        if ((!systemReplacementNames.ContainsKey(prodSerieParam.AsString()) &&
                            !systemReplacementNames.ContainsValue(prodSerieParam.AsString())))
                        {
                            // Logged for every element with an unknown series, even when its
                            // manufacturer is not listed and nothing is added.
                            Log.AppendLine(element.Name + "  <<" + prodSerieParam.AsString() + " - not exists in LODStorage>>");

                            if (!IncompatibleSystems.Contains(prodSerieParam.AsString()))
                            {
                                if (manufacturerParam != null && manufacturerParam.HasValue)
                                {
                                    // Exact, case-sensitive match against the table's
                                    // manufacturers.
                                    if (allManufrcturers.Contains(manufacturerParam.AsString()))
                                    {
                                        IncompatibleSystems.Add(prodSerieParam.AsString());
                                    }
                                }
                            }
                        }
                        else if (systemReplacementNames.ContainsKey(prodSerieParam.AsString()))
                        {
                            if (!CompatibleSystems.Contains(prodSerieParam.AsString()))
                            {
                                CompatibleSystems.Add(prodSerieParam.AsString());
                            }
                        }
                        else if (systemReplacementNames.ContainsValue(prodSerieParam.AsString()))
                        {
                            // The element already carries the neutral value, so its series is
                            // recorded under the matching key; FirstOrDefault takes the first key
                            // if several share this value.
                            string keyForValue = systemReplacementNames.FirstOrDefault(x => x.Value == prodSerieParam.AsString()).Key;
                            if (keyForValue != null && !CompatibleSystems.Contains(keyForValue))
                            {
                                CompatibleSystems.Add(keyForValue);
                            }
                        }
                        // if there isn't 'isVariable' param ( which occurs only on families )
                        if ((isVariableParameter is null && element is FamilySymbol) &&
                                    manufacturerParam != null && manufacturerParam.HasValue &&
                                    allManufrcturers.Any(x => x.Equals(manufacturerParam.AsString(), StringComparison.OrdinalIgnoreCase)))
                        {
                            // Reached for a family symbol of a listed manufacturer (matched
                            // case-insensitively here) that lacks the enforcement parameter; its
                            // series goes to incompatible even if it was added as compatible
                            // above, and DetectAndRemoveNotFinishedVendorSystems later drops it
                            // from CompatibleSystems.
                            if(prodSerieParam != null && prodSerieParam.HasValue)
                            {
                                Log.AppendLine(element.Name + "  - structure not ready for VendorNeutral");
                                IncompatibleSystems.Add(prodSerieParam.AsString());
                            }
                        }
                    }
                }
            }

            Log.AppendLine("End searching for compatible & incompatible systems in project");
            Log.AppendLine("Compatible systems found:");
            Log.AppendSection(string.Join(Environment.NewLine, CompatibleSystems));
            Log.AppendLine("Incompatible systems found:");
            Log.AppendSection(string.Join(Environment.NewLine, IncompatibleSystems));
        }
    }
}

/*
 * Turns the line work of an imported DWG into Revit pipes, ducts or conduits in three stages. The
 * constructor reads the import's geometry objects. DrawLinesBasedOnDwgObjects turns each Line, and
 * each pair of neighbouring PolyLine vertices, into a temporary model line in one transaction and
 * records the new ids in ModelLineIds. DrawPipesBasedOnSelection lets the user pick through a
 * filter built from those ids and replaces each picked line with a curve sized from the window's
 * selected item. PureAndFinalize deletes the temporary lines that are left and assimilates the
 * caller's transaction group, so it is meant to run last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using LantaNix.ErrorManagement;
using LantaNix.PipeTypeChange.Data;
using LantaNix.PipeTypeChange.GUI;
using LantaNix.PipeTypeChange.Translations;
using LantaNix.Utilities;
using LantaNix.Utilities.GUI;

namespace LantaNix.PipeTypeChange.Logic
{
    public class BySelectionCad2RvtProcess
    {
        /// <summary>
        /// Import whose document receives every transaction, model line and MEP curve this class
        /// creates.
        /// </summary>
        public ImportInstance Dwg { get; set; }
        private LogFile Log => Context.Current.LogFile;
        private IProgressDialogAbort ProgressWindow { get; set; }
        /// <summary>
        /// Filled by the constructor with geometry in the import's own coordinates; the import's
        /// total transform is applied only when candidates are built.
        /// </summary>
        public List<GeometryObject> AllDwgGeoObjs { get; set; } = new();
        /// <summary>
        /// Ids of the temporary model lines. Converting a line deletes it but leaves its id here,
        /// which is why PureAndFinalize finds some ids with no element.
        /// </summary>
        public List<ElementId> ModelLineIds { get; set; } = new();
        
        public BySelectionCad2RvtProcess(ImportInstance dwg)
        {
            Dwg = dwg;
            // Collects the geometry at once, so AllDwgGeoObjs is ready before
            // DrawLinesBasedOnDwgObjects runs.
            GetDwgGeoObjects(Dwg);
        }

        public void DrawLinesBasedOnDwgObjects(ImportInstance dwg)
        {
            Log.AppendLine("DrawLinesBasedOnDwgObjects");
            Log.AppendLine("Cad Object Name: " + dwg.Name);
            ProgressWindow = ProgWindowWrapper.DisplayProgWindow(PipeTypeChangeDict.Running, true);

            using (Transaction transaction = new(dwg.Document, "Cad Objects To Line"))
            {
                transaction.Start();
                // Maps DWG-local coordinates into model coordinates; every candidate endpoint
                // passes through it.
                Transform transf = dwg.GetTotalTransform();
                List<CadCandidateToConversion> cadCandidates = CollectCandidatesFromGeoObjects(AllDwgGeoObjs, transf);

                int errorCounter = 0;
                int counter = 0;

                Log.AppendLine($"CadCandidates - {cadCandidates.Count}");

                // Minimal segment length of 100 mm
                double doubleTolerance = UnitConversionUtils.ConvertToInternalUnits(100, BelvodorUnit.Millimeters);

                // For example, a 60 mm segment is skipped and a segment of exactly 100 mm is kept,
                // because the check uses >=.
                foreach (var candidate in cadCandidates)
                {
                    // counter++ passes the value before the increment, so progress runs from 0 to
                    // Count-1.
                    ProgressWindow.UpdateProgressInfo(PipeTypeChangeDict.CADAnalysing, counter++, cadCandidates.Count);

                    // Skip segments shorter than the minimal length
                    if (candidate.StartPoint.DistanceTo(candidate.EndPoint) >= doubleTolerance)
                    {
                        ModelLine modelLine = null;
                        // A Revit ArgumentException is caught per segment, so one bad segment does
                        // not abort the whole transaction. It is counted and reported in the
                        // warning dialog after the loop.
                        try
                        {
                            modelLine = Utils.CreateModelLine(dwg.Document, candidate.StartPoint, candidate.EndPoint);
                        }
                        catch (Autodesk.Revit.Exceptions.ArgumentException e)
                        {
                            errorCounter++;
                            Log.AppendLine(e.Message);
                        }

                        // Covers both a null line left by a caught exception and a line that is no
                        // longer valid.
                        if (modelLine is { IsValidObject: true })
                        {
                            ModelLineIds.Add(modelLine.Id);
                        }
                    }
                }

                DisplayOutOfRangeInfo(errorCounter);
                Log.AppendLine($"Revit errors/warnings - {errorCounter}");
                Log.AppendLine($"ModelLineIds from cadidates - {ModelLineIds.Count}/{cadCandidates.Count}");
                // Commits through CommitWithOptions, which attaches a WarningSwallower
                // preprocessor. The returned swallower is not used here.
                CommitWithOptions(transaction);
                ProgressWindow.Close();
            }

        }

        
        public void DrawPipesBasedOnSelection(Selection selection, BySelectionCad2RvtWindow bySelectionCad2RvtWindow)
        {
            // Restricts picking to the elements whose ids are in ModelLineIds.
            ISelectionFilter conduitSelectionFilter = new ElementIdSelectionFilter(ModelLineIds);

            // In multi-selection mode a rectangle pick is used, and every line picked converts
            // inside one transaction named "Pipe". Otherwise a single PickObject converts one
            // line.
            if (bySelectionCad2RvtWindow.SPipeItemCad.IsMultiSelection)
            {
                IList<Element> pickedElements = selection.PickElementsByRectangle(conduitSelectionFilter, PipeTypeChangeDict.PleaseSelectAModelLines);
                if (pickedElements.Count > 0)
                {
                    using (Transaction trans = new(Dwg.Document, "Pipe"))
                    {
                        trans.Start();
                        ConvertManyMLinesToPipes(selection, bySelectionCad2RvtWindow, pickedElements);
                        trans.Commit();
                    }
                }
            }
            else
            {
                Reference pickedRef = selection.PickObject(ObjectType.Element, conduitSelectionFilter, PipeTypeChangeDict.PleaseSelectAModelLine);
                if (pickedRef != null)
                {
                    using (Transaction trans = new(Dwg.Document, "Pipe"))
                    {
                        trans.Start();
                        ModelLine modelLine = Dwg.Document.GetElement(pickedRef) as ModelLine;
                        ConvertMLineToPipe(bySelectionCad2RvtWindow, modelLine);
                        trans.Commit();
                    }
                }
            }
        }

        private void ConvertManyMLinesToPipes(Selection selection, BySelectionCad2RvtWindow bySelectionCad2RvtWindow, IList<Element> pickedElements)
        {
            // Drops picked elements with an invalid id and makes the remaining ids the current
            // selection before converting them in order.
            List<ElementId> pickedElementIds = pickedElements.Where(p => p.Id != ElementId.InvalidElementId).Select(p => p.Id).ToList();
            selection.SetElementIds(pickedElementIds);

            foreach (ElementId elementId in pickedElementIds)
            {
                ModelLine modelLine = Dwg.Document.GetElement(elementId) as ModelLine;
                ConvertMLineToPipe(bySelectionCad2RvtWindow, modelLine);
            }
        }

        /// <summary>
        /// Deletes the temporary lines still in the document. Ids of lines already converted
        /// resolve to no element and are counted as ignored. For example, with 10 ids and 3
        /// converted lines, 7 are purged and 3 are ignored.
        /// </summary>
        public void PureAndFinalize(Document activeDoc, TransactionGroup tg)
        {
            Log.AppendLine("PureAndFinalize");
            ProgressWindow = ProgWindowWrapper.DisplayProgWindow(PipeTypeChangeDict.Running, true);

            int purgeCounter = 0;
            int ignoredCounter = 0;
            using (Transaction transRemove = new(activeDoc, "Remove"))
            {
                transRemove.Start();
                int count = 0;
                foreach (ElementId elementId in ModelLineIds)
                {
                    ProgressWindow.UpdateProgressInfo(PipeTypeChangeDict.ImplementingChanges, count++, ModelLineIds.Count);
                    var element = activeDoc.GetElement(elementId);
                    if (element is not null)
                    {
                        activeDoc.Delete(elementId);
                        purgeCounter++;
                    }
                    else
                    {
                        ignoredCounter++;
                    }
                }
                transRemove.Commit();

                Log.AppendLine($"ModelLines removed during conversion- {ignoredCounter}/{ModelLineIds.Count}");
                Log.AppendLine($"Purged modelLines  - {purgeCounter}/{ModelLineIds.Count}");
            }

            // Assimilate merges the group's transactions into one undo step. It runs only if the
            // caller has started the group.
            if(tg.HasStarted())
            {
                tg.Assimilate();
            }
            
            ProgressWindow.Close();
        }

        private void GetDwgGeoObjects(ImportInstance dwg)
        {
            Log.AppendLine("Collect GeometryObjects from CadLink");
            AllDwgGeoObjs = DwgElementsCollector.CollectDwgGeometryObjects(dwg);
            Log.AppendLine($"No. of objects - {AllDwgGeoObjs.Count}");
        }

        private void ConvertMLineToPipe(BySelectionCad2RvtWindow bySelectionCad2RvtWindow, ModelLine modelLine)
        {
            Log.AppendLine("-----------------");
            Log.AppendLine("Draw Single Pipe");
            Log.AppendLine($"Pipe Selected {bySelectionCad2RvtWindow.SPipeItemCad.Name} - {bySelectionCad2RvtWindow.SPipeItemCad.Id}");
            Log.AppendLine($"InternalDiameter {bySelectionCad2RvtWindow.SPipeItemCad.InternalDiameter}");
            Log.AppendLine($"InternalMinimalLineLength {bySelectionCad2RvtWindow.SPipeItemCad.InternalMinimalLineLength}");
            if (bySelectionCad2RvtWindow.SPipeItemCad.MepSystemType is not null)
            {
                Log.AppendLine("PipingSystemType " + bySelectionCad2RvtWindow.SPipeItemCad.MepSystemType.Name);
            }

            // The endpoints are already in model coordinates, because the transform was applied
            // when the model line was drawn.
            XYZ point0 = modelLine.GeometryCurve.GetEndPoint(0);
            XYZ point1 = modelLine.GeometryCurve.GetEndPoint(1);

            // The same level id, derived from the import, is used for all three curve kinds.
            ElementId levelId = InformationUtils.ValidateLevelId(Dwg);

            // The kind of curve is chosen by the runtime class of the element behind the window
            // item's id. If it is none of the three types, no curve is created, yet the model line
            // is still deleted at the end.
            Element mepType = Dwg.Document.GetElement(bySelectionCad2RvtWindow.SPipeItemCad.Id);
            if (mepType is PipeType pipeType)
            {
                // Pipe.Create needs the item's MEP system type id, as Duct.Create does below.
                Pipe pipe = Pipe.Create(Dwg.Document,
                    bySelectionCad2RvtWindow.SPipeItemCad.MepSystemType.Id,
                    pipeType.Id,
                    levelId,
                    point0,
                    point1);
                // The diameter is set after creation, so the item's value replaces the size the
                // new pipe gets from its type.
                pipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(bySelectionCad2RvtWindow.SPipeItemCad.InternalDiameter);
            }
            else if (mepType is DuctType ductType)
            {
                Duct duct = Duct.Create(Dwg.Document,
                    bySelectionCad2RvtWindow.SPipeItemCad.MepSystemType.Id,
                    ductType.Id,
                    levelId,
                    point0,
                    point1);
                // IsOval chooses between setting width and height or setting a single diameter.
                if (bySelectionCad2RvtWindow.SPipeItemCad.IsOval)
                {
                    duct.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM).Set(bySelectionCad2RvtWindow.SPipeItemCad.InternalWidth);
                    duct.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM).Set(bySelectionCad2RvtWindow.SPipeItemCad.InternalHeigth);
                }
                else
                {
                    duct.get_Parameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM).Set(bySelectionCad2RvtWindow.SPipeItemCad.InternalDiameter);
                }
            }
            else if (mepType is ConduitType conduitType)
            {
                // Conduit.Create takes no system type and orders its arguments as type, start,
                // end, level.
                Conduit conduit = Conduit.Create(Dwg.Document,
                    conduitType.Id,
                    point0,
                    point1,
                    levelId);
                if (bySelectionCad2RvtWindow.SPipeItemCad.IsOval)
                {
                    conduit.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM).Set(bySelectionCad2RvtWindow.SPipeItemCad.InternalWidth);
                    conduit.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM).Set(bySelectionCad2RvtWindow.SPipeItemCad.InternalHeigth);
                }
                else
                {
                    conduit.get_Parameter(BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM).Set(bySelectionCad2RvtWindow.SPipeItemCad.InternalDiameter);
                }
            }
            Log.AppendLine($"Remove ModelLine - {modelLine.Id}");
            // The model line is removed once its replacement exists. Its id stays in ModelLineIds.
            Dwg.Document.Delete(modelLine.Id);
            Log.AppendLine("-----------------");
        }

        /// <summary>
        /// Builds segment candidates from the geometry. A Line gives one candidate, and a PolyLine
        /// with n coordinates gives n-1. All other geometry types are ignored.
        /// </summary>
        private List<CadCandidateToConversion> CollectCandidatesFromGeoObjects(List<GeometryObject> selGeoObjs, Transform transf)
        {
            Log.AppendLine("CollectCandidatesFromGeoObjects");
            List<CadCandidateToConversion> results = new();

            foreach (var geoObj in selGeoObjs)
            {
                if (geoObj is Line)
                {
                    Line line = geoObj as Line;
                    CadCandidateToConversion candidate = new();
                    candidate.ParentType = CadCandidateParent.Line;
                    candidate.StartPoint = transf.OfPoint(line.GetEndPoint(0));
                    candidate.EndPoint = transf.OfPoint(line.GetEndPoint(1));
                    results.Add(candidate);
                }

                if (geoObj is PolyLine)
                {
                    PolyLine polyLine = geoObj as PolyLine;

                    List<XYZ> coordinates = new List<XYZ>();
                    coordinates = polyLine.GetCoordinates().ToList();

                    // Where keeps indices 0 to Count-2, and only the last element is dropped, so
                    // Select's index matches the original index. For 4 vertices this yields the
                    // pairs 0-1, 1-2 and 2-3.
                    var pairs = coordinates.Where((e, i) => i < coordinates.Count - 1).Select((e, i) => new { A = e, B = coordinates[i + 1] });

                    foreach (var pair in pairs)
                    {
                        CadCandidateToConversion candidate = new();
                        candidate.ParentType = CadCandidateParent.PolyLine;
                        candidate.StartPoint = transf.OfPoint(pair.A);
                        candidate.EndPoint = transf.OfPoint(pair.B);
                        results.Add(candidate);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Clears failures after a rollback and hands failure processing to a WarningSwallower
        /// before committing.
        /// </summary>
        private WarningSwallower CommitWithOptions(Transaction tx)
        {
            FailureHandlingOptions options = tx.GetFailureHandlingOptions();
            options.SetClearAfterRollback(true);
            WarningSwallower warningSwallower = new();
            options.SetFailuresPreprocessor(warningSwallower);
            tx.Commit(options);
            return warningSwallower;
        }

        /// <summary>
        /// Shows the dialog only when at least one segment failed. The message starts with the
        /// failure count followed by the translated text.
        /// </summary>
        private static void DisplayOutOfRangeInfo(int errorCounter)
        {
            if (errorCounter > 0)
            {
                TaskDialog taskDialog = new(PipeTypeChangeDict.BySelection)
                {
                    MainIcon = TaskDialogIcon.TaskDialogIconWarning,
                    MainContent = errorCounter + PipeTypeChangeDict.ObjectSExcludedFromSelection 
                                  + Environment.NewLine 
                                  + PipeTypeChangeDict.TheInputPointSLiesOutsideOfRevitDesignLimits
                };
                taskDialog.Show();
            }

        }
    }
}

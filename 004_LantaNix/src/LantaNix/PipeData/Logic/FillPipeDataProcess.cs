/*
 * Finds every pipe, duct and conduit in the active document whose type is among the given types,
 * refreshes the segment data cache for them and updates each run, all inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using LantaNix.Utilities;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Electrical;

namespace LantaNix.PipeData.Logic
{
    class FillPipeDataProcess
    {
        public Document ActiveDoc { get; private set; }
        public IEnumerable<Element> PipeTypes { get; private set; }

        public FillPipeDataProcess(Document activeDoc, IEnumerable<Element> pipeTypes)
        {
            this.ActiveDoc = activeDoc;
            this.PipeTypes = pipeTypes;
        }

        public void FillPipeData()
        {
            // With no types, no transaction is opened.
            if (this.PipeTypes.Count() == 0) return;
            using (Transaction t = new Transaction(ActiveDoc, "Filling pipe data"))
            {
                t.Start();
                // These queries are deferred, so each enumeration of mepCurves below runs the
                // collectors and type filters again.
                var pipes = new FilteredElementCollector(ActiveDoc).OfClass(typeof(Pipe)).Where(p => PipeTypes.Any(pt => pt.Id == p.GetTypeId()));
                var ducts = new FilteredElementCollector(ActiveDoc).OfClass(typeof(Duct)).Where(p => PipeTypes.Any(pt => pt.Id == p.GetTypeId()));
                var conduits = new FilteredElementCollector(ActiveDoc).OfClass(typeof(Conduit)).Where(p => PipeTypes.Any(pt => pt.Id == p.GetTypeId()));
                var mepCurves = pipes.Concat(ducts).Concat(conduits);

                // Runs before the loop so the cache holds data for every segment used by the
                // collected runs.
                DocPipeDataCache.CacheIfNeeded(ActiveDoc, mepCurves);

                var typeIsHiddenDict = mepCurves.GetPipeTypeIsHiddenStates();
                foreach (var curve in mepCurves)
                {
                    var segmentId = curve.GetSegmentId();
                    // Runs without a segment, or whose type has no hidden-state entry, are left
                    // unchanged.
                    if (segmentId == null || !typeIsHiddenDict.ContainsKey(curve.GetTypeId())) continue;
                    // Passes the hidden state recorded for the run's type.
                    PipeDataUpdater.This.UpdateSinglePipe(ActiveDoc, curve, typeIsHiddenDict[curve.GetTypeId()]);
                }
                
                // Commits once, after all runs have been updated.
                t.Commit();
            }
            return;
        }
    }    
}

/*
 * Keeps one cache per document of segment data read from JSON stored on pipe segment elements, and
 * uses it to match pipe, duct and conduit runs to catalogue records by outer size and length.
 * Documents are told apart only by their GetHashCode value. CacheIfNeeded must run before the
 * lookups, because HasPipeData, ReadRecords and GetProperPipeRec only read what is already cached.
 * An entry older than 15 seconds is read again on the next CacheIfNeeded call. GetProperPipeRec
 * picks the longest fitting record for plain-ended segments and the shortest otherwise, and falls
 * back to a placeholder record filled with the "not available" text.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using LantaNix.ErrorManagement;
using LantaNix.PipeData.Data;
using LantaNix.PipeData.Translations;
using LantaNix.Utilities;

namespace LantaNix.PipeData.Logic
{
    internal static class DocPipeDataCache
    {
        /// <summary>
        /// Shared static state holding one DocCache per document hash code, kept across all calls.
        /// </summary>
        public static ICollection<DocCache> DocCaches { get; set; } = new List<DocCache>();

        public static Log Log
        {
            get  { return PipeDataUpdater.This.Log; }
        }

        public static void CacheIfNeeded(Document doc, IEnumerable<Element> pipes)
        {
            // Null runs and runs without a segment are dropped, and Distinct makes each segment be
            // checked once per call even when many runs share it.
            var segmentIds = pipes.Where(x => x != null)
                .Select(x => x.GetSegmentId()).Where(x => x != null).Distinct();
            foreach (var id in segmentIds)
            {
                CacheIfNeeded(doc, id);
            }
        }

        private static void CacheIfNeeded(Document doc, ElementId pipeSegmentId)
        {
            Log.AppendLine($"checking if pipe segment requires caching, pipeSegmentId: {pipeSegmentId}");
            var docHashCode = doc.GetHashCode();
            var docCache = DocCaches.Where(x => x.DocHashCode == docHashCode).FirstOrDefault();
            // A new document cache takes the first segment's data without a staleness check,
            // because its dictionary is empty.
            if (docCache == null)
            {
                Log.AppendLine("creating new doc cache");
                docCache = new DocCache(doc);
                var data = ReadData(doc.GetElement(pipeSegmentId));
                // A segment without JSON gets no entry, so PipeSegmentRequiresCaching reports it
                // as needing caching on every later call.
                if (data != null) docCache.PipeTypesData.Add(pipeSegmentId, data);
                DocCaches.Add(docCache);
            }
            else if (docCache.PipeSegmentRequiresCaching(pipeSegmentId))
            {
                Log.AppendLine("creating new entry or updating cache");
                var data = ReadData(doc.GetElement(pipeSegmentId));
                // Add replaces any older entry; if the re-read finds no JSON, the stale entry is
                // kept.
                if (data != null) docCache.Add(pipeSegmentId, data);
            }
        }

        public static bool HasPipeData(Document doc, ElementId pipeSegmentId, out SegmentData foundSegmentData)
        {
            foundSegmentData = null;
            if (pipeSegmentId == null) return false;
            var docHashCode = doc.GetHashCode();
            // If the document has no cache, the null-conditional call is skipped and
            // foundSegmentData stays null, so the result is false.
            DocCaches.Where(x => x.DocHashCode == docHashCode).FirstOrDefault()
                ?.PipeTypesData.TryGetValue(pipeSegmentId, out foundSegmentData);
            return foundSegmentData != null;
        }

        public static PipeRecord[] ReadRecords(Document doc, ElementId pipeSegmentId)
        {
            Log.AppendLine($"reading records for pipeSegmentId: {pipeSegmentId}");
            var docHashCode = doc.GetHashCode();
            var docCache = DocCaches.Where(x => x.DocHashCode == docHashCode).FirstOrDefault();
            SegmentData? pipeTypeData = null;
            if (pipeSegmentId != null) docCache?.PipeTypesData.TryGetValue(pipeSegmentId, out pipeTypeData);
            // Gives null when the id is null, the document has no cache or the segment has no
            // entry.
            return pipeTypeData?.PipeRecords;
        }

        public static bool IsPlainEnded(Document doc, ElementId pipeSegmentId)
        {
            var docHashCode = doc.GetHashCode();
            // Indexes without checks, so the document cache and the segment entry must already
            // exist, as GetProperPipeRec ensures by calling HasPipeData first.
            return DocCaches.Where(x => x.DocHashCode == docHashCode).FirstOrDefault().PipeTypesData[pipeSegmentId].IsPlainEnded;
        }

        public static bool GetProperPipeRec(Document doc, Element pipe, out PipeRecord foundPipe, out SegmentData? foundSegmentData)
        {
            Log.AppendLine($"getting pipe record for {pipe.GetType()}: {pipe.Id}");
            foundPipe = null;
            var segmentId = pipe.GetSegmentId();
            // A null segment id or a segment no longer in the document yields false with no data.
            if (segmentId == null || doc.GetElement(segmentId) == null)
            {
                foundSegmentData = null;
                return false;
            }
            if (!HasPipeData(doc, segmentId, out foundSegmentData)) return false;
            var outerD = GetOuterDiameter(pipe);
            var length = GetLength(pipe);
            if (IsPlainEnded(doc, segmentId))
            {
                foundPipe = GetLongestPipeRec(doc, pipe, outerD, length);
            }
            else
            {
                foundPipe = GetShortestPipeRec(doc, pipe, outerD, length);
            }
            // When no record fits, a placeholder is returned and the result is still true, so true
            // means the segment has data, not that a real record was found.
            if (foundPipe == null) foundPipe = GetNotAvailablePipeRecord(foundSegmentData);
            Log.AppendLine("found pipe record:" + Environment.NewLine + JsonConvert.SerializeObject(foundPipe, Formatting.Indented));
            return true;
        }

        private static PipeRecord GetNotAvailablePipeRecord(SegmentData foundSegmentData)
        {
            // The first record serves as the template for custom code keys, so PipeRecords must
            // hold at least one record.
            var templatesPipeRec = foundSegmentData.PipeRecords[0];
            var notAvailableStr = PipeDataDict.LengthNotAvailable;
            // Every text field and each custom code value is set to the "not available" string, so
            // no real catalogue code is reported for the run.
            var sabotagedRec = new PipeRecord();
            sabotagedRec.Cat = notAvailableStr;
            sabotagedRec.Description = notAvailableStr;
            sabotagedRec.Ean = notAvailableStr;
            sabotagedRec.Gtin = notAvailableStr;
            if (templatesPipeRec.CustomCodes != null)
            {
                sabotagedRec.CustomCodes = new Dictionary<string, string>();
                foreach (var code in templatesPipeRec.CustomCodes)
                {
                    sabotagedRec.CustomCodes.Add(code.Key, notAvailableStr);
                }
            }
            return sabotagedRec;
        }

        private static PipeRecord GetShortestPipeRec(Document doc, Element pipe, double outerD, double length)
        {
            var pipeRecs = ReadRecords(doc, pipe.GetSegmentId());
            // Both sides are in millimetres, and diameters must match within 0.0001.
            var resultRecOuterD = pipeRecs.Where(x => Math.Abs(x.Do - outerD) < 0.0001).ToArray();
            // Keeps records at least as long as the run, with a small tolerance: a run of
            // 3000.00005 against L = 3000 gives -0.00005 > -0.0001 and is accepted.
            var resultRecOuterDLonger = resultRecOuterD.Where(x => x.L - length > -0.0001).ToArray();
            // DefaultIfEmpty(null) makes an empty set come back as null without calling the
            // lambda; on equal L the later record wins.
            return resultRecOuterDLonger.DefaultIfEmpty(null).Aggregate((minItem, nextItem) => minItem.L < nextItem.L ? minItem : nextItem);
        }

        private static PipeRecord GetLongestPipeRec(Document doc, Element pipe, double outerD, double length)
        {
            var pipeRecs = ReadRecords(doc, pipe.GetSegmentId());
            var resultRecOuterD = pipeRecs.Where(x => Math.Abs(x.Do - outerD) < 0.0001).ToArray();
            var resultRecOuterDLonger = resultRecOuterD.Where(x => x.L - length > -0.0001).ToArray();
            // Same filter as the shortest search, but keeps the largest L among records long
            // enough for the run; on ties the later record wins.
            return resultRecOuterDLonger.DefaultIfEmpty(null).Aggregate((maxItem, nextItem) => maxItem.L > nextItem.L ? maxItem : nextItem);
        }

        public static double GetOuterDiameter(Element pipe)
        {
            // innerD holds the outer diameter for pipes and conduits, the diameter for round ducts
            // and the larger side for other ducts; any other element type gives 0.
            double innerD = 0.0;
            if (pipe is Pipe) innerD = pipe.get_Parameter(BuiltInParameter.RBS_PIPE_OUTER_DIAMETER).AsDouble();
            if (pipe is Conduit) innerD = pipe.get_Parameter(BuiltInParameter.RBS_CONDUIT_OUTER_DIAM_PARAM).AsDouble();
            if (pipe is Duct)
            {
                var duct = pipe as Duct;
                if (duct.DuctType.Shape == ConnectorProfileType.Round) innerD = duct.get_Parameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM).AsDouble();
                else
                {
                    var width = duct.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM).AsDouble();
                    var height = duct.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM).AsDouble();
                    // A 400 x 250 duct yields 400 after conversion, so rectangular ducts are
                    // matched by their larger side.
                    innerD = width > height ? width : height;
                }
            }
            // Converted to millimetres so it can be compared with the record Do values.
            return innerD.ConvertFromInternalUnits(BelvodorUnit.Millimeters);
        }

        public static double GetLength(Element pipe)
        {
            return pipe.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH).AsDouble().ConvertFromInternalUnits(BelvodorUnit.Millimeters);
        }

        private static SegmentData ReadData(Element pipeSegment)
        {
            Log.AppendLine($"reading json info from pipe segment: {pipeSegment.Id} {pipeSegment.Name}");
            string json = null;
            // With no JSON, null is returned and the caller adds no entry.
            json = pipeSegment.GetJsonValue();
            if (json != null) Log.AppendLine("json found:" + Environment.NewLine + JToken.Parse(json).ToString(Formatting.Indented));
            else Log.AppendLine("no json found");
            if (json == null) return null;
            Log.AppendLine("deserializing");
            var segmentData = JsonConvert.DeserializeObject<SegmentData>(json);
            // This time stamp drives the 15-second staleness check in PipeSegmentRequiresCaching.
            segmentData.CreatedOn = DateTime.Now;
            return segmentData;
        }

        public class DocCache
        {
            public int DocHashCode { get; set; }

            public IDictionary<ElementId, SegmentData> PipeTypesData { get; set; }

            public DocCache(Document doc)
            {
                this.DocHashCode = doc.GetHashCode();
                this.PipeTypesData = new Dictionary<ElementId, SegmentData>();
            }

            public bool PipeSegmentRequiresCaching(ElementId segId)
            {
                // For example, an entry created 20 seconds ago gives 20 > 15 and is read again; a
                // missing entry always needs caching.
                if (this.PipeTypesData.ContainsKey(segId)) return (DateTime.Now - this.PipeTypesData[segId].CreatedOn).TotalSeconds > 15;
                else return true;
            }

            public void Add(ElementId segId, SegmentData data)
            {
                // Removing first avoids the exception Dictionary.Add raises on a duplicate key, so
                // Add replaces the entry.
                if (this.PipeTypesData.ContainsKey(segId)) this.PipeTypesData.Remove(segId);
                this.PipeTypesData.Add(segId, data);
            }
        }
    }
}

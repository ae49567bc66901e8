/*
 * Revit dynamic updater that fills catalog parameters on pipes, ducts and conduits when they are
 * added or their geometry changes. The filled parameters are description, catalog code, EAN, GTIN
 * and custom codes, taken from cached pipe records. It clears these values instead when the
 * element's type is marked hidden. If a target parameter does not exist, a SetUpAndFillParamJob
 * creates it as a project parameter and writes the value. During an updater run these jobs are
 * queued in PostJobs and replayed on the next Idling event in their own transaction. Otherwise
 * they run at once. RegisterPipeDataUpdater must run before EnableUpdater and DisableUpdater,
 * because the static UpdaterId is set only by the constructor.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using LantaNix.App;
using LantaNix.Utilities;
using LantaNix.PipeData.Data;
using System.Collections.Generic;
using System;
using System.Globalization;
using System.Linq;
using LantaNix.PipeData.Translations;
using LantaNix.ErrorManagement;

namespace LantaNix.PipeData.Logic
{
    public class PipeDataUpdater : IUpdater
    {
        /// <summary>
        /// Non-null only while Execute runs. Log falls back to the context log otherwise, and
        /// FillParams uses this to choose between queuing jobs and running them immediately.
        /// </summary>
        private InMemoryLog log;
        public static UpdaterId UpdaterId { get; set; }
        /// <summary>
        /// Set by every constructor call, so it points to the last updater created.
        /// </summary>
        public static PipeDataUpdater This { get; set; }
        public Document Doc { get; private set; }
        public Log Log { get { return log == null ? Context.Current.LogFile : log; } }

        /// <summary>
        /// Filled by FillParams during Execute and emptied by the Idling handler.
        /// </summary>
        public List<SetUpAndFillParamJob> PostJobs { get; } = new List<SetUpAndFillParamJob>();

        public PipeDataUpdater(AddInId id)
        {
            // A fixed GUID combined with the add-in id, so the updater keeps the same identity in
            // every session.
            UpdaterId = new UpdaterId(id, new Guid("FBFBF6B2-4C06-42d4-97C1-D1B4EB593EFF"));
            This = this;
        }

        public void Execute(UpdaterData data)
        {
            // If the app is not activated, nothing is updated and no log is created.
            if (!AppAccount.AppIsActivated)
            {
                return;
            }
            Doc = data.GetDocument();
            log = InMemoryLog.InitializeLogFile("PipeUpdater", Doc);
            try
            {
                UpdatePipes(data);

                // Execute runs inside the transaction that triggered it, so it cannot open its
                // own. Jobs that must create parameters are therefore deferred to Idling.
                if (PostJobs.Count > 0)
                    BelvodorApp.UiAppReference.Idling += UiAppReference_Idling;

            }
            catch (Exception ex)
            {
                log.AppendExceptionDetails(ex);
                log.Save();
            }
            finally
            {
                // Resets the field so later calls to FillParams outside Execute use the context
                // log and run jobs directly.
                log = null;
            }
        }

        public string GetAdditionalInformation() => PipeDataDict.FillsCatalogDataToPipesConduitsEtc;

        public ChangePriority GetChangePriority() => ChangePriority.GraphicsElements;

        public UpdaterId GetUpdaterId()
        {
            return UpdaterId;
        }

        public string GetUpdaterName()
        {
            return PipeDataDict.BelvodorSegmentDataUpdater;
        }


        #region methods

        public static void RegisterPipeDataUpdater(AddInId addInId)
        {
            PipeDataUpdater updater = new PipeDataUpdater(addInId);

            // Registered as optional, so documents opened without this add-in do not demand it.
            UpdaterRegistry.RegisterUpdater(updater, true);

            ElementClassFilter pipeFilter = new ElementClassFilter(typeof(Pipe));
            // Only element addition and geometry changes trigger the updater. Edits to parameters
            // alone do not.
            UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), pipeFilter, Element.GetChangeTypeElementAddition());
            UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), pipeFilter, Element.GetChangeTypeGeometry());

            ElementClassFilter ductFilter = new ElementClassFilter(typeof(Autodesk.Revit.DB.Mechanical.Duct));
            UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), ductFilter, Element.GetChangeTypeElementAddition());
            UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), ductFilter, Element.GetChangeTypeGeometry());

            ElementClassFilter conduitFilter = new ElementClassFilter(typeof(Autodesk.Revit.DB.Electrical.Conduit));
            UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), conduitFilter, Element.GetChangeTypeElementAddition());
            UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), conduitFilter, Element.GetChangeTypeGeometry());
        }

        public static void EnableUpdater(bool checkAppSettings)
        {
            // With checkAppSettings false, the FillPipeData setting is ignored and the updater is
            // always enabled if it is off.
            bool settingCheck = checkAppSettings ? AppSettings.FillPipeData : true;
            if (!UpdaterRegistry.IsUpdaterEnabled(UpdaterId) && settingCheck)
            {
                UpdaterRegistry.EnableUpdater(UpdaterId);
            }
        }

        public static void DisableUpdater()
        {
            if (UpdaterRegistry.IsUpdaterEnabled(UpdaterId))
            {
                UpdaterRegistry.DisableUpdater(UpdaterId);
            }
        }

        private void UpdatePipes(UpdaterData data)
        {
            // Ids that no longer resolve to an element are dropped.
            IEnumerable<Element> addedPipes = data.GetAddedElementIds().Select(x => Doc.GetElement(x)).Where(x => x != null);
            IEnumerable<Element> modifiedPipes = data.GetModifiedElementIds().Select(x => Doc.GetElement(x)).Where(x => x != null);
            // collected is a deferred query. Each use below re-reads the ids through
            // Doc.GetElement, and Union drops repeats by Element equality.
            IEnumerable<Element> collected = addedPipes.Union(modifiedPipes);

            Log.AppendElementListDetails("Collected pipes:", collected);

            // Must run before UpdateSinglePipe, because GetProperPipeRec reads from this cache.
            DocPipeDataCache.CacheIfNeeded(Doc, collected);
            Dictionary<ElementId, bool> hiddenStates = InformationUtils.GetPipeTypeIsHiddenStates(collected);
            foreach (Element pipe in collected)
            {
                ElementId typeId = pipe.GetTypeId();
                // If a type id is missing from hiddenStates, the indexer throws. Execute then logs
                // the error and the remaining elements of the batch are skipped.
                if (typeId == null) continue;
                UpdateSinglePipe(Doc, pipe, hiddenStates[typeId]);
            }
        }

        public void UpdateSinglePipe(Document doc, Element pipe, bool isHiddenState)
        {
            // Standard parameters are cleared before the record lookup, so a hidden type loses
            // them even when no record matches. Custom-code parameters are cleared only when a
            // record is found.
            if (isHiddenState) ClearStandardParams(pipe);
            PipeRecord precord;
            SegmentData sdata;
            if (!DocPipeDataCache.GetProperPipeRec(doc, pipe, out precord, out sdata)) return;
            if (isHiddenState)
            {
                // The values of CustomCodes are parameter GUID strings. A malformed one makes new
                // Guid throw.
                ClearParams(pipe, sdata.CustomCodes?.Select(v => new Guid(v.Value)));
            }
            else
            {
                FillPipeData(pipe, precord, sdata.CustomCodes);
            }
        }

        private void ClearStandardParams(Element el)
        {
            List<Guid> guids = new List<Guid>();
            guids.Add(Constants.BelvodorParameters["item_description"]);
            guids.Add(Constants.BelvodorParameters["catalog_code"]);
            guids.Add(Constants.BelvodorParameters["EAN_code"]);
            guids.Add(Constants.BelvodorParameters["GTIN_Code"]);
            ClearParams(el, guids);
        }
        private void ClearParams(Element el, IEnumerable<Guid> guids)
        {
            if (guids == null) return;
            // A null value clears each parameter: Integer and Double become 0 because the parse
            // fails, and String becomes null.
            var value = (string)null;
            foreach (Guid guid in guids)
            {
                FillSingleParam(el.get_Parameter(guid), value);
            }

        }

        private void FillPipeData(Element pipe, PipeRecord precord, Dictionary<string, string> customCodes)
        {
            // Only the fill path checks IsBelvodor. Clearing a hidden type applies to any
            // collected element.
            if (!InformationUtils.IsBelvodor(pipe)) return;
            Log.AppendLine("filling standard param values to pipe");
            Dictionary<Guid, string> standardParamInfos = new Dictionary<Guid, string>();
            standardParamInfos.Add(Constants.BelvodorParameters["item_description"], precord.Description);
            standardParamInfos.Add(Constants.BelvodorParameters["catalog_code"], precord.Cat);
            standardParamInfos.Add(Constants.BelvodorParameters["EAN_code"], precord.Ean);
            standardParamInfos.Add(Constants.BelvodorParameters["GTIN_Code"], precord.Gtin);
            FillParams(pipe, standardParamInfos);

            if (customCodes != null)
            {
                Dictionary<Guid, string> customCodeParamInfos = new Dictionary<Guid, string>();
                foreach (var kv1 in customCodes)
                {
                    // Each custom code key must exist in precord.CustomCodes, or the indexer
                    // throws. Duplicate parameter GUIDs make Add throw.
                    string catCodeValue = precord.CustomCodes[kv1.Key];
                    customCodeParamInfos.Add(new Guid(kv1.Value), precord.CustomCodes[kv1.Key]);
                }
                Log.AppendLine("filling custom code param values to pipe");
                FillParams(pipe, customCodeParamInfos);
            }
        }

        private void FillParams(Element pipe, Dictionary<Guid, string> paramInfos)
        {
            foreach (var kv in paramInfos)
            {
                Parameter par = pipe.get_Parameter(kv.Key);
                if (par != null)
                {
                    FillSingleParam(par, kv.Value);
                }
                else
                {
                    // During Execute the job is queued with its own log. Outside Execute the job
                    // runs now, in whatever transaction the caller has open.
                    if (Log is InMemoryLog)
                    {
                        SetUpAndFillParamJob job
                            = new SetUpAndFillParamJob(pipe.Document
                                                     , pipe.Id
                                                     , kv.Key
                                                     , kv.Value
                                                     , InMemoryLog.InitializeLogFile("SetUpAndFillParamJob", pipe.Document)
                                                      );
                        PostJobs.Add(job);
                    }
                    else
                    {
                        SetUpAndFillParamJob job
                            = new SetUpAndFillParamJob(pipe.Document
                                                     , pipe.Id
                                                     , kv.Key
                                                     , kv.Value
                                                     , Log
                                                      );
                        job.Run();
                    }

                }
            }
        }
        /// <summary>
        /// Read-only and ElementId parameters are left untouched. For example, "12,5" on a Double
        /// becomes "12.5", which is stored as 12.5 with no unit conversion. "abc" on an Integer
        /// stores 0.
        /// </summary>
        public static void FillSingleParam(Parameter par, string contents)
        {
            if (par == null) return;
            if (par.IsReadOnly) return;
            StorageType stype = par.StorageType;
            switch (stype)
            {
                case StorageType.Integer:
                    int intparvalue = 0;
                    int.TryParse(contents, out intparvalue);
                    par.Set(intparvalue);
                    break;

                case StorageType.Double:
                    double dblparvalue = 0;
                    double.TryParse(contents?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out dblparvalue);
                    par.Set(dblparvalue);
                    break;

                case StorageType.String:
                    par.Set(contents);
                    break;
                case StorageType.ElementId:
                    break;

                default:
                    par.Set(contents);
                    break;

            }
        }

        private void UiAppReference_Idling(object sender, Autodesk.Revit.UI.Events.IdlingEventArgs e)
        {
            // The selection is captured before the jobs run and restored in finally, whatever the
            // jobs do.
            var uidoc = (sender as UIApplication).ActiveUIDocument;
            var selection = uidoc.Selection;
            var selected = selection.GetElementIds();
            try
            {
                using (var t = new Transaction(Doc, "setting up parameters"))
                {
                    // All queued jobs share one transaction. If one job throws, the rethrow skips
                    // Commit, and disposing the transaction rolls back every job's changes.
                    t.Start();
                    foreach (SetUpAndFillParamJob job in PostJobs)
                    {
                        try
                        {
                            job.Run();
                        }
                        catch (Exception ex)
                        {
                            job.Log.AppendExceptionDetails(ex);
                            (job.Log as InMemoryLog)?.Save();
                            throw;
                        }
                    }
                    t.Commit();
                }
            }
            finally
            {
                selection.SetElementIds(selected);
                // Runs even after a failure, so failed jobs are dropped rather than retried. The
                // handler also unsubscribes so it fires only once per batch.
                PostJobs.Clear();
                BelvodorApp.UiAppReference.Idling -= UiAppReference_Idling;
            }
        }

        #endregion methods
    }

    /// <summary>
    /// Writes one value to one parameter of one element. It stores the element id rather than the
    /// element, so an element deleted before Run is skipped.
    /// </summary>
    public class SetUpAndFillParamJob
    {
        ProjectParameterManager pPManager;
        public SetUpAndFillParamJob(Document doc, ElementId pipeId, Guid paramGuid, string paramValue, Log log)
        {
            Doc = doc;
            PipeId = pipeId;
            ParamGuid = paramGuid;
            ParamValue = paramValue;
            Log = log;
        }

        public Document Doc { get; }
        public ElementId PipeId { get; }
        public Guid ParamGuid { get; }
        public string ParamValue { get; }
        public Log Log { get; }

        public void Run()
        {
            Element el = Doc.GetElement(PipeId);
            if (el == null) return;
            Parameter par = el.get_Parameter(ParamGuid);
            if (par == null)
            {
                // If the parameter is missing, it is created from the shared parameter file and
                // bound to this element's category. The parameter is then read again, and if it is
                // still absent, Run gives up.
                SetUpProjectParameter(el, ParamGuid);
            }
            par = el.get_Parameter(ParamGuid);
            if (par == null) return;
            PipeDataUpdater.FillSingleParam(par, ParamValue);
        }

        private void SetUpProjectParameter(Element el, Guid guid)
        {
            Document doc = el.Document;
            Category cat = el.Category;
            CategorySet catSet = new CategorySet();
            catSet.Insert(cat);
            ExternalDefinition extDef = Utilities.Utils.GetExternalDefinition(doc.Application, guid, BelvodorApp.ExtDefFilePath);
            if (extDef == null) return;
            // The parameter is grouped under Identity Data.
            SingleProjectParameterInfo spParInfo = new SingleProjectParameterInfo(extDef, catSet, GroupTypeId.IdentityData, true);
            this.GetProjectParameterManager(el.Document, [spParInfo])
                .SetUpParameter(spParInfo);
        }

        private ProjectParameterManager GetProjectParameterManager(Document doc, List<SingleProjectParameterInfo> parInfos)
        {
            // The manager is created once per job with the first parameter list. Later calls reuse
            // it and ignore their parInfos.
            if (pPManager != null)
                return pPManager;
            pPManager = new ProjectParameterManager(doc, parInfos, Log.AppendLine);
            return pPManager;
        }
    }
}

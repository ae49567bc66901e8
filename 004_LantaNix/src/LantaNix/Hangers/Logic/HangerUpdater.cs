/*
 * Watches pipes, ducts and conduits in a Revit model as a dynamic updater and keeps their hangers
 * in step with them. Execute only records the ids of added, geometry-changed and deleted hosts in
 * three shared lists, then subscribes to the application's Idling event. The idle handler does the
 * actual work in a fixed order: it inserts hangers on new hosts using settings taken from
 * neighbouring curves, deletes the hangers of removed hosts, and re-inserts hangers on modified
 * hosts. After that it restores the user's selection, clears the lists and unsubscribes, so each
 * batch is handled once.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;
using LantaNix.App;
using LantaNix.ErrorManagement;
using LantaNix.Hangers.Data;
using LantaNix.Hangers.Translations;

namespace LantaNix.Hangers.Logic
{ 
    internal class HangerUpdater : IUpdater
    {       
        /// <summary>
        /// Set only by the constructor, so RegisterHangersDataUpdater must run before EnableUpdater
        /// or DisableUpdater read it.
        /// </summary>
        public static UpdaterId UpdaterId    { get; set; }        
        public Document ActiveDoc            { get; private set; }
        public bool IsOn                     { get; set; } = false;
        /// <summary>
        /// Returns the in-memory log only while Execute is running, because Execute resets it to
        /// null afterwards; at any other time it falls back to the context log file.
        /// </summary>
        public Log Log 
        {
            get 
            { 
                if (log == null)
                    return Context.Current.LogFile;
                return log;
            }
        }

        /// <summary>
        /// Filled by StoreHosts and emptied by the idle handler, so ids from several Execute calls
        /// can pile up before the next Idling event.
        /// </summary>
        public List<ElementId> HostsToAdd { get; } = new List<ElementId>();
        public List<ElementId> HostsToModify { get; } = new List<ElementId>();
        public List<ElementId> HostsToDelete { get; } = new List<ElementId>();

        InMemoryLog log = null;


        public HangerUpdater(AddInId id)
        {
            // The Id of the updater must be the addinid of our addin so it can be
            // automatically removed when session is terminated               
            UpdaterId = new UpdaterId(id, new Guid("D253E8A5-BD38-4674-B9A2-8768D9CE9A30"));
        }

        public void Execute(UpdaterData data)
        {
            // When the app is not activated, no ids are recorded and no idle work is scheduled.
            if (!AppAccount.AppIsActivated)
                return;

            ActiveDoc = data.GetDocument();
            log = InMemoryLog.InitializeLogFile("HangerUpdater", ActiveDoc);
            try
            {           
                StoreHosts(data);

                if (HostsToModify.Count > 0 || HostsToDelete.Count > 0 || HostsToAdd.Count > 0)
                    BelvodorApp.UiAppReference.Idling += UiAppReference_Idling;               
            }
            catch (Exception ex)
            {
                log.AppendExceptionDetails(ex);
                log.Save();
            }
            finally 
            {
                // Dropping the per-call log makes the Log property fall back to the context log
                // outside Execute.
                log = null;
            }         
        }

        public string GetAdditionalInformation()
        {
            return HangersDict.FillsCatalogDataToPipesConduitsEtc;
        }

        public ChangePriority GetChangePriority()
        {
            return ChangePriority.MEPAccessoriesFittingsSegmentsWires;              
        }

        public UpdaterId GetUpdaterId()
        {
            return UpdaterId;
        }

        public string GetUpdaterName()
        {
            return HangersDict.BelvodorSegmentDataUpdater;
        }

        public static void RegisterHangersDataUpdater(AddInId addInId)
        {
            var updater = new HangerUpdater(addInId);
            // The second argument registers the updater as optional.
            UpdaterRegistry.RegisterUpdater(updater, true);

            // Each of the three host classes gets the same three triggers: deletion, geometry
            // change and addition.
            foreach (var hostType in new[] { typeof(Pipe), typeof(Duct), typeof(Conduit) })
            {
                var filter = new ElementClassFilter(hostType);
                UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), filter, Element.GetChangeTypeElementDeletion());
                UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), filter, Element.GetChangeTypeGeometry());
                UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), filter, Element.GetChangeTypeElementAddition());
            }
        }

        public static void EnableUpdater()
        {
            if (!UpdaterRegistry.IsUpdaterEnabled(UpdaterId))
                UpdaterRegistry.EnableUpdater(UpdaterId);
        }

        public static void DisableUpdater()
        {
            if (UpdaterRegistry.IsUpdaterEnabled(UpdaterId))
                UpdaterRegistry.DisableUpdater(UpdaterId);
        }
     
        void StoreHosts(UpdaterData data)
        {
            // A modified element is queued only if hanger info is already stored for it; added and
            // deleted ids are taken without that check.
            foreach (var id in data.GetModifiedElementIds())
            {
                if (JsonHostInfoStorage.IsHostInStorage(ActiveDoc, id.Value))
                    HostsToModify.Add(id);              
            }

            HostsToAdd.AddRange(data.GetAddedElementIds());   
            HostsToDelete.AddRange(data.GetDeletedElementIds());
        }

        void UiAppReference_Idling(object sender, IdlingEventArgs e)
        {
            // The current selection is captured here so that finally can put it back, whatever the
            // hanger steps selected.
            UIApplication app = sender as UIApplication;
            Selection sel = app.ActiveUIDocument.Selection;
            var selection = sel.GetElementIds();

            var log = LogFile.InitializeLogFile("HangerUpdater");
            try
            {
                // Order matters: new hosts first, then hangers of deleted hosts are removed, then
                // modified hosts are reprocessed.
                AddHangers(log);             
                PurgeHangers(log);
                ModifyHangers(log);
                log.Delete();
            }
            catch (Exception ex)
            {
                // The log file is kept, since only a run without error deletes it.
                log.AppendExceptionDetails(ex);
            }
            finally 
            {
                sel.SetElementIds(selection);
                // The lists are cleared even after an exception, so a failed batch is not retried
                // on the next idle.
                HostsToAdd.Clear();
                HostsToDelete.Clear();
                HostsToModify.Clear();
                // Unsubscribing means the handler runs only until Execute schedules it again.
                BelvodorApp.UiAppReference.Idling -= UiAppReference_Idling;
            }
        }

        void AddHangers(LogFile log)
        {
            if (HostsToAdd.Count < 1)
                return;

            // New hosts are grouped by settings, so one InsertHangersProcess runs per distinct
            // setting; hosts whose run has no stored settings end up in no group and get no
            // hangers.
            var settingsHostsPair = CreateSettingsHostPair();
            foreach (var item in settingsHostsPair)
            {                  
                new InsertHangersProcess(ActiveDoc, item.Key, item.Value, false, log);
            }                
        }

        Dictionary<UserDefinedHangerSettingInternalUnits, List<ElementId>> CreateSettingsHostPair()
        {
            // The comparer decides when two setting objects count as the same key, so hosts with
            // matching settings share one list.
            var settingsHostsPair = new Dictionary<UserDefinedHangerSettingInternalUnits, List<ElementId>>(new UserDefinedHangerSettingInternalUnitsComparer());

            foreach (var item in HostsToAdd)
            {
                // Collects the curve ids of the run the new host belongs to, used as neighbours to
                // copy settings from.
                var curveIds = MepCurveSectionDetector.FindCurveIdsInPipeLine(item, ActiveDoc);
                RetrieveSettings(settingsHostsPair, item, curveIds);
            }

            return settingsHostsPair;
        }

        void RetrieveSettings(Dictionary<UserDefinedHangerSettingInternalUnits, List<ElementId>> settingsHostsPair, ElementId newHost, List<ElementId> curveIds)
        {
            foreach (var item in curveIds)
            {
                // The new host itself and invalid ids are skipped, as neither can supply settings.
                if (item == newHost || item == ElementId.InvalidElementId)
                    continue;

                var storage = JsonHangerInfoStorage.ReadFrom(ActiveDoc.GetElement(item));
                if (storage != null)
                {
                    // Takes the last stored hanger info entry; the method returns at the first
                    // curve that has settings. Example: for curves [new, A without storage, B with
                    // S1, C with S2] the new host is filed under S1 only.
                    var settings = storage.JsonHangerInfos.LastOrDefault()?.UserDefinedHangerSettingInternalUnits;
                    if (settings != null)
                    {
                        UpdateSettingsHostsPair(settingsHostsPair, settings, newHost);
                        return;
                    }
                }
            }
        }

        void UpdateSettingsHostsPair(Dictionary<UserDefinedHangerSettingInternalUnits, List<ElementId>> settingsHostsPair, UserDefinedHangerSettingInternalUnits settings, ElementId item)
        {            
            if (!settingsHostsPair.TryGetValue(settings, out List<ElementId> list))
            {
                list = new List<ElementId>();
                settingsHostsPair.Add(settings, list);
            }

            // Keeps each host at most once per settings list.
            if (!list.Contains(item))
                list.Add(item);
        }

        void PurgeHangers(LogFile log)
        {
            if (HostsToDelete.Count < 1)
                return;

            var storage = JsonHostInfoStorage.ReadFrom(ActiveDoc, false);
            // With no host storage, deleted hosts leave no hangers to purge and no transaction is
            // opened.
            if (storage != null)
            {
                using Transaction transaction = new Transaction(ActiveDoc, "Purge Hangers");
                transaction.Start();

                log.AppendLine($"HostsToDelete = {HostsToDelete.Count}");
                foreach (var curveId in HostsToDelete)
                {
                    // Host entries are matched by raw id value. Hangers whose elements no longer
                    // exist are skipped and not counted; for example, 3 stored hangers with 1
                    // already gone logs "2/3".
                    var hosts = storage.JsonHostInfos.Where(x => x.Id == curveId.Value);
                    log.AppendLine($"HostId = {curveId}");
                    foreach (var host in hosts)
                    {
                        var num = host.HangerIds.Count;
                        var i = 0;
                        foreach (var hangerId in host.HangerIds)
                        {                           
                            var hanger = ActiveDoc.GetElement(new ElementId(hangerId));
                            if (hanger != null)
                            {
                                ActiveDoc.Delete(hanger.Id);                                
                                i++;
                            }
                        }
                        log.AppendLine($"No null Hangers deleted= {i}/{num}");                      
                    }                    
                }
                transaction.Commit();
            }
        }

        void ModifyHangers(LogFile log)
        {          
            // Runs even when HostsToModify is empty, and passes null settings where AddHangers
            // passes a grouped setting.
            new InsertHangersProcess(ActiveDoc, null, HostsToModify, false, log);
        }
    }
}

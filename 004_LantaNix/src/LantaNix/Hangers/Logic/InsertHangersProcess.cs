/*
 * Places hanger family instances along each selected MEP curve inside one Revit transaction, and
 * all of this runs from the constructor. For each host it reads the hanger records stored on the
 * curve and picks the settings and start point index. It then deletes the old hangers, computes
 * spacing and count, and builds, places and parameterises each hanger. Records build up in
 * JsonHangerInfos and JsonHostInfos across all hosts and are written back to curve and document
 * storage. Problems gather in Warnings, which are shown in an error list window before the commit.
 */
namespace LantaNix.Hangers.Logic
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using LantaNix.App.Data;
    using LantaNix.App.Interfaces;
    using LantaNix.App.Services;
    using LantaNix.ErrorManagement;
    using LantaNix.Hangers.Data;
    using LantaNix.Hangers.Translations;
    using LantaNix.Utilities;
    using LantaNix.Utilities.GUI;

    internal class InsertHangersProcess
    {
        /// <summary>
        /// Optional injected log; when null, Log falls back to Context.Current.LogFile.
        /// </summary>
        LogFile log;

        public Document ActiveDoc { get; }

        public List<HangerInfo> HangerInfos { get; set; } = new List<HangerInfo>();

        public List<JsonHangerInfo> JsonHangerInfos { get; set; } = new List<JsonHangerInfo>();

        public List<JsonHostInfo> JsonHostInfos { get; set; } = new List<JsonHostInfo>();

        public List<ErrorItemInfo> Warnings { get; set; } = new List<ErrorItemInfo>();

        /// <summary>
        /// When true, the settings and start point index come from the hanger records stored on the
        /// curve instead of from the caller.
        /// </summary>
        public bool IsReversed { get; set; }

        /// <summary>
        /// Set per host; a host with no stored records keeps the value left by the previous host,
        /// starting from 0.
        /// </summary>
        public int StartPointIndex { get; set; }

        public LogFile Log => log == null ? Context.Current.LogFile : log;

        /// <summary>
        /// The whole placement runs here, so Warnings, HangerInfos and the storages are already
        /// filled when construction returns.
        /// </summary>
        public InsertHangersProcess(Document activeDoc, UserDefinedHangerSettingInternalUnits userDefinedHangerSettingInternalUnits, List<ElementId> mepCurvesIds, bool isReversed, LogFile log = null)
        {
            this.log = log;
            ActiveDoc = activeDoc;
            IsReversed = isReversed;

            InsertHangerForMultiplePipes(mepCurvesIds, userDefinedHangerSettingInternalUnits);
        }

        void InsertHangerForMultiplePipes(List<ElementId> mepCurvesIds, UserDefinedHangerSettingInternalUnits userDefinedHangerSettingInternalUnits)
        {
            // An empty list opens neither the progress window nor a transaction.
            if (mepCurvesIds.Count < 1) return;

            IProgressDialogAbort progressWindowWrapper = ProgWindowWrapper.DisplayProgWindow(HangersDict.PlacingHangers, false);
            int processed = 0;
            // Every host is processed in this single transaction, and the warning report saved by
            // DisplayWarnings is committed with it.
            using (Transaction transaction = new Transaction(ActiveDoc, HangersDict.PlacingHangersProgressText))
            {
                transaction.Start();

                // assigning of userDefinedHangerSettingInternalUnits is used to re-assing null var after the loop 
                UserDefinedHangerSettingInternalUnits tempSetting = userDefinedHangerSettingInternalUnits; 
                foreach (ElementId hostId in mepCurvesIds)
                {
                    userDefinedHangerSettingInternalUnits = tempSetting;
                    Log.AppendLine("---------- START HOST -------------");
                    var hostElement = ActiveDoc.GetElement(hostId);
                    // Read before the null check so that records of a host missing from the
                    // document can still be handed to deletion.
                    List<JsonHangerInfo> jsonHangerInfos = ReadHangersForHost(hostId);

                    if (hostElement == null)
                    {
                        Log.AppendLine($"HostId {hostId} is null - clear storage");
                        HangerInstanceManager.DeleteHangersFromCurve(jsonHangerInfos, hostElement);
                        Log.AppendLine("---------- END HOST -------------");
                        continue;
                    }

                    userDefinedHangerSettingInternalUnits = DefineUserSettingsSource(userDefinedHangerSettingInternalUnits, jsonHangerInfos);
                    StartPointIndex = DefineStartPointIndex(jsonHangerInfos);
                    Log.AppendLine($"StartPointIndex: {StartPointIndex}");

                    // Null when no settings were passed, or when reversed, and no stored record
                    // carries settings; the host is reported and skipped with its existing hangers
                    // left in place.
                    if (userDefinedHangerSettingInternalUnits == null)
                    {
                        var curveName = HangersDict.HostNameNotVerified;
                        if (hostElement != null)
                        {
                            curveName = hostElement.Name;
                        }
                        Warnings.Add(new ErrorItemInfo(ErrorItemType.Pipe, hostId, curveName, HangersDict.UserSettingsNotVerifiedForHostID, true, ErrorType.Error));
                        Log.AppendLine("userDefinedHangerSettingInternalUnits = null");
                        continue;
                    }
                    Log.AppendLine("Deleting hangers");
                    HangerInstanceManager.DeleteHangersFromCurve(jsonHangerInfos, hostElement);

                    InsertHangerOnCurve(hostId, userDefinedHangerSettingInternalUnits);

                    Log.AppendLine("---------- Save Hosts Storage -------------");
                    // Saves the whole accumulated list, including records of earlier hosts;
                    // readers filter by HostCurveId.
                    JsonHangerInfoStorage.Save(hostElement, JsonHangerInfos, true);

                    // Must follow the save, because the count is read back from the curve's
                    // storage.
                    CalcNoOfNoCreatedHangers(hostElement);
                    Log.AppendLine("---------- END HOST -------------");

                    // Skipped hosts do not advance the counter.
                    progressWindowWrapper.UpdateProgressInfo(HangersDict.PlacingHangersProgressText, ++processed, mepCurvesIds.Count);
                }
                DisplayWarnings();
                transaction.Commit();
                progressWindowWrapper.Close();
            }
        }

        void CalcNoOfNoCreatedHangers(Element curveElement)
        {
            Log.AppendLine("Count non created hangers");
            var jsonHangerInfoStorage = JsonHangerInfoStorage.ReadFrom(curveElement);
            // Records whose placement failed hold the invalid id, which is negative, so only ids
            // above zero count as placed; 5 records with 4 placed gives a "4/5" warning.
            var totalHangers = jsonHangerInfoStorage.JsonHangerInfos.Where(x => x.HostCurveId == curveElement.Id.Value).Count();
            var hangersPlaced = jsonHangerInfoStorage.JsonHangerInfos.Where(x => x.HostCurveId == curveElement.Id.Value && x.InstanceId > 0).Count();

            if (hangersPlaced < totalHangers) 
            {
                Warnings.Add(new ErrorItemInfo(ErrorItemType.Pipe, curveElement.Id, curveElement.Name, HangersDict.NumberOfCreatedHangers + hangersPlaced.ToString() + "/" + totalHangers.ToString(), true, ErrorType.Error));
                Log.AppendLine($"HostId: {curveElement.Id.Value}  - {hangersPlaced}/{totalHangers}");
            }
            
        }

        public void DisplayWarnings()
        {
            if (Warnings == null || Warnings.Count < 1) return;
            Log.AppendLine("Display Warnings");
            // The error window gets its own in-memory log, separate from the process log.
            var log = InMemoryLog.InitializeLogFile("ModelessDialogHandler", ActiveDoc);
            IErrorListWindowService errorListWindowService = new ErrorListWindowService();
            // Warnings are saved to the document under the report name before the window is shown
            // with that storage.
            var jsonStorage = new JsonReportStorage(HangersDict.HangersReportName);
            jsonStorage.Save(ActiveDoc, Warnings, true);
            errorListWindowService.ShowErrorListWindow(ActiveDoc, HangersDict.HangersWindowName, jsonStorage, Warnings, log);
        }

        /// <summary>
        /// No stored records keeps the current value; not reversed gives 0; reversed reuses the
        /// first stored record's index, e.g. 1 stays 1.
        /// </summary>
        int DefineStartPointIndex(List<JsonHangerInfo> jsonHangerInfos)
        {
            if (jsonHangerInfos.Count < 1)
                return StartPointIndex;

            if (!IsReversed)
                return 0;
            else
                return (int)jsonHangerInfos.FirstOrDefault().StartPointIndex;
        }

        /// <summary>
        /// When reversed or given no settings, it uses the last stored record that has settings;
        /// otherwise it uses the caller's settings unchanged.
        /// </summary>
        UserDefinedHangerSettingInternalUnits DefineUserSettingsSource(UserDefinedHangerSettingInternalUnits userDefinedHangerSettingInternalUnits, List<JsonHangerInfo> jsonHangerInfos)
        {
            UserDefinedHangerSettingInternalUnits setting;

            if (IsReversed || userDefinedHangerSettingInternalUnits == null)
            {
                setting = jsonHangerInfos.LastOrDefault(info => info.UserDefinedHangerSettingInternalUnits != null)?.UserDefinedHangerSettingInternalUnits;
            }
            else
            {
                setting = userDefinedHangerSettingInternalUnits;
            }

            UserDefinedHangerSettingInternalUnits.LogUserDefinedHangerSettings(setting, Log);

            return setting;
        }

        /// <summary>
        /// Reading stored hangerInfo for one host 
        /// </summary>
        /// <param name="curveId">MEPCurveElementId</param>
        public List<JsonHangerInfo> ReadHangersForHost(ElementId curveId)
        {
            Log.AppendLine($"Read Hangers For Host: {curveId}");
            List<JsonHangerInfo> hangers = new List<JsonHangerInfo>();

            // The document-level host storage serves as the list of processed curves; a curve not
            // listed there gets an empty list even if it has hanger records of its own.
            var jsonHostInfoStorage = JsonHostInfoStorage.ReadFrom(ActiveDoc, true);
            var jsonHostInfo = jsonHostInfoStorage?.JsonHostInfos?.FirstOrDefault(x => x.Id == curveId.Value);

            if (jsonHostInfoStorage == null ||
                jsonHostInfoStorage.JsonHostInfos == null ||
                jsonHostInfoStorage.JsonHostInfos.Count < 1 ||
                jsonHostInfo == null)
                return hangers;

            JsonHangerInfoStorage jsonHangerInfoStorage = JsonHangerInfoStorage.ReadFrom(ActiveDoc.GetElement(curveId));
            if (jsonHangerInfoStorage == null ||
                jsonHangerInfoStorage.JsonHangerInfos == null ||
                jsonHangerInfoStorage.JsonHangerInfos.Count < 1)
                return hangers;

            // The curve's storage can hold records of other hosts, since the saved list
            // accumulates across hosts, so they are filtered by HostCurveId.
            return hangers = jsonHangerInfoStorage.JsonHangerInfos.Where(info => info.HostCurveId == curveId.Value).ToList();
        }

        /// <summary>
        /// Calculate correct number of hangers for one curve and insert hanger on the curve
        /// </summary>
        /// <param name="curveId">Mep curve local Id</param>
        void InsertHangerOnCurve(ElementId curveId, UserDefinedHangerSettingInternalUnits userDefinedHangerSettingInternalUnits)
        {
            var curveElement = ActiveDoc.GetElement(curveId);
            if (curveElement == null)
            {
                Warnings.Add(new ErrorItemInfo(ErrorItemType.Pipe, curveId, HangersDict.HostNameNotVerified, HangersDict.HostFamilyNotFound, true, ErrorType.Error));
                return;
            }
            var productIndex = InformationUtils.GetProductIndex(curveElement);
            // A product index of "0" only adds a warning; placement still goes ahead.
            if (productIndex != null && productIndex.Equals("0", StringComparison.OrdinalIgnoreCase))
            {
                Warnings.Add(new ErrorItemInfo(ErrorItemType.Pipe, curveId, curveElement.Name, HangersDict.MakeSureThatLengthOfMEPCurveElementIsAvailableForSaleSplitSLTheElementOrUseOptimiseLengthsBelvodorFeatureBeforeToEnsureTheCorrectSpacingOfHangers, true, ErrorType.Error));
            }
            // The host is registered and saved before the family lookup, so it stays listed even
            // if insertion then fails.
            JsonHostInfos.Add(new JsonHostInfo(curveElement.Id.Value));
            JsonHostInfoStorage.Save(ActiveDoc, JsonHostInfos, true);

            var symbol = new FilteredElementCollector(ActiveDoc)
                .OfClass(typeof(FamilySymbol))
                .OfType<FamilySymbol>()
                .FirstOrDefault(symbol => symbol.Id == new ElementId(userDefinedHangerSettingInternalUnits.SelectedHangerSymbolId));

            if (symbol == null)
            {
                userDefinedHangerSettingInternalUnits.SelectedHangerSymbolName = userDefinedHangerSettingInternalUnits.SelectedHangerSymbolName ?? string.Empty;
                // This warning is not tied to a host, so it carries the invalid element id and a
                // generic name.
                Warnings.Add(new ErrorItemInfo(ErrorItemType.Pipe, new ElementId(ElementId.InvalidElementId.Value), HangersDict.Name, HangersDict.HangerFamilyNotFoundInTheProject + Environment.NewLine + userDefinedHangerSettingInternalUnits.SelectedHangerSymbolName, false, ErrorType.Error));
                Log.AppendLine("Hanger Family not found in the project  - hanger isertion failed");
                return;
            }

            Log.AppendLine("Collect required values from Host element");
            HangerValuesToInsert hangerValuesToInsert = new HangerValuesToInsert(curveElement);
            HangerValuesToInsert.LogHangerValuesToInsert(hangerValuesToInsert, Log);

            // The spacing is also written into the settings object, see SpacingCalculator.
            double curveSpacing = SpacingCalculator.FindSpacingForSpecifiedCurve(hangerValuesToInsert, userDefinedHangerSettingInternalUnits);

            // For example, a length of 10 with a spacing of 3 gives 4 hangers.
            var noOfHangers = SpacingCalculator.CalcNoOfHangers(hangerValuesToInsert.CurveLength, curveSpacing);
            Log.AppendLine($"Calculated No Of Hangers  - {noOfHangers}");

            for (int i = 0; i < noOfHangers; i++)
            {
                // The builder gets the index and the total so it can compute each hanger's
                // position along the curve.
                var hangerInfo = HangerInfoBuilder.Build(
                    symbol,
                    curveElement,
                    hangerValuesToInsert,
                    noOfHangers,
                    i,
                    userDefinedHangerSettingInternalUnits,
                    IsReversed,
                    StartPointIndex,
                    Log);

                InsertHanger(hangerInfo);
            }
            // Saved after the loop so that the instance ids added by InculdeHangerIdInHostStorage
            // are persisted.
            SaveHostStorage();
        }

        
        /// <summary>
        /// Errors in activation, creation or rotation are only logged; the hanger is still
        /// recorded, with the invalid id if no instance was created, and is later counted as not
        /// placed.
        /// </summary>
        void InsertHanger(HangerInfo hangerInfo)
        {
            Log.AppendLine("Hanger Insertion");
            // Called outside the try, so exceptions from face selection are not caught here.
            Face hangerPositionFace = FaceSelector.SelectFaceFromElement(ActiveDoc.GetElement(hangerInfo.HostId));
            FamilyInstance instance = null;
            try
            {
                // Revit places only active types; a hanger family loaded but never placed has none.
                if (!hangerInfo.HangerSymbol.IsActive) hangerInfo.HangerSymbol.Activate();
                instance = ActiveDoc.Create.NewFamilyInstance(
                hangerPositionFace, hangerInfo.HangerPosition.InsertionPoint, hangerInfo.HangerPosition.ReferenceDirection, hangerInfo.HangerSymbol);
                Log.AppendLine("Hanger rotation");
                // If rotation throws, the instance already exists and is recorded as placed.
                HangerPositionCalculator.RotatePlaneBasedFamilyOnCurveAxis(instance, hangerInfo.HangerPosition.StartPointIndex);
            }
            catch (Exception ex)
            {
                Log.AppendLine("ERROR: " + ex.Message);
            }

            HangerInfos.Add(hangerInfo);
            IncludeHangerInHangersStorage(hangerInfo, instance);
            InculdeHangerIdInHostStorage(hangerInfo, instance);
            ParameterValuesEditor.SetParametersToHanger(hangerInfo, instance);
            HangerInfo.LogHangerInfo(hangerInfo, Log);
        }

        void IncludeHangerInHangersStorage(HangerInfo hangerInfo, FamilyInstance instance)
        {
            Log.AppendLine("Collect Hanger info storage");
            // Also writes the id back to hangerInfo, which the host storage step and
            // SetParametersToHanger then use.
            hangerInfo.InstanceId = instance == null ? ElementId.InvalidElementId : instance.Id;
            JsonHangerInfo jsonHangerInfo = new JsonHangerInfo();
            jsonHangerInfo.InstanceId = hangerInfo.InstanceId.Value;
            jsonHangerInfo.HostCurveId = hangerInfo.HostId.Value;
            jsonHangerInfo.UserDefinedHangerSettingInternalUnits = hangerInfo.UserDefinedHangerSettingInternalUnits;
            jsonHangerInfo.StartPointIndex = hangerInfo.HangerPosition.StartPointIndex;
            JsonHangerInfos.Add(jsonHangerInfo);
        }

        void InculdeHangerIdInHostStorage(HangerInfo hangerInfo, FamilyInstance instance)
        {
            // Only created instances are added, and only to a host already registered in
            // JsonHostInfos.
            if (instance != null)
            {
                if (JsonHostInfos.FirstOrDefault(x => x.Id == hangerInfo.HostId.Value) != null)
                {
                    JsonHostInfos.FirstOrDefault(x => x.Id == hangerInfo.HostId.Value).AddHangerId(hangerInfo.InstanceId.Value);
                }
            }
        }

        void SaveHostStorage()
        {
            JsonHostInfoStorage.Save(ActiveDoc, JsonHostInfos, true);
        }

        /// <summary>
        /// Places a marker family instance at the point on the first level found, and writes the
        /// optional text into its instance comments.
        /// </summary>
        void Mark3dPoint(XYZ point, string comment = null)
        {
            Element element = new FilteredElementCollector(ActiveDoc)
                .OfClass(typeof(FamilySymbol))
                .FirstOrDefault(fs => fs.Name == "sphereMarker_R21");

            Element lev = new FilteredElementCollector(ActiveDoc)
                .OfClass(typeof(Level)).FirstOrDefault();

            FamilyInstance _instance2 = ActiveDoc.Create.NewFamilyInstance(
            point, element as FamilySymbol, lev, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);

            if (comment == null) return;

            _instance2.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS).Set(comment);
        }
    }
}

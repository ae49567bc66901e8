/*
 * Copies values taken from the host curve onto a placed hanger's parameters, finding each
 * parameter by a fixed shared-parameter GUID. Overloads take double and string values. A parameter
 * the family lacks is skipped silently. A read-only parameter shows its own dialog and is skipped,
 * so a family with several of them opens several dialogs for every hanger.
 */
namespace LantaNix.Hangers.Logic
{
    using System;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using LantaNix.Hangers.Data;
    using LantaNix.Hangers.Translations;

    internal class ParameterValuesEditor
    {
        public static void SetParametersToHanger(HangerInfo hangerInfo, FamilyInstance instance)
        {
            // Null when placement failed, in which case nothing is set.
            if (instance == null) return;

            SetParameterForFamilyInstance(instance, new Guid("2a476e91-13ea-4774-bc3b-5980ed9cb7d6"), hangerInfo.HangerValuesToInsert.MountingDistance);
            SetParameterForFamilyInstance(instance, new Guid("4fabeacf-bbe8-4af4-b693-42976e40b6f8"), hangerInfo.HangerValuesToInsert.StartMiddleElevation);
            SetParameterForFamilyInstance(instance, new Guid("42e52f7e-7b75-450a-b6d3-c1c46ab6ab06"), hangerInfo.HangerValuesToInsert.EndMiddleElevation);
            SetParameterForFamilyInstance(instance, new Guid("b687685f-bdb8-40fd-9eea-b11f49ab0b3a"), hangerInfo.HangerValuesToInsert.InsulationThickness);
            SetParameterForFamilyInstance(instance, new Guid("2ae48cee-4bf3-4ad9-be5f-92b44af51e5f"), hangerInfo.HangerValuesToInsert.CurveLength);
            SetParameterForFamilyInstance(instance, new Guid("33607e85-9b22-4741-a953-d03435103945"), hangerInfo.HangerValuesToInsert.OutsideDiameter);
            SetParameterForFamilyInstance(instance, new Guid("25bec1dd-8921-4a85-a5ef-ed14e55b2548"), hangerInfo.HangerValuesToInsert.Width);
            SetParameterForFamilyInstance(instance, new Guid("be7d3868-9e5a-4187-91c3-e7fe66c7fd59"), hangerInfo.HangerValuesToInsert.Heigth);
            // The three system fields are strings, so they go through the string overload.
            SetParameterForFamilyInstance(instance, new Guid("436f27d1-7b7c-4e16-adc7-fcc7a4a34d26"), hangerInfo.HangerValuesToInsert.SystemClassification);
            SetParameterForFamilyInstance(instance, new Guid("8709c942-25e5-48a3-8f06-6c9ef1d5f9ee"), hangerInfo.HangerValuesToInsert.SystemName);
            SetParameterForFamilyInstance(instance, new Guid("97765165-93fc-45cf-b56b-bd42106a7d19"), hangerInfo.HangerValuesToInsert.SystemType);
        }

        static void SetParameterForFamilyInstance(FamilyInstance familyInstance, Guid guid, double value)
        {
            Parameter param;
            param = familyInstance.get_Parameter(guid);
            if (param != null)
            {
                // The dialog names the family type and the parameter, and the value is not
                // written.
                if (param.IsReadOnly)
                {
                    TaskDialog.Show(HangersDict.Error, HangersDict.FamilyName + familyInstance.Symbol.Name
                        + Environment.NewLine + param.Definition.Name + HangersDict.TheParameterIsReadOnlyAndCannotBeSet);
                    return;
                }
                param.Set(value);
            }
        }

        static void SetParameterForFamilyInstance(FamilyInstance familyInstance, Guid guid, string value)
        {
            Parameter param;
            param = familyInstance.get_Parameter(guid);
            if (param != null)
            {
                if (param.IsReadOnly)
                {
                    TaskDialog.Show(HangersDict.Error, HangersDict.FamilyName + familyInstance.Symbol.Name
                        + Environment.NewLine + param.Definition.Name + HangersDict.TheParameterIsReadOnlyAndCannotBeSet);
                    return;
                }
                param.Set(value);
            }
        }
    }
}

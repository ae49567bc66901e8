/*
 * Decides whether a Revit element counts as Belvodor content, with a rule chosen by the configured
 * region. Latam requires both the manufacturer and the URL to contain a listed manufacturer name.
 * The other regions use the manufacturer list together with the system replacement names. Both
 * rules read values through GetStringParamValue, which falls back from the instance to its type.
 * IsBelvodorHanger is a separate test that checks a family's first type for two shared parameters.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;

namespace LantaNix.Utilities
{
    /// <summary>
    /// Decides whether an element counts as Belvodor product by manufacturer data, using a rule
    /// that depends on the configured region.
    /// </summary>
    internal class ValidationUtils
    {
        /// <summary>
        /// Only Latam takes its own path. Emea, Apac and any other value share the replace-settings
        /// rule. logAction receives one line from whichever validator decides.
        /// </summary>
        public static bool ValidateContent(Element el, Action<string> logAction)
        {
            var wg = App.AppSettings.BelvodorGroupLocation;
            switch (wg)
            {
                case App.BelvodorGroupLocation.Emea:
                    return ValidateUsingReplaceSettings(el, logAction);  

                case App.BelvodorGroupLocation.Latam:
                    return ValidateLatam(el, logAction);  

                case App.BelvodorGroupLocation.Apac:
                    return ValidateUsingReplaceSettings(el, logAction);  

                default:
                    return ValidateUsingReplaceSettings(el, logAction);  
            }
        }

        /// <summary>
        /// Hanger families are identified with the 2 BC parameters that only exist on Belvodor hangers.
        /// </summary>
        public static bool IsBelvodorHanger(Element el) 
        {
            // Only the first type id is inspected. A family with no types gives null from
            // FirstOrDefault and returns false.
            var familyTypeId = (el as Family).GetFamilySymbolIds().FirstOrDefault();
            if (familyTypeId == null || familyTypeId == ElementId.InvalidElementId) return false;
            
            var familyType = el.Document.GetElement(familyTypeId) as FamilySymbol;
            if (familyType == null) return false;

            var p1guid = "2ae48cee-4bf3-4ad9-be5f-92b44af51e5f";
            var p2guid = "4fabeacf-bbe8-4af4-b693-42976e40b6f8";
            // Presence of both parameters on that type is enough; their values are never read.
            if (familyType.get_Parameter(new Guid(p1guid)) != default && familyType.get_Parameter(new Guid(p2guid)) != default)
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// Both values must exist (a null for either returns false), and each must contain some
        /// listed name. The two matches may come from different list entries.
        /// </summary>
        private static bool ValidateLatam(Element el, Action<string> logAction)
        {
            var mnfList = global::LOD200.Data.ReplaceSettingsSQLData.GetManufacturers();
            var mnfValue = GetStringParamValue(el, BuiltInParameter.ALL_MODEL_MANUFACTURER);
            var url = GetStringParamValue(el, BuiltInParameter.ALL_MODEL_URL);
            if (mnfValue == null || url == null) return false;

            // A substring test, not equality: a list entry "xyz" matches the manufacturer "XYZ
            // Systems Ltd", because case is ignored.
            var isMfrInList = mnfList.Any(x => mnfValue.IndexOf(x, StringComparison.OrdinalIgnoreCase) >= 0);
            var isMfrUrl = mnfList.Any(x => url.IndexOf(x, StringComparison.OrdinalIgnoreCase) >= 0);

            if (isMfrInList && isMfrUrl) //for belvodor materials
            {
                logAction.Invoke($"Adding base manufacturer  - {el.Id} : {el.Name} ");
                return true;
            }

            logAction.Invoke($"element is not Belvodor - {el.Id} : {el.Name}");
            return false;
        }

        /// <summary>
        /// There are three ways to pass, tried in order. The first is an exact case-insensitive
        /// manufacturer match plus any non-null value for the second GUID parameter. The second is
        /// a product-series value equal to a key of the replacement names. The third is a
        /// product-series value equal to one of their values.
        /// </summary>
        private static bool ValidateUsingReplaceSettings(Element el, Action<string> logAction)
        {
            var mnfList = global::LOD200.Data.ReplaceSettingsSQLData.GetManufacturers();
            var systenName = global::LOD200.Data.ReplaceSettingsSQLData.GetSystemReplacementNames();

            var manufacturerValue = GetStringParamValue(el, BuiltInParameter.ALL_MODEL_MANUFACTURER);
            var prodSerieValue = GetStringParamValue(el, new Guid("bdd0bf55-494a-49e3-9be0-c9ec4444374d"));
            var paramValueVS = GetStringParamValue(el, new Guid("f0354478-32a9-4c4e-94bc-95b07b9516a9"));

            // A null manufacturer never equals a list entry, so the element falls through to the
            // product-series checks.
            if (mnfList.Any(x => x.Equals(manufacturerValue, StringComparison.OrdinalIgnoreCase))
               && paramValueVS != default)
            {
                logAction.Invoke($"Adding base manufacturer  - {el.Id} : {el.Name} ");
                return true;
            }

            // A null product series never equals any key or value, so such an element ends as not
            // Belvodor.
            if (systenName.Keys.Any(x => x.Equals(prodSerieValue, StringComparison.OrdinalIgnoreCase)))
            {
                logAction.Invoke($"Adding base systenName.Keys  -  {el.Id} : {el.Name} ");
                return true;
            }

            if (systenName.Values.Any(x => x.Equals(prodSerieValue, StringComparison.OrdinalIgnoreCase)))
            {
                logAction.Invoke($"Adding base systenName.Values  -  {el.Id} : {el.Name} ");
                return true;
            }
            logAction.Invoke($"element is not Belvodor - {el.Id} : {el.Name}");
            return false;
        }
        /// <summary>
        /// Accepts a boxed Guid or BuiltInParameter. Any other identifier leaves param null and
        /// returns null. The instance is tried first; the element's type is read only when the
        /// instance parameter is missing or has no value.
        /// </summary>
        public static string GetStringParamValue(Element el, object paramIdentifier)
        {
            Parameter param = null;
            if (paramIdentifier is Guid?)
            {
                Guid? guid = paramIdentifier as Guid?;
                if (guid != null)
                {
                    param = el.get_Parameter(guid.Value);
                    // A type id of InvalidElementId passes this check, but GetElement then returns
                    // null, which the el != null test catches.
                    if (!CheckParamExistence(param) && el.GetTypeId() != default)
                    {
                        el = el.Document.GetElement(el.GetTypeId());
                        if (el != null)
                        {
                            param = el.get_Parameter(guid.Value);
                        }
                    }
                }
            }
            else if (paramIdentifier is BuiltInParameter?)
            {
                BuiltInParameter? builtInParam = paramIdentifier as BuiltInParameter?;
                if (builtInParam != null)
                {
                    param = el.get_Parameter(builtInParam.Value);
                    if (!CheckParamExistence(param) && el.GetTypeId() != default)
                    {
                        el = el.Document.GetElement(el.GetTypeId());
                        if (el != null)
                        {
                            param = el.get_Parameter(builtInParam.Value);
                        }
                    }
                }
            }

            // Returns null when neither the instance nor its type holds a value.
            if (param != null && param.HasValue)
            {
                return param.AsString();
            }
            return null;
        }
        /// <summary>
        /// A parameter counts only if it exists and has a value, so an empty instance parameter
        /// still triggers the type fallback.
        /// </summary>
        private static bool CheckParamExistence(Parameter par)
        {
            if (par != null && par.HasValue) return true;
            return false;
        }
    }
}

#region Namespaces

using System;
using Autodesk.Revit.DB;

#endregion

namespace LOD200.Data;

/// <summary>
///     Settings for replacing a family type or system type param.
/// </summary>
public class ReplaceSetting
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ReplaceSetting"/> class.
    /// </summary>
    public ReplaceSetting()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ReplaceSetting"/> class with specified parameters.
    /// </summary>
    /// <param name="repSettingRaw">
    /// Whole data from json file presents original raw child element type (f.e. FamilyType or PipeType) in json format.
    /// </param>
    public ReplaceSetting(ReplaceSettingRaw repSettingRaw)
    {
        Manufacturer = repSettingRaw.Manufacturer;
        // Null system name becomes empty so string comparisons need no null check.
        SystemName = repSettingRaw.SystemName == null ? "" : repSettingRaw.SystemName;
        // Enum.Parse throws on null or an unknown name; Category, ReplaceInfoType and
        // ReplaceMethod must be present and valid in the raw data.
        Category = (BuiltInCategory) Enum.Parse(typeof(BuiltInCategory), repSettingRaw.Category);
        ReplaceInfoType = (ReplaceInfoType) Enum.Parse(typeof(ReplaceInfoType), repSettingRaw.ReplaceInfoType);
        ParamName = repSettingRaw.ParamName;
        // A missing built-in parameter maps to INVALID rather than throwing.
        BuiltInParameter = repSettingRaw.BuiltInParameter == null 
            ? BuiltInParameter.INVALID 
            : (BuiltInParameter) Enum.Parse(typeof(BuiltInParameter), repSettingRaw.BuiltInParameter);
        // A missing GUID yields the all-zero Guid; a malformed string throws.
        Guid = repSettingRaw.Guid != null ? new Guid(repSettingRaw.Guid) : new Guid();
        NeutralValue = repSettingRaw.NeutralValue;
        ReplaceMethod = (ReplaceMethod) Enum.Parse(typeof(ReplaceMethod), repSettingRaw.ReplaceMethod);
    }

    /// <summary>
    ///     Gets or sets the new neutralized name for element.
    /// </summary>
    public string Manufacturer { get; set; }

    /// <summary>
    ///     Gets or sets the system name for duct or pipe system categories.
    /// </summary>
    public string SystemName { get; set; }

    /// <summary>
    ///     Gets or sets the neutralized category. Default 'OST_GenericModel'.
    /// </summary>
    public BuiltInCategory Category { get; set; }

    /// <summary>
    ///     Gets or sets the replace info type.
    /// </summary>
    public ReplaceInfoType ReplaceInfoType { get; set; }

    /// <summary> Gets or sets the parameter name.</summary>
    public string ParamName { get; set; }

    /// <summary>
    ///     Gets or sets the BuiltInParameter of the parameter to replace.
    /// </summary>
    public BuiltInParameter BuiltInParameter { get; set; }

    /// <summary>
    ///     Gets or sets the GUID of the parameter to replace.
    /// </summary>
    public Guid Guid { get; set; }

    /// <summary> Gets or sets the Neutrallized parameter value</summary>
    public string NeutralValue { get; set; }

    /// <summary> Gets or sets a value indicating how this setting should be used.</summary>
    public ReplaceMethod ReplaceMethod { get; set; }

    /// <summary> Gets or sets the original name of this element if known</summary>
    public string OriginalValue { get; set; }
}

/// <summary>
///     Class which present all values from the ReplaceSetting class in the string format. The data comes from
///     the Json file and after deserialization they need be converted to ReplaceSetting class
/// </summary>
public class ReplaceSettingRaw
{
    /// <summary>
    ///     Gets or sets the new neutralized name for element.
    /// </summary>
    public string Manufacturer { get; set; }

    /// <summary>
    ///     Gets or sets the system name for duct or pipe system categories.
    /// </summary>
    public string SystemName { get; set; }

    /// <summary>
    ///     Gets or sets the neutralized category. Default 'OST_GenericModel'.
    /// </summary>
    public string Category { get; set; }

    /// <summary>
    ///     Gets or sets the replace info type.
    /// </summary>
    public string ReplaceInfoType { get; set; }

    /// <summary> Gets or sets the parameter name.</summary>
    public string ParamName { get; set; }

    /// <summary>
    ///     Gets or sets the BuiltInParameter of the parameter to replace.
    /// </summary>
    public string BuiltInParameter { get; set; }

    /// <summary>
    ///     Gets or sets the GUID of the parameter to replace.
    /// </summary>
    public string Guid { get; set; }

    /// <summary> Gets or sets the Neutrallized parameter value</summary>
    public string NeutralValue { get; set; }

    /// <summary> Gets or sets a value indicating how this setting should be used.</summary>
    public string ReplaceMethod { get; set; }
}

/*
 * Names the integer and boolean fields of a schema record; the boolean members before the aliases
 * take values zero to three.
 */
namespace LantaNix.Utilities
{
    public enum SchemaIntFields
    {
        SchemaVersion,
        TemplateVersion,
        CreatorScriptVersionNumber,
    }

    public enum SchemaBoolFields
    {
        GeneratedWithPrefabTool,
        IsPipe,
        IsManufacturerHidden,
        CreatorScript,
        /// <summary>
        /// This and the three names below are aliases equal to IsManufacturerHidden, so all four
        /// share its value two and compare equal to it.
        /// </summary>
        Hidden = IsManufacturerHidden,
        changedWithTool = IsManufacturerHidden,
        WindcSchRebrand = IsManufacturerHidden,
        eEnforcement = IsManufacturerHidden,
    }
}

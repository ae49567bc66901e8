namespace LantaNix.Utilities
{
    public enum SchemaIntFields
    {
        /// <summary>
        /// Keys for integer values kept in stored element data.
        /// </summary>
        SchemaVersion,
        TemplateVersion,
    }

    public enum SchemaBoolFields
    {
        /// <summary>
        /// Keys for boolean flags kept in stored element data.
        /// </summary>
        GeneratedWithPrefabTool,
        IsPipe,
        IsManufacturerHidden,
        Hidden = IsManufacturerHidden,
        changedWithTool = IsManufacturerHidden,
        WindcSchRebrand = IsManufacturerHidden,
        eEnforcement = IsManufacturerHidden,
    }
}

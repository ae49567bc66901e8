namespace LantaNix.Prefab.Data
{
    /// <summary>
    /// Element type shown in a list and kept in the preset file by its numeric id.
    /// </summary>
    public class ElementInfo
    {
        public string Name { get; set; }
        public string FamilyName { get; set; }
        public long IdLong { get; set; }
    }
}

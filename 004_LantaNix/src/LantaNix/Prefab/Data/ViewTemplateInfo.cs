namespace LantaNix.Prefab.Data
{
    /// <summary>
    /// View template offered for a prefab view; the invalid element id stands for "None".
    /// </summary>
    public class ViewTemplateInfo
    {
        public long ElementIdInt { get; set; }
        public string Name { get; set; }
    }
}

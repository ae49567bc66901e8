namespace LantaNix.Prefab.Data
{
    /// <summary>
    /// One view of a preset: whether it is made, its orientation and the view template it gets.
    /// </summary>
    public class PrefabViewPreset
    {
        public bool IsSelected { get; set; }
        public bool IsAssigned { get; set; }
        public BelvodorPrefabViewOrientation BelvodorPrefabViewOrientation { get; set; }
        public ViewTemplateInfo SelectedViewTemplate { get; set; } = new ViewTemplateInfo { ElementIdInt = -1, Name = "None" };
    }
}

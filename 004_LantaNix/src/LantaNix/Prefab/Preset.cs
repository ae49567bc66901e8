using System.Collections.Generic;
using LantaNix.Prefab.Data;

namespace LantaNix.Prefab
{
    /// <summary>
    /// Settings a prefab sheet is made with: name prefix, tags, scale, title block and views.
    /// </summary>
    public class Preset
    {
        public string Name { get; set; }
        public string PrefixName { get; set; }
        public bool IsFittingsTag { get; set; }
        public bool IsPipesTag { get; set; }
        public string SelectedScale { get; set; }
        public ElementInfo SelectedSheetSize { get; set; }
        public List<PrefabViewPreset> PresetViews { get; set; } = new List<PrefabViewPreset>();
        public bool IsDefaultPreset { get; set; }
    }
}

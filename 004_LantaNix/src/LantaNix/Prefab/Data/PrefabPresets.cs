using System.Collections.Generic;

namespace LantaNix.Prefab.Data
{
    /// <summary>
    /// Content of the presets file: the presets and the index of the one last chosen.
    /// </summary>
    public class PrefabPresets
    {
        public List<Preset> SourcePresets { get; set; } = new List<Preset>();
        public int SelectedIndex { get; set; }
    }
}

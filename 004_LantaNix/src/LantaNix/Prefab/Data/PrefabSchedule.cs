using System.Collections.Generic;
using System.Linq;

namespace LantaNix.Prefab.Data
{
    /// <summary>
    /// The part list rows of a prefab by kind, keyed by what makes elements identical.
    /// </summary>
    public class PrefabSchedule
    {
        public Dictionary<string, SingleDataRow> FittingDataRows { get; } = new Dictionary<string, SingleDataRow>();
        public Dictionary<string, SingleDataRow> PipeDataRows { get; } = new Dictionary<string, SingleDataRow>();
        public Dictionary<string, SingleDataRow> ConduitDataRows { get; } = new Dictionary<string, SingleDataRow>();
        public Dictionary<string, SingleDataRow> DuctDataRows { get; } = new Dictionary<string, SingleDataRow>();

        public Dictionary<string, SingleDataRow> AllDataRows =>
            FittingDataRows.Concat(PipeDataRows).Concat(ConduitDataRows).Concat(DuctDataRows).ToDictionary(x => x.Key, x => x.Value);
    }
}

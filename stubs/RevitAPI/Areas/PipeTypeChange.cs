// Part of the stand-in for Revit's API: duct and conduit size settings that PipeTypeChange reads.
using System.Collections;
using System.Runtime.CompilerServices;

namespace Autodesk.Revit.DB.Mechanical
{
    public partial class DuctSizes : IEnumerable<MEPSize>
    {
        internal readonly List<MEPSize> Sizes = new();
        public IEnumerator<MEPSize> GetEnumerator() => Sizes.OrderBy(s => s.NominalDiameter).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The document's duct size table, one list per profile shape.</summary>
    public partial class DuctSizeSettings : IEnumerable<KeyValuePair<ConnectorProfileType, DuctSizes>>
    {
        private static readonly ConditionalWeakTable<Document, DuctSizeSettings> perDocument = new();
        private readonly Dictionary<ConnectorProfileType, DuctSizes> tables =
            Enum.GetValues<ConnectorProfileType>().ToDictionary(s => s, _ => new DuctSizes());

        public static DuctSizeSettings GetDuctSizeSettings(Document document) => perDocument.GetValue(document, _ => new DuctSizeSettings());
        public IEnumerator<KeyValuePair<ConnectorProfileType, DuctSizes>> GetEnumerator() => tables.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    public partial class ConduitSettings
    {
        private static readonly ConditionalWeakTable<Document, ConduitSettings> perDocument = new();
        public static ConduitSettings GetConduitSettings(Document document) => perDocument.GetValue(document, _ => new ConduitSettings());
    }

    public partial class ConduitSize
    {
        public double NominalDiameter { get; }
    }

    public partial class ConduitSizes : IEnumerable<ConduitSize>
    {
        internal readonly List<ConduitSize> Sizes = new();
        public IEnumerator<ConduitSize> GetEnumerator() => Sizes.OrderBy(s => s.NominalDiameter).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The document's conduit size tables, one per conduit standard.</summary>
    public partial class ConduitSizeSettings : IEnumerable<KeyValuePair<string, ConduitSizes>>
    {
        private static readonly ConditionalWeakTable<Document, ConduitSizeSettings> perDocument = new();
        private readonly Dictionary<string, ConduitSizes> tables = new();

        public static ConduitSizeSettings GetConduitSizeSettings(Document document) => perDocument.GetValue(document, _ => new ConduitSizeSettings());
        public IEnumerator<KeyValuePair<string, ConduitSizes>> GetEnumerator() => tables.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

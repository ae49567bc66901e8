// Stand-in for Autodesk Revit's API (dynamic model updaters, add-in ids, document events): Revit is a CAD host and is not rebuilt; only the members the add-in calls.
namespace Autodesk.Revit.DB
{
    public enum ChangePriority { MEPAccessoriesFittingsSegmentsWires, GraphicsElements }

    public partial class ChangeType
    {
        internal static readonly ChangeType Any = new(), Addition = new(), Deletion = new(), Geometry = new(), Parameter = new();
        private ChangeType() { }
    }

    public partial class AddInId
    {
        public AddInId(Guid val) { Guid = val; }
        public Guid Guid { get; }
        public Guid GetGUID() => Guid;
    }

    public partial class UpdaterId
    {
        public UpdaterId(AddInId addInId, Guid updaterGuid) { AddInId = addInId; Guid = updaterGuid; }
        public AddInId AddInId { get; }
        public Guid Guid { get; }
        public Guid GetGUID() => Guid;
        public override bool Equals(object obj) => obj is UpdaterId u && u.Guid == Guid && u.AddInId.Guid == AddInId.Guid;
        public override int GetHashCode() => Guid.GetHashCode();
    }

    public partial interface IUpdater
    {
        void Execute(UpdaterData data);
        UpdaterId GetUpdaterId();
        ChangePriority GetChangePriority();
        string GetUpdaterName();
        string GetAdditionalInformation();
    }

    public partial class UpdaterData
    {
        private readonly Document document;
        private readonly ICollection<ElementId> added, deleted, modified;
        internal UpdaterData(Document document, ICollection<ElementId> added, ICollection<ElementId> deleted, ICollection<ElementId> modified)
        {
            this.document = document; this.added = added; this.deleted = deleted; this.modified = modified;
        }
        public Document GetDocument() => document;
        public ICollection<ElementId> GetAddedElementIds() => added;
        public ICollection<ElementId> GetDeletedElementIds() => deleted;
        public ICollection<ElementId> GetModifiedElementIds() => modified;
    }

    public static partial class UpdaterRegistry
    {
        private class Entry
        {
            public IUpdater Updater;
            public bool Enabled = true;
            public readonly List<(ElementFilter filter, ChangeType change)> Triggers = new();
        }
        private static readonly Dictionary<Guid, Entry> entries = new();
        private static bool running;

        private static Entry Get(UpdaterId id) => entries.TryGetValue(id.Guid, out var e) ? e : throw new Exceptions.ArgumentException("The updater is not registered.");
        /// <summary>
        /// isOptional is ignored here. In Revit it decides whether opening a document that holds
        /// this updater's data warns when the updater is not present.
        /// </summary>
        public static void RegisterUpdater(IUpdater updater, bool isOptional)
        {
            if (entries.ContainsKey(updater.GetUpdaterId().Guid)) throw new Exceptions.ArgumentException("The updater is already registered.");
            entries[updater.GetUpdaterId().Guid] = new Entry { Updater = updater };
        }
        public static void UnregisterUpdater(UpdaterId id)
        {
            if (!entries.Remove(id.Guid)) throw new Exceptions.ArgumentException("The updater is not registered.");
        }
        public static bool IsUpdaterRegistered(UpdaterId id) => entries.ContainsKey(id.Guid);
        public static bool IsUpdaterEnabled(UpdaterId id) => Get(id).Enabled;
        public static void EnableUpdater(UpdaterId id) => Get(id).Enabled = true;
        public static void DisableUpdater(UpdaterId id) => Get(id).Enabled = false;
        public static void AddTrigger(UpdaterId id, ElementFilter filter, ChangeType change) => Get(id).Triggers.Add((filter, change));

        /// <summary>
        /// Stands in for Revit running updaters on commit. Enabled updaters run in change-priority
        /// order, and each gets only the ids that match one of its triggers. An updater with no
        /// match is not called, and a nested call returns at once.
        /// </summary>
        internal static void RunUpdaters(Document document)
        {
            if (running) return;
            running = true;
            try
            {
                foreach (var entry in entries.Values.Where(e => e.Enabled).OrderBy(e => e.Updater.GetChangePriority()).ToList())
                {
                    List<ElementId> Matching(IEnumerable<KeyValuePair<ElementId, Element>> elements, params ChangeType[] changes) => elements
                        .Where(kv => entry.Triggers.Any(t => changes.Contains(t.change) && t.filter.PassesFilter(kv.Value))).Select(kv => kv.Key).ToList();
                    var added = Matching(document.added.Select(id => KeyValuePair.Create(id, document.GetElement(id))).Where(kv => kv.Value != null), ChangeType.Addition, ChangeType.Any);
                    // An id that is both added and deleted in the same batch is left out of the
                    // deleted list.
                    var deleted = Matching(document.deleted.Where(kv => !document.added.Contains(kv.Key)), ChangeType.Deletion, ChangeType.Any);
                    var modified = Matching(document.modified.Select(id => KeyValuePair.Create(id, document.GetElement(id))).Where(kv => kv.Value != null),
                        ChangeType.Geometry, ChangeType.Parameter, ChangeType.Any);
                    if (added.Count + deleted.Count + modified.Count > 0)
                        entry.Updater.Execute(new UpdaterData(document, added, deleted, modified));
                }
            }
            finally { running = false; }
        }
    }

    public partial class UpdaterInfo
    {
        internal UpdaterInfo(string name, string info) { UpdaterName = name; AdditionalInformation = info; }
        public string UpdaterName { get; }
        public string AdditionalInformation { get; }
    }
}

namespace Autodesk.Revit.DB.Events
{
    public partial class RevitAPIEventArgs : EventArgs { }

    public partial class DocumentChangedEventArgs : RevitAPIEventArgs
    {
        private readonly Document document;
        private readonly ICollection<ElementId> added, deleted, modified;
        public DocumentChangedEventArgs(Document document, ICollection<ElementId> added, ICollection<ElementId> deleted, ICollection<ElementId> modified)
        {
            this.document = document; this.added = added; this.deleted = deleted; this.modified = modified;
        }
        public Document GetDocument() => document;
        public ICollection<ElementId> GetAddedElementIds() => added;
        public ICollection<ElementId> GetDeletedElementIds() => deleted;
        public ICollection<ElementId> GetModifiedElementIds() => modified;
    }

}

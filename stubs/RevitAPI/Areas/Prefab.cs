// Part of the stand-in for Revit's API (family and template loading, assembly part lists, hidden elements): only the members the prefab area calls.
namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        /// <summary>
        /// The stand-in reads a family file as text: the first line names the family's category
        /// (a BuiltInCategory), every further line one type. A file it cannot read so, such as the
        /// blank installer placeholders, is not loaded.
        /// </summary>
        public bool LoadFamily(string filename, out Family family)
        {
            family = null;
            if (!IsModifiable) throw new Exceptions.ModificationOutsideTransactionException("Loading a family needs an open transaction.");
            if (!File.Exists(filename)) return false;
            var lines = File.ReadAllLines(filename).Where(l => l.Trim().Length > 0).ToList();
            if (lines.Count < 2 || !Enum.TryParse(lines[0].Trim(), out BuiltInCategory category) || category == BuiltInCategory.INVALID) return false;
            family = new Family(this, Path.GetFileNameWithoutExtension(filename), category);
            foreach (var type in lines.Skip(1)) new FamilySymbol(family, type.Trim());
            return true;
        }

        public bool Close(bool saveModified) => true;
    }

    public partial class CopyPasteOptions
    {
    }

    public static partial class ElementTransformUtils
    {
        /// <summary>
        /// Copies views (view templates among them) into another document.
        /// </summary>
        public static ICollection<ElementId> CopyElements(Document sourceDocument, ICollection<ElementId> elementsToCopy, Document destinationDocument, Transform transform, CopyPasteOptions options) =>
            elementsToCopy.Select(id => sourceDocument.GetElement(id) is View v
                ? new View(destinationDocument, v.ViewType, v.Name) { IsTemplate = v.IsTemplate }.Id
                : throw new Exceptions.InvalidOperationException("The stand-in copies views between documents only.")).ToList();
    }

    public partial class View
    {
        private readonly HashSet<ElementId> hiddenElements = new();
        public void HideElements(ICollection<ElementId> elementIds) { foreach (var id in elementIds) hiddenElements.Add(id); }
        public void UnhideElements(ICollection<ElementId> elementIds) { foreach (var id in elementIds) hiddenElements.Remove(id); }
    }

    public partial class ScheduleDefinition
    {
        public bool IsItemized { get; set; } = true;
    }

    public partial class ViewSchedule
    {
        internal static ViewSchedule PartList(Document document, ElementId assemblyInstanceId) =>
            new(document, ElementId.InvalidElementId) { AssociatedAssemblyInstanceId = assemblyInstanceId, Name = "Part List" };
    }

    public static partial class AssemblyViewUtils
    {
        public static ViewSchedule CreatePartList(Document document, ElementId assemblyInstanceId) => ViewSchedule.PartList(document, assemblyInstanceId);
    }

    public partial class ScheduleSheetInstance : Element
    {
        private ScheduleSheetInstance(Document document, ElementId viewSheetId, ElementId scheduleId, XYZ origin) : base(document, BuiltInCategory.OST_Schedules, "Schedule")
        {
            OwnerViewId = viewSheetId; ScheduleId = scheduleId; Point = origin;
        }
        public ElementId ScheduleId { get; }
        public XYZ Point { get; set; }
        public static ScheduleSheetInstance Create(Document document, ElementId viewSheetId, ElementId scheduleId, XYZ origin) =>
            document.GetElement(viewSheetId) is ViewSheet && document.GetElement(scheduleId) is ViewSchedule
                ? new(document, viewSheetId, scheduleId, origin) : throw new Exceptions.ArgumentException("The schedule cannot be placed on this view.");
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        /// <summary>
        /// The stand-in reads no project content: the file opens as an empty document.
        /// </summary>
        public DB.Document OpenDocumentFile(string modelPath) =>
            File.Exists(modelPath) ? new DB.Document(this) { PathName = modelPath, Title = Path.GetFileNameWithoutExtension(modelPath) }
                : throw new Exceptions.ArgumentException("The file does not exist.");
    }
}

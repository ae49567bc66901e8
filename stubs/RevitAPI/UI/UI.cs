// Stand-in for Autodesk Revit's API (UI application, documents, selection, dialogs, external commands and events, ribbon): Revit is a CAD host and is not rebuilt; only the members the add-in calls.
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public partial interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public partial interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public partial interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public partial interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public partial class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; set; }
    }

    public partial class UIApplication
    {
        internal static UIApplication Last { get; private set; }

        public UIApplication(UIDocument activeDocument)
        {
            ActiveUIDocument = activeDocument;
            Application = activeDocument?.Document.Application ?? new Application();
            Last = this;
        }
        public UIDocument ActiveUIDocument { get; set; }
        public Application Application { get; }
        public AddInId ActiveAddInId { get; set; } = new(Guid.Empty);
    }

    public partial class UIDocument
    {
        public UIDocument(Document document) { Document = document; Selection = new Selection.Selection(this); }
        public Document Document { get; }
        public UIApplication Application => UIApplication.Last;
        public Selection.Selection Selection { get; }
        public View ActiveView { get => Document.ActiveView; set => Document.ActiveView = value; }
        /// <summary>
        /// Both ShowElements overloads do nothing in this stub, whereas Revit brings the given
        /// elements into view.
        /// </summary>
        public void ShowElements(ElementId elementId) { }
        public void ShowElements(ICollection<ElementId> elementIds) { }
        /// <summary>
        /// Gives only the active view, while Revit lists every open view of the document.
        /// </summary>
        public IList<UIView> GetOpenUIViews() => Document.ActiveView == null ? new List<UIView>() : new List<UIView> { new UIView(Document.ActiveView.Id) };
    }

    public partial class UIView
    {
        internal UIView(ElementId viewId) { ViewId = viewId; }
        public ElementId ViewId { get; }
        public void Close() { }
    }

    public enum ExternalEventRequest { Accepted }

    public partial class ExternalEvent : IDisposable
    {
        private readonly IExternalEventHandler handler;
        private ExternalEvent(IExternalEventHandler handler) { this.handler = handler; }
        public static ExternalEvent Create(IExternalEventHandler handler) => new(handler);
        public bool IsPending => false;
        /// <summary>
        /// Revit only queues the request and calls the handler later, when API code may run. This
        /// stub calls Execute at once with the most recently constructed UIApplication, so
        /// IsPending is always false.
        /// </summary>
        public ExternalEventRequest Raise()
        {
            handler.Execute(UIApplication.Last);
            return ExternalEventRequest.Accepted;
        }
        public void Dispose() { }
    }

    public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Retry = 4, Yes = 6, No = 7, Close = 8, CommandLink1 = 1001 }
    [Flags] public enum TaskDialogCommonButtons { Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32 }
    public enum TaskDialogIcon { TaskDialogIconNone, TaskDialogIconWarning, TaskDialogIconError, TaskDialogIconInformation }
    public enum TaskDialogCommandLinkId { CommandLink1 = 1001 }

    public partial class TaskDialog
    {
        private readonly SortedDictionary<TaskDialogCommandLinkId, string> links = new();
        public TaskDialog(string title) { Title = title; }
        public string Title { get; set; }
        public string MainInstruction { get; set; } = "";
        public string MainContent { get; set; } = "";
        public TaskDialogIcon MainIcon { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; } = TaskDialogCommonButtons.Ok;
        public TaskDialogResult DefaultButton { get; set; } = TaskDialogResult.None;
        public bool AllowCancellation { get; set; } = true;
        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent) => links[id] = mainContent;

        public static List<TaskDialog> Shown { get; } = new();

        /// <summary>
        /// Revit shows a modal dialog and waits for the user. This stub adds the dialog to Shown,
        /// prints it and answers by itself.
        /// </summary>
        public TaskDialogResult Show()
        {
            Shown.Add(this);
            var text = string.Join(Environment.NewLine, new[] { MainInstruction, MainContent }.Where(s => !string.IsNullOrEmpty(s)));
            Console.WriteLine($"[TaskDialog] {Title}{(MainIcon == TaskDialogIcon.TaskDialogIconNone ? "" : " (" + MainIcon + ")")}");
            if (text.Length > 0) Console.WriteLine("  " + text.Replace(Environment.NewLine, Environment.NewLine + "  "));
            foreach (var l in links) Console.WriteLine($"  [{l.Key}] {l.Value}");
            var answer = Answer();
            Console.WriteLine($"  -> {answer}");
            return answer;
        }

        /// <summary>
        /// Answers with DefaultButton if one is set, else the lowest command link id, else the
        /// first common button found in the order Ok, Yes, Close, Retry, No, Cancel, else Close.
        /// For example, Yes|No with no default gives Yes.
        /// </summary>
        private TaskDialogResult Answer()
        {
            if (DefaultButton != TaskDialogResult.None) return DefaultButton;
            if (links.Count > 0) return (TaskDialogResult)links.Keys.First();
            foreach (var (button, result) in new[] { (TaskDialogCommonButtons.Ok, TaskDialogResult.Ok), (TaskDialogCommonButtons.Yes, TaskDialogResult.Yes),
                (TaskDialogCommonButtons.Close, TaskDialogResult.Close), (TaskDialogCommonButtons.Retry, TaskDialogResult.Retry),
                (TaskDialogCommonButtons.No, TaskDialogResult.No), (TaskDialogCommonButtons.Cancel, TaskDialogResult.Cancel) })
                if (CommonButtons.HasFlag(button)) return result;
            return TaskDialogResult.Close;
        }

        public static TaskDialogResult Show(string title, string mainInstruction) => new TaskDialog(title) { MainInstruction = mainInstruction }.Show();
        public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons) =>
            new TaskDialog(title) { MainInstruction = mainInstruction, CommonButtons = buttons }.Show();
    }

    public partial class UIControlledApplication
    {
        public static Dictionary<string, List<RibbonPanel>> Tabs { get; } = new();
        private const string AddInsTab = "Add-Ins";

        public UIControlledApplication(ControlledApplication application, AddInId addInId = null)
        {
            ControlledApplication = application;
            ActiveAddInId = addInId ?? new AddInId(Guid.NewGuid());
        }
        public ControlledApplication ControlledApplication { get; }
        public AddInId ActiveAddInId { get; }
        public event EventHandler<IdlingEventArgs> Idling;

        public void RaiseIdling(UIApplication sender) => Idling?.Invoke(sender, new IdlingEventArgs());

        public void CreateRibbonTab(string tabName)
        {
            if (Tabs.ContainsKey(tabName)) throw new Exceptions.ArgumentException("A tab with this name already exists.");
            Tabs[tabName] = new List<RibbonPanel>();
        }
        public RibbonPanel CreateRibbonPanel(string panelName) => CreateRibbonPanel(AddInsTab, panelName);
        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (!Tabs.TryGetValue(tabName, out var panels))
            {
                if (tabName != AddInsTab) throw new Exceptions.ArgumentException("The tab does not exist.");
                Tabs[tabName] = panels = new List<RibbonPanel>();
            }
            if (panels.Any(p => p.Name == panelName)) throw new Exceptions.ArgumentException("A panel with this name already exists in the tab.");
            var panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }
    }

    public partial class RibbonItemData
    {
        protected RibbonItemData(string name) { Name = name; }
        public string Name { get; }
        public string Text { get; set; }
    }

    public partial class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name)
        {
            Text = text; AssemblyName = assemblyName; ClassName = className;
        }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        public string AvailabilityClassName { get; set; }
    }


    public partial class RibbonItem
    {
        internal RibbonItem(RibbonItemData data)
        {
            Data = data; Name = data.Name; ItemText = data.Text;
        }
        internal RibbonItemData Data { get; }
        public string Name { get; }
        public string ItemText { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
    }

    public partial class PushButton : RibbonItem
    {
        internal PushButton(PushButtonData data) : base(data) { ClassName = data.ClassName; AssemblyName = data.AssemblyName; AvailabilityClassName = data.AvailabilityClassName; }
        public string ClassName { get; }
        public string AssemblyName { get; }
        public string AvailabilityClassName { get; set; }
    }

    public partial class RibbonPanel
    {
        private readonly List<RibbonItem> items = new();
        internal RibbonPanel(string name) { Name = name; Title = name; }
        public string Name { get; }
        public string Title { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public IList<RibbonItem> GetItems() => items.ToList();
        /// <summary>
        /// Revit also accepts pulldown, split, radio group, combo box and text box data. This stub
        /// builds only push buttons and throws for any other item data.
        /// </summary>
        public RibbonItem AddItem(RibbonItemData data)
        {
            if (items.Any(i => i.Name == data.Name)) throw new Exceptions.ArgumentException("An item with this name already exists in the panel.");
            RibbonItem item = data switch
            {
                PushButtonData p => new PushButton(p),
                _ => throw new Exceptions.ArgumentException("The stand-in does not know this kind of item.")
            };
            items.Add(item);
            return item;
        }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public partial class IdlingEventArgs : EventArgs { }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Element }

    public partial interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    public partial class Selection
    {
        private readonly UIDocument owner;
        private List<ElementId> selected = new();
        internal Selection(UIDocument owner) { this.owner = owner; }

        public Queue<Reference> PendingPicks { get; } = new();

        public ICollection<ElementId> GetElementIds() => selected.Where(id => owner.Document.GetElement(id) != null).ToList();
        public void SetElementIds(ICollection<ElementId> elementIds)
        {
            selected = elementIds.ToList();
        }

        private bool Allowed(Reference r, ISelectionFilter filter) => filter == null || filter.AllowElement(owner.Document.GetElement(r.ElementId));

        public Reference PickObject(ObjectType objectType) => PickObject(objectType, null, "");
        public Reference PickObject(ObjectType objectType, string statusPrompt) => PickObject(objectType, null, statusPrompt);
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter) => PickObject(objectType, selectionFilter, "");
        /// <summary>
        /// Revit waits for a click and throws OperationCanceledException on Esc. Here the pick is
        /// taken from PendingPicks: queued references the filter refuses are dropped, and an empty
        /// queue counts as a cancel. The object type and prompt are ignored.
        /// </summary>
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            while (PendingPicks.Count > 0)
            {
                var r = PendingPicks.Dequeue();
                if (Allowed(r, selectionFilter)) return r;
            }
            throw new Exceptions.OperationCanceledException("The user cancelled the pick.");
        }

        public IList<Reference> PickObjects(ObjectType objectType) => PickObjects(objectType, null, "");
        public IList<Reference> PickObjects(ObjectType objectType, string statusPrompt) => PickObjects(objectType, null, statusPrompt);
        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter) => PickObjects(objectType, selectionFilter, "");
        /// <summary>
        /// Takes every allowed reference in the queue. Only an empty queue throws, so if the filter
        /// refuses every reference the result is an empty list.
        /// </summary>
        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            if (PendingPicks.Count == 0) throw new Exceptions.OperationCanceledException("The user cancelled the pick.");
            var picked = new List<Reference>();
            while (PendingPicks.Count > 0)
            {
                var r = PendingPicks.Dequeue();
                if (Allowed(r, selectionFilter)) picked.Add(r);
            }
            return picked;
        }

        public IList<Element> PickElementsByRectangle() => PickElementsByRectangle(null, "");
        public IList<Element> PickElementsByRectangle(string statusPrompt) => PickElementsByRectangle(null, statusPrompt);
        public IList<Element> PickElementsByRectangle(ISelectionFilter selectionFilter, string statusPrompt) =>
            PickObjects(ObjectType.Element, selectionFilter, statusPrompt).Select(owner.Document.GetElement).ToList();

        public XYZ PickPoint() => PickPoint("");
        /// <summary>
        /// Gives the global point of the next queued reference, with no filter, where Revit waits
        /// for the user to click a point.
        /// </summary>
        public XYZ PickPoint(string statusPrompt) =>
            PendingPicks.Count > 0 ? PendingPicks.Dequeue().GlobalPoint : throw new Exceptions.OperationCanceledException("The user cancelled the pick.");
    }
}
